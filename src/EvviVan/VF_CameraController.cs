using UnityEngine;
using System.Collections;
using Vuforia;
using UnityEngine.Events;

namespace EvviVan
{
    /// <summary>
    /// Abstract base that wraps Vuforia's camera device; every switch is a no-op until Vuforia has
    /// reported started and the device is active.
    /// </summary>
    public abstract class VF_CameraController : MonoBehaviour, ICameraController
    {
        /// <summary>
        /// Capability flags start out optimistic and are downgraded to NO_FLASH, NO_CONTINUOUS or
        /// NO_FACECAM the first time a hardware call fails.
        /// </summary>
        private FlashStatus _flashStatus;
        private FocusStatus _focusStatus;
        private CameraStatus _cameraStatus;

        private bool _isFocusing;

        private bool _vuforiaStarted;

        /// <summary>
        /// Derived live on every read rather than cached, so it also reflects stops made directly
        /// on CameraDevice.
        /// </summary>
        public bool IsCameraEnabled { get { return _vuforiaStarted && CameraDevice.Instance != null && CameraDevice.Instance.IsActive(); } }
        public bool IsFlashTorchEnabled { get; protected set; }
        public bool IsAutofocusEnabled { get; protected set; }
        public bool IsFrontFacingCamera { get; protected set; }

        public bool HasFlash { get { return _flashStatus != FlashStatus.NO_FLASH; } }
        public bool HasAutoFocus { get { return _focusStatus != FocusStatus.NO_CONTINUOUS; } }
        public bool HasFrontCamera { get { return _cameraStatus != CameraStatus.NO_FACECAM; } }

        public UnityAction<bool> OnCameraEnabled { get; set; }

        public UnityAction OnCameraStateChanged { get; set; }
        public UnityAction<bool> OnCameraDirectionChanged { get; set; }

        public void EnableCamera(bool ON)
        {
            // Calls made before Vuforia starts are dropped rather than queued, and a request for
            // the current state raises no OnCameraEnabled event.
            if (!_vuforiaStarted || ON == IsCameraEnabled)
                return;

            DebugManager.Log("[VF_CameraController] EnableCamera: " + ON);

            if (ON)
                CameraDevice.Instance.Start();
            else
                CameraDevice.Instance.Stop();

            if (OnCameraEnabled != null)
                OnCameraEnabled(IsCameraEnabled);
        }

        public void SwitchFlashTorch(bool ON)
        {
            if (!IsCameraEnabled)
            {
                DebugManager.LogWarning("[VF_CameraController] Failed to set the flash torch " + ON + " : camera disabled.");
                // The flag is forced off so the UI cannot show the torch as lit while the camera
                // is stopped.
                IsFlashTorchEnabled = false;
                return;
            }

            if (ON == IsFlashTorchEnabled)
            {
                DebugManager.LogWarning("[VF_CameraController] Failed to set the flash torch " + ON + " : current state matches.");
                return;
            }

            if (CameraDevice.Instance.SetFlashTorchMode(ON))
            {
                DebugManager.Log("[VF_CameraController] Successfully turned flash " + ON);
                IsFlashTorchEnabled = ON;
            }
            else
            {
                DebugManager.LogError("[VF_CameraController] Failed to set the flash torch " + ON);

                // One failed torch call marks the device as flashless for this session, so
                // HasFlash turns false and stays false until Start runs again.
                _flashStatus = FlashStatus.NO_FLASH;
                IsFlashTorchEnabled = false;
            }
        }

        public void SwitchAutofocus(bool ON)
        {
            if (!IsCameraEnabled)
            {
                DebugManager.LogWarning("[VF_CameraController] Failed to enable continuous autofocus " + ON + " cameraEnabled: " + IsCameraEnabled);
                return;
            }

            if (ON)
            {
                if (CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
                {
                    DebugManager.Log("[VF_CameraController] Successfully enabled continuous autofocus.");
                    IsAutofocusEnabled = true;
                }
                else
                {
                    // If continuous autofocus fails, so we'll have to switch into normal focus mode                
                    DebugManager.LogWarning("[VF_CameraController] Failed to enable continuous autofocus, switching to normal focus mode");

                    // After one failure HasAutoFocus reports false for the rest of the session,
                    // even though a later call with ON may still be attempted.
                    _focusStatus = FocusStatus.NO_CONTINUOUS;
                    IsAutofocusEnabled = false;
                    CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
                }
            }
            else
            {
                DebugManager.Log("[VF_CameraController] Disabling continuous autofocus (enabling normal focus mode).");
                IsAutofocusEnabled = false;
                CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
            }
        }

        public void SwitchFrontCam(bool ON)
        {
            if (!IsCameraEnabled)
            {
                DebugManager.LogWarning("[VF_CameraController] Failed switch to Front Cam " + ON + " : camera disabled.");
                return;
            }

            if (ON == IsFrontFacingCamera)
            {
                DebugManager.LogWarning("[VF_CameraController] Failed switch to Front Cam " + ON + " current state matches.");
                return;
            }

            // so far we assume it's a success
            bool succeeded = true;

            // The requested direction is only committed to IsFrontFacingCamera after both Init and
            // Start succeed.
            CameraDevice.CameraDirection dir = ON? CameraDevice.CameraDirection.CAMERA_FRONT : CameraDevice.CameraDirection.CAMERA_BACK;

            // to switch camera direction, we need to stop the target tracker
            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            // The tracker is stopped before the device is torn down and restarted only on success;
            // on failure it stays stopped.
            if (objectTracker != null)
                objectTracker.Stop();

            // Stop the Camera before you Deinit the CameraDevice
            CameraDevice.Instance.Stop();
            // Order matters here: Stop, then Deinit, then Init with the new direction, then Start.
            // Init is what selects the lens.
            CameraDevice.Instance.Deinit();
            if (!CameraDevice.Instance.Init(dir))
            {
                // Start is skipped when Init fails, so no Start is attempted on a device that
                // failed to initialise.
                succeeded = false;
                DebugManager.LogError("[VF_CameraController] Failed to init camera for direction: " + dir);
            }
            else if (!CameraDevice.Instance.Start())
            {
                succeeded = false;
                DebugManager.LogError("[VF_CameraController] Failed to start camera for direction: " + dir);
            }

            if (succeeded)
            {
                DebugManager.Log("[VF_CameraController] Succeeded to switch camera to: " + dir);
                if (objectTracker != null)
                    objectTracker.Start();

                IsFrontFacingCamera = ON;
                // A fresh Init does not carry over the earlier focus mode, so continuous autofocus
                // is requested again for the new lens.
                SwitchAutofocus(true);
            }
            else
            {
                DebugManager.LogError("[VF_CameraController] Failed to switch camera to: " + dir);

                // On failure the state falls back to back-facing and HasFrontCamera turns false,
                // even when ON was false.
                IsFrontFacingCamera = false;
                _cameraStatus = CameraStatus.NO_FACECAM; // assume that failure means no front facing camera
            }

            // Flash Torch is disabled when switching between cameras
            IsFlashTorchEnabled = false;

            // Both events fire on success and on failure, so listeners must read the properties
            // rather than assume the switch happened.
            if (OnCameraStateChanged != null)
                OnCameraStateChanged();

            if (OnCameraDirectionChanged != null)
                OnCameraDirectionChanged(IsFrontFacingCamera);
        }

        public void TriggerAutofocusEvent()
        {
            // The guard drops taps while a trigger is pending, so at most one restore coroutine
            // runs at a time.
            if (_isFocusing)
                return;

            _isFocusing = true;
            DebugManager.Log("[VF_CameraController] TriggerAutofocusEvent");

            // call autofocus and restore continuous autofocus after a second
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);

            StartCoroutine(RestoreOriginalFocusMode());
        }

        private IEnumerator RestoreOriginalFocusMode()
        {
            // The 1.5 s delay gives the one-shot trigger focus time to settle before the
            // persistent mode is put back.
            yield return new WaitForSeconds(1.5f);
            // IsAutofocusEnabled is read after the wait, so a SwitchAutofocus call made during the
            // delay decides which mode is restored.
            if (IsAutofocusEnabled)
                CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
            else
                CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
            // The flag is cleared only after restoring, so taps during the delay cannot stack
            // further triggers.
            _isFocusing = false;
        }

        /// <summary>
        /// Called before the first frame update.
        /// </summary>
        private void Start()
        {
            // Initializing camera settings
            _flashStatus = FlashStatus.UNTESTED;
            // A front camera is assumed until a switch fails; there is no up-front probe for it.
            _cameraStatus = CameraStatus.HAS_FACECAM;
            _focusStatus = FocusStatus.UNTESTED;

            // A successful flash probe is remembered across launches, so the torch-on test in
            // OnVuforiaStarted runs only until it has succeeded once. A negative result is not
            // stored and is probed again on each launch.
            int flashTestResult = PlayerPrefs.GetInt("FlashTestResult", 0);
            if (flashTestResult == 1)
                _flashStatus = FlashStatus.HAS_FLASH;

            VuforiaARController vuforiaInstance = VuforiaARController.Instance;
            vuforiaInstance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
            // Callbacks are registered in Start, so this component must exist before Vuforia
            // starts or the started event is missed.
            vuforiaInstance.RegisterOnPauseCallback(OnVuforiaPaused);
        }

        private void OnVuforiaStarted()
        {
            DebugManager.Log("[VF_CameraController] OnVuforiaStarted");
            _vuforiaStarted = true;

            // Within this example we want to start with the flash off, however
            // you do have the option to keep the flash on or toggle between states
            // depending on your specific scenario
            if (_flashStatus == FlashStatus.UNTESTED)
            {
                // The CameraDevice.SetFlashTorchMode method returns false if the torch mode failed to change
                // This can happen in two cases: the device hasn't a suitable light hardware, the device is
                // using a camera facing front
                _flashStatus = CameraDevice.Instance.SetFlashTorchMode(true) ? FlashStatus.HAS_FLASH : FlashStatus.NO_FLASH;
                // Only a positive probe result is persisted.
                if (_flashStatus == FlashStatus.HAS_FLASH)
                    PlayerPrefs.SetInt("FlashTestResult", 1);

                // If the flash is present, we turn it off
                if (!IsFlashTorchEnabled)
                    CameraDevice.Instance.SetFlashTorchMode(false);
            }

            // Switch the camera to use continuous autofocus mode
            SwitchAutofocus(true);

            // Notifying all listeners that the camera is enabled
            if (OnCameraEnabled != null)
                OnCameraEnabled(IsCameraEnabled);
        }

        /// <summary>
        /// Transition state between active and paused.
        /// <param name="paused">Flag indicating if Vuforia is paused or not</param>
        /// </summary>
        private void OnVuforiaPaused(bool paused)
        {
            DebugManager.Log("[VF_CameraController] OnVuforiaPaused: " + paused);
            bool running = !paused;

            // Resume events that arrive before the first start are ignored, because the camera
            // device is not ready then.
            if (running && _vuforiaStarted)
            {
                // Switch the focus mode using whichever focus mode is appropriate:
                if (IsAutofocusEnabled)
                    CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
                else
                    CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);

                // The flash torch also needs resetting
                IsFlashTorchEnabled = false;
            }
        }
    }
}
