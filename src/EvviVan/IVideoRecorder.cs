/*
 * Contract for a video recorder: callers read its state flags, start and stop it, and learn what
 * happened through UnityAction callbacks the implementation invokes.
 */
using UnityEngine.Events;

namespace EvviVan
{
    public interface IVideoRecorder
    {
        bool IsRecordingSupported { get; }
        bool IsRecordingRequested { get; }
        bool IsRecordingVideo { get; }
        bool HideUI { get; }

        /// <summary>
        /// Each callback is a settable delegate property, so plain assignment replaces the previous
        /// handler.
        /// </summary>
        UnityAction OnRecordingChangedAvailability { get; set; }
        UnityAction OnRecordingFailed { get; set; }
        UnityAction<bool> OnPrepareForStartRecording { get; set; }
        UnityAction<bool> OnPrepareForStopRecording { get; set; }
        UnityAction OnRecordingStarted { get; set; }
        UnityAction<string, float> OnRecordingStopped { get; set; }
        UnityAction<float> OnRecordingProgress { get; set; }

        void StartRecording();
        void StopRecording();
    }
}
