/*
 * Every call ends in UnityEngine.Debug, gated by two static flags that start as debug on and
 * warnings-only off, so all levels log until EnableDebugMode changes them.
 */
using UnityEngine;

// The app's logging front: forwards to UnityEngine.Debug. Debug mode off keeps errors only;
// warningsOnly keeps warnings and errors.
public static class DebugManager
{
    private static bool _isDebugMode = true;
    private static bool _isWarningsOnly = false;

    public static bool IsDebugMode
    {
        get { return _isDebugMode; }
    }

    public static bool IsWarningsOnly
    {
        get { return _isWarningsOnly; }
    }

    /// <summary>
    /// Both flags are set together, so EnableDebugMode(true) also clears an earlier warnings-only
    /// setting.
    /// </summary>
    public static void EnableDebugMode(bool enable, bool warningsOnly = false)
    {
        _isDebugMode = enable;
        _isWarningsOnly = warningsOnly;
    }

    public static void Log(object message)
    {
        if (_isDebugMode && !_isWarningsOnly)
        {
            Debug.Log(message);
        }
    }

    public static void LogWarning(object message)
    {
        if (_isDebugMode)
        {
            Debug.LogWarning(message);
        }
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
