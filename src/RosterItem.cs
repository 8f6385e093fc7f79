/*
 * Serializable record of one staff member on the player's roster: level, status, fatigue timing,
 * solved-case counts and an optional protection end time. Derived values come from global config
 * and the managers: the fatigue cooldown from the level, the rarity from the staff database by
 * UID, and fatigue recovery from the time manager's clock compared with LastTimeUsed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using StaffSystem;
using TimeManagement;
using CasesSystem;
using ApplangaSDK.Unity;

[Serializable]
public class RosterItem
{
    #region Public Properties

    public float FatigueCooldown
    {
        get
        {
            // The config indexes levels from zero, so level 1 reads entry 0.
            return Singleton<GlobalConfigManager>.Instance.Staff.GetFatigueCooldown(Level - 1);
        }
    }


    /// <summary>
    /// Return the rarity of this staff from the BD
    /// </summary>
    public EStaffRarity Rarity
    {
        get
        {
            return Singleton<StaffManager>.Instance.MainDataBase.DB[UID].Rarity;
        }
    }


    #endregion

    #region Public Variables

    public string UID = string.Empty;
    public int Level = 1;
    public EStaffStatus State;
    public int Duplicates;
    public DateTime LastTimeUsed;
    public string StatusInfo = "Inactive";
    public EStaffBusyLevel BusyLevel = EStaffBusyLevel.None;
    public TimedTask UpgradeTask;
    public Dictionary<GameCase.StaffCaseType, int> SolvedCases = new Dictionary<GameCase.StaffCaseType, int>();
    public DateTime? protectionEndTime = null;

    #endregion

    #region Public Methods

    public void LevelUp()
    {
        // Level is capped at the configured maximum; the upgrade task and status text are cleared,
        // and the staff becomes inactive and not busy.
        Level = Mathf.Min(Level+1, Singleton<GlobalConfigManager>.Instance.Staff.MaxStaffLevel);
        UpgradeTask = null;
        StatusInfo = string.Empty;
        State = EStaffStatus.Inactive;
        BusyLevel = EStaffBusyLevel.None;  
    }

    /// <summary>
    /// Checks Staff Fatigue (tiredness and can't work) and disable the resting state by changing it to Inactive
    /// </summary>
    public bool CheckFatigue()
    {
        DateTime currentTime = Singleton<TimeManager>.Instance.GetCurrentTime();
        var areTimeMachineInitialized = Singleton<TimeManager>.Instance.IsInitialized();

        // False while the time manager is not initialized; otherwise true once more seconds than
        // the cooldown have passed since LastTimeUsed.
        var done = areTimeMachineInitialized && (currentTime - LastTimeUsed).TotalSeconds > FatigueCooldown;

        if (State == EStaffStatus.Resting && done)
        {
            // Resting staff go back to Inactive through the player profile rather than by setting
            // State here.
            Singleton<PlayerProfile>.Instance.SetStaffState(UID, EStaffStatus.Inactive, EStaffBusyLevel.None);
        }

        return done;
    }

    public string TimeLeftToRecoverFromFatigue()
    {
        DateTime currentTime = Singleton<TimeManager>.Instance.GetCurrentTime();

        // The cooldown is truncated to whole seconds. With a 600-second cooldown and LastTimeUsed
        // 250 seconds ago, 350 seconds remain; after the cooldown has passed, the span is
        // negative.
        TimeSpan fullFatigueTimeSpan = new TimeSpan(0,0,(int)FatigueCooldown);

        return TimeManager.GetHumanFormattedTimeSpan((fullFatigueTimeSpan - (currentTime - LastTimeUsed)), true);
    }


    /// <summary>
    /// Adds amount to the running count for the case type, starting a new entry at amount.
    /// </summary>
    public void SolveCase(GameCase.StaffCaseType type, int amount = 1)
    {
        if (SolvedCases.ContainsKey(type))
        {
            SolvedCases[type] += amount;
        }
        else
        {
            SolvedCases[type] = amount;
        }
    }

    public string GetStatusLog()
    {
        // Looks up Staff_State_Text_ plus the state name, with the state name as the default text,
        // and then appends StatusInfo, as in "Resting - " followed by the info.
        string statusString = Applanga.GetString("Staff_State_Text_" + State.ToString(), State.ToString());

        statusString = string.Format("{0} - {1}", statusString, StatusInfo);

        return statusString;
    }

    public string GetLocationName()
    {
        // Reads the player's current district, not anything stored in this item.
        string locationName = Singleton<DistrictsManager>.Instance.QuickAccessDB[Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().DistrictID].Name;

        return locationName;
    }

    #endregion
}
