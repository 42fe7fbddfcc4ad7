/*
 * Contract for handing a video file to a share flow, with callbacks at its start and finish.
 */
using UnityEngine.Events;

namespace EvviVan
{
    public interface IVideoSharer
    {
        UnityAction OnVideoSharingStarted { get; set; }
        UnityAction OnVideoSharingFinished { get; set; }

        void ShareVideo(string pathUrl, string subject, string text);
    }
}
