/*
 * Holds gacha progress counters and a non-serialized map from gacha ID to packs owned. That map is
 * summed only over the IDs in GameSparksManager.s_gachaComparisonArray.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

[Serializable]
public class GachaWallet
{
    public int CommonGachaPoints;
    public int TargetGachaPoints;
    public int CommonGachaOpened;
    public bool NewGachaAvailable;

    /// <summary>
    /// Not saved with the other fields.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, int> GachasAvailable = new Dictionary<string, int>();

    public int GachasAvailableAmount()
    {
        var result = 0;
        foreach (var item in GameSparksManager.s_gachaComparisonArray)
        {
            if (GachasAvailable.ContainsKey(item))
                result += GachasAvailable[item];
        }

        return result;
    }

    /// <summary>
    /// Clears only the common counters; TargetGachaPoints, NewGachaAvailable and the map are kept.
    /// </summary>
    public void Reset()
    {
        CommonGachaPoints = 0;
        CommonGachaOpened = 0;
    }
}
