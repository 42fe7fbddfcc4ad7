// Stand-in for Unity's Camera (UnityEngine): main-camera lookup, projection settings, screen rays, a plain clear-colour renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public partial class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();
        float m_Aspect = -1f;
        internal int m_RenderCount;

        public Camera() { s_Cameras.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19215f, 0.30196f, 0.47451f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        static List<Camera> Live()
        {
            s_Cameras.RemoveAll(c => !c);
            var r = new List<Camera>();
            foreach (var c in s_Cameras)
                if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) r.Add(c);
            return r;
        }
        public static Camera main
        {
            get { foreach (var c in Live()) if (c.gameObject.CompareTag("MainCamera")) return c; return null; }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight); } }
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set { m_Aspect = value; }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect p = pixelRect;
            float nx = p.width > 0f ? 2f * (position.x - p.x) / p.width - 1f : 0f;
            float ny = p.height > 0f ? 2f * (position.y - p.y) / p.height - 1f : 0f;
            Vector3 localOrigin, localDir;
            if (orthographic)
            {
                localOrigin = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                localDir = new Vector3(0f, 0f, 1f);
            }
            else
            {
                float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                localDir = new Vector3(nx * t * aspect, ny * t, 1f);
                localOrigin = localDir * nearClipPlane;
            }
            Transform tr = transform;
            Quaternion q = tr.rotation;
            return new Ray(tr.position + q * localOrigin, (q * localDir).normalized);
        }

        public void Render()
        {
            m_RenderCount++;
            RenderTexture target = targetTexture != null ? targetTexture : RenderTexture.active;
            // Only clears the target to backgroundColor and counts the call, unlike Unity, which
            // draws the scene; with no targetTexture it fills RenderTexture.active, and with
            // neither it does nothing.
            if (target != null) target.Fill(backgroundColor);
        }
    }
}
