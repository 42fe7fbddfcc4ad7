/*
 * Screenshot contract with a preparation callback and a callback that receives the captured
 * Texture2D.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    public interface IImageRecorder
    {
        bool IsRecordingImage { get; }
        UnityAction OnPrepareToTakePhoto { get; set; }
        UnityAction<Texture2D> OnPhotoTaken { get; set; }
        void TakeScreenShot();
    }
}
