// Stand-in for the OneSignal push SDK: the notification data types its callbacks hand over.
using System.Collections.Generic;

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public string notificationID;
    public string body;
    public Dictionary<string, object> additionalData;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}
