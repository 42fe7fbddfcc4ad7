// Stand-in for Unity's Debug (UnityEngine): log lines to stdout; isDebugBuild from HostSettings.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static bool isDebugBuild { get { return HostSettings.isDebugBuild; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }
}
