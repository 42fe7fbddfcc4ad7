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
        public int sortingOrder { get; set; }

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

        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
        public Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds();
                if (transform == null) return lb;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = lb.center, e = lb.extents;
                var wb = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    wb.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return wb;
            }
        }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            var mf = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : base.LocalBounds();
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds(); }
    }

    public sealed partial class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced) { var c = (Mesh)Object.Instantiate(m_Mesh); c.name = m_Mesh.name + " Instance"; m_Mesh = c; m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
