/*
 * Decides when to show the rate-us popup. TryToShowRateUsPopup returns early while a time offer is
 * active or when validateRateUsConditions fails. Otherwise it records the source and time, saves
 * them with a partial save, then adds the RateUs scene. The shown list and timestamp are save
 * data, so the limits carry across sessions.
 */
using System;
using SaveSystem;
using SceneManagement;
using TimeManagement;
using UnityEngine;

namespace RateUsSystem
{
  public class RateUsManager : Singleton<RateUsManager>
  {
    [SaveData]
    private System.Collections.Generic.List<ERateUsSources> _shownPopups =
      new System.Collections.Generic.List<ERateUsSources>();
    
    [SaveData]
    private DateTime _lastShownTimestamp = DateTime.MinValue;
    /// <summary>
    /// Not saved; MinValue marks it as not yet read, and the first call turns RateUsPopupDelay into
    /// a span of whole days.
    /// </summary>
    private TimeSpan _minTimeSpan = TimeSpan.MinValue;

    public void TryToShowRateUsPopup(ERateUsSources source)
    {
      if (_minTimeSpan == TimeSpan.MinValue)
      {
        _minTimeSpan = new TimeSpan(GlobalConfigManager.Instance.Player.RateUsPopupDelay,0,0,0);
      }

      if (TimeOfferManager.Instance.isActive)
      {
        return;
      }

      if (!validateRateUsConditions(source))
        return;

      _shownPopups.Add(source);
      _lastShownTimestamp = TimeManager.Instance.GetCurrentTime();
      SaveDataManager.Instance.PartialSave(this);
      
      SceneModel sceneConfig = new SceneModel
      {
        sceneIndex = SceneIndexEnum.RateUs
      };

      SceneTransitionManager.Instance.AddScene(sceneConfig.sceneIndex, sceneConfig, false, false, true);


    }

    /// <summary>
    /// Lets the source show again, still subject to the delay.
    /// </summary>
    public void ResetSource(ERateUsSources source)
    {
      _shownPopups.Remove(source);
      SaveDataManager.Instance.PartialSave(this);
    }

    /// <summary>
    /// Passes only when the delay since the last popup has elapsed and the source is new. ePartner
    /// also needs CurrentPartnerCaseIndex above 0 and eConsulting an index at or past
    /// PossiblePartnerCases.Count; any other source fails. With a 3-day delay and the last popup 2
    /// days ago, the result is false.
    /// </summary>
    private bool validateRateUsConditions(ERateUsSources source)
    {
      if ((TimeManager.Instance.GetCurrentTime() - _lastShownTimestamp) < _minTimeSpan)
        return false;

      if (_shownPopups.Contains(source))
        return false;

      if (source == ERateUsSources.ePartner &&
          AssignmentCaseManager.Instance.CurrentPartnerCaseIndex > 0)
        return true;

      if (source == ERateUsSources.eConsulting &&
          AssignmentCaseManager.Instance.CurrentPartnerCaseIndex >= AssignmentCaseManager.Instance.PossiblePartnerCases.Count)
        return true;

      return false;
    }

  }
}
