/*
 * Collects every logged error and exception with its stack trace, newest first, and draws the
 * accumulated text as an on-screen IMGUI label.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour {

    string logString;

    void OnEnable()
    {
        Application.logMessageReceived += OnLogMessageReceived;
    }

    void OnDisable()
    {
        // Unsubscribing here means nothing is collected while the component is disabled.
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            this.logString = logString + "\n" + stackTrace + "\n===================\n\n" + this.logString;
        }
    }

    void OnGUI()
    {
        GUILayout.Label(logString);
    }
}
