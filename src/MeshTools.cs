/*
 * Merges the meshes of every descendant that has both a MeshFilter and a MeshRenderer into new
 * child GameObjects, one per VertexBuffer. CombineChildren walks the hierarchy depth first through
 * AddRenderers. That method opens a new buffer whenever the next mesh would take the current one
 * past 32768 vertices, appends the mesh's vertices transformed into this object's space, and adds
 * each submesh's triangles to the index list of its material. Each buffer's Update then writes its
 * lists into a Mesh, which a new child GameObject uses with the buffer's materials. Awake can run
 * the combine and then destroy the original children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Combine a hierarchy of renderers/mashes into as few meshes as possible
/// </summary>
public class MeshTools : MonoBehaviour
{
    public bool combineOnAwake; //Compute Mesh on Awake
    public bool recalculateNormals;
    public bool destroyChildrenOnAwake; //Destroy all children GameObjects at startup
    public bool generateSecondaryUVs = true;
    public bool optimizeMesh = true;

    Transform m_Transform;
    MeshRenderer m_MeshRenderer;
    MeshFilter m_MeshFilter;

    /// <summary>
    /// Filled by AddRenderers in the order buffers are opened. CombineChildren creates one
    /// GameObject per entry.
    /// </summary>
    List<VertexBuffer> m_Vbos = new List<VertexBuffer>(); //List of buffers/meshes to fill
    /// <summary>
    /// The buffer now receiving meshes. Null makes AddRenderers open a new one.
    /// </summary>
    VertexBuffer m_Vbo; //Current combination buffer

    public Transform transform
    {
        get
        {
            // Cached on first read. It has the same name as Component.transform, so calls in this
            // class use the cache.
            if (m_Transform == null) m_Transform = GetComponent<Transform>();
            return m_Transform;
        }
    }

    public MeshRenderer meshRenderer
    {
        get
        {
            if (m_MeshRenderer == null) m_MeshRenderer = GetComponent<MeshRenderer>();
            // With no renderer present one is added with an empty material array, so reading this
            // property can change the GameObject.
            if (m_MeshRenderer == null)
            {
                m_MeshRenderer = gameObject.AddComponent<MeshRenderer>();
                m_MeshRenderer.sharedMaterials = new Material[0];
            }
            return m_MeshRenderer;
        }

    }

    public MeshFilter meshFilter
    {
        get
        {
            if (m_MeshFilter == null) m_MeshFilter = GetComponent<MeshFilter>();
            // Adds a MeshFilter when none exists.
            if (m_MeshFilter == null) m_MeshFilter = gameObject.AddComponent<MeshFilter>();
            return m_MeshFilter;
        }
    }

    //Combines renderers and destroy's outdated GameObjects
    void Awake()
    {
        // The combined objects are added after the original children, so only those first
        // children are destroyed.
        int childCount = transform.childCount;
        if (combineOnAwake) CombineChildren();
        if (destroyChildrenOnAwake) DestroyChildrenRecursive(transform, childCount);
    }

    //Combine renderers/meshes
    public void CombineChildren()
    {
        // Clears earlier buffers so repeated calls start from an empty list and a new buffer.
        if (m_Vbos == null) m_Vbos = new List<VertexBuffer>();
        else m_Vbos.Clear();
        // Null makes the first AddRenderers call open a fresh buffer.
        m_Vbo = null;

        // Only descendants are walked. The root's own renderer is never added. The vertices are in
        // the root's own space, so its scale doesn't count towards mirroring.
        for (int i = 0; i < transform.childCount; i++)
            AddRenderers(transform.GetChild(i), Vector3.one);

        for (int i = 0; i < m_Vbos.Count; i++)
        {
            var vbo = m_Vbos[i];
            // Writes the buffer's collected data into its Mesh, which has to happen before the
            // mesh is assigned below.
            vbo.Update();

            var go = new GameObject(vbo.name);
            // false keeps the new object's local transform at its defaults, so its mesh, built in
            // this object's space, lines up with the original objects.
            go.transform.SetParent(transform, false);

            MeshFilter mf = go.AddComponent<MeshFilter>();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mf.sharedMesh = vbo.mesh;
            mr.sharedMaterials = vbo.materials.ToArray();
        }
    }

    //Adds children of given transform to a VertexBuffer and continues the recursion
    public void AddRenderers(Transform trans, Vector3 scale)
    {
        // Scale is multiplied down from this object's children to trans. Only the sign of its
        // product is used below.
        var lossyScale = Vector3.Scale(scale, trans.localScale);
        // Children are handled before trans itself, so deeper meshes come first in each buffer.
        for (int i = 0; i < trans.childCount; i++)
        {
            AddRenderers(trans.GetChild(i), lossyScale);
        }

        MeshFilter mf = trans.GetComponent<MeshFilter>();
        MeshRenderer mr = trans.GetComponent<MeshRenderer>();
        // Objects without both components add no mesh, but their children have already been
        // visited.
        if (mf == null || mr == null)
            return;

        Mesh mesh = mf.sharedMesh;
        // With 30000 vertices already in the buffer, a 3000-vertex mesh gives 33000 > 32768 and
        // starts a new buffer, while a 2000-vertex mesh gives 32000 and joins the current one. A
        // mesh larger than 32768 vertices still goes whole into a fresh buffer.
        if (m_Vbo == null || m_Vbo.vertexCount + mesh.vertexCount > 32768)
        {
            // The name carries the buffer's position in the list, e.g. "Root : 0" and then "Root :
            // 1" for an object named Root.
            m_Vbo = new VertexBuffer(name + " : " + m_Vbos.Count, transform, generateSecondaryUVs, optimizeMesh, recalculateNormals);
            m_Vbos.Add(m_Vbo);
        }

        Material[] materials = mr.sharedMaterials;
        // Maps trans's local space into this object's local space: local to world first, then
        // world to this object.
        Matrix4x4 matrix = transform.worldToLocalMatrix * trans.localToWorldMatrix;
        string transName = trans.name;
        for (Transform parent = trans.parent; parent != null; parent = parent.parent)
            transName = parent.name + "/" + transName;

        // A negative product means an odd number of mirrored axes, which reverses triangle
        // winding. (-1, 1, 1) gives -1 and is flipped, while (-1, -1, 1) gives 1 and is not.
        bool isFlipped = lossyScale.x * lossyScale.y * lossyScale.z < 0;
        // A renderer whose material count differs from its mesh's submesh count is skipped
        // entirely, vertices included.
        if (materials.Length != mesh.subMeshCount || m_Vbo.materialCount != m_Vbo.subMeshCount)
            return;

        // Vertices go in before any triangles because AddVertices records the offset that
        // AddSubMesh adds to each index. They are kept even for submeshes skipped below.
        m_Vbo.AddVertices(mesh, matrix);
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            // Submeshes with no material add no triangles.
            if (materials[i] != null)
            {
                m_Vbo.AddSubMesh(materials[i], mesh.GetIndices(i), isFlipped);
            }
        }
    }

    //Destroy children of object attached
    public void DestroyChildren()
    {
        DestroyChildrenRecursive(transform, transform.childCount);
    }

    //Destroy children (recursive)
    private void DestroyChildrenRecursive(Transform trans, int childCount)
    {
        // Children are gathered first and destroyed afterwards, so DestroyImmediate can't shift
        // the indices GetChild reads. Each child's own children are destroyed before it.
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < childCount; i++)
        {
            Transform child = trans.GetChild(i);
            DestroyChildrenRecursive(child, child.childCount);
            objects.Add(child.gameObject);
        }

        for (int i = 0; i < objects.Count; i++)
        {
            DestroyImmediate(objects[i]);
        }

        objects.Clear();
        objects = null;
    }

    //Collects vertices and per-material indices and writes them into a mesh
    public class VertexBuffer
    {
        string m_Name;
        /// <summary>
        /// Vertex count before the latest AddVertices call. AddSubMesh adds it to each source
        /// index.
        /// </summary>
        int m_IndexOffset;
        Transform m_RootTransform;
        bool m_RecalculateNormals;
        Mesh m_Mesh = new Mesh();
        List<Material> m_Materials = new List<Material>();
        List<Vector3> m_Vertices = new List<Vector3>();
        List<Vector3> m_Normals = new List<Vector3>();
        List<Vector4> m_Tangents = new List<Vector4>();
        List<Vector2> m_Uv1s = new List<Vector2>();
        List<Vector2> m_Uv2s = new List<Vector2>();
        List<Color32> m_Colors = new List<Color32>();
        /// <summary>
        /// One index list per material, at the same position as that material in m_Materials.
        /// </summary>
        List<List<int>> m_Indices = new List<List<int>>();
        bool m_GenerateSecondaryUVs = true;
        bool m_OptimizeMesh = true;

        /// <summary>
        /// The flags default to false here. AddRenderers passes the component's own settings.
        /// </summary>
        public VertexBuffer(string name, Transform transform, bool generateSecondaryUVs = false, bool optimizeMesh = false, bool recalculateNormals = false)
        {
            m_Name = name;
            m_Mesh = new Mesh();
            m_Mesh.name = name + "_Mesh";
            m_RootTransform = transform;
            m_GenerateSecondaryUVs = generateSecondaryUVs;
            m_OptimizeMesh = optimizeMesh;
            m_RecalculateNormals = recalculateNormals;
        }

        public string name
        {
            get { return m_Name; }
        }

        public Mesh mesh
        {
            get
            {
                // Returns a new empty Mesh if the stored one is null.
                if (m_Mesh == null) m_Mesh = new Mesh();
                return m_Mesh;
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Count; }
        }

        public int subMeshCount
        {
            get { return m_Indices.Count; }
        }

        public int materialCount
        {
            get { return m_Materials.Count; }
        }

        public List<Material> materials
        {
            get
            {
                if (m_Materials == null) m_Materials = new List<Material>();
                return m_Materials;
            }
        }

        //Reset all buffers
        public void Clear()
        {
            // Empties every list and the Mesh. Materials and index lists are cleared together, so
            // their positions stay matched.
            m_IndexOffset = 0;
            m_Materials.Clear();
            m_Mesh.Clear();
            m_Vertices.Clear();
            m_Normals.Clear();
            m_Tangents.Clear();
            m_Uv1s.Clear();
            m_Uv2s.Clear();
            m_Colors.Clear();
            m_Indices.Clear();
        }

        //Append the vertex data of a mesh, transformed into the root's space
        public void AddVertices(Mesh subMesh, Matrix4x4 subMatrix)
        {
            // Recorded before appending, so it is the index this mesh's first vertex receives:
            // with 120 vertices already stored, source index 0 becomes 120.
            m_IndexOffset = m_Vertices.Count;
            Vector3[] vertices = subMesh.vertices;
            Vector3[] normals = subMesh.normals;
            Vector4[] tangents = subMesh.tangents;
            Vector2[] uv1s = subMesh.uv;
            Vector2[] uv2s = subMesh.uv2;
            Color32[] colors = subMesh.colors32;
            // Normals take the inverse transpose, which keeps them perpendicular to the surface
            // under non-uniform scale.
            Matrix4x4 normalMatrix = subMatrix.inverse.transpose;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Positions take the translation. Normals and tangents go through MultiplyVector,
                // which ignores it. A tangent's w (its handedness) is kept.
                m_Vertices.Add(subMatrix.MultiplyPoint3x4(vertices[i]));
                // Every list gets one entry per vertex, a default where the source mesh has none,
                // so the lists stay in step with m_Vertices.
                m_Normals.Add(i < normals.Length ? normalMatrix.MultiplyVector(normals[i]).normalized : Vector3.zero);
                // A mesh without tangents gets zero tangents with a w of 0.
                Vector4 tangent = i < tangents.Length ? tangents[i] : Vector4.zero;
                Vector3 direction = subMatrix.MultiplyVector(tangent);
                m_Tangents.Add(new Vector4(direction.x, direction.y, direction.z, tangent.w));
                m_Uv1s.Add(i < uv1s.Length ? uv1s[i] : Vector2.zero);
                m_Uv2s.Add(i < uv2s.Length ? uv2s[i] : Vector2.zero);
                // Missing colors default to opaque white.
                m_Colors.Add(i < colors.Length ? colors[i] : new Color32(255, 255, 255, 255));
            }
        }

        //Append the triangles of a submesh to the list belonging to its material
        public void AddSubMesh(Material subMaterial, int[] subIndices, bool isFlipped)
        {
            // Materials are matched with Contains and IndexOf, so the same material from several
            // meshes shares one index list and one submesh.
            int materialIndex = m_Materials.Contains(subMaterial) ? m_Materials.IndexOf(subMaterial) : m_Materials.Count;
            if (materialIndex == m_Materials.Count)
                m_Materials.Add(subMaterial);
            // A new material's index equals the current list count, so a matching list is added.
            // An existing material reuses its list.
            if (materialIndex == m_Indices.Count)
                m_Indices.Add(new List<int>(subIndices.Length));

            // Reads whole triples only, ignoring a trailing one or two indices. A mirrored mesh
            // gets each triangle reversed: with an offset of 100, (0, 1, 2) becomes 102, 101, 100.
            for (int i = 0; i < subIndices.Length - 2; i += 3)
            {
                if (isFlipped)
                {
                    m_Indices[materialIndex].Add(subIndices[i + 2] + m_IndexOffset);
                    m_Indices[materialIndex].Add(subIndices[i + 1] + m_IndexOffset);
                    m_Indices[materialIndex].Add(subIndices[i] + m_IndexOffset);
                }
                else
                {
                    m_Indices[materialIndex].Add(subIndices[i] + m_IndexOffset);
                    m_Indices[materialIndex].Add(subIndices[i + 1] + m_IndexOffset);
                    m_Indices[materialIndex].Add(subIndices[i + 2] + m_IndexOffset);
                }
            }
        }

        //Write the collected data into the mesh
        public void Update()
        {
            // Above 65536 vertices the method logs and returns, leaving the mesh as it was.
            if (m_Vertices.Count > 65536)
            {
                Debug.LogError("Mesh count too high: " + m_Vertices.Count);
                return;
            }

            m_Mesh.SetVertices(m_Vertices);
            // AddVertices adds one entry to every list per vertex, so these counts match the
            // vertex count whenever vertices exist.
            if (m_Normals.Count > 0)
                m_Mesh.SetNormals(m_Normals);
            if (m_Tangents.Count > 0)
                m_Mesh.SetTangents(m_Tangents);
            if (m_Uv1s.Count > 0)
                m_Mesh.SetUVs(0, m_Uv1s);
            if (m_Uv2s.Count > 0)
                m_Mesh.SetUVs(1, m_Uv2s);
            if (m_Colors.Count > 0)
                m_Mesh.SetColors(m_Colors);

            // The submesh count is set before the triangle lists, giving one submesh per material
            // in m_Materials order.
            m_Mesh.subMeshCount = m_Indices.Count;
            for (int i = 0; i < m_Indices.Count; i++)
                m_Mesh.SetTriangles(m_Indices[i], i, true);

            m_Mesh.RecalculateBounds();
            // Runs after SetNormals, replacing the copied normals with ones computed from the
            // triangles.
            if (m_RecalculateNormals)
                m_Mesh.RecalculateNormals();
        }

        //Log the contents of the mesh
        public void DebugMesh()
        {
            // Logs one line per array entry, then one line per triangle for each submesh.
            Debug.Log("vertices: ");
            Vector3[] vertices = m_Mesh.vertices;
            if (vertices != null)
            {
                for (int i = 0; i < vertices.Length; i++)
                    Debug.Log(i + " : " + vertices[i]);
            }

            Debug.Log("normals: ");
            Vector3[] normals = m_Mesh.normals;
            if (normals != null)
            {
                for (int i = 0; i < normals.Length; i++)
                    Debug.Log(i + " : " + normals[i]);
            }

            Debug.Log("tangents: ");
            Vector4[] tangents = m_Mesh.tangents;
            if (tangents != null)
            {
                for (int i = 0; i < tangents.Length; i++)
                    Debug.Log(i + " : " + tangents[i]);
            }

            Debug.Log("uv1s: ");
            Vector2[] uv1s = m_Mesh.uv;
            if (uv1s != null)
            {
                for (int i = 0; i < uv1s.Length; i++)
                    Debug.Log(i + " : " + uv1s[i]);
            }

            Debug.Log("uv2a: ");
            Vector2[] uv2s = m_Mesh.uv2;
            if (uv2s != null)
            {
                for (int i = 0; i < uv2s.Length; i++)
                    Debug.Log(i + " : " + uv2s[i]);
            }

            Debug.Log("indices: ");
            for (int subMesh = 0; subMesh < m_Mesh.subMeshCount; subMesh++)
            {
                int[] indices = m_Mesh.GetIndices(subMesh);
                // Steps by three, so trailing indices that don't form a triangle are not logged.
                for (int i = 0; i < indices.Length - 2; i += 3)
                    Debug.Log(subMesh + " : " + indices[i] + ", " + indices[i + 1] + ", " + indices[i + 2]);
            }
        }
    }
}
