// Stand-in for RenderHeads AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo): a plain decoder that opens a file or URL, fires its events and plays on a clock.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None, LoadFailed }

    public class MediaPlayerEvent
    {
        public enum EventType { ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }

        private readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(MediaPlayer mp, EventType et, ErrorCode ec)
        {
            foreach (var l in _listeners.ToArray()) l(mp, et, ec);
        }
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsPaused();
        bool IsMuted();
        void MuteAudio(bool mute);
        void Play();
        void Pause();
        void Stop();
        void Rewind();
        void Seek(float timeMs);
        float GetCurrentTimeMs();
        void SetVolume(float volume);
        float GetVolume();
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToStreamingAssetsFolder }

        public const float DefaultDurationMs = 5000f;

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public bool m_Loop;

        private MediaPlayerEvent _events;
        private Decoder _player;
        private bool _opened;

        public MediaPlayerEvent Events { get { return _events ?? (_events = new MediaPlayerEvent()); } }
        public IMediaControl Control { get { return _player; } }
        public IMediaInfo Info { get { return _player; } }

        void Awake() { if (_player == null) _player = new Decoder(this); }

        void Start()
        {
            if (m_AutoOpen && !_opened && !string.IsNullOrEmpty(m_VideoPath)) OpenVideoFromFile(m_VideoLocation, m_VideoPath, m_AutoStart);
        }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            if (_player == null) _player = new Decoder(this);
            m_VideoLocation = location;
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            if (string.IsNullOrEmpty(path)) return false;
            _opened = true;
            string full = location == FileLocation.RelativeToStreamingAssetsFolder ? Path.Combine(Application.streamingAssetsPath, path) : path;
            Debug.Log("[AVProVideo] OpenVideoFromFile " + full);
            _player.Open(full);
            return true;
        }

        public void CloseVideo()
        {
            if (_player == null || !_player.opened) return;
            Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            _player.Close();
        }

        void Update()
        {
            if (_player == null) return;
            // Events are raised from Update one frame after opening, as the decoder works asynchronously.
            if (_player.pendingError) { _player.pendingError = false; Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed); return; }
            if (_player.pendingReady)
            {
                _player.pendingReady = false;
                _player.ready = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (m_AutoStart) _player.Play();
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                return;
            }
            if (_player.pendingStarted) { _player.pendingStarted = false; Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None); }
            if (!_player.playing) return;
            _player.timeMs += Time.deltaTime * 1000f;
            if (_player.timeMs >= _player.durationMs)
            {
                if (m_Loop) _player.timeMs = _player.durationMs > 0 ? _player.timeMs % _player.durationMs : 0f;
                else { _player.timeMs = _player.durationMs; _player.playing = false; _player.finished = true; }
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        /// <summary>
        /// Unlike AVPro Video, which decodes through native platform players into textures and
        /// audio, this decoder produces no picture or sound. Playback is only a time value that
        /// Update advances from Time.deltaTime. Volume and mute are only stored. Duration and size
        /// come from the file header.
        /// </summary>
        private class Decoder : IMediaControl, IMediaInfo
        {
            private readonly MediaPlayer _mp;
            public bool opened, ready, playing, paused, finished, muted;
            public bool pendingReady, pendingError, pendingStarted;
            public float timeMs, durationMs, volume = 1f;
            public int width, height;

            public Decoder(MediaPlayer mp) { _mp = mp; }

            public void Open(string path)
            {
                Close();
                opened = true;
                bool isUrl = path.Contains("://") && !path.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
                string local = path.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(path).LocalPath : path;
                if (!isUrl && !File.Exists(local)) { Debug.LogWarning("[AVProVideo] file not found: " + local); pendingError = true; return; }
                // A URL, or a file whose header yields no duration, keeps this fixed 5000 ms,
                // whereas AVPro Video reports the media's real length; for a URL, width and height
                // also stay 0.
                durationMs = DefaultDurationMs;
                if (!isUrl) Mp4Header.Read(local, ref durationMs, ref width, ref height);
                pendingReady = true;
            }

            public void Close()
            {
                opened = ready = playing = paused = finished = pendingReady = pendingError = pendingStarted = false;
                timeMs = durationMs = 0f; width = height = 0;
            }

            public bool CanPlay() { return ready; }
            public bool IsPlaying() { return playing; }
            public bool IsPaused() { return paused; }
            public bool IsMuted() { return muted; }
            public void MuteAudio(bool mute) { muted = mute; }
            public void Play()
            {
                if (!ready) return;
                if (finished) { timeMs = 0f; finished = false; }
                if (!playing) pendingStarted = true;
                playing = true; paused = false;
            }
            public void Pause() { if (playing) { playing = false; paused = true; } }
            public void Stop() { playing = false; paused = false; }
            public void Rewind() { timeMs = 0f; finished = false; }
            public void Seek(float ms) { timeMs = Mathf.Clamp(ms, 0f, durationMs); finished = false; }
            public float GetCurrentTimeMs() { return timeMs; }
            public void SetVolume(float v) { volume = Mathf.Clamp01(v); }
            public float GetVolume() { return volume; }
            public float GetDurationMs() { return ready ? durationMs : 0f; }
        }
    }

    // Reads the duration (mvhd) and the first video track's size (tkhd) from an MP4/MOV header.
    internal static class Mp4Header
    {
        public static void Read(string path, ref float durationMs, ref int width, ref int height)
        {
            try
            {
                using (var s = File.OpenRead(path))
                using (var r = new BinaryReader(s))
                {
                    float d = 0f; int w = 0, h = 0;
                    Walk(r, 0, s.Length, ref d, ref w, ref h);
                    if (d > 0f) durationMs = d;
                    width = w; height = h;
                }
            }
            catch (Exception) { }
        }

        private static uint U32(BinaryReader r) { var b = r.ReadBytes(4); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
        private static ulong U64(BinaryReader r) { return (ulong)U32(r) << 32 | U32(r); }

        private static void Walk(BinaryReader r, long start, long end, ref float d, ref int w, ref int h)
        {
            long pos = start;
            while (pos + 8 <= end)
            {
                r.BaseStream.Position = pos;
                long size = U32(r);
                string type = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));
                long header = 8;
                if (size == 1) { size = (long)U64(r); header = 16; }
                else if (size == 0) size = end - pos;
                if (size < header) return;
                long body = pos + header;
                if (type == "moov" || type == "trak") Walk(r, body, pos + size, ref d, ref w, ref h);
                else if (type == "mvhd")
                {
                    int ver = r.ReadByte(); r.ReadBytes(3);
                    if (ver == 1) { U64(r); U64(r); uint ts = U32(r); ulong du = U64(r); if (ts > 0) d = du * 1000f / ts; }
                    else { U32(r); U32(r); uint ts = U32(r); uint du = U32(r); if (ts > 0) d = du * 1000f / ts; }
                }
                else if (type == "tkhd" && w == 0)
                {
                    r.BaseStream.Position = pos + size - 8;
                    w = (int)(U32(r) >> 16); h = (int)(U32(r) >> 16);
                }
                pos += size;
            }
        }
    }
}
