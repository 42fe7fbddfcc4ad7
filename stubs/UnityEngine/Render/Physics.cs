// Stand-in for Unity's Physics, Collider and BoxCollider (UnityEngine): raycasts against enabled box colliders (oriented box test).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        static readonly List<Collider> s_All = new List<Collider>();
        internal bool m_Enabled = true;
        public Collider() { s_All.Add(this); }
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal static List<Collider> Live() { s_All.RemoveAll(c => !c); return new List<Collider>(s_All); }
        /// <summary>
        /// The base test never reports a hit, so only subclasses that override it, such as
        /// BoxCollider, can be struck by Physics.Raycast in this stub, while Unity tests every
        /// collider shape.
        /// </summary>
        internal virtual bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction.normalized);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int a = 0; a < 3; a++)
            {
                float oa = o[a], da = d[a], lo = min[a], hi = max[a];
                if (Math.Abs(da) < 1e-12f) { if (oa < lo || oa > hi) return false; continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tEnter) { tEnter = t1; axis = a; sign = s; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (axis < 0 || tEnter < 0f || tEnter > maxDistance) return false;
            var nl = Vector3.zero; nl[axis] = sign;
            normal = new Vector3(w2l.m00 * nl.x + w2l.m10 * nl.y + w2l.m20 * nl.z,
                                 w2l.m01 * nl.x + w2l.m11 * nl.y + w2l.m21 * nl.z,
                                 w2l.m02 * nl.x + w2l.m12 * nl.y + w2l.m22 * nl.z).normalized;
            distance = tEnter;
            return true;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float best = float.PositiveInfinity;
            foreach (var c in Collider.Live())
            {
                GameObject go = c.gameObject;
                if (!c.m_Enabled || go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                float dist; Vector3 n;
                if (c.Intersect(ray, maxDistance, out dist, out n) && dist < best)
                {
                    best = dist; found = true;
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction.normalized * dist, normal = n, distance = dist, collider = c };
                }
            }
            return found;
        }
    }
}
