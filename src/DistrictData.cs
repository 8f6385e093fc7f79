/*
 * Holds one district's safety score (points, rank, prestige tier) and, keyed by sector ID, each
 * sector's state and case counters. Sector mutators write into the two dictionaries and then
 * persist the "_districtsInformation" profile section with a partial save. Those that need an
 * existing progress entry return without saving when it is missing. Reads for unknown sectors
 * return Locked, 0 or an empty string. AddSafetyPoints adds points, derives the rank from them,
 * may roll the rank into the next tier through PrestigRankCheck, then fires analytics and the
 * optional rank-up scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SaveSystem;
using AnalyticsSystem;
using SceneManagement;
using TimeManagement;

[Serializable]
public class DistrictData
{
    public string DistrictID;
    public int SafetyPoints;
    public int SafetyRank;
    public int SafetyTier;

    /// <summary>
    /// Sector ID to state; a sector with no entry is treated as Locked by GetSectorState.
    /// </summary>
    public Dictionary<string, SectorPresenter.SectorState> _sectorStates = new Dictionary<string, SectorPresenter.SectorState>();
    /// <summary>
    /// Only AddSectorCasesGenerated creates entries here, so the completed and upgrade setters do
    /// nothing for a sector until its first case has been generated.
    /// </summary>
    public Dictionary<string, SectorPresenter.SectorCasesProgress> _sectorCasesProgress = new Dictionary<string, SectorPresenter.SectorCasesProgress>();

    public DistrictData(string id)
    {
        DistrictID = id;
    }

    public void ResetAllSectorProgress()
    {
        // Snapshot the keys first, because ChangeSectorState writes to the dictionary while this
        // loop runs.
        List<string> keysList = new List<string>(_sectorStates.Keys);

        foreach (string key in keysList)
        {
            // Each call saves, so resetting N sectors performs N partial saves.
            ChangeSectorState(key, SectorPresenter.SectorState.Locked);
        }
    }

    public void ChangeSectorState(string sectorID, SectorPresenter.SectorState newState)
    {
        if (_sectorStates.ContainsKey(sectorID))
        {
            _sectorStates[sectorID] = newState;
        }
        else
        { 
            _sectorStates.Add(sectorID, newState);
        }

        SaveDataManager.Instance.PartialSave( PlayerProfile.Instance, "_districtsInformation" );
    }

    public SectorPresenter.SectorState GetSectorState(string sectorID)
    {
        if (_sectorStates.ContainsKey(sectorID))
        {
            return _sectorStates[sectorID];
        }

        return SectorPresenter.SectorState.Locked;
    }

    public int GetTotalSectorsCompleted()
    {
        int totalSectorsCompleted = 0;

        // Only Completed sectors count; sectors never given a state add nothing.
        foreach (var sectorState in _sectorStates.Values)
        {
            if (sectorState == SectorPresenter.SectorState.Completed)
            {
                totalSectorsCompleted++;
            }
        }

        return totalSectorsCompleted;
    }

    public int GetSectorCasesGenerated(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            return _sectorCasesProgress[sectorID].CasesGenerated;
        }

        return 0;
    }

    public int GetSectorCasesCompleted(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            return _sectorCasesProgress[sectorID].CasesCompleted;
        }

        return 0;
    }

    public void AddSectorCasesGenerated(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            // Incrementing through the indexer compiles only because SectorCasesProgress is a
            // reference type, so the stored entry itself is updated.
            _sectorCasesProgress[sectorID].CasesGenerated++;
        }
        else
        {
            // The first generated case creates the entry, which later completed and upgrade calls
            // depend on.
            SectorPresenter.SectorCasesProgress sectorCasesProgress = new SectorPresenter.SectorCasesProgress();
            sectorCasesProgress.CasesGenerated++;
            _sectorCasesProgress.Add(sectorID, sectorCasesProgress);
        }

        SaveDataManager.Instance.PartialSave( PlayerProfile.Instance, "_districtsInformation" );
    }

    public void DecreaseSectorCasesGenerated(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            _sectorCasesProgress[sectorID].CasesGenerated--;
        }
        else
        {
            // Unknown sector: nothing changes and no save happens.
            return;
        }

        SaveDataManager.Instance.PartialSave( PlayerProfile.Instance, "_districtsInformation" );
    }

    public void AddSectorCasesCompleted(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            _sectorCasesProgress[sectorID].CasesCompleted++;
        }
        else
        {
            return;
        }

        SaveDataManager.Instance.PartialSave(PlayerProfile.Instance, "_districtsInformation");
    }

    public void SetSectorCompletedUpgradeData(string sectorID, string upgradeSelectionName)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            _sectorCasesProgress[sectorID].UpgradeAssetSelection = upgradeSelectionName;
        }
        else
        {
            return;
        }

        SaveDataManager.Instance.PartialSave(PlayerProfile.Instance, "_districtsInformation");
    }

    public string GetSectorCompletedUpgradeData(string sectorID)
    {
        if (_sectorCasesProgress.ContainsKey(sectorID))
        {
            return _sectorCasesProgress[sectorID].UpgradeAssetSelection;
        }

        return string.Empty;
    }

    public void AddSafetyPoints(int newPoints, bool showRank)
    {
        // The gate reads the profile's current district, not this instance, and the mission
        // progress at the end is reported even when it blocks.
        if (!PlayerProfile.Instance.GetCurrentDistrictData().CheckMaxPrestige())
        {
            SafetyPoints += newPoints;

            //if greater than that needed to reach the next rank, proceed for ranking up
            if (SafetyPoints >= BalanceFunctionDefinitions.SafetyRankFunction(SafetyRank + 1))
            {
                //clamp points function to the needed points to prestige
                SafetyPoints = Mathf.Min(SafetyPoints, BalanceFunctionDefinitions.SafetyRankFunction(GlobalConfigManager.Instance.Player.RankToPrestige - 1));

                // With RankToPrestige 10, points are first capped at SafetyRankFunction(9) and
                // rank at 9, so PrestigRankCheck then sees 9 >= 9 and moves to the next tier.
                SafetyRank = Mathf.Min(BalanceFunctionDefinitions.SafetyRankFunctionInverse(SafetyPoints), GlobalConfigManager.Instance.Player.RankToPrestige - 1);

                //if rank is the max one, prestige
                PrestigRankCheck();

                // Analytics run after the prestige check, so the event sees the already-reset rank
                // and points.
                AnalyticsManager.Instance.GlobalParameterModified = true;
                AnalyticsManager.Instance.SafetyRankUpEvent(this);

                if (showRank)
                {
                    // The scene shows SafetyRank after the prestige check, which is 0 if a tier
                    // was just gained.
                    RankUpSceneModel model = new RankUpSceneModel { sceneIndex = SceneIndexEnum.SafetyRankLevelUp, rank = SafetyRank };

                    SceneTransitionManager.Instance.AddScene(model.sceneIndex, model, false, false, true);                    
                }
            }
        }

        // Reports the raw newPoints, not the clamped amount actually added.
        PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eSafetyPoints, newPoints, ETaskType.eNone);
    }

    /// <summary>
    /// Reaching the last rank resets rank and points to 0 and raises the tier, capped at
    /// MaxPrestige.
    /// </summary>
    void PrestigRankCheck()
    {
        if (SafetyRank >= GlobalConfigManager.Instance.Player.RankToPrestige - 1)
        {
            SafetyTier = Mathf.Min(SafetyTier + 1, GlobalConfigManager.Instance.Player.MaxPrestige);
            SafetyRank = 0;
            SafetyPoints = 0;
        }
    }

    public void AddRank(int ranksToLevel)
    {
    }

    public bool CheckMaxPrestige()
    {
        return SafetyTier >= GlobalConfigManager.Instance.Player.MaxPrestige;
    }

    public int GetSafetyRankForUI()
    {
        // Rank is reset to 0 on prestige, so at max tier the UI shows the top rank RankToPrestige
        // - 1 instead.
        return (CheckMaxPrestige() ?
            GlobalConfigManager.Instance.Player.RankToPrestige - 1 :
            SafetyRank);
    }
}
