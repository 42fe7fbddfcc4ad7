/*
 * Builds combined meshes from this object's hierarchy, either on demand or in Awake. All
 * enumerator work runs synchronously through StartEditorCoroutine rather than Unity's coroutine
 * scheduler. ComputeMesh sets the shared static flag, progress callback and start time, then
 * drains ComputeMeshCoroutine. That coroutine fills one base VertexBuffer, optionally runs the
 * buffer's Simplify and SubDivide enumerators, and turns each non-empty resulting buffer into a
 * new child GameObject with a MeshFilter and MeshRenderer. VertexData and TriangleData keep
 * per-vertex and per-triangle state, and TriangleData reads VertexBuffer's static vertex list and
 * replacement map, caching area and normal until Dirty is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvviVan
{
    [ExecuteInEditMode]
    public class MeshTools2 : MonoBehaviour
    {
        public bool combineChildren = true;

        /// <summary>
        /// Shared by every instance. ComputeMesh sets it, and each EditorWaitForSeconds call sets
        /// it again and measures elapsed time from it.
        /// </summary>
        public static float s_StartTime;

        /// Recalculate all normals on the finished mesh
        public bool recalculateNormals;
        /// Automatically compute mesh with input settings during Awake();
        public bool combineOnAwake;
        /// Destroy all children after computation - only do this when you want an optimized mesh permanently
        public bool destroyChildrenOnAwake;
        public bool generateSecondaryUVs = true;
        public bool optimizeMesh = true;
        /// Maximum number of subdivision levels
        public int maxDivisionLevels = 5;
        /// Maximum ratio between two sides of the bounds for the mesh to count as uniform
        public float divisionSlimnessRatio = 8f;
        [Range(0, 1)]
        public float preserveSurfaceArea = .5f;
        [Range(0, 1)]
        public float preserveNormals = .5f;
        [Range(0, 1)]
        public float preserveUvs = .5f;
        /// Simplify the combined mesh before subdividing
        public bool simplifyMesh;
        /// Threshold passed to the simplification
        public float simplifyThreshold;
        public int minimumDivisionLevels;

        /// Cache transform
        Transform m_Transform;
        /// Cache renderer
        MeshRenderer m_MeshRenderer;
        /// Cache filter
        MeshFilter m_MeshFilter;

        /// List of buffers/meshes to fill
        private List<VertexBuffer> m_Vbos = new List<VertexBuffer>();
        /// Current combination buffer
        private VertexBuffer m_BaseVbo;

        #region Progress Events
        /// On Progress Calculate Delegate
        public static UnityEngine.Events.UnityAction<string, string, float> s_OnComputeProgress;
        /// Whether a mesh computation is running
        public static bool s_ComputeMesh = false;

        /// <summary> Runs an enumerator to its end while a computation is running </summary>
        public static void StartEditorCoroutine(System.Collections.IEnumerator enumerator)
        {
            // MoveNext is evaluated first, so one step always runs even when the flag is already
            // false. The body is empty because all work happens inside MoveNext, and enumerators
            // started from inside a step are drained before that step returns, so the whole
            // computation finishes within the calling frame.
            while (enumerator.MoveNext() && s_ComputeMesh == true)
            {
            }
        }
        #endregion

        /// <summary>
        /// Caches the Transform on first read. It has the same name as Component.transform, so code
        /// in this class goes through this cache.
        /// </summary>
        public Transform transform
        {
            get
            {
                if (m_Transform == null)
                    m_Transform = gameObject.GetComponent<Transform>();
                return m_Transform;
            }
        }

        public MeshRenderer meshRenderer
        {
            get
            {
                if (m_MeshRenderer == null)
                    m_MeshRenderer = gameObject.GetComponent<MeshRenderer>();
                // With no renderer present one is added with an empty material array, so reading
                // this property can change the GameObject.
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
                if (m_MeshFilter == null)
                    m_MeshFilter = gameObject.GetComponent<MeshFilter>();
                // Adds a MeshFilter when none exists, so reading this property can change the
                // GameObject.
                if (m_MeshFilter == null)
                    m_MeshFilter = gameObject.AddComponent<MeshFilter>();
                return m_MeshFilter;
            }
        }

        //Combines renderers and destroy's outdated GameObjects
        private void Awake()
        {
            // With ExecuteInEditMode this also runs in the editor. The combine step comes first
            // because it reads the children. The combined objects are added after the original
            // children, so only those first children are destroyed.
            int childCount = transform.childCount;
            if (combineOnAwake)
                ComputeMesh();
            if (destroyChildrenOnAwake)
                DestroyChildrenRecursive(transform, childCount);
        }

        /// <summary>
        /// Start Processing Mesh
        /// </summary>
        public void ComputeMesh(UnityEngine.Events.UnityAction<string, string, float> onComputeProgress = null)
        {
            s_ComputeMesh = true;
            // A null callback becomes an empty delegate, so s_OnComputeProgress can be invoked
            // without a null check.
            s_OnComputeProgress = onComputeProgress ?? delegate { };
            s_StartTime = Time.realtimeSinceStartup;
            // Returns only after ComputeMeshCoroutine finishes or s_ComputeMesh is set to false.
            StartEditorCoroutine(ComputeMeshCoroutine());
        }

        /// <summary>
        /// Wait for seconds coroutine
        /// </summary>
        /// <param name="seconds">How long to wait</param>
        /// <returns></returns>
        public static IEnumerator EditorWaitForSeconds(float seconds)
        {
            // Overwrites the shared start time, so the value ComputeMesh stored is replaced by any
            // wait.
            s_StartTime = Time.realtimeSinceStartup;
            float duration = 0f;
            // Yields null each step until the real time since the start passes seconds. Under
            // StartEditorCoroutine this becomes a busy loop, and a seconds value of zero or less
            // ends without yielding.
            while (duration < seconds)
            {
                duration = Time.realtimeSinceStartup - s_StartTime;
                yield return null;
            }
        }

        /// <summary>
        /// Combine renderers/meshes
        /// </summary>
        public IEnumerator ComputeMeshCoroutine()
        {
            Debug.Log("ResetBuffers");
            // Each run rebuilds the output list from scratch. Child GameObjects made by an earlier
            // run are not removed here.
            m_Vbos.Clear();
            m_BaseVbo = new VertexBuffer(name + "_Combined", transform);

            Debug.Log("Adding Renderers");
            // Drained to completion before the vertex counts below are read.
            StartEditorCoroutine(m_BaseVbo.AddRenderer(transform, combineChildren));

            Debug.Log("AddRenderer complete: Total Vertex Count: " + m_BaseVbo.addedVertexCount + " : " + m_BaseVbo.vertexCount);
            // An empty base buffer ends the coroutine before any GameObject is created.
            if (m_BaseVbo.vertexCount == 0)
            {
                Debug.Log("No Renderers found to combine");
                yield break;
            }

            if (simplifyMesh)
            {
                // indexCount / 3 is integer division, so 10 indices log as 3 triangles.
                Debug.Log("Simplify Mesh Before. Vert: " + m_BaseVbo.vertexCount + " Tris: " + m_BaseVbo.indexCount / 3);
                StartEditorCoroutine(m_BaseVbo.Simplify(simplifyThreshold));
                Debug.Log("Simplify Mesh After. Vert: " + m_BaseVbo.vertexCount + " Tris: " + m_BaseVbo.indexCount / 3);
            }

            // With combineChildren off, the combined buffer is handed on whole instead of
            // subdivided.
            if (combineChildren)
            {
                Debug.Log("Subdivide Mesh Before. SubDivisions: " + m_Vbos.Count);
                // Each flag compares one ratio of the bounds sides with divisionSlimnessRatio. For
                // a size of (16, 1, 4) and a ratio of 8: x/y = 16 makes xzIsUniform false, x/z = 4
                // makes xyIsUniform true, and z/x = 0.25 makes zxIsUniform true. A zero divisor
                // makes the ratio infinite, or NaN when both sides are zero, and the flag false.
                bool xzIsUniform = m_BaseVbo.bounds.size.x / m_BaseVbo.bounds.size.y < divisionSlimnessRatio;
                bool xyIsUniform = m_BaseVbo.bounds.size.x / m_BaseVbo.bounds.size.z < divisionSlimnessRatio;
                bool zxIsUniform = m_BaseVbo.bounds.size.z / m_BaseVbo.bounds.size.x < divisionSlimnessRatio;
                // m_Vbos was cleared above, so the "Before" log always reports 0. SubDivide
                // receives the list, and the "After" count is whatever it left there.
                StartEditorCoroutine(m_BaseVbo.SubDivide(m_Vbos, minimumDivisionLevels, maxDivisionLevels, divisionSlimnessRatio, xzIsUniform, xyIsUniform, zxIsUniform));
                Debug.Log("Subdivide Mesh After. SubDivisions: " + m_Vbos.Count);
            }
            else
            {
                m_Vbos.Add(m_BaseVbo);
            }

            Debug.Log("Create GameObjects");
            for (int i = 0; i < m_Vbos.Count; i++)
            {
                VertexBuffer subVbo = m_Vbos[i];

                // Empty buffers produce no GameObject.
                if (subVbo.vertexCount == 0)
                    continue;

                // The buffer's mesh is built with the three flags before the child object that
                // uses it is created.
                subVbo.UpdateMesh(generateSecondaryUVs, recalculateNormals, optimizeMesh);

                var subGO = new GameObject(subVbo.name);
                // false parents the new object without keeping a world position, so its local
                // position, rotation and scale stay at their defaults under this transform.
                subGO.transform.SetParent(transform, false);

                MeshFilter subMeshFilter = subGO.AddComponent<MeshFilter>();
                MeshRenderer subMeshRenderer = subGO.AddComponent<MeshRenderer>();
                subMeshFilter.sharedMesh = subVbo.mesh;
                // ToArray gives the renderer its own array copied from the buffer's material list.
                subMeshRenderer.sharedMaterials = subVbo.materials.ToArray();

                Debug.Log("Created: " + subVbo.name + " vertexCount: " + subVbo.mesh.vertexCount + " submeshCount: " + subVbo.mesh.subMeshCount);

                // One object is created per step. StartEditorCoroutine moves straight on to the
                // next.
                yield return null;
            }
        }

        /// <summary>
        /// Destroy children of object attached
        /// </summary>
        public void DestroyChildren()
        {
            // Takes the current child count, so every child of this object is destroyed.
            DestroyChildrenRecursive(transform, transform.childCount);
        }

        /// <summary>
        /// Destroy children (recursive)
        /// </summary>
        private void DestroyChildrenRecursive(Transform trans, int childCount)
        {
            // Children are collected first and destroyed afterwards, so DestroyImmediate can't
            // shift the indices GetChild is reading. The recursion goes depth first, destroying
            // grandchildren before their parent.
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
    }

    /// <summary>
    /// Per-vertex attributes plus bookkeeping: the submesh it belongs to, the triangles and
    /// neighbour indices linked to it, and cached cost values.
    /// </summary>
    public class VertexData
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Vector2 uv0;
        public Vector2 uv1;

        public Color32 color;

        public int subMesh;
        public List<int> triangles;

        public HashSet<int> neighbors;

        public float initialCost;
        public float replacementCost;
        public int replacementIndex;

        public bool costIsDirty;

        /// <summary>
        /// Marks the cost for recomputation. A replacementIndex of -1 stands for no replacement
        /// chosen, and an infinite replacementCost lets any finite cost compare lower.
        /// </summary>
        public void SetDirty()
        {
            costIsDirty = true;
            initialCost = 0;
            replacementIndex = -1;
            replacementCost = float.PositiveInfinity;
        }
    }

    /// <summary>
    /// Three vertex indices into VertexBuffer.s_Vertices with a lazily computed area and normal.
    /// Both getters first resolve replaced indices, and a triangle with zero area or normal adds
    /// itself once to VertexBuffer.s_RemovedTriangles.
    /// </summary>
    public class TriangleData
    {
        public TriangleData(int index1, int index2, int index3)
        {
            m_Indices = new List<int>() { index1, index2, index3 };
            m_IsDirty = true;
            m_Area = -1;
            m_Normal = Vector3.zero;
        }

        private float m_Area;
        private List<int> m_Indices = new List<int>(3);
        private bool m_IsDirty = true;
        private Vector3 m_Normal = Vector3.zero;

        public float Area
        {
            get
            {
                // -1 marks an area not yet computed, since a real area is never negative.
                if (m_Area == -1)
                {
                    MakeReplacements();
                    Vector3 vertex0 = VertexBuffer.s_Vertices[m_Indices[0]].position;
                    Vector3 vertex1 = VertexBuffer.s_Vertices[m_Indices[1]].position;
                    Vector3 vertex2 = VertexBuffer.s_Vertices[m_Indices[2]].position;
                    float aSide = (vertex0 - vertex1).magnitude;
                    float bSide = (vertex1 - vertex2).magnitude;
                    float cSide = (vertex2 - vertex0).magnitude;
                    float semiPerimeter = (aSide + bSide + cSide) / 2;
                    // Heron's formula. Sides 3, 4 and 5 give a semi-perimeter of 6 and an area of
                    // sqrt(6·3·2·1) = 6.
                    m_Area = Mathf.Sqrt(semiPerimeter * (semiPerimeter - aSide) * (semiPerimeter - bSide) * (semiPerimeter - cSide));
                    // Collinear or repeated vertices give an area of 0. The Contains check keeps
                    // the triangle from being listed twice.
                    if (m_Area == 0)
                    {
                        if (!VertexBuffer.s_RemovedTriangles.Contains(this))
                            VertexBuffer.s_RemovedTriangles.Add(this);
                    }
                }
                return m_Area;
            }
        }

        public Vector3 Normal
        {
            get
            {
                // A zero normal marks the cache as empty. For a degenerate triangle, whose cross
                // product is zero, the computation and list check therefore run again on every
                // read.
                if (m_Normal == Vector3.zero)
                {
                    MakeReplacements();
                    Vector3 vertex0 = VertexBuffer.s_Vertices[m_Indices[0]].position;
                    Vector3 vertex1 = VertexBuffer.s_Vertices[m_Indices[1]].position;
                    Vector3 vertex2 = VertexBuffer.s_Vertices[m_Indices[2]].position;
                    // Not normalized. (v1 - v0) × (v2 - v1) equals (v1 - v0) × (v2 - v0), whose
                    // length is twice the area, so points (0,0,0), (1,0,0) and (0,1,0) give
                    // (0,0,1).
                    m_Normal = Vector3.Cross(vertex1 - vertex0, vertex2 - vertex1);
                    if (m_Normal.sqrMagnitude == 0)
                    {
                        if (!VertexBuffer.s_RemovedTriangles.Contains(this))
                            VertexBuffer.s_RemovedTriangles.Add(this);
                    }
                }
                return m_Normal;
            }
        }

        /// <summary>
        /// Call after positions or replacements change, so both getters recompute on the next read.
        /// </summary>
        public void Dirty()
        {
            m_Area = -1;
            m_Normal = Vector3.zero;
        }

        private void MakeReplacements()
        {
            for (int i = 0; i < m_Indices.Count; i++)
            {
                // Follows chains of replacements to their end: with 5→9 and 9→12 in the map, index
                // 5 becomes 12. The resolved index is stored, so later reads skip the chain.
                while (VertexBuffer.s_ReplacedVertexIndices.ContainsKey(m_Indices[i]))
                {
                    m_Indices[i] = VertexBuffer.s_ReplacedVertexIndices[m_Indices[i]];
                }
            }
            m_IsDirty = false;
        }
    }
}
