// Stand-in for Unity's VideoPlayer (UnityEngine.Video): plain player state; a URL or file is "prepared" when it exists.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        bool m_Muted;
        float m_Volume = 1f;

        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public long frame { get; set; }
        public ulong frameCount { get; private set; }
        public Texture texture { get; private set; }
        public RenderTexture targetTexture { get; set; }
        public VideoRenderMode renderMode { get; set; }

        public void Prepare()
        {
            string u = url ?? "";
            bool remote = u.StartsWith("http://") || u.StartsWith("https://");
            string path = u.StartsWith("file://") ? u.Substring(7) : u;
            if (!remote && !File.Exists(path))
            {
                if (errorReceived != null) errorReceived(this, "Cannot read file.");
                return;
            }
            // Unlike Unity, preparing finishes at once and ignores the video: every readable
            // source gets 300 frames and a 640x360 texture, and http or https URLs are never
            // fetched.
            isPrepared = true;
            frameCount = 300;
            texture = new RenderTexture(640, 360, 0);
            if (prepareCompleted != null) prepareCompleted(this);
        }
        public void Play() { if (!isPrepared) Prepare(); if (isPrepared) isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; isPrepared = false; frame = 0; }

        public void SetDirectAudioMute(ushort trackIndex, bool mute) { m_Muted = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { return m_Muted; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { m_Volume = volume; }
        public float GetDirectAudioVolume(ushort trackIndex) { return m_Volume; }
    }
}
