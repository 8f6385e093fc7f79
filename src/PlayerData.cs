/*
 * Tracks current energy and the time it was last changed, reading max energy and the per-point
 * recovery time from global config on each access. Cycle counts and time left are measured from
 * LastTimeUsed against TimeManager's current time.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerData
{
    public int CurrentEnergy;

    public DateTime LastTimeUsed;

    private string _energyFullPushNotificationId = string.Empty;

    public int MaxEnergy
    {
        get { return GlobalConfigManager.Instance.Player.MaxEnergy; }
    }

    public float TimeToRecoverEnergy
    {
        get { return GlobalConfigManager.Instance.Player.TimeToRecoverEnergy; }
    }

    public string EnergyFullPushNotificationId
    {
        get { return _energyFullPushNotificationId; }
        set { _energyFullPushNotificationId = value; }
    }

    public int TimeUntilEnergyIsFully()
    {
        // Seconds until full: with recovery 300, max 20 and current 17, 300 * 3 = 900; it is
        // negative when energy is above max.
        int result = Mathf.FloorToInt(TimeToRecoverEnergy * (MaxEnergy - CurrentEnergy));

        return result; 
    }

    public void ModifyEnergy(int amount)
    {
        LastTimeUsed = TimeManagement.TimeManager.Instance.GetCurrentTime(); ;
        // Floors at 0 but has no upper cap. Every change, gain or spend, restarts the recovery
        // clock.
        CurrentEnergy = Math.Max(0, CurrentEnergy + amount);
    }

    public int CiclesPassed()
    {
        // Whole recovery cycles since LastTimeUsed: 750 seconds elapsed at 300 per cycle gives
        // 2.5, floored to 2.
        return Mathf.FloorToInt(( float) ( ( TimeManagement.TimeManager.Instance.GetCurrentTime() - LastTimeUsed ).TotalSeconds / TimeToRecoverEnergy ));
    }

    public TimeSpan TimeLeftForOneCicle()
    {
        // This goes negative once a full cycle has elapsed since LastTimeUsed.
        return TimeSpan.FromSeconds(TimeToRecoverEnergy) - ( TimeManagement.TimeManager.Instance.GetCurrentTime() - LastTimeUsed );
    }
}
