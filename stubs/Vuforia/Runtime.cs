// Stand-in for Vuforia's runtime and configuration (Vuforia SDK): VuforiaRuntime, VuforiaUnity, VuforiaRuntimeUtilities, platform players, VuforiaAbstractConfiguration and the behaviour factory hook.
using System;
using UnityEngine;

namespace Vuforia
{
    public interface IUnityPlayer { }
    public class NullUnityPlayer : IUnityPlayer { }
    public class AndroidUnityPlayer : IUnityPlayer { }
    public class IOSUnityPlayer : IUnityPlayer { }
    public class PlayModeUnityPlayer : IUnityPlayer { }
    public class WSAUnityPlayer : IUnityPlayer { }

    public interface IBehaviourComponentFactory
    {
        MaskOutAbstractBehaviour AddMaskOutBehaviour(GameObject gameObject);
        VirtualButtonAbstractBehaviour AddVirtualButtonBehaviour(GameObject gameObject);
        TurnOffAbstractBehaviour AddTurnOffBehaviour(GameObject gameObject);
        ImageTargetAbstractBehaviour AddImageTargetBehaviour(GameObject gameObject);
        MultiTargetAbstractBehaviour AddMultiTargetBehaviour(GameObject gameObject);
        CylinderTargetAbstractBehaviour AddCylinderTargetBehaviour(GameObject gameObject);
        WordAbstractBehaviour AddWordBehaviour(GameObject gameObject);
        TextRecoAbstractBehaviour AddTextRecoBehaviour(GameObject gameObject);
        ObjectTargetAbstractBehaviour AddObjectTargetBehaviour(GameObject gameObject);
        VuMarkAbstractBehaviour AddVuMarkBehaviour(GameObject gameObject);
        VuforiaAbstractConfiguration CreateVuforiaConfiguration();
    }

    // Where the project registers its concrete behaviour factory (VuforiaRuntimeInitialization does).
    public static class BehaviourComponentFactory
    {
        public static IBehaviourComponentFactory Instance { get; set; }
    }

    public abstract class VuforiaAbstractConfiguration : ScriptableObject
    {
        public class GenericVuforiaConfiguration
        {
            public bool DelayedInitialization { get; set; }
        }

        static VuforiaAbstractConfiguration s_Instance;
        private GenericVuforiaConfiguration mGeneric = new GenericVuforiaConfiguration();

        public GenericVuforiaConfiguration Vuforia { get { return mGeneric; } }

        public static VuforiaAbstractConfiguration Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    if (BehaviourComponentFactory.Instance == null)
                        throw new InvalidOperationException("[Vuforia] no IBehaviourComponentFactory registered (BehaviourComponentFactory.Instance)");
                    s_Instance = BehaviourComponentFactory.Instance.CreateVuforiaConfiguration();
                }
                return s_Instance;
            }
        }
    }

    public static class VuforiaUnity
    {
        public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }

        // The license key and asset parameters have no meaning for the stand-in device.
        public static bool SetAssetInitializationParameters() { return true; }
    }

    public static class VuforiaRuntimeUtilities
    {
        public static bool IsVuforiaEnabled() { return true; }
        public static bool IsPlayMode() { return Application.isEditor; }
        public static bool IsWSARuntime() { return false; }
    }

    public class VuforiaRuntime
    {
        static readonly VuforiaRuntime s_Instance = new VuforiaRuntime();
        public static VuforiaRuntime Instance { get { return s_Instance; } }

        private IUnityPlayer mPlayer;
        public bool HasInitialized { get; private set; }

        public void InitPlatform(IUnityPlayer player)
        {
            mPlayer = player;
            VuforiaHost.Print("platform " + (player == null ? "none" : player.GetType().Name));
        }

        // Initializes the device; the camera and tracker start on the next frame (VuforiaARController).
        public void InitVuforia()
        {
            if (HasInitialized) return;
            HasInitialized = true;
            VuforiaHost.Print("initialized");
            GameObject go = new GameObject("VuforiaRuntime");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<VuforiaDriver>();
        }
    }

    // Frame hook of the stand-in device: starts AR once, applies the camera view each frame, forwards pauses.
    internal class VuforiaDriver : MonoBehaviour
    {
        void Update() { VuforiaARController.Instance.OnFrame(); }
        void OnApplicationPause(bool paused) { VuforiaARController.Instance.OnPause(paused); }
    }

    // The AR camera's part of the scene (its VuforiaBehaviour): unloading the scene stops the device.
    internal class VuforiaSceneCamera : MonoBehaviour
    {
        void OnDestroy() { VuforiaARController.Instance.OnSceneUnloaded(); }
    }
}
