/*
 * Defines a district's configuration asset: for each sector it holds the teaser content, an
 * ordered list of cases to spawn, a pool of random minigame themes and a limit on concurrent
 * cases. It also builds the district's staff cards as a shelves-by-cards grid. The cards come from
 * a flat list shared by all districts: GetStaffGrouped skips the slots of every district listed
 * before this one, then reads this district's block in shelf order. The grid is cached after the
 * first call.
 */
using NarrativesSystem;
using StaffSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "District/District Info")]
public class DistrictInfo : ScriptableObject
{
    [Serializable]
    public class SectorTeaserConfiguration
    {
        public ECharactersList CharacterToShow;
        public EEmotionsList CharacterEmotionToShow;
        [AssetPath]
        public string PathToBackgroundImage = string.Empty;
    }

    [Serializable]
    public class SectorCaseFlowConfiguration
    {
        [Tooltip("When caseType is set to consultant, this specific minigame will be spawned.")]
        public SectorRCGThemeConfiguration MGThemeToGenerate;

        [Tooltip("The type of case to spawn.\n" +
                 "* Assignment: will generate a random assignment on the map.\n" +
                 "* Consultant: will generate a minigame on the map according to the theme configuration set below.\n" +
                 "* Special Consultant: will generate the next special consultant available according to the special consulting cases config.\n" +
                 "* Partner: will generate the next partner available according to the partner cases config.\n")]
        public CasesSystem.GameCase.CaseType CaseType = CasesSystem.GameCase.CaseType.Assignment;

        [Tooltip("Used only for partner cases! If a specific partner case must be spawned. If none is specified, the next partner case available will be spawned.")]
        public string CaseName = string.Empty;
    }

    [Serializable]
    public class SectorRCGThemeConfiguration
    {
        [Tooltip("The name of the theme to use to generate a minigame on the map.")]
        public string ThemesNames = null;

        [Tooltip("The specific element configured in the theme to use. If set to -1, a random element will be used.")]
        public int ThemeIndexToUse;

    }

    [Serializable]
    public class SectorConfiguration
    {
        [Tooltip("Used only for readability in Editor.")]
        public string SectorName;

        [Tooltip("Elements to display when the Next Sector Teaser pop up is displayed.")]
        public SectorTeaserConfiguration SectorTeaserConfig;

        [Tooltip("The configuration of the cases to spawn on the map. Follows the order set on this array.")]
        public SectorCaseFlowConfiguration[] SectorCaseFlowConfig;

        [Tooltip("The configuration of the possible random minigames to spawn on the map. Used when a case is defined as consultant, but no MGTheme is specified.")]
        public SectorRCGThemeConfiguration[] RandomMGThemePool;

        [Range(1, 3), Tooltip("How many tasks (assignments, minigames, cases) can be active at the same time on this sector.")]
        public int MaxAmountOfConcurrentCases = 1;
    }

    /// <summary>
    /// Not serialized, so it is not stored in the asset and must be set at runtime before Id gives
    /// a meaningful value.
    /// </summary>
    [NonSerialized]
    public int UId;
    public string Id => string.Format(DistrictsManager.DistrictIDPattern, UId.ToString());
    public string Name;

    [Tooltip("Reference to the scriptable object that contains the upgrade information of this district's sector.")]
    public SectorUpgradeInfo SectorsUpgradeConfiguration;

    [Tooltip("List of configuration for every sector in district. Assumes that idx 0 = Sector 1, idx 1 = Sector 2 and so on.")]
    public SectorConfiguration[] SectorsConfiguration;

    /// <summary>
    /// Caches the grid built by GetStaffGrouped; null until the first call.
    /// </summary>
    [NonSerialized]
    private StaffMemberDatabase.StaffCard[,] Groups = null;
    public int MaxShelvesAmount = 5;
    public int StaffPerShelf = 6;

    public StaffMemberDatabase.StaffCard[,] GetStaffGrouped(DistrictInfo[] districtDB, StaffMemberDatabase cardDB)
    {
        // After the first call the cached grid is returned and both arguments are ignored.
        if (Groups != null) return Groups;
        int offset = 0;
        // This district must appear in districtDB, or the loop runs past the array's end. Each
        // earlier district adds its shelves times cards per shelf; with two earlier districts of 5
        // shelves and 6 cards each, offset is 60.
        for (int i = 0; districtDB[i].Id != Id; i++)
        {
            offset += districtDB[i].MaxShelvesAmount * districtDB[i].StaffPerShelf;
        }
        Groups = new StaffMemberDatabase.StaffCard[MaxShelvesAmount, StaffPerShelf];
        for (int shelfId = 0; shelfId < MaxShelvesAmount; shelfId++)
        {
            for (int cardId = 0; cardId < StaffPerShelf; cardId++)
            {
                // Cards are read row by row from this district's block; with 6 cards per shelf and
                // offset 60, shelf 2 card 3 reads index 2*6+3+60 = 75.
                Groups[shelfId, cardId] = cardDB._cardDB[shelfId * StaffPerShelf + cardId + offset];
            }
        }
        return Groups;
    }
}
