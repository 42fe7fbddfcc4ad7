// Stand-in for Vuforia's VuforiaARController (Vuforia SDK): started / pause callbacks, fired when the stand-in camera starts or the app pauses.
using System;
using System.Collections.Generic;

namespace Vuforia
{
    public class VuforiaARController
    {
        static readonly VuforiaARController s_Instance = new VuforiaARController();
        public static VuforiaARController Instance { get { return s_Instance; } }

        private readonly List<Action> mStarted = new List<Action>();
        private readonly List<Action<bool>> mPause = new List<Action<bool>>();
        private bool mHasStarted;
        private bool mCameraWasActive;

        public void RegisterVuforiaStartedCallback(Action callback)
        {
            mStarted.Add(callback);
            // Like the SDK, a callback registered after the start is called at once.
            if (mHasStarted) callback();
        }

        public void RegisterOnPauseCallback(Action<bool> callback) { mPause.Add(callback); }

        internal void OnFrame()
        {
            if (!mHasStarted) StartAR();
            else VuforiaHost.Refresh();
        }

        private void StartAR()
        {
            CameraDevice camera = CameraDevice.Instance;
            if (!camera.IsInitialized) camera.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            camera.Start();
            TrackerManager.Instance.GetTracker<ObjectTracker>().Start();
            mHasStarted = true;
            new UnityEngine.GameObject("ARCamera").AddComponent<VuforiaSceneCamera>();
            VuforiaHost.Print("started");
            foreach (Action callback in mStarted.ToArray()) callback();
        }

        // The scene holding the AR camera is unloaded: the device stops, and the next scene starts AR again.
        internal void OnSceneUnloaded()
        {
            mHasStarted = false;
            TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
            CameraDevice.Instance.Deinit();
        }

        internal void OnPause(bool paused)
        {
            CameraDevice camera = CameraDevice.Instance;
            if (paused)
            {
                mCameraWasActive = camera.IsActive();
                if (mCameraWasActive) camera.Stop();
            }
            else if (mCameraWasActive)
            {
                camera.Start();
                mCameraWasActive = false;
            }
            VuforiaHost.Print(paused ? "paused" : "resumed");
            foreach (Action<bool> callback in mPause.ToArray()) callback(paused);
            VuforiaHost.Refresh();
        }
    }
}
