/*
 * Holds the district database and, on awake, numbers each entry by its array position and indexes
 * it by string ID for quick lookup; the static helper turns IDs such as "D3" into 3.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistrictsManager : Singleton<DistrictsManager> {
    public static string DistrictIDPattern = "D{0}";
    public static int GetDistrictIndex(string districtID) {
        return int.Parse(districtID.Substring(1));
    }

    public DistrictInfo[] MainDatabase;
    [System.NonSerialized]
    public Dictionary<string, DistrictInfo> QuickAccessDB;

    protected override void onAwake() {
        QuickAccessDB = new Dictionary<string, DistrictInfo>();
        for (int i=0; i<MainDatabase.Length; i++){
            MainDatabase[i].UId = i;
            // If an ID repeats, the later entry replaces the earlier one in the lookup.
            QuickAccessDB[MainDatabase[i].Id] = MainDatabase[i];
        }
    }
}
