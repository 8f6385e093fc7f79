/*
 * Builds the push frequency limits and tags the device with player data. Start waits until the
 * push handler, GameSparksManager and GlobalConfigManager are ready. It then fills Frequencies
 * from the config list and starts SendUserTags, which waits for a user id before sending tags.
 * PushFrequencyConfiguration.IsLocked reads the handler's list of requested notifications to
 * decide whether another push of that frequency may be sent.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace PushNotifications
{
    public class GameNotifications : Singleton<GameNotifications>
    {
        [SerializeField]
        private PushNotificationsConfiguration _configuration = null;

        /// <summary>
        /// This stays null until Start's wait completes; the handler's cleanup reads it to find
        /// each frequency's hours window.
        /// </summary>
        public Dictionary<string, PushFrequencyConfiguration> Frequencies
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads and writes are forwarded to the serialized configuration asset by identifier.
        /// </summary>
        public PushNotificationsConfiguration.PushNotificationEntry this[PushNotificationIdentifier i]
        {
            get
            {
                return _configuration[i];
            }

            set
            {
                _configuration[i] = value;
            }
        }

        private IEnumerator Start()
        {
            while (!PushNotificationHandler.IsInitialized || (Singleton<GameSparksManager>.Instance == null || !Singleton<GameSparksManager>.Instance.IsInitialized) || (Singleton<GlobalConfigManager>.Instance == null || !Singleton<GlobalConfigManager>.Instance.IsReady))
            {
                yield return null;
            }

            // This runs only after the wait, so a scene change during the wait can still destroy
            // the object.
            DontDestroyOnLoad(gameObject);

            if (Frequencies == null)
            {
                Frequencies = new Dictionary<string, PushFrequencyConfiguration>();
            }

            foreach(var m in Singleton<GlobalConfigManager>.Instance.PushNotifications.PushNotificationsFrequencyList)
            {
                // Null entries and entries with TicksPerRange of zero or less are skipped, which
                // includes entries left at the default -1; Add throws ArgumentException on a
                // repeated Name.
                if (m == null || m.TicksPerRange <= 0)
                    continue;

                Frequencies.Add(m.Name, m);
            }

            CoroutineUtils.Start(SendUserTags());
        }

        private IEnumerator SendUserTags()
        {
            // Waits until the manager exists, is initialized and has a non-empty UserID.
            while (Singleton<GameSparksManager>.Instance == null || !Singleton<GameSparksManager>.Instance.IsInitialized || Singleton<GameSparksManager>.Instance.UserID == string.Empty || Singleton<GameSparksManager>.Instance.UserID == null)
            {
                yield return null;
            }
            //Send the records

            OneSignal.SendTag("user_id", Singleton<GameSparksManager>.Instance.UserID);
            OneSignal.SendTag("user_name", Singleton<PlayerProfile>.Instance.PlayerName);
            OneSignal.SendTag("reputation_rank", Singleton<PlayerProfile>.Instance.ReputationLevel.ToString());
            DistrictData dd = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
            // Tier and rank are sent plus one, so a stored tier of 0 is tagged as "1".
            int safetyTier = dd.SafetyTier + 1;
            int safetyRank = dd.SafetyRank + 1;
            OneSignal.SendTag("safety_tier", safetyTier.ToString());
            OneSignal.SendTag("safety_rank", safetyRank.ToString());

            string environmentTagValue = string.Empty;

            // The environment tag depends only on the PreviewBuild setting.
            if (GameSparksSettings.PreviewBuild)
            {
                environmentTagValue = "preview";
            }
            else
            {
                environmentTagValue = "production";
            }

            OneSignal.SendTag("user_environment", environmentTagValue);
        }
    }

    public class PushFrequencyConfiguration
    {
        public string Name;
        public float TicksPerRange;
        public float HoursRange;

        public PushFrequencyConfiguration()
        {
            Name = string.Empty;
            TicksPerRange = -1;
            HoursRange = -1;
        }

        public PushFrequencyConfiguration(string name, float ticksPerRange, float hoursRange)
        {
            Name = name;
            TicksPerRange = ticksPerRange;
            HoursRange = hoursRange;
        }

        //If the frequency is locked, the push shouldn't be triggered
        public bool IsLocked()
        {
            // Only entries of this frequency that were pushed and not cancelled count.
            // RequestedNotifications must not be null here, and PostNotification creates the list
            // before calling.
            var notificationsOfFrequency = from x in PushNotificationHandler.RequestedNotifications
                where x.FrequencyName == Name && (x.IsScheduled == true && x.Cancelled == false)
                select x;

            float tickCounter = 0;

            var currentTime = System.DateTime.Now.ToUniversalTime();

            // Together the two branches count every notification whose expected delivery lies
            // within HoursRange hours of now, past or future, and each adds TicksPerRange. Once
            // the total reaches 1, the frequency is locked. With TicksPerRange 0.5 and HoursRange
            // 24, a third push is refused while two lie within 24 hours of now.
            foreach(var m in notificationsOfFrequency)
            {
                if(currentTime > m.ExpectedDeliveryTime)
                {
                    if((currentTime - m.ExpectedDeliveryTime).TotalHours <= HoursRange)
                        tickCounter += TicksPerRange;
                }

                else if(currentTime <= m.ExpectedDeliveryTime)
                {
                    if((m.ExpectedDeliveryTime - currentTime).TotalHours <= HoursRange)
                        tickCounter += TicksPerRange;
                }

                if (tickCounter >= 1)
                    return true;
            }
            return false;
        }
    }
}
