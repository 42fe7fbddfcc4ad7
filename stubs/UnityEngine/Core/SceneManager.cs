// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): reload of the host's scene at end of frame.
namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestReload(); }
    }
}
