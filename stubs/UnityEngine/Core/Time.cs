// Stand-in for Unity's Time (UnityEngine): frame clock advanced by EngineHost.Step.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Any value is stored here, negatives included, whereas Unity rejects a negative time
        /// scale.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }
}
