// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter (UnityEngine): material slots, instancing on read.
using System;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        internal bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        bool[] m_Instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value; m_Instanced[0] = false;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = new bool[m_Materials.Length]; }
        }

        Material Instance(int i)
        {
            Material m = m_Materials[i];
            if (m == null || m_Instanced[i]) return m;
            var copy = new Material(m);
            copy.name = m.name + " (Instance)";
            m_Materials[i] = copy; m_Instanced[i] = true;
            return copy;
        }
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (value != null) m_Instanced[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed partial class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
    }
}
