/*
 * Tracks daily reward progress: a zero-based day counter, the time of the last claim, and a
 * countdown to the next claim. Server data arrives through SetDailyRewardData, which can defer the
 * expiration check and the countdown start until TimeManager reports it is initialized. Three
 * flags record these steps, and IsInitialized needs all of them. A successful claimDailyReward
 * request grants the reward, records the claim day, advances or wraps the counter and restarts the
 * countdown. When the countdown ends, the reward screen is opened if a districts handler exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplangaSDK.Unity;
using DailyRewardsSystem;
using GameSparks.Api.Requests;
using GameSparks.Core;
using SceneManagement;
using StaffSystem;
using TimeManagement;
using UnityEngine;

namespace DailyRewardsSystem
{
    public class DailyRewardsManager : Singleton<DailyRewardsManager>
    {
        /// <summary>
        /// Key under which the countdown is added to and removed from TimeManager.
        /// </summary>
        private const string TimedTaskID = "DailyRewardTimer";

        /// <summary>
        /// Zero-based index of the next day to claim in the config's DailyRewardItems; it resets to
        /// 0 after the last day or when progress expires.
        /// </summary>
        private int _daysRewarded;
        public int DaysRewarded { get { return _daysRewarded; } }

        public int Today
        {
            get
            {
                // While waiting for the timer the claimed day is one before the counter, since the
                // counter already moved past it, or wrapped back to 0 after the last day.
                return CanClaimDailyReward() ? _daysRewarded : (_daysRewarded > 0 ? _daysRewarded - 1 : Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems.Count - 1);
            }
        }

        /// <summary>
        /// Time of the last claim: UTC when parsed from server data, or the current day's date
        /// after a local claim. The countdown ends one day after it, and progress expires
        /// DaysForExpiration days after it.
        /// </summary>
        private DateTime _lastRewardClaimingDay;
        [HideInInspector]
        private DateTime _expirationTime;

        /// <summary>
        /// Null means no countdown is running, which CanClaimDailyReward reads as the next reward
        /// being available.
        /// </summary>
        private TimedTask _nextRewardTimerTask;
        public string TimeForNextReward { get { return _nextRewardTimerTask == null ? string.Empty : _nextRewardTimerTask.GetTimeLeftText(); } }

        [SerializeField, Tooltip("List with all the types of daily rewards with their respective description and icon")]
        private DailyRewardData[] _dailyRewardsData;
        /// <summary>
        /// Built in onAwake from the serialized array, keyed by each asset's Type; two assets with
        /// the same Type make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<DailyRewardItem.DailyRewardType, DailyRewardData> DailyRewardsData;

        /// <summary>
        /// Index 0: server data received; 1: countdown started or not needed; 2: expiration checked
        /// or not needed.
        /// </summary>
        private bool[] _initializationSteps;
        public bool IsInitialized { get { return _initializationSteps.All(x => x); } }
        private bool _isErrorActive = false;

        protected override void onAwake()
        {
            // All three steps start unfinished, so IsInitialized is false until each one is set.
            _initializationSteps = new bool[3];

            DailyRewardsData = new Dictionary<DailyRewardItem.DailyRewardType, DailyRewardData>();
            foreach (DailyRewardData item in _dailyRewardsData)
            {
                DailyRewardsData.Add(item.Type, item);
            }
        }

        /// <summary>
        /// A null days value keeps the current counter. A null or empty time means there is no last
        /// claim, so both timer steps are marked done without starting a countdown.
        /// </summary>
        public void SetDailyRewardData(int? days, string time)
        {
            if (days.HasValue)
            {
                _daysRewarded = days.Value;
            }

            if (!string.IsNullOrEmpty(time))
            {
                // ToUniversalTime treats a parsed value of unspecified kind as local time before
                // converting it to UTC.
                _lastRewardClaimingDay = DateTime.Parse(time).ToUniversalTime();

                // Expiration only matters once the counter is past day 0, because a reset from 0
                // changes nothing. At 0 the step is marked done directly.
                if (_daysRewarded > 0)
                {
                    if (TimeManagement.TimeManager.Instance != null && TimeManagement.TimeManager.Instance.IsInitialized())
                    {
                        CheckForExpiration();
                    }
                    else
                    {
                        // Deferred until TimeManager is ready; CheckForExpiration removes this
                        // subscription itself when it runs.
                        TimeManagement.TimeManager.OnInitialized += CheckForExpiration;
                    }
                }
                else
                {
                    _initializationSteps[2] = true;
                }

                // The countdown is started whatever the counter is, because a claim at any day
                // blocks the next one for a day.
                if (TimeManagement.TimeManager.Instance != null && TimeManagement.TimeManager.Instance.IsInitialized())
                {
                    StartNextRewardTimerTask();
                }
                else
                {
                    TimeManagement.TimeManager.OnInitialized += StartNextRewardTimerTask;
                }
            }
            else
            {
                _initializationSteps[1] = true;
                _initializationSteps[2] = true;
            }

            // Step 0 is set last, after any deferred work has been subscribed.
            _initializationSteps[0] = true;
        }

        /// <summary>
        /// Retries whatever setup has not finished. Without server data it asks GameSparksManager
        /// for user data; otherwise it runs the pending timer steps directly instead of waiting for
        /// OnInitialized.
        /// </summary>
        public void ManualInitialize()
        {
            if (!_initializationSteps[0])
            {
                GameSparksManager.Instance.GetUserData();
            }
            else
            {
                if (!_initializationSteps[1])
                    StartNextRewardTimerTask();
                if (!_initializationSteps[2])
                    CheckForExpiration();
            }
        }

        private void CheckForExpiration()
        {
            // Example: with DaysForExpiration 2 and a last claim at midnight of day N, progress is
            // lost from midnight of day N+2 on, and the counter goes back to 0.
            _expirationTime = _lastRewardClaimingDay.AddDays(Singleton<GlobalConfigManager>.Instance.DailyRewards.DaysForExpiration);
            if (LostReward())
            {
                RestartDailyRewards();
            }

            _initializationSteps[2] = true;
            // Removing the handler stops a later OnInitialized from running the check again;
            // removing a handler that was never added has no effect.
            TimeManagement.TimeManager.OnInitialized -= CheckForExpiration;
        }

        private void StartNextRewardTimerTask()
        {
            // Any earlier countdown is stopped first so only one task runs and calls back.
            if (_nextRewardTimerTask != null)
            {
                _nextRewardTimerTask.StopTask();
            }

            // The next claim opens one day after the last claim. Example: last claim at 00:00 and
            // now 15:30 gives 8h30m, so Hours 8, Minutes 30, Seconds 0.
            TimeSpan delta = _lastRewardClaimingDay.AddDays(1) - TimeManagement.TimeManager.Instance.GetCurrentTime();
            // A zero or negative delta means the reward is already due, so the finish runs at once
            // and leaves the task null, which allows a claim.
            if (delta.Ticks > 0)
            {
                _nextRewardTimerTask = new TimedTask() { Hours = delta.Hours, Minutes = delta.Minutes, Seconds = delta.Seconds };
                // The task calls FinishNextRewardTimerTask when it completes, and it is also
                // registered with TimeManager under TimedTaskID.
                StartCoroutine(_nextRewardTimerTask.StartTask(FinishNextRewardTimerTask));
                TimeManagement.TimeManager.Instance.AddTask(TimedTaskID, _nextRewardTimerTask);
            }
            else
            {
                FinishNextRewardTimerTask();
            }

            _initializationSteps[1] = true;
            TimeManagement.TimeManager.OnInitialized -= StartNextRewardTimerTask;
        }

        private void FinishNextRewardTimerTask()
        {
            // Clearing the reference is what makes CanClaimDailyReward true again.
            TimeManagement.TimeManager.Instance.RemoveTask(TimedTaskID);
            _nextRewardTimerTask = null;

            // The screen is only offered when a districts handler exists, and
            // OpenDailyRewardScreen still checks CanOpenDailyRewardScreen.
            if (DistrictsHandler.Instance != null)
            {
                OpenDailyRewardScreen();
            }
        }

        public void RestartDailyRewards()
        {
            // Only the counter is reset; the last claim time and any running countdown stay as
            // they are.
            _daysRewarded = 0;
        }

        public void ClaimDailyReward(Action onSuccess, Action onError)
        {
            // The request sends the current counter as "day", and the callback reads _daysRewarded
            // again when the response arrives.
            new LogEventRequest().SetEventKey("claimDailyReward").SetEventAttribute("day", _daysRewarded).Send((response) =>
            {
                if (!response.HasErrors)
                {
                    Singleton<AnalyticsSystem.AnalyticsManager>.Instance.DailyRewardClaimEvent(_daysRewarded);

                    // The reward is granted before the counter moves, so it matches the day that
                    // was sent.
                    GiveReward(_daysRewarded);

                    // The date part is midnight of the current day, so the next countdown runs to
                    // the following midnight. Example: a claim at 18:00 stores 00:00, and the
                    // countdown shows 6h.
                    _lastRewardClaimingDay = TimeManagement.TimeManager.Instance.GetCurrentTime().Date;
                    // With 7 configured items, days 0 to 5 advance the counter and day 6 wraps it
                    // to 0; both paths restart the countdown.
                    if (_daysRewarded < Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems.Count - 1)
                    {
                        _daysRewarded++;
                        StartNextRewardTimerTask();
                    }
                    else
                    {
                        RestartDailyRewards();
                        StartNextRewardTimerTask();
                    }

                    if (onSuccess != null)
                    {
                        onSuccess.Invoke();
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        // The flag is set only when an error callback is given; it blocks claiming
                        // until the screen is opened again.
                        _isErrorActive = true;
                        onError.Invoke();
                    }
                }
            });
        }

        private void GiveReward(int dayOfReward)
        {
            // The day index reads the config list, so it must be below that list's count.
            DailyRewardItem dailyReward = Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems[dayOfReward];

            switch (dailyReward.rewardType)
            {
                case DailyRewardItem.DailyRewardType.eSoftCurrency:
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, dailyReward.Amount, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.AnalyticsIDs.GachaCashSources[GameSparksManager.s_dailyReward], AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                    break;
                case DailyRewardItem.DailyRewardType.eHardCurrency:
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency, dailyReward.Amount, false, AnalyticsSystem.AnalyticsIDs.GachaGoldSources[GameSparksManager.s_dailyReward], AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                    break;
                case DailyRewardItem.DailyRewardType.eEnergyRefill:
                    Singleton<PlayerProfile>.Instance.ModifyEnergy(dailyReward.Amount, true, "Daily Reward");
                    break;
                case DailyRewardItem.DailyRewardType.eGachaBox:
                    // The gacha is granted through GameSparksManager. On success the gacha screen
                    // is added. On failure a popup is shown whose close removes the last queued
                    // item and calls GiveReward again for the same day, so a failed grant is
                    // retried each time the popup is closed.
                    GameSparksManager.GrantGacha(dailyReward.RewardID, dailyReward.Amount,
                    delegate
                    {
                        GachaWindowSceneModel model = new GachaWindowSceneModel()
                        {
                            sceneIndex = SceneIndexEnum.GachaScreen
                        };
                        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, model, false, false, true);
                    },
                    delegate
                    {
                        GenericConfirmationPopupModel model = new GenericConfirmationPopupModel
                        {
                            msgKey = Applanga.GetString(Constants.KEY_E_GachaOpening, Constants.KEY_E_GachaOpening),
                            sceneIndex = SceneIndexEnum.GenericConfirmationPopUp,
                            onClose = delegate
                            {
                                Singleton<GameSparksManager>.Instance.RemoveLastQueuedItem();
                                GiveReward(dayOfReward);
                            },
                            closeButtonKey = Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry)
                        };
                        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, model, false, false, true);
                    });
                    break;
                case DailyRewardItem.DailyRewardType.eIndividualStaff:
                    // Staff rewards add the RewardID entry to the roster with the configured
                    // amount.
                    Singleton<PlayerProfile>.Instance.AddStaffToRoster(dailyReward.RewardID, dailyReward.Amount, true);
                    break;
            }
        }

        public bool CanClaimDailyReward()
        {
            // A claim needs both a finished countdown and no claim error since the screen was last
            // opened.
            return _nextRewardTimerTask == null && !_isErrorActive;
        }

        public bool LostReward()
        {
            // Reaching the expiration time exactly already counts as lost. Until
            // CheckForExpiration sets it, _expirationTime holds DateTime.MinValue, so any later
            // current time counts as lost.
            return TimeManagement.TimeManager.Instance.GetCurrentTime() >= _expirationTime;
        }

        public bool CanOpenDailyRewardScreen()
        {
            // Blocked while any additive scene shows, before the first partner step, or until all
            // three init steps are done. Asking to open the screen clears a claim error, so the
            // player can claim again.
            _isErrorActive = false;
            return !SceneTransitionManager.Instance.IsAnyAdditiveSceneActive() && Singleton<FTUEManager>.Instance.FtueStep >= Constants.FTUE_FirstEntryToPartner && IsInitialized;
        }

        /// <summary>
        /// Returns true only when the daily reward scene was added through SceneTransitionManager.
        /// </summary>
        public bool OpenDailyRewardScreen()
        {
            if (CanOpenDailyRewardScreen())
            {
                SceneModel model = new BaseWindowSceneModel()
                {
                    sceneIndex = SceneIndexEnum.DailyRewardScreen,
                };
                SceneTransitionManager.Instance.AddScene(model.sceneIndex, model, false, false, true);
                return true;
            }

            return false;
        }

        public void SkipToNextDay()
        {

        }

        public void ForceRestartDailyRewards()
        {

        }
    }
}
