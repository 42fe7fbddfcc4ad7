// Stand-in for Unity's Mesh (UnityEngine): vertex channels, submesh index lists, normals and bounds math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[][] m_UVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UVs[0]); } set { m_UVs[0] = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_UVs[1]); } set { m_UVs[1] = Copy(value); } }
        public Color32[] colors32
        {
            get { var r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
            set { var c = new Color[value == null ? 0 : value.Length]; for (int i = 0; i < c.Length; i++) c[i] = value[i]; m_Colors = c; }
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { m_Tangents = inTangents.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only four UV channels are kept here, so channels 4 to 7, which Unity accepts, throw.
            if (channel < 0 || channel > 3) throw new ArgumentOutOfRangeException(nameof(channel));
            m_UVs[channel] = uvs.ToArray();
        }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) throw new ArgumentException("subMeshCount can't be negative");
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        int[] Checked(IList<int> indices)
        {
            var t = new int[indices == null ? 0 : indices.Count];
            for (int i = 0; i < t.Length; i++)
            {
                t[i] = indices[i];
                if (t[i] < 0 || t[i] >= m_Vertices.Length)
                {
                    Debug.LogError("Mesh.SetTriangles: some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length);
                    return null;
                }
            }
            if (t.Length % 3 != 0) { Debug.LogError("Mesh.SetTriangles: index count must be a multiple of 3."); return null; }
            return t;
        }
        void CheckSub(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Mesh submesh index " + submesh + " out of range (subMeshCount " + m_SubMeshes.Count + ")");
        }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetTriangles((IList<int>)triangles, submesh, calculateBounds); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetTriangles((IList<int>)triangles, submesh, calculateBounds); }
        void SetTriangles(IList<int> triangles, int submesh, bool calculateBounds)
        {
            CheckSub(submesh);
            int[] t = Checked(triangles);
            if (t == null) return;
            m_SubMeshes[submesh] = t;
            if (calculateBounds) RecalculateBounds();
        }
        public int[] GetTriangles(int submesh) { CheckSub(submesh); return (int[])m_SubMeshes[submesh].Clone(); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var s in m_SubMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = m_Vertices[s[i]], b = m_Vertices[s[i + 1]], c = m_Vertices[s[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0];
            m_Colors = new Color[0];
            for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            m_Vertices = Copy(m_Vertices); m_Normals = Copy(m_Normals); m_Tangents = Copy(m_Tangents); m_Colors = Copy(m_Colors);
            m_UVs = new[] { Copy(m_UVs[0]), Copy(m_UVs[1]), Copy(m_UVs[2]), Copy(m_UVs[3]) };
            var subs = new List<int[]>();
            foreach (var s in m_SubMeshes) subs.Add(Copy(s));
            m_SubMeshes = subs;
        }
    }
}
