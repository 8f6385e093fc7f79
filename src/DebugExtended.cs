using UnityEngine;

/// <summary>
/// Logging used by systems that format their own messages (rich-text colour tags included).
/// </summary>
public static class DebugExtended
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
