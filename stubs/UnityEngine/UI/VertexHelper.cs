// Stand-in for Unity's UIVertex and VertexHelper (UnityEngine / UnityEngine.UI): UI mesh vertex lists.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct UIVertex
    {
        /// <summary>
        /// Unity's UIVertex also carries further UV channels (uv1 and up), which this stub lacks.
        /// Any data a mesh modifier puts there does not exist here.
        /// </summary>
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0;
        public static UIVertex simpleVert
        {
            get { return new UIVertex { normal = new Vector3(0, 0, -1), tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) }; }
        }
    }
}

namespace UnityEngine.UI
{
    public partial class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public VertexHelper() { }
        public int currentVertCount { get { return m_Verts.Count; } }
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() { Clear(); }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Verts.Add(v);
        }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        // A triangle stream: every three vertices are one triangle.
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = m_Verts.Count;
            m_Verts.AddRange(verts);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        // Expands the indexed mesh into a triangle stream.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }

        /// <summary>
        /// Not part of Unity's VertexHelper: each call returns a fresh copy of the vertex or index
        /// list for the host side.
        /// </summary>
        public List<UIVertex> HostVertices() { return new List<UIVertex>(m_Verts); }
        public List<int> HostIndices() { return new List<int>(m_Indices); }
    }
}
