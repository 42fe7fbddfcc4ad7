// Stand-in for Unity's Screen and SystemInfo (UnityEngine): sizes and device facts from HostSettings.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public static partial class SleepTimeout { public const int SystemSetting = -2; }

    public static partial class Screen
    {
        public static int width { get { return HostSettings.screenWidth; } }
        public static int height { get { return HostSettings.screenHeight; } }
        public static float dpi { get { return HostSettings.dpi; } }
        /// <summary>
        /// Setting orientation here only stores the value, while in Unity it also rotates the
        /// display.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.AutoRotation;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static partial class SystemInfo
    {
        public static int systemMemorySize { get { return HostSettings.systemMemorySize; } }
        public static string deviceName { get { return HostSettings.deviceName; } }
        public static string deviceModel { get { return HostSettings.deviceModel; } }
    }
}
