// Stand-in host configuration (no Unity equivalent): the values the host sets for Application/Screen/SystemInfo/Debug/Android.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class HostSettings
    {
        static readonly string s_Root = Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string dataPath = Path.Combine(s_Root, "Data");
        public static string streamingAssetsPath = Path.Combine(s_Root, "Data", "StreamingAssets");
        public static string persistentDataPath = Path.Combine(s_Root, "persistent");
        public static string temporaryCachePath = Path.Combine(s_Root, "cache");
        public static string externalStoragePath = Path.Combine(s_Root, "sdcard");
        public static string version = "1.0";
        public static string productName = "EvviVan";
        public static bool isDebugBuild = false;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static int screenWidth = 1080;
        public static int screenHeight = 1920;
        public static float dpi = 420f;
        public static int systemMemorySize = 3072;
        public static string deviceName = "Android Phone";
        public static string deviceModel = "Generic Android";
        public static int sdkInt = 28;
        public static Action onQuit;
    }
}
