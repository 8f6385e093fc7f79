// Stand-in for the Unity engine: Debug logging (one line each to standard output) and StackTraceUtility.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only the first stack-trace line follows the message, where Unity's console keeps the whole
    /// trace of the exception.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine("[" + type + "] " + text.Replace("\r\n", " | ").Replace("\n", " | "));
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            string where = string.Empty;
            if (exception.StackTrace != null)
            {
                string first = exception.StackTrace.Split('\n')[0].Trim();
                where = " (" + first + ")";
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + where);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }
}
