// Stand-in for Unity's Application (UnityEngine): paths and platform from HostSettings, OpenURL/Quit recorded.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        public static string lastOpenedURL;
        public static bool quitRequested;
        public static string version { get { return HostSettings.version; } }
        public static string productName { get { return HostSettings.productName; } }
        public static RuntimePlatform platform { get { return HostSettings.platform; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return HostSettings.dataPath; } }
        public static string streamingAssetsPath { get { return HostSettings.streamingAssetsPath; } }
        public static string persistentDataPath { get { return HostSettings.persistentDataPath; } }
        public static NetworkReachability internetReachability { get { return HostSettings.internetReachability; } }
        /// <summary>
        /// Only records and prints the URL; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.WriteLine("OpenURL " + url);
        }
        /// <summary>
        /// Does not end the process as Unity does: it sets a flag, prints, and runs
        /// HostSettings.onQuit if one is set.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("Application.Quit");
            if (HostSettings.onQuit != null) HostSettings.onQuit();
        }
    }
}
