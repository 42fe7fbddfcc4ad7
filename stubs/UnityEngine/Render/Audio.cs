// Stand-in for Unity's AudioSource, AudioClip and AudioListener (UnityEngine): plain playback state; what plays is recorded and printed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The stream argument is ignored here, while in Unity it makes the clip ask its read
        /// callback for sample data as it plays.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed partial class AudioSource : Behaviour
    {
        public static readonly List<string> s_Played = new List<string>();
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public bool mute { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_Playing && !loop && clip != null && clip.length > 0f && Time.time - m_StartTime >= clip.length) m_Playing = false;
                return m_Playing;
            }
        }

        void Record(string what, AudioClip c)
        {
            string line = what + " " + (c != null ? c.name : "<no clip>") + " on " + (gameObject != null ? gameObject.name : "?") + (mute ? " (muted)" : "");
            s_Played.Add(line);
            Console.WriteLine("[Audio] " + line);
        }
        public void Play()
        {
            if (clip == null) return;
            m_Playing = true; m_StartTime = Time.time;
            Record("Play", clip);
        }
        public void PlayOneShot(AudioClip clip) { if (clip != null) Record("PlayOneShot", clip); }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
    }
}
