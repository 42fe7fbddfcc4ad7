// Stand-in for Vuforia's CameraDevice (Vuforia SDK): plain camera with direction, flash torch and focus mode; flash and front camera come from VuforiaHost.
namespace Vuforia
{
    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO }

        static readonly CameraDevice s_Instance = new CameraDevice();
        public static CameraDevice Instance { get { return s_Instance; } }

        private bool mActive;
        private bool mTorch;
        private CameraDirection mDirection = CameraDirection.CAMERA_BACK;
        private FocusMode mFocus = FocusMode.FOCUS_MODE_NORMAL;

        internal bool IsInitialized { get; private set; }
        internal FocusMode CurrentFocusMode { get { return mFocus; } }

        public bool Init(CameraDirection direction = CameraDirection.CAMERA_DEFAULT)
        {
            if (IsInitialized) return false;
            if (direction == CameraDirection.CAMERA_FRONT && !VuforiaHost.hasFrontCamera)
            {
                VuforiaHost.Print("camera init failed: no front camera");
                return false;
            }
            mDirection = direction == CameraDirection.CAMERA_FRONT ? CameraDirection.CAMERA_FRONT : CameraDirection.CAMERA_BACK;
            mFocus = FocusMode.FOCUS_MODE_NORMAL;
            IsInitialized = true;
            VuforiaHost.Print("camera initialized " + mDirection);
            return true;
        }

        public bool Deinit()
        {
            if (!IsInitialized) return false;
            if (mActive) Stop();
            IsInitialized = false;
            VuforiaHost.Print("camera deinitialized");
            return true;
        }

        public bool Start()
        {
            if (!IsInitialized) return false;
            if (mActive) return true;
            mActive = true;
            VuforiaHost.Print("camera started");
            return true;
        }

        public bool Stop()
        {
            if (!mActive) return false;
            mActive = false;
            mTorch = false;
            VuforiaHost.Print("camera stopped");
            return true;
        }

        public bool IsActive() { return mActive; }

        public bool SetFlashTorchMode(bool on)
        {
            if (!mActive || mDirection == CameraDirection.CAMERA_FRONT || !VuforiaHost.hasFlash) return false;
            mTorch = on;
            VuforiaHost.Print(on ? "flash on" : "flash off");
            return true;
        }

        /// <summary>
        /// Any mode is accepted once the camera is initialized. On a real device, SetFocusMode
        /// returns false for a mode the camera does not support.
        /// </summary>
        public bool SetFocusMode(FocusMode mode)
        {
            if (!IsInitialized) return false;
            mFocus = mode;
            VuforiaHost.Print("focus mode " + mode);
            return true;
        }
    }
}
