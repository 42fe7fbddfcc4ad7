/*
 * Contract for saving a Texture2D image, or a video given by a URL string, to the device gallery,
 * with settable started, succeeded and failed callbacks for each kind.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    public interface IGalleryController
    {
        UnityAction OnGallerySaveImageStarted { get; set; }
        UnityAction OnGallerySaveImageSucceeded { get; set; }
        UnityAction OnGallerySaveImageFailed { get; set; }

        UnityAction OnGallerySaveVideoStarted { get; set; }
        UnityAction OnGallerySaveVideoSucceeded { get; set; }
        UnityAction OnGallerySaveVideoFailed { get; set; }

        void SaveImageToGallery(Texture2D texture);
        void SaveVideoToGallery(string videoURL);
    }
}
