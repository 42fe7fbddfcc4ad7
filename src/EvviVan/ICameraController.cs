/*
 * Camera control contract with read-only flags for current state and hardware capability, and
 * settable UnityAction callbacks for enabling, state changes and direction changes. It also has
 * bool-driven switches for the camera, flash torch, autofocus and front camera, plus a separate
 * autofocus trigger.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    public interface ICameraController
    {
        bool IsCameraEnabled { get; }
        bool IsFlashTorchEnabled { get; }
        bool IsAutofocusEnabled { get; }
        bool IsFrontFacingCamera { get; }

        bool HasFlash { get; }
        bool HasAutoFocus { get; }
        bool HasFrontCamera { get; }

        UnityAction<bool> OnCameraEnabled { get; set; }
        UnityAction OnCameraStateChanged { get; set; }
        UnityAction<bool> OnCameraDirectionChanged { get; set; }

        void EnableCamera(bool ON);
        void SwitchFlashTorch(bool ON);
        void SwitchAutofocus(bool ON);
        void SwitchFrontCam(bool ON);
        void TriggerAutofocusEvent();
    }
}
