using System.Collections.Generic;
using System.Linq;
using System;

public class AchievTier
{
    #region Variables

    public string AchievementName;

    public string GooglePlayID;

    public string AppleID;

    public string AnalyticsID;

    public float Threshold;

    #endregion Variables

    public string GetID ()
    {
        return GooglePlayID;
    }
}

/// <summary>
/// Achievements definition. For now, it only contains one tier (as there is no data str bind on server side for multiple tier achievements).
/// However, this, this class allow adding more tier in the future without messing the entire system up.
/// </summary>
public class AchievementDefinition
{
    public EAchievements AchievID;
    public List<AchievTier> Tiers;
}

/// <summary>
/// Keeps per-tier progress on a 0 to 100 scale, keyed by the tier's Google Play ID, saves it and
/// reports it to the social service.
/// </summary>
public class AchievementsManager : Singleton<AchievementsManager> {

    #region Persistence Data

    [SaveSystem.SaveData]
    private Dictionary<string, double> _achievementsProgress = new Dictionary<string, double>();

    #endregion Persistence Data

    #region Achievements Handling

    /// <summary>
    /// This add achievement progress to specific achievement. You can add progress to achievements directly 
    /// from custom analytics implementation: they will handle the dependent achievements automatically.
    /// </summary>
    public void AddProgress(EAchievements achievID, float progress = 1f)
    {
        // First throws when the config has no entry for achievID.
        var achievement = Singleton<GlobalConfigManager>.Instance.Achievements.AchievementsList.First(d => d.AchievID == achievID);
        foreach (var tier in achievement.Tiers)
        {
            tryToGrantAchiev(achievID, tier, progress);
        }
    }

    /// <summary>
    /// sync achievements from savedata to SocialManager
    /// </summary>
    public void UpdateAchievementsProgress()
    {
        AddProgress(EAchievements.Ach_Partner, 1f);
    }

    #endregion Achievements Handling

    #region Private Methods

    private void tryToGrantAchiev(EAchievements achievID, AchievTier t, float progress)
    {
        // oldProgress keeps the value before this call, so the completion event below fires only
        // on the crossing to 100.
        double newProgress = getProgress(t);
        double oldProgress = newProgress;

        switch (achievID)
        {
            case EAchievements.Ach_Rookie:
                newProgress = 100;
                break;

            case EAchievements.Ach_EagleEye:
                // Adds a share of the threshold; with a threshold of 20, a progress of 5 adds 25
                // percent.
                newProgress = newProgress + ((progress / t.Threshold) * 100); ;
                break;

            case EAchievements.Ach_Partner:
                // The threshold is used here as an index into the partner case list; an index out
                // of range or an open case leaves progress unchanged.
                var index = (int)t.Threshold;
                if (index < Singleton<AssignmentCaseManager>.Instance.PossiblePartnerCases.Count)
                {
                    var partner = Singleton<AssignmentCaseManager>.Instance.PossiblePartnerCases[index];
                    if (Singleton<CaseBoardProgressionManager>.Instance.isCaseCompleted(partner.ID))
                    {
                        newProgress = 100;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                break;

            case EAchievements.Ach_FastAndSmart:
                // Met when the given value is at or below the threshold, for example a time taken.
                if (progress <= t.Threshold)
                {
                    newProgress = 100; // Done just once
                }
                else
                {
                    return;
                }
                break;
        }

        saveProgress(t, newProgress);

        // Every saved value is reported, even if unchanged from before.
        Singleton<SocialManager>.Instance.OnAchievement(t, newProgress);
        if ((oldProgress < 100) && (newProgress >= 100))
        {
            Singleton<AnalyticsSystem.AnalyticsManager>.Instance.AchievementCompleted(t);
        }
    }

    private double getProgress (AchievTier t)
    {
        if (_achievementsProgress.ContainsKey(t.GetID()))
        {
            return _achievementsProgress[t.GetID()];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Saves the whole manager on every change.
    /// </summary>
    private void saveProgress (AchievTier t, double newProgress)
    {
        if (_achievementsProgress.ContainsKey(t.GetID()))
        {
            _achievementsProgress[t.GetID()] = newProgress;
        }
        else
        {
            _achievementsProgress.Add(t.GetID(), newProgress);
        }
        Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
    }

    #endregion Private Methods
}
