// Stand-in for Unity's ParticleSystem, Light and ReflectionProbe (UnityEngine): plain state holders.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        internal bool m_Playing, m_EmissionEnabled = true;
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            // Only flags this system and its child systems as playing; unlike Unity, nothing is
            // emitted or simulated.
            m_Playing = true;
            if (withChildren && transform != null) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = true;
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            m_Playing = false;
            if (withChildren && transform != null) foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = false;
        }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public partial struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled
            {
                get { return m_System != null && m_System.m_EmissionEnabled; }
                set { if (m_System != null) m_System.m_EmissionEnabled = value; }
            }
        }
    }

    public sealed partial class Light : Behaviour
    {
        public int cullingMask { get; set; } = -1;
    }

    public sealed partial class ReflectionProbe : Behaviour
    {
        static int s_NextRenderId;
        public int renderCount { get; private set; }
        public int RenderProbe() { return RenderProbe(null); }
        /// <summary>
        /// Ignores targetTexture and renders nothing, unlike Unity; the returned ID only counts up.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) { renderCount++; return ++s_NextRenderId; }
    }
}
