/*
 * Unity calls these hooks without any scene setup. Before the first scene loads, InitPlatform
 * installs the component factory, sets asset initialization parameters and hands Vuforia a
 * platform-specific player. After the scene loads, InitVuforia starts Vuforia unless the
 * configuration asks for delayed initialization.
 */
using UnityEngine;

namespace Vuforia
{
    internal static class VuforiaRuntimeInitialization
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void InitPlatform()
        {
            BehaviourComponentFactory.Instance = new VuforiaBehaviourComponentFactory();
            VuforiaUnity.SetAssetInitializationParameters();
            VuforiaRuntime.Instance.InitPlatform(CreateUnityPlayer());
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void InitVuforia()
        {
            // With DelayedInitialization set, this hook does nothing, and starting Vuforia is left
            // to other code calling InitVuforia.
            if (!(VuforiaAbstractConfiguration.Instance.Vuforia.DelayedInitialization))
            {
                VuforiaRuntime.Instance.InitVuforia();
            }
        }

        static IUnityPlayer CreateUnityPlayer()
        {
            // This is the fallback when no branch matches; for example, a standalone desktop build
            // that is neither in play mode nor a WSA runtime keeps NullUnityPlayer.
            IUnityPlayer playerImpl = new NullUnityPlayer();

            // Check the various platforms in order of increasing specificity and
            // create the appropriate platform implementation
            if (Application.platform == RuntimePlatform.Android)
            {
                playerImpl = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                playerImpl = new IOSUnityPlayer();
            }
            else if(Vuforia.VuforiaRuntimeUtilities.IsPlayMode())
            {
                playerImpl = new PlayModeUnityPlayer();
            }
            else if (Vuforia.VuforiaRuntimeUtilities.IsWSARuntime())
            {
                playerImpl = new WSAUnityPlayer();
            }
            return playerImpl;
        }
    }
}
