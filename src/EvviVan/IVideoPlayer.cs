/*
 * Video playback contract in which a path is given through LoadVideo or VideoPath and output goes
 * to SurfaceGO. Transport methods play, pause, stop and rewind the video, while state flags and
 * callbacks report readiness (with a Texture2D), start, pause, stop and progress.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    public interface IVideoPlayer
    {
        bool IsLoading { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        bool IsReady { get; }
        bool IsMuted { get; }
        bool TapToSkip { get; set; }
        bool AutoPlay { get; set; }
        bool Loop { get; set; }
        string VideoPath { get; set; }
        GameObject SurfaceGO { get; set; }

        UnityAction<Texture2D> OnPlaybackReady { get; set; }
        UnityAction OnPlaybackStarted { get; set; }
        UnityAction OnPlaybackPaused { get; set; }
        UnityAction OnPlaybackStopped { get; set; }
        UnityAction<float> OnPlaybackProgress { get; set; }

        void LoadVideo(string videoPath);
        void PlayVideo();
        void StopVideo();
        void PauseVideo();
        void RewindVideo();
        /// <summary>
        /// Seeking is split across three slider calls: a value change, plus separate press and
        /// release notifications.
        /// </summary>
        void SeekSliderValueChanged(float value);
        void SeekSliderHeldDown();
        void SeekSliderReleased();
        void VolumeSliderValueChanged(float value);
    }
}
