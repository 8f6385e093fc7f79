// Stand-in for the OneSignal push SDK: init, tags, ids, posting and the REST cancel are written to the log; no notification arrives unless a test opens one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);

    public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

    /// <summary>The local player's id and push token that IdsAvailable reports.</summary>
    const string LocalPlayerId = "local-onesignal-player";
    const string LocalPushToken = "local-push-token";

    /// <summary>The REST API's notifications, which a DELETE cancels.</summary>
    const string NotificationsApi = "https://onesignal.com/api/v1/notifications/";

    static OSInFocusDisplayOption s_inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    static readonly HashSet<string> s_postedIds = new HashSet<string>();
    static NotificationOpened s_notificationOpened;

    /// <summary>The REST API answers a DELETE of a notification posted in this run (200) and nothing else (404).</summary>
    static OneSignal()
    {
        UnityWebRequest.StandInServices[NotificationsApi] = request =>
        {
            string id = request.url.Substring(NotificationsApi.Length).Split('?')[0];
            bool known = request.method == "DELETE" && s_postedIds.Remove(id);
            Debug.Log("[OneSignal stand-in] REST " + request.method + " notification " + id + (known ? ": cancelled" : ": not found"));
            return known ? 200 : 404;
        };
    }

    /// <summary>Test hook: the player opens a notification; it goes to the handler given at init.</summary>
    public static void OpenNotificationForTest(OSNotificationOpenedResult result)
    {
        Debug.Log("[OneSignal stand-in] notification opened: " + result.notification.payload.body);
        if (s_notificationOpened != null)
        {
            s_notificationOpened(result);
        }
    }

    public static OSInFocusDisplayOption inFocusDisplayType
    {
        get { return s_inFocusDisplayType; }
        set
        {
            s_inFocusDisplayType = value;
            Debug.Log("[OneSignal stand-in] inFocusDisplayType = " + value);
        }
    }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        Debug.Log("[OneSignal stand-in] StartInit app=" + appID + " googleProject=" + googleProjectNumber);
        return new UnityBuilder(appID);
    }

    public static void SetRequiresUserPrivacyConsent(bool required)
    {
        Debug.Log("[OneSignal stand-in] SetRequiresUserPrivacyConsent " + required);
    }

    public static void SendTag(string tagName, string tagValue)
    {
        Debug.Log("[OneSignal stand-in] SendTag " + tagName + "=" + tagValue);
    }

    /// <summary>Calls back at once with the local player's id and push token.</summary>
    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
        Debug.Log("[OneSignal stand-in] IdsAvailable player=" + LocalPlayerId + " pushToken=" + LocalPushToken);
        if (inIdsAvailableDelegate != null)
        {
            inIdsAvailableDelegate(LocalPlayerId, LocalPushToken);
        }
    }

    /// <summary>Answers success at once with a new notification id and one recipient.</summary>
    public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess inOnPostNotificationSuccess,
        OnPostNotificationFailure inOnPostNotificationFailure)
    {
        string id = Guid.NewGuid().ToString();
        s_postedIds.Add(id);
        Debug.Log("[OneSignal stand-in] PostNotification " + Describe(data) + " -> id=" + id);
        if (inOnPostNotificationSuccess != null)
        {
            inOnPostNotificationSuccess(new Dictionary<string, object> { { "id", id }, { "recipients", 1L } });
        }
    }

    static string Describe(object value)
    {
        IDictionary dictionary = value as IDictionary;
        if (dictionary != null)
        {
            return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => k + "=" + Describe(dictionary[k]))) + "}";
        }

        IEnumerable list = value as IEnumerable;
        if (list != null && !(value is string))
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        }
        return Convert.ToString(value);
    }

    public class UnityBuilder
    {
        readonly string _appId;
        NotificationReceived _notificationReceived;
        NotificationOpened _notificationOpened;

        internal UnityBuilder(string appId)
        {
            _appId = appId;
        }

        public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
        {
            _notificationReceived = inNotificationReceivedDelegate;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            _notificationOpened = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            // No notification arrives in the stand-in; the opened handler serves OpenNotificationForTest.
            s_notificationOpened = _notificationOpened;
            Debug.Log("[OneSignal stand-in] EndInit app=" + _appId + " receivedHandler=" + (_notificationReceived != null)
                + " openedHandler=" + (_notificationOpened != null));
        }
    }
}
