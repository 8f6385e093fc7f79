/*
 * Collects logged lines and draws them as a single label every OnGUI; Log does nothing while no
 * instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnScreenLog : Singleton<OnScreenLog>
{
    string myLog;
    Queue myLogQueue = new Queue();

    public static void Log(string logString)
    {
        if (Instance != null)
        {
            Instance.internalLog(logString);
        }
    }

    void internalLog(string logString)
    {
        myLog = logString;
        string newString = "\n" + myLog;
        myLogQueue.Enqueue(newString);
        myLog = string.Empty;
        // Entries are only ever enqueued, so the label is rebuilt from every line logged so far.
        // Because each entry starts with a newline, the text begins with an empty line.
        foreach (string mylog in myLogQueue)
        {
            myLog += mylog;
        }
    }

    void OnGUI()
    {
        GUILayout.Label(myLog);
    }
}
