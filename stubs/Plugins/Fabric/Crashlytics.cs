// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): each call writes one log line with what it was given.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        public static void Log(string message)
        {
            Debug.Log("[Crashlytics stand-in] Log " + message);
        }

        public static void SetKeyValue(string key, string value)
        {
            Debug.Log("[Crashlytics stand-in] SetKeyValue " + key + "=" + value);
        }

        public static void SetUserIdentifier(string identifier)
        {
            Debug.Log("[Crashlytics stand-in] SetUserIdentifier " + identifier);
        }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            // Crashlytics sends a non-fatal report; here the stack trace is only folded into one
            // log line.
            Debug.Log("[Crashlytics stand-in] RecordCustomException " + name + ": " + reason + " | " + (stackTraceString ?? string.Empty).Replace(System.Environment.NewLine, " ").Replace("\n", " "));
        }
    }
}
