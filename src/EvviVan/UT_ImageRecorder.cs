using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace EvviVan
{
    /// <summary>
    /// Captures the view of one camera through an off-screen render texture and hands the result to
    /// OnPhotoTaken. Calls made while a capture is in flight are ignored.
    /// </summary>
    public abstract class UT_ImageRecorder : MonoBehaviour, IImageRecorder
    {
        private Texture2D _lastPhoto;
        /// <summary>
        /// Resolved lazily to Camera.main on the first capture and kept after that, even if the
        /// main camera later changes.
        /// </summary>
        private Camera _camera;

        /// <summary>
        /// Set for the whole coroutine, across both frame waits, so TakeScreenShot cannot start an
        /// overlapping capture.
        /// </summary>
        public virtual bool IsRecordingImage { get; private set; }
        public UnityAction OnPrepareToTakePhoto { get; set; }
        public UnityAction<Texture2D> OnPhotoTaken { get; set; }

        public void TakeScreenShot()
        {
            if (IsRecordingImage)
                return;

            DebugManager.Log("[UT_ImageRecorder] TakeScreenShot");

            // Get main camera if it is not set
            if (_camera == null)
                _camera = Camera.main;

            // The coroutine stops if this component is disabled midway; OnDisable then clears
            // IsRecordingImage.
            StartCoroutine(TakeScreenShotCoroutine());
        }

        /// <summary>
        /// The buffer is allocated here rather than per shot; its size is corrected by Resize in
        /// the coroutine when the screen size changes.
        /// </summary>
        private void OnEnable()
        {      
            // Create a texture the size of the screen, RGB24 format
            _lastPhoto = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }

        /// <summary>
        /// The same Texture2D instance is passed to every OnPhotoTaken call, so listeners must copy
        /// it before the next capture overwrites it.
        /// </summary>
        private void OnDisable()
        {
            // Unassign the last screen shot
            _lastPhoto = null;
            IsRecordingImage = false;
        }

        private IEnumerator TakeScreenShotCoroutine()
        {
            IsRecordingImage = true;

            // Prepare for screen shot
            if (OnPrepareToTakePhoto != null)
                OnPrepareToTakePhoto();

            // We should only read the screen buffer after rendering is complete
            yield return new WaitForEndOfFrame();

            // Resize texture if it is not currently the size of the screen
            _lastPhoto.Resize(Screen.width, Screen.height);

            // Create a render texture to let us render in HQ mode
            RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
            // Rendering into our own texture captures this camera only, not the on-screen
            // backbuffer.
            _camera.targetTexture = rt;
            _camera.Render();
            // ReadPixels reads from RenderTexture.active, so it has to point at rt before the
            // read.
            RenderTexture.active = rt;

            // Since ReadPixels reads from the RenderTexture, it will read at the HQ resolution.
            _lastPhoto.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

            // Clean up render texture
            _camera.targetTexture = null;

            // Clean up the active render texture, since we set it earlier
            RenderTexture.active = null;
           
            // The render texture is released at once so a new GPU buffer is not leaked on every
            // shot.
            DestroyImmediate(rt);

            // Apply uploads the pixels that were read; without it the texture on the GPU keeps
            // stale contents.
            _lastPhoto.Apply();

            // Wait for the end of the frame to consider the screenshot completed
            yield return new WaitForEndOfFrame();

            // The flag is cleared before the event, so a listener may start another capture from
            // inside OnPhotoTaken.
            IsRecordingImage = false;

            // Calling the event
            if (OnPhotoTaken != null)
                OnPhotoTaken(_lastPhoto);
        }
     }
}
