/*
 * Wraps the OneSignal SDK for sending, tracking and cancelling push notifications. Start
 * initializes the SDK, forwards received and opened events to the static actions, and restores the
 * requested-notification list saved in PlayerPrefs; OnApplicationQuit prunes and saves that list.
 * PostNotification builds a ScheduledNotification, checks its frequency lock, records it and posts
 * it. CancelNotification finds an entry by the id stored after posting and deletes it through the
 * REST API. GameNotifications waits on IsInitialized, and both the lock check and the pruning read
 * RequestedNotifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace PushNotifications
{
    public class PushNotificationHandler : MonoBehaviour
    {
        #region Private Variables
        /// <summary>
        /// Used for SDK initialization and in the cancel request URL.
        /// </summary>
        private const string _applicationId = "YOUR_ONESIGNAL_APP_ID";
        /// <summary>
        /// Sent as the Basic authorization value of the cancel request.
        /// </summary>
        private const string _restAPIKey = "YOUR_ONESIGNAL_REST_API_KEY";
        private const string _temporalId = "WaitingSchedule";
        /// <summary>
        /// Set at the end of Start, after the saved list is restored.
        /// </summary>
        private static bool _isInitialized;

        [SerializeField]
        private bool _displayNotificationsFocused;

        [SerializeField]
        private bool _requiresUserPrivacyConsent;

        #endregion

        #region Public Variables

        /// <summary>
        /// Subscribers get SDK events through these actions; the private handlers skip the call
        /// when an action is null.
        /// </summary>
        public static System.Action<OSNotification> OnNotificationReceived = null;
        public static System.Action<OSNotificationOpenedResult> OnNotificationOpened;
        #endregion

        #region Public Properties
        /// <summary>
        /// Null until it is restored from PlayerPrefs or created by the first PostNotification call
        /// that has a push token.
        /// </summary>
        public static List<ScheduledNotification> RequestedNotifications { get; private set; }
        public static string ApplicationId { get { return _applicationId; } }
        public static string RestAPIKey { get { return _restAPIKey; } }
        public static string TemporalId { get { return _temporalId; } }

        public static bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        #endregion

        #region Private Methods

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            // The consent setting is applied before StartInit.
            OneSignal.SetRequiresUserPrivacyConsent(_requiresUserPrivacyConsent);
            OneSignal.StartInit(_applicationId, null).
                HandleNotificationReceived(HandleNotificationReceived).HandleNotificationOpened(HandleNotificationOpened).
                EndInit();

            OneSignal.inFocusDisplayType = _displayNotificationsFocused ? OneSignal.OSInFocusDisplayOption.Notification : OneSignal.OSInFocusDisplayOption.None;

            // OnApplicationQuit saves the list under this key; when deserializing yields null,
            // RequestedNotifications stays as it was.
            string reqNotJson = PlayerPrefs.GetString("_requestedNotifications");
            var reqNot = JsonConvert.DeserializeObject<IEnumerable<ScheduledNotification>>(reqNotJson);

            if(reqNot != null)
                PushNotificationHandler.RequestedNotifications = reqNot.ToList();

            _isInitialized = true;
        }

        #region HandleMessages
        private static void HandleNotificationReceived(OSNotification notification)
        {
            if (OnNotificationReceived != null)
            {
                OnNotificationReceived(notification);
            }
        }

        private static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            if(OnNotificationOpened != null)
            {
                OnNotificationOpened(result);
            }
        }
        #endregion

        /// <summary>
        /// Drops entries that no longer matter: an entry with no frequency goes once its delivery
        /// time has passed, and an entry with a frequency goes once HoursRange hours have passed
        /// after delivery, so it keeps counting in IsLocked for the whole window. With a 24-hour
        /// range, an entry delivered at 10:00 stays until 10:00 the next day. Entries whose
        /// frequency name is not in Frequencies are kept.
        /// </summary>
        static void CleanupScheduledNotifications()
        {
            if (RequestedNotifications == null)
            {
                return;
            }

            DateTime currentTime = System.DateTime.Now.ToUniversalTime();
            RequestedNotifications.RemoveAll((item) =>
                {
                    if (string.IsNullOrEmpty(item.FrequencyName))
                    {
                        if (item.ExpectedDeliveryTime <= currentTime)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        PushFrequencyConfiguration config;

                        // This needs GameNotifications.Frequencies to be filled, which happens at
                        // the end of that class's Start wait.
                        if (Singleton<GameNotifications>.Instance.Frequencies.TryGetValue(item.FrequencyName, out config))
                        {
                            if (item.ExpectedDeliveryTime + TimeSpan.FromHours(config.HoursRange) <= currentTime)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                });
        }

        void OnApplicationQuit()
        {
            CleanupScheduledNotifications();

            // A null list is written as JSON null, which Start reads back as null.
            string requestedNotificationsJson = JsonConvert.SerializeObject(RequestedNotifications);

            PlayerPrefs.SetString("_requestedNotifications", requestedNotificationsJson);
        }

        #region Push

        /// <summary>
        /// Posts a notification through OneSignal services
        /// </summary>
        /// <param name="message"> The message of the notification we want to send</param>
        /// <param name="schedule">The time to wait before the notification shows up on the user's device</param>
        /// <param name="onNotificationSuccess">Callback when the notification is posted successfully (no confirmation of delivery to device yet)</param>
        /// <param name="onNotificationFailure">Callback when the notification posting fails</param>

        public static void PostNotification(string message, int schedule, Action<Dictionary<string,object>> onNotificationSuccess = null, Action<Dictionary<string,object>> onNotificationFailure = null, PushFrequencyConfiguration frequency = null)
        {
            // schedule is a delay in seconds; 0 sends at once, and a negative value is ignored
            // without calling either callback.
            if (schedule < 0)
            {
                return;
            }

            // Everything else runs in the SDK's ids callback; without a push token nothing is
            // recorded or sent and neither callback runs.
            OneSignal.IdsAvailable(delegate (string userId, string pushToken)
            {
                if (pushToken == null)
                {
                    return;
                }

                if (RequestedNotifications == null)
                {
                    RequestedNotifications = new List<ScheduledNotification>();
                }

                // A locked frequency drops the notification without calling either callback.
                if (frequency != null && frequency.IsLocked())
                {
                    return;
                }

                // The entry is added before posting, so it is saved with the list whatever the
                // post result; its Id stays unset until the post succeeds.
                RequestedNotifications.Add(new ScheduledNotification(userId, message, schedule,frequency != null ? frequency.Name : null));
                var notification = RequestedNotifications[RequestedNotifications.Count - 1];

                notification.Push(onPostNotificationSuccess: delegate (Dictionary<string,object> response)
                    {
                        // Pruning runs after each successful post, before the caller's callback.
                        CleanupScheduledNotifications();

                        if (onNotificationSuccess != null)
                        {
                            onNotificationSuccess(response);
                        }
                    }, onPostNotificationFailure: delegate (Dictionary<string,object> response)
                    {
                        if (onNotificationFailure != null)
                        {
                            onNotificationFailure(response);
                        }
                    });
            });
        }

        public static void CancelNotification(string id, Action<string> onCancelSuccess = null, Action<string> onCancelFailure = null)
        {
            // Returns without calling either callback when there is no list, the list is empty or
            // id is null.
            if (RequestedNotifications == null || RequestedNotifications.Count <= 0 || id == null)
            {
                return;
            }

            // Ids are set only after a successful post, so entries that never posted cannot be
            // found here.
            var index = RequestedNotifications.FindIndex(x => x.Id == id);
            if (index >= 0)
            {
                var requestedNotification = RequestedNotifications[index];
                // The DELETE request runs as a coroutine through CoroutineUtils, because this
                // static method has no MonoBehaviour instance to start it on.
                CoroutineUtils.Start(requestedNotification.Cancel(onCancelSuccess: delegate (string response)
                {
                    CleanupScheduledNotifications();

                    if (onCancelSuccess != null)
                    {
                        onCancelSuccess(response);
                    }
                }, onCancelFailure: delegate (string response)
                {
                    if (onCancelFailure != null)
                    {
                        onCancelFailure(response);
                    }
                }));
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// One requested notification; [JsonProperty] makes Json.NET save and restore its members,
        /// including private fields and private setters.
        /// </summary>
        public class ScheduledNotification
        {
            [JsonProperty]
            public string Id { get; private set; }

            [JsonProperty]
            public DateTime TimePushed { get; private set; }

            [JsonProperty]
            public DateTime ExpectedDeliveryTime { get; private set; }

            [JsonProperty]
            private int _recipients;

            [JsonProperty]
            private Dictionary<string, object> _content;

            [JsonProperty]
            private int _schedule;

            [JsonProperty]
            public string FrequencyName { get; private set; }

            [JsonProperty]
            public bool IsScheduled { get; private set; }
            
            [JsonProperty]
            public bool Cancelled { get; private set; }

            private OneSignal.OnPostNotificationSuccess onSuccess;
            private OneSignal.OnPostNotificationFailure onFailure;

            public ScheduledNotification(string userId, string message, int schedule, string frequencyName = null)
            {
                // This dictionary is the body posted to the SDK: the message under the "en"
                // language key and a single target player id.
                _content = new Dictionary<string, object>();
                _content["contents"] = new Dictionary<string, string>() { { "en", message } };
                _content["include_player_ids"] = new List<string>() { userId };
                _schedule = schedule;
                FrequencyName = frequencyName;
                Cancelled = false;
                IsScheduled = false;
            }

            public void Push(OneSignal.OnPostNotificationSuccess onPostNotificationSuccess = null, OneSignal.OnPostNotificationFailure onPostNotificationFailure = null)
            {
                // ExpectedDeliveryTime is the current UTC time plus _schedule seconds, and it is
                // set even when the delay is 0.
                ExpectedDeliveryTime = System.DateTime.Now.ToUniversalTime().AddSeconds(_schedule);

                if (_schedule > 0)
                {
                    // Only a positive delay adds send_after. At 12:00:00 UTC, a delay of 3600
                    // gives a time of 13:00:00 GMT+0000 after the date. The invariant culture
                    // keeps the digits and separators independent of the device locale.
                    _content["send_after"] = ExpectedDeliveryTime.ToString("yyyy-MM-dd HH:mm:ss 'GMT+0000'", System.Globalization.CultureInfo.InvariantCulture);
                }

                TimePushed = System.DateTime.Now.ToUniversalTime();

                // This runs before the caller's handler, so Id and recipients are stored when
                // that handler runs and it can already cancel the notification by its id.
                OneSignal.OnPostNotificationSuccess storeId = delegate (Dictionary<string,object> response)
                    {
                        Id = (string)response["id"];
                        // The value is unboxed as long before narrowing, because unboxing a boxed
                        // long straight to int throws InvalidCastException.
                        _recipients = (int)(long)response["recipients"];
                    };
                onPostNotificationSuccess = storeId + onPostNotificationSuccess;

                // The entry is marked scheduled before the post completes, so IsLocked counts it
                // from here on.
                IsScheduled = true;
                // The final delegates are also kept in onSuccess and onFailure.
                OneSignal.PostNotification(_content, onSuccess = onPostNotificationSuccess, onFailure = onPostNotificationFailure);
            }

            public IEnumerator Cancel(Action<string> onCancelSuccess = null, Action<string> onCancelFailure = null)
            {
                // Uses the Id set by the post's success handler; the app id goes in the query
                // string.
                string url = string.Format("https://onesignal.com/api/v1/notifications/{0}?app_id={1}", Id, ApplicationId);
                UnityWebRequest request = new UnityWebRequest(url,"DELETE");
                request.SetRequestHeader("Authorization", string.Format("Basic {0}", RestAPIKey));

                yield return request.SendWebRequest();

                // A network or HTTP error calls the failure callback with the id. Any other result
                // marks the entry Cancelled, which IsLocked then ignores and which is saved with
                // the list.
                if (request.isNetworkError || request.isHttpError)
                {
                    if (onCancelFailure != null)
                    {
                        onCancelFailure(Id);
                    }
                }
                else
                {
                    Cancelled = true;
                    if (onCancelSuccess != null)
                    {
                        onCancelSuccess(Id);
                    }
                }
            }
        }
    }
}
