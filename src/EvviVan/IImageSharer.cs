/*
 * Contract for sharing a Texture2D with a subject and text, with started and finished callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    public interface IImageSharer
    {
        UnityAction OnImageSharingStarted { get; set; }
        UnityAction OnImageSharingFinished { get; set; }
        void ShareImage(Texture2D texture, string subject, string text);
    }
}
