/*
 * Builds named analytics events with attributes and metrics, logs each to the debug console and
 * records it through an AWS Mobile Analytics manager; the new-user and in-app purchase events also
 * go to Fabric Answers. Initialize must run before any event method, because it creates the
 * manager that SendEvent calls directly. Every public event method follows the same path: create
 * the event, add its attributes and metrics, PrintAnalyticsEvent, then SendEvent. A few events are
 * limited to one send per instance through an in-memory list of names. The FTUE funnel keeps its
 * last step and time in saved fields, so its timing carries across sessions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Fabric.Answers;
using SaveSystem;

namespace AnalyticsSystem
{
    public class AnalyticsManager : Singleton<AnalyticsManager>
    {
        // Inspector properties
        [SerializeField]
		private bool _logAnalytics;
		/// <summary>
		/// The flag only gates the session pause and resume log lines in OnApplicationFocus;
		/// PrintAnalyticsEvent logs every event whatever its value.
		/// </summary>
		public bool LogAnalytics
        {
            get { return _logAnalytics; }
        }

        // AWS Analytics Properties
        private MobileAnalyticsManager _analyticsManager;

        // Events flags needed so to call a specific event only the first time is called
        private List<string> _uniqueEventsCalled = new List<string>();
        
        // Flag for setting the new user defined global parameters -- the ones sent with each new event. Must be set every time the User data changes
        public bool GlobalParameterModified { get; set; }

        // Data needed to calculate the FTUE Funnel event
        [SaveData]
        private int _lastFtueStep;
        /// <summary>
        /// Wall-clock time from TimeManager when the last funnel step was sent. Together with
        /// _lastFtueStep it is written by PartialSave in FTUEFunnelEvent, so the next step's
        /// elapsed time can be measured even after the app restarts.
        /// </summary>
        [SaveData]
        private DateTime _lastFtueTime;

        // Methods

        public void Initialize()
        {
            // Attaches the AWS SDK's Unity support to this GameObject; this has to happen before
            // the Mobile Analytics manager below is created.
            UnityInitializer.AttachToGameObject(gameObject);

            // Routes the SDK's HTTP traffic through Unity's UnityWebRequest.
            AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

            // MaxDBSize is 9 * 1024 * 1024 = 9,437,184 bytes of local event storage, and
            // MaxRequestSize is 400 * 1024 = 409,600 bytes per upload.
            var config = new MobileAnalyticsManagerConfig
            {
                AllowUseDataNetwork = true,
                DBWarningThreshold =  (float)0.9,
                MaxDBSize = 9*1024*1024, //9 MB
                MaxRequestSize = 400*1024, // 400 KB
                SessionTimeout = 1
            };
            // GetOrCreateInstance hands back the existing manager for this app ID if there is one,
            // so calling Initialize again does not create a second manager. Credentials come from
            // a Cognito identity pool, and both the pool and the service use the US East 1 region.
            _analyticsManager = MobileAnalyticsManager.GetOrCreateInstance("YOUR_MOBILE_ANALYTICS_APP_ID",
                new CognitoAWSCredentials("YOUR_COGNITO_IDENTITY_POOL_ID",
                    RegionEndpoint.USEast1), RegionEndpoint.USEast1, config);

            // The flag is raised on every Initialize call, so the global parameters count as
            // changed right after setup.
            GlobalParameterModified = true;
        }
        
        #region Analytics Events CDE

        // Game Lifecycle Events

        private void OnApplicationFocus(bool focus)
        {
            // Unity can deliver focus changes before Initialize has run, so a missing manager
            // means there is nothing to pause, resume or record.
            if (_analyticsManager == null)
                return;

            // A "glo_params" event with no attributes is sent on every focus change, whether
            // gained or lost, once the GameSparks manager reports it is initialized. It is sent
            // before the session is paused or resumed.
            if (Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.IsInitialized)
            {
                AnalyticsEvent ge = new AnalyticsEvent("glo_params");
                SendEvent(ge);
            }

            if (focus)
            {
                _analyticsManager.ResumeSession();

                if (_logAnalytics)
                    DebugExtended.Log("[Analytics] Resuming AWS session.");
            }
            else
            {
                _analyticsManager.PauseSession();

                if (_logAnalytics)
                    DebugExtended.Log("[Analytics] Pausing AWS session.");
            }
        }

        public void GamePermissionsGranted()
        {
            string analyticsName = "gen_permissions_granted";

            // The name is kept in _uniqueEventsCalled only after a successful send, so a second
            // call in the same instance returns here. The list is not saved, so a fresh instance
            // sends the event again.
            if (_uniqueEventsCalled.Contains(analyticsName))
                return;

            AnalyticsInitializationEvent ge = new AnalyticsInitializationEvent(analyticsName);
            // Time.time is the scaled time in seconds since the game started, so the metric gives
            // how long it took to reach this point.
            ge.AddAttribute("at_28_device_id", SystemInfo.deviceUniqueIdentifier);
            ge.AddMetric("me_28_time_elap", Time.time);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
            _uniqueEventsCalled.Add(analyticsName);
        }

        public void MainScreenLoadedEvent()
        {
            string analyticsName = "gen_main_screen_loaded";

            if (_uniqueEventsCalled.Contains(analyticsName))
                return;

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);

            // The network type ID is derived from Application.internetReachability at the moment
            // the main screen loads.
            string netID = AnalyticsIDs.GetNetworkID(Application.internetReachability);
            ge.AddAttribute("at_2_net_type", netID);
            ge.AddMetric("me_2_time_elap", Time.time);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
            _uniqueEventsCalled.Add(analyticsName);
        }

        public void NewUniqueUserEvent()
        {
            string analyticsName = "gen_nuu";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            // There is no null check here, so the GameSparks manager instance must exist when this
            // is called. This event has no once-only guard either.
            ge.AddAttribute("at_1_uid", Singleton<GameSparksManager>.Instance.UserID);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);

            // The same event also goes to Fabric Answers, once as a sign-up and once as a custom
            // event built from the AWS event's attributes.
            SendSignUpEventToFabricAnswers();
            SendEventToFabricAnswers(analyticsName, ge);
        }

        // Gameplay Events

        public void ReputationRankUpEvent(int newRank)
        {
            string analyticsName = "gam_reputation_rank_reached";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddMetric("me_4_new_rank", newRank);

            PrintAnalyticsEvent(analyticsName, ge);

            SendEvent(ge);
        }

        public void SafetyRankUpEvent(DistrictData dd)
        {
            string analyticsName = "gam_safety_rank_updated";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_11_district_id", AnalyticsIDs.GetDistrictID(dd.DistrictID));
            ge.AddMetric("me_11_safety_tier", dd.SafetyTier);
            ge.AddMetric("me_11_safety_rank", dd.SafetyRank);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void SafetyPointsEarntEvent(ESafetyPointsSources source, int amount)
        {
            string analyticsName = "gam_safety_point_earned";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_18_source_id", AnalyticsIDs.GetSafetySourceID(source));
            ge.AddMetric("me_18_safety_points", amount);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void TaskCompletedEvent(ETaskType type, float time)
        {
            string analyticsName = "gam_task_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_10_task_type_id", AnalyticsIDs.GetTaskID(type));
            ge.AddMetric("me_10_time_elap", time);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void PartnerCaseCompletedEvent(string caseCode)
        {
            string analyticsName = "gam_partner_case_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);

            // If GetPartnerCaseID throws for a case code, the event is dropped without logging.
            // The archive methods below make the same call without a catch, so there the exception
            // reaches the caller.
            try
            {
                ge.AddAttribute("at_6_case_id", AnalyticsIDs.GetPartnerCaseID(caseCode));
            }
            catch (Exception)
            {
                return;
            }

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void AssignmentCompletedEvent(string id)
        {
            string analyticsName = "gam_assisted_case_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_7_case_id", id);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void ConsultantCaseCompletedEvent(string id)
        {
            string analyticsName = "gam_consulting_case_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_8_case_id", id);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void SectorProtectionEvent(int districtIndex, int sectorIndex, RosterItem staff)
        {
            string analyticsName = "gam_sector_protected";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_16_district_id", AnalyticsIDs.GetDistrictID(districtIndex));
            ge.AddAttribute("at_16_sector_id", AnalyticsIDs.GetSectorID(districtIndex, sectorIndex));
            ge.AddAttribute("at_16_staff_id", staff.UID);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void SectorProtectionCashCapEvent(int districtIndex, int sectorIndex)
        {
            string analyticsName = "gam_sector_cash_cap_reached";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_17_district_id", AnalyticsIDs.GetDistrictID(districtIndex));
            ge.AddAttribute("at_17_sector_id", AnalyticsIDs.GetSectorID(districtIndex, sectorIndex));

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void StaffUpgradedEvent(RosterItem staff)
        {
            string analyticsName = "gam_staff_upgraded";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_14_staff_id", staff.UID);
            ge.AddMetric("me_14_new_level", staff.Level);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void FacilityUpgradedEvent(string districtID, int newLevel)
        {
            string analyticsName = "gam_facility_upgraded";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_15_facility_id", AnalyticsIDs.GetPoliceStationID(districtID));
            ge.AddMetric("me_15_new_level", newLevel);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void MissionCompletedEvent(string typeId)
        {
            string analyticsName = "gam_mission_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_9_mis_id", typeId);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void PlayerNameSelectedEvent(string playerName, int gender, int age)
        {
            string analyticsName = "gam_player_id_joined";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);

            // The ints are cast straight to the enums. ToString gives the member name, or the
            // number as text when no member has that value, so gender 99 with no matching member
            // is sent as "99".
            EGenderTypes e_gender = (EGenderTypes)gender;
            EAgeTypes e_age = (EAgeTypes)age;

            ge.AddAttribute("at_21_name", playerName);
            ge.AddAttribute("at_21_gender_id", e_gender.ToString());
            ge.AddAttribute("at_21_age_id", e_age.ToString());

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void SkipNarrative(string narrativeID)
        {
            string analyticsName = "gam_narrative_skipped";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_27_narrative_id", narrativeID);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void CensorshipSelected(ECensorshipLevel level)
        {
            string analyticsName = "gam_censorship_selected";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);

            ge.AddAttribute("at_22_level_id", AnalyticsIDs.GetCensorshipLevelID(level));

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        // Archive Events

        public void RCGHiddenObjectCompleted(string rcgHOId)
        {
            string analyticsName = "gam_rcg_completed";

            AnalyticsEvent ev = new AnalyticsEvent(analyticsName);

            ev.AddAttribute("at_29_rcg_id", AnalyticsIDs.GetRCGHiddenObjectArchiveID(rcgHOId));

            PrintAnalyticsEvent(analyticsName, ev);
            SendEvent(ev);
        }

        public void ArchiveLevelPlayed(string caseCode)
        {
            string analyticsName = "gam_pcase_archive_played";

            AnalyticsEvent archivePlayed = new AnalyticsEvent(analyticsName);

            archivePlayed.AddAttribute("at_23_archive_id", AnalyticsIDs.GetPartnerCaseID(caseCode));

            PrintAnalyticsEvent(analyticsName, archivePlayed);
            SendEvent(archivePlayed);
        }

        public void ArchiveLevelFromRCGPlayed(string rcgHOId)
        {
            string analyticsName = "gam_rcg_archive_played";

            AnalyticsEvent archivePlayed = new AnalyticsEvent(analyticsName);

            archivePlayed.AddAttribute("at_30_rcg_archive_id", AnalyticsIDs.GetRCGHiddenObjectArchiveID(rcgHOId));

            PrintAnalyticsEvent(analyticsName, archivePlayed);
            SendEvent(archivePlayed);
        }

        public void ArchiveLevelCompleted(string caseCode)
        {
            string analyticsName = "gam_pcase_archive_completed";

            AnalyticsEvent archiveCompleted = new AnalyticsEvent(analyticsName);

            archiveCompleted.AddAttribute("at_24_archive_id", AnalyticsIDs.GetPartnerCaseID(caseCode));

            PrintAnalyticsEvent(analyticsName, archiveCompleted);
            SendEvent(archiveCompleted);
        }

        public void ArchiveLevelFromRCGCompleted(string rcgHOId)
        {
            string analyticsName = "gam_rcg_archive_completed";

            AnalyticsEvent archiveCompleted = new AnalyticsEvent(analyticsName);

            archiveCompleted.AddAttribute("at_31_rcg_archive_id", AnalyticsIDs.GetRCGHiddenObjectArchiveID(rcgHOId));

            PrintAnalyticsEvent(analyticsName, archiveCompleted);
            SendEvent(archiveCompleted);
        }

        public void ArchiveLevelReplayed(string caseCode)
        {
            string analyticsName = "gam_pcase_archive_replayed";

            AnalyticsEvent archiveReplayed = new AnalyticsEvent(analyticsName);

            archiveReplayed.AddAttribute("at_25_archive_id", AnalyticsIDs.GetPartnerCaseID(caseCode));

            PrintAnalyticsEvent(analyticsName, archiveReplayed);
            SendEvent(archiveReplayed);
        }
        
        public void ArchiveLevelFromRCGReplayed(string rcgHOId)
        {
            string analyticsName = "gam_rcg_archive_replayed";

            AnalyticsEvent archiveReplayed = new AnalyticsEvent(analyticsName);

            archiveReplayed.AddAttribute("at_32_rcg_archive_id", AnalyticsIDs.GetRCGHiddenObjectArchiveID(rcgHOId));

            PrintAnalyticsEvent(analyticsName, archiveReplayed);
            SendEvent(archiveReplayed);
        }

        public void AchievementCompleted(AchievTier tier)
        {
            string analyticsName = "gam_achievement_completed";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);

            ge.AddAttribute("at_26_achievement_id", tier.AnalyticsID);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        // Economy Events

		public void GoldEarntEvent(EGoldSources source, int amount)
        {
            // eNone means there is no source to report, so nothing is sent. The same guard appears
            // in the cash and product events below.
            if (source == EGoldSources.eNone)
                return;

            string analyticsName = "eco_gold_earned";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_19_source_id", AnalyticsIDs.GetGoldSourceID(source));
            ge.AddMetric("me_19_gold", amount);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

		public void CashEarntEvent(ECashSources source, int amount)
        {
            if (source == ECashSources.eNone)
                return;

            string analyticsName = "eco_cash_earned";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_20_source_id", AnalyticsIDs.GetCashSourceID(source));
            ge.AddMetric("me_20_cash", amount);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }
		
		public void GoldProductPurchasedEvent(EGoldProductPurchasable product, int price)
        {
			if (product == EGoldProductPurchasable.eNone)
                return;

            string analyticsName = "eco_gold_product_purchased";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            string productID = AnalyticsIDs.GetGoldProductID(product);
            ge.AddAttribute("at_12_product_id", productID);
            // The absolute value is reported, so a price passed as a negative deduction of -50 is
            // recorded as 50.
            ge.AddMetric("me_12_price", Mathf.Abs(price));

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void CashProductPurchasedEvent(ECashProductPurchasable product, int price)
        {
            if (product == ECashProductPurchasable.eNone)
                return;

            string analyticsName = "eco_cash_product_purchased";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            string productID = AnalyticsIDs.GetCashProductID(product);
            ge.AddAttribute("at_13_product_id", productID);
            ge.AddMetric("me_13_price", Mathf.Abs(price));

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void IAPPurchasedEvent(string pId)
        {
            string analyticsName = "eco_iap_purchased";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            string pName = AnalyticsIDs.GetIAPTransactionID(pId);
            // The same product ID serves two purposes: it maps to the reported IAP name and it is
            // the key into the configured price table.
            double price = Singleton<GlobalConfigManager>.Instance.Store.IAPPricesTable[pId];
            ge.AddAttribute("at_3_iap_id", pName);
            ge.AddMetric("me_3_price", price);

            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);

            // The price reaches Fabric Answers as a decimal in the fixed currency code, with the
            // mapped IAP name as its product ID.
            SendPurchaseEventToFabricAnswers(pName, price);
        }

        public void DailyRewardClaimEvent(int day)
        {
            string analyticsName = "eco_daily_login_reward_collected";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            // The day arrives zero-based and is reported one-based, so day 0 is sent as "1".
            ge.AddAttribute("at_33_day_number", (day + 1).ToString());
 
            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);
        }

        public void NewLeaderboardScore(string code, int rank)
        {
            string analyticsName = "gam_archive_leaderboard_new_pos";

            AnalyticsEvent ev = new AnalyticsEvent(analyticsName);

            // The archive manager decides which ID mapping applies; the same code goes through
            // either the partner-case table or the RCG hidden-object table.
            if (Singleton<ArchiveSystem.ArchiveManager>.Instance.ReportAsPartnerCase())
            {
                ev.AddAttribute("at_34_archive_id", AnalyticsIDs.GetPartnerCaseID(code));
            }
            else
            {
                ev.AddAttribute("at_34_archive_id", AnalyticsIDs.GetRCGHiddenObjectArchiveID(code));
            }

            ev.AddAttribute("at_34_new_pos", rank.ToString());

            PrintAnalyticsEvent(analyticsName, ev);
            SendEvent(ev);
        }

		// Funnel Events

        public void FTUEFunnelEvent(EFTUEFunnelStep step)
        {
            // It does not make sense to send the event after claiming the Card Archive Level's rewards, since the database path is not similar to the actual tutorial we show to users intentionally.
            if (Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_EndForcedStep)
                return;

            // Steps compare by their enum number. Any step at or below the last sent one is
            // dropped, so repeats and backward steps are never reported. While the stored step is
            // below 100, which includes the new-user value 0, only eStep1 gets through the next
            // check.
            if ((int)step <= _lastFtueStep)
                return;

            // If game is starting on step 0, means intro cinematic is skipped because MG FTUE is being played, we shouldn't take earlier steps
            if (_lastFtueStep < 100 && step != EFTUEFunnelStep.eStep1)
                return;

            DateTime now = Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime();

            double time;
            // For the first step of a new user, the time is Time.unscaledTime, the seconds since
            // the app started. After that, it is the wall-clock gap since the previous step: a
            // step saved at 10:00:00 and the next at 10:02:30 gives 150 seconds, even across
            // sessions.
            if (_lastFtueStep == 0)
            {
                // Game has just started from new user
                time = Time.unscaledTime;
            }
            else
            {
                // Game has restarted for new session
                time = (now - _lastFtueTime).TotalSeconds;
            }

            string analyticsName = "gam_ftue_funnel";

            AnalyticsEvent ge = new AnalyticsEvent(analyticsName);
            ge.AddAttribute("at_5_step_id", AnalyticsIDs.GetFTUEStepID(step));
            ge.AddMetric("me_5_time_elap", time);
            
            PrintAnalyticsEvent(analyticsName, ge);
            SendEvent(ge);

            // The step and time are updated only after a successful send, and PartialSave persists
            // them at once, so a crash does not resend the step.
            _lastFtueStep = (int)step;
            _lastFtueTime = now;
            Singleton<SaveDataManager>.Instance.PartialSave(this);
        }

        #endregion

        // Analytics Sending

        private void PrintAnalyticsEvent(string name, AnalyticsEvent e)
        {
            // Logging is not gated by _logAnalytics; every event passed here is printed with its
            // debug dump.
            DebugExtended.Log(string.Format("<color=#F2C291>[Analytics] Sending {0}...{1}{2}</color>", name, Environment.NewLine, e.PrintEventDebug()));
        }

        private void PrintAnalyticsEvent(string name, AnalyticsInitializationEvent e)
        {
            DebugExtended.Log(string.Format("<color=#F2C291>[Analytics] Sending {0}...{1}{2}</color>", name, Environment.NewLine, e.PrintEventDebug()));
        }

        private void PrintAnalyticsEvent(string name, IDictionary<string, string> attributes, IDictionary<string, double> metrics)
        {
            // Builds a temporary AnalyticsEvent from the two dictionaries only to reuse its debug
            // print. Nothing is recorded.
            DebugExtended.Log(string.Format("<color=#F2C291>[Analytics] Sending {0}...{1}{2}</color>", name, Environment.NewLine, new AnalyticsEvent(name, attributes, metrics).PrintEventDebug()));
        }

        /// <summary>
        /// There is no null check: if Initialize has not run, _analyticsManager is null and this
        /// throws.
        /// </summary>
        private void SendEvent(CustomEvent customEvent)
        {
            _analyticsManager.RecordEvent(customEvent);
        }

        #region FABRIC ANSWERS ANALYTICS

        private void SendEventToFabricAnswers(string eventName, AnalyticsEvent eventData)
        {
            // Only the event's attributes are forwarded, through GetCustomAttributes.
            Answers.LogCustom(eventName, eventData.GetCustomAttributes());
        }

        private void SendSignUpEventToFabricAnswers()
        {
            Answers.LogSignUp(null, true, null);
        }

        /// <summary>
        /// Every Fabric purchase is reported in this single currency, whatever store price table
        /// the amount came from.
        /// </summary>
        private const string c_iapCurrencyCode = "USD"; 
        private void SendPurchaseEventToFabricAnswers(string productId, double itemPrice)
        {
            // Fabric's purchase API takes a decimal, so the double price is converted here.
            decimal convertedPrice = (decimal)itemPrice;
            Answers.LogPurchase(convertedPrice, c_iapCurrencyCode, true, null, null, productId, null);
        }

        #endregion
    }
}
