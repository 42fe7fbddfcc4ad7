// Stand-in for Unity's QualitySettings and Resources (UnityEngine): quality level and shadow values kept as state.
namespace UnityEngine
{
    public static partial class QualitySettings
    {
        static int s_Level = 3;
        public static float shadowDistance { get; set; } = 40f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }

    public static partial class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_IsDone = true }; }
    }
}
