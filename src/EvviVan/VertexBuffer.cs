/*
 * Gathers triangles from a transform's MeshFilter and MeshRenderer pairs into one vertex list and
 * material-keyed submeshes, all in the local space of a root transform, then can simplify them,
 * split them into smaller buffers and write them to a Unity Mesh. AddRenderer feeds AddVert and
 * AddTriangle, which group triangle indices by material and grow a box around triangle centers.
 * Simplify copies the data into static working lists shared by every instance and runs a binary
 * min-heap of vertex indices ordered by collapse cost. From the collapses it records, it rebuilds
 * the vertex and index lists. SubDivide splits a buffer into spatial parts per enabled axis and
 * recurses on them, and UpdateMesh copies the final lists into the Mesh. The coroutines report
 * progress through MeshTools2.s_OnComputeProgress, and recursive runs are started through
 * MeshTools2.StartEditorCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvviVan
{
    /// <summary>
    /// Holds one mergeable mesh as parallel lists: m_Materials[i] is the material drawn by the
    /// triangle indices in m_Submeshes[i], and every value in those index lists is a position in
    /// m_Vertices.
    /// </summary>
    public class VertexBuffer : IDisposable
    {
        /// <summary>
        /// Also used as the prefix for the Mesh name and for child buffer names made by SubDivide,
        /// such as "name_0" to "name_7".
        /// </summary>
        private string m_Name;
        /// <summary>
        /// Created in the constructor and destroyed in Dispose; the mesh property builds a fresh
        /// one if it has been nulled.
        /// </summary>
        private Mesh m_Mesh;
        /// <summary>
        /// Encloses triangle centers rather than every vertex, since only AddTriangle grows it;
        /// SubDivide splits triangles at its center.
        /// </summary>
        private Bounds m_Bounds = new Bounds();
        /// <summary>
        /// False until the first triangle arrives, which then sets the box to a zero-size box at
        /// that triangle's center.
        /// </summary>
        private bool m_BoundsInitialized;

        /// <summary>
        /// Target space for every stored position; child buffers made by SubDivide share the same
        /// root.
        /// </summary>
        public Transform m_Root;

        /// <summary>
        /// Pooled from UnityEngine.UI's ListPool and handed back in Dispose, so these lists must
        /// not be used after Dispose.
        /// </summary>
        private List<Material> m_Materials = ListPool<Material>.Get();
        private List<VertexData> m_Vertices = ListPool<VertexData>.Get();
        private HashSet<VertexData> m_VerticesHash = HashSetPool<VertexData>.Get();
        /// <summary>
        /// One index list per material, three indices per triangle, each list also taken from the
        /// pool in AddTriangle.
        /// </summary>
        private List<List<int>> m_Submeshes = ListPool<List<int>>.Get();

        /// <summary>
        /// Working copy of the vertices used by Simplify and the heap methods; being static, it is
        /// shared by every buffer.
        /// </summary>
        public static List<VertexData> s_Vertices = null;
        public static List<List<int>> s_Submeshes = null;
        /// <summary>
        /// Array form of the binary min-heap: each entry is a vertex index, entry 0 has the lowest
        /// replacementCost, and the children of entry k sit at 2k+1 and 2k+2.
        /// </summary>
        public static List<int> s_SortedCost = null;
        /// <summary>
        /// Maps each collapsed vertex to the vertex it was merged into; entries can chain, so
        /// lookups walk the chain until the key is absent.
        /// </summary>
        public static Dictionary<int, int> s_ReplacedVertexIndices = null;
        /// <summary>
        /// Filled at the end of Simplify with old vertex index to compacted index for every vertex
        /// that survived.
        /// </summary>
        public static Dictionary<int, int> s_ShiftedVertexIndices = null;
        public static HashSet<TriangleData> s_RemovedTriangles = null;
        /// <summary>
        /// Candidate vertices already scored during one cost calculation, so a neighbor shared by
        /// several triangles is scored once.
        /// </summary>
        public static HashSet<int> s_CheckedReplacements = null;

        public static System.Diagnostics.Stopwatch s_Stopwatch = null;
        public static bool s_Cancelled;
        /// <summary>
        /// Heap size, kept equal to s_SortedCost.Count by insert and deleteMin.
        /// </summary>
        public static int s_NumberOfItems;
        /// <summary>
        /// Counts every AddVert call on this buffer; Clear does not reset it.
        /// </summary>
        public int addedVertexCount = 0;

        /// <summary>
        /// The static working collections are created only when still null, so later buffers reuse
        /// those made by the first one.
        /// </summary>
        public VertexBuffer(string name, Transform root)
        {
            m_Name = name;
            m_Mesh = new Mesh();
            m_Mesh.name = name + "_Mesh";
            m_Root = root;
            m_BoundsInitialized = false;
            if (s_Vertices == null)
            {
                s_Vertices = new List<VertexData>();
            }
            if (s_Submeshes == null)
            {
                s_Submeshes = new List<List<int>>();
            }
            if (s_SortedCost == null)
            {
                s_SortedCost = new List<int>();
            }
            if (s_ReplacedVertexIndices == null)
            {
                s_ReplacedVertexIndices = new Dictionary<int, int>();
            }
            if (s_ShiftedVertexIndices == null)
            {
                s_ShiftedVertexIndices = new Dictionary<int, int>();
            }
            if (s_RemovedTriangles == null)
            {
                s_RemovedTriangles = new HashSet<TriangleData>();
            }
            if (s_CheckedReplacements == null)
            {
                s_CheckedReplacements = new HashSet<int>();
            }
            if (s_Stopwatch == null)
            {
                s_Stopwatch = new System.Diagnostics.Stopwatch();
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Count; }
        }

        public int subMeshCount
        {
            get { return m_Submeshes.Count; }
        }

        /// <summary>
        /// Sum of all submesh index counts, three per triangle; for example, submeshes holding 6
        /// and 9 indices give 15.
        /// </summary>
        public int indexCount
        {
            get
            {
                var result = 0;
                for (int i = 0; i < m_Submeshes.Count; i++)
                {
                    result += m_Submeshes[i].Count;
                }

                return result;
            }
        }

        public int materialCount
        {
            get { return m_Materials.Count; }
        }

        public string name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// After Dispose the field is null, and this returns a new, unnamed empty Mesh instead.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                }

                return m_Mesh;
            }
        }

        /// <summary>
        /// Same order as the submeshes, so materials[i] belongs to submesh i of the built mesh.
        /// </summary>
        public List<Material> materials
        {
            get
            {
                if (m_Materials == null)
                {
                    m_Materials = ListPool<Material>.Get();
                }

                return m_Materials;
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
        }


        /// <summary>
        /// Empties everything but keeps the pooled lists for reuse; the mesh is cleared, not
        /// destroyed, and m_Bounds keeps its old value until the next triangle resets it.
        /// </summary>
        public void Clear()
        {
            m_Mesh.Clear();
            m_Materials.Clear();
            m_Vertices.Clear();
            m_VerticesHash.Clear();
            m_BoundsInitialized = false;

            // Each inner index list is emptied before the outer list drops it.
            for (int i = 0; i < m_Submeshes.Count; i++)
            {
                m_Submeshes[i].Clear();
            }

            m_Submeshes.Clear();
        }


        /// <summary>
        /// Returns every pooled list, including each submesh list, to its pool, destroys the mesh
        /// and drops the references. Later calls that touch the lists will fail, apart from mesh
        /// and materials, which rebuild themselves.
        /// </summary>
        public void Dispose()
        {
            ListPool<Material>.Release(m_Materials);
            ListPool<VertexData>.Release(m_Vertices);
            HashSetPool<VertexData>.Release(m_VerticesHash);

            for (int i = 0; i < m_Submeshes.Count; i++)
            {
                ListPool<int>.Release(m_Submeshes[i]);
            }

            ListPool<List<int>>.Release(m_Submeshes);
            UnityEngine.Object.DestroyImmediate(m_Mesh);
            m_Mesh = null;
            m_Materials = null;
            m_Vertices = null;
            m_VerticesHash = null;
            m_Submeshes = null;
            m_BoundsInitialized = false;
        }

        /// <summary>
        /// Appends the geometry of trans, converted into m_Root's local space, to this buffer; with
        /// addChildren it also starts the same work for every child transform.
        /// </summary>
        public IEnumerator AddRenderer(Transform trans, bool addChildren)
        {
            // Each child is started through MeshTools2.StartEditorCoroutine with addChildren set,
            // so the whole hierarchy below trans is walked. Progress is the share of children
            // started so far; the fourth of four children reports 3 / 4 = 0.75.
            if (addChildren)
            {
                for (int i = 0; i < trans.childCount; i++)
                {
                    MeshTools2.s_OnComputeProgress.Invoke("Consolodating Renderers", trans.name,
                        i / (float) trans.childCount);
                    MeshTools2.StartEditorCoroutine(AddRenderer(trans.GetChild(i), true));
                }
            }

            // A transform whose name contains "LOD0" adds no geometry of its own, though its
            // children were already started above.
            if (trans.name.Contains("LOD0"))
            {
                yield break;
            }

            var subMesh = trans.GetComponent<MeshFilter>();
            var subRenderer = trans.GetComponent<MeshRenderer>();

            // Both components are needed: the filter supplies the geometry and the renderer
            // supplies one material per submesh.
            if (subMesh == null || subRenderer == null)
            {
                yield break;
            }

            var originalMesh = subMesh.sharedMesh;
            var subMaterials = subRenderer.sharedMaterials;

            // translate local vertex data to new mesh local space;
            Matrix4x4 localToLocal = m_Root.worldToLocalMatrix * trans.localToWorldMatrix;
            // Normals take the inverse transpose, which keeps them perpendicular to the surface
            // under non-uniform scale.
            Matrix4x4 normalToLocal = localToLocal.inverse.transpose;
            // Vertices of this mesh are appended after those already held, so source index k
            // becomes indexOffset + k; with 100 vertices already stored, index 3 becomes 103.
            int indexOffset = m_Vertices.Count;
            // A negative determinant means the combined transform mirrors the geometry, which
            // reverses triangle winding; the index swap below restores it.
            var isFlipped = localToLocal.determinant < 0f;

            // Each attribute array is read once before the loop; a mesh without an attribute
            // returns an empty array, so the length checks below leave that field at its default.
            Vector3[] verts = originalMesh.vertices;
            Vector3[] norms = originalMesh.normals;
            Vector4[] tangs = originalMesh.tangents;
            Vector2[] uv_0s = originalMesh.uv;
            Vector2[] uv_1s = originalMesh.uv2;
            Color32[] colors = originalMesh.colors32;

            int totalIterations = verts.Length;
            for (int subIndex = 0; subIndex < originalMesh.subMeshCount; subIndex++)
            {
                totalIterations += originalMesh.GetIndices(subIndex).Length;
            }

            int currentIteration = 0;

            // Add vertex data
            for (int vIndex = 0; vIndex < verts.Length; vIndex++)
            {
                // Every source vertex gets its own new entry; equal vertices from different meshes
                // are not merged here.
                var vert = new VertexData();

                // MultiplyPoint3x4 applies rotation, scale and translation but no projection,
                // which matches Transform matrices.
                vert.position = localToLocal.MultiplyPoint3x4(verts[vIndex]);
                if (vIndex < norms.Length)
                {
                    // Normalized because scale in the matrix changes the vector's length.
                    vert.normal = normalToLocal.MultiplyVector(norms[vIndex]).normalized;
                }

                if (vIndex < tangs.Length)
                {
                    // The xyz part of the tangent is transformed as a direction vector; w keeps the
                    // handedness.
                    vert.tangent = localToLocal.MultiplyVector(tangs[vIndex]);
                    // The handedness sign is kept as-is, since a direction transform would leave w
                    // unused.
                    vert.tangent.w = tangs[vIndex].w;
                }

                if (vIndex < uv_0s.Length)
                {
                    vert.uv0 = uv_0s[vIndex];
                }

                if (vIndex < uv_1s.Length)
                {
                    vert.uv1 = uv_1s[vIndex];
                }

                if (vIndex < colors.Length)
                {
                    vert.color = colors[vIndex];
                }


                // Appended in source order, so the index returned equals indexOffset + vIndex,
                // which the triangle loop below relies on.
                AddVert(vert);
            }

            // Add triangles
            for (int subIndex = 0; subIndex < originalMesh.subMeshCount; subIndex++)
            {
                // Materials are matched to submeshes by position, so a renderer with fewer shared
                // materials than the mesh has submeshes throws here.
                var subMaterial = subMaterials[subIndex];
                var indices = originalMesh.GetIndices(subIndex);
                // The bound Length - 2 reads only complete triples, treating every submesh as a
                // triangle list.
                for (int i = 0; i < indices.Length - 2; i += 3)
                {
                    // For a mirrored transform, triangle (a, b, c) is stored as (c, b, a),
                    // swapping the first and third corner.
                    var i0 = indices[i + (isFlipped ? 2 : 0)] + indexOffset;
                    var i1 = indices[i + 1] + indexOffset;
                    var i2 = indices[i + (isFlipped ? 0 : 2)] + indexOffset;

                    // AddTriangle picks the submesh by material, so submeshes of different
                    // renderers that share a material end up in one index list.
                    AddTriangle(subMaterial, i0, i1, i2);
                }
            }

            // All work happens before this single yield, so the coroutine completes in its first
            // step.
            yield return null;
        }

        /// <summary>
        /// Collapses cheap vertices into neighbors while the cheapest collapse costs no more than
        /// threshold, then rebuilds m_Vertices and every submesh from the surviving vertices. The
        /// static working state is reset at the start and read until the end, so two
        /// simplifications running at once would share one heap.
        /// </summary>
        public IEnumerator Simplify(float threshold)
        {
            // The index lists are copied, so collapses can be resolved against the original
            // triangles while m_Submeshes is rewritten only at the end.
            s_Vertices = new List<VertexData>(m_Vertices);

            s_Submeshes = new List<List<int>>(m_Submeshes.Count);
            for (int i = 0; i < m_Submeshes.Count; i++)
            {
                s_Submeshes.Add(new List<int>(m_Submeshes[i]));
            }

            // Capacity is raised to the vertex count, since every vertex is inserted into the
            // heap.
            if (s_SortedCost == null)
            {
                s_SortedCost = new List<int>(m_Vertices.Count);
            }
            else
            {
                s_SortedCost.Clear();
                if (s_SortedCost.Capacity < m_Vertices.Count)
                {
                    s_SortedCost.Capacity = m_Vertices.Count;
                }
            }

            if (s_CheckedReplacements == null)
            {
                s_CheckedReplacements = new HashSet<int>();
            }
            else
            {
                s_CheckedReplacements.Clear();
            }

            if (s_ReplacedVertexIndices == null)
            {
                s_ReplacedVertexIndices = new Dictionary<int, int>();
            }
            else
            {
                s_ReplacedVertexIndices.Clear();
            }

            if (s_RemovedTriangles == null)
            {
                s_RemovedTriangles = new HashSet<TriangleData>();
            }
            else
            {
                s_RemovedTriangles.Clear();
            }

            if (s_ShiftedVertexIndices == null)
            {
                s_ShiftedVertexIndices = new Dictionary<int, int>();
            }
            else
            {
                s_ShiftedVertexIndices.Clear();
            }

            // The heap is built by inserting every vertex in turn; each insert bubbles up, and
            // comparisons compute any dirty costs on the way.
            s_NumberOfItems = 0;
            for (int i = 0; i < s_Vertices.Count; i++)
            {
                insert(i);
            }

            // Each pass removes at most one vertex and then yields, so a large mesh spreads over
            // many steps.
            bool belowThreshold = true;
            while (belowThreshold && !isEmpty())
            {
                // getMin throws on an empty heap, so the loop ends there. A vertex without a
                // replacement left (index -1, infinite cost) ends it whatever the threshold.
                var vertexIndex = getMin();
                VertexData vert = s_Vertices[vertexIndex];
                // The comparison is inclusive, so a collapse costing exactly threshold is still
                // applied.
                if (vert.replacementIndex != -1 && vert.replacementCost <= threshold)
                {
                    deleteMin();
                }
                else
                {
                    belowThreshold = false;
                }

                // Progress starts at 0.5 and rises as vertices are removed. For example, with 1000
                // vertices and 600 still in the heap, (1000 - 600) / 1000 * 0.5 + 0.5 = 0.7.
                MeshTools2.s_OnComputeProgress.Invoke("Simplify", name,
                    (s_Vertices.Count - s_SortedCost.Count) / (float) s_Vertices.Count * .5f + .5f);
                // One yield per collapse keeps the editor responsive while the loop runs.
                yield return null;
            }

            // Go through s_Vertices and add to m_Vertices unless there's a corresponding entry in s_ReplacedVertexIndices
            // and create a corresponding Dictionary that matches old Vert index to new one.
            m_Vertices.Clear();
            // Surviving vertices are packed in their old order; with five vertices of which 1 and
            // 3 were collapsed, old 0, 2 and 4 become 0, 1 and 2.
            int currentIndex = 0;
            for (int i = 0; i < s_Vertices.Count; i++)
            {
                if (!s_ReplacedVertexIndices.ContainsKey(i))
                {
                    m_Vertices.Add(s_Vertices[i]);
                    s_ShiftedVertexIndices.Add(i, currentIndex++);
                }
            }

            // s_Submeshes has the same count as m_Submeshes, so each rebuilt index list replaces
            // the contents of the matching pooled list.
            for (int i = 0; i < s_Submeshes.Count; i++)
            {
                List<int> submesh = s_Submeshes[i];
                List<int> newSubmeshIndices = m_Submeshes[i];
                newSubmeshIndices.Clear();
                // Steps in whole triangles, reading corners j, j + 1 and j + 2.
                for (int j = 0; j < submesh.Count; j += 3)
                {
                    // Each corner is resolved to the vertex it was collapsed into. A triangle is
                    // dropped once two of its corners meet.
                    var i1 = SurvivingVertex(submesh[j]);
                    // Corners that collapsed are followed through every chained replacement to
                    // their final vertex.
                    var i2 = SurvivingVertex(submesh[j + 1]);
                    var i3 = SurvivingVertex(submesh[j + 2]);
                    // A triangle with two equal corners has zero area and is dropped from the
                    // output.
                    if (i1 == i2 || i2 == i3 || i1 == i3)
                    {
                        // triangle has collapsed, skip.
                    }
                    else
                    {
                        // Surviving corners map to compacted indices; every final vertex has an
                        // entry, since SurvivingVertex only returns indices never recorded as
                        // replaced.
                        newSubmeshIndices.Add(s_ShiftedVertexIndices[i1]);
                        newSubmeshIndices.Add(s_ShiftedVertexIndices[i2]);
                        newSubmeshIndices.Add(s_ShiftedVertexIndices[i3]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds final buffers to subDividedBuffers: either this buffer unchanged, or children made
        /// by sorting triangles into spatial cells and recursing on each. After a split, this
        /// buffer is disposed and must not be used.
        /// </summary>
        public IEnumerator SubDivide(List<VertexBuffer> subDividedBuffers, int minimumDivisionLevels = 0,
            int maxDivisionLevels = 5, float slimnessRatio = 8f, bool divideXZ = true, bool divideXY = true,
            bool divideZY = true)
        {
            // A buffer is final once no minimum levels remain and either the maximum is used up or
            // it is under 65000 vertices; with levels 0 and 5, 70000 vertices split and 40000 do
            // not.
            if (minimumDivisionLevels <= 0 && (maxDivisionLevels <= 0 || m_Vertices.Count < 65000))
            {
                // Buffers with no vertices are dropped rather than added.
                if (m_Vertices.Count > 0)
                {
                    subDividedBuffers.Add(this);
                    Debug.Log("Adding VBO: " + m_Name + " vertexCount: " + m_Vertices.Count);
                }

                yield break;
            }
            else
            {
                // One child buffer per cell, with matching index and position lookups at the same
                // positions in the other two lists.
                List<VertexBuffer> subDividedVbos = ListPool<VertexBuffer>.Get();
                List<Dictionary<int, int>> indexLookup = ListPool<Dictionary<int, int>>.Get(); // subvbo index to parent index
                List<HashSet<Vector3>> vertexLookup = ListPool<HashSet<Vector3>>.Get(); // subvbo vertex position to parent index

                Debug.Log("divideXZ: " + divideXZ);
                Debug.Log("divideXY: " + divideXY);
                Debug.Log("divideZY: " + divideZY);

                // Each enabled axis doubles the cell count; with all three enabled there are 2 * 2
                // * 2 = 8 children.
                var subDivisions = (divideXY ? 2 : 1) * (divideZY ? 2 : 1) * (divideXZ ? 2 : 1);
                Debug.Log(m_Name + " needs to be subdivided: vertexCount: " + m_Vertices.Count +
                          " subDivisions: " + subDivisions + " bounds: " + m_Bounds);
                // split into sub vbos and add vbos to list of passed in vbos
                for (int i = 0; i < subDivisions; i++)
                {
                    subDividedVbos.Add(new VertexBuffer(name + "_" + i, m_Root));
                    // Capacity 65000 matches the per-child vertex limit the loop enforces.
                    indexLookup.Add(new Dictionary<int, int>(65000));
                    vertexLookup.Add(new HashSet<Vector3>());
                }

                // Both reuse strategies are on, so the loop tries shared indices first and shared
                // positions second.
                var checkForSharedVertices = true;
                var checkForSharedPositions = true;
                var totalIterations = 0;
                for (int i = 0; i < m_Submeshes.Count; i++)
                {
                    totalIterations += m_Submeshes[i].Count;
                }

                var currentIteration = 0;
                for (int i = 0; i < m_Submeshes.Count; i++)
                {
                    var material = m_Materials[i];
                    var indices = m_Submeshes[i];
                    // Index lists are read whole triangle by whole triangle, and each triangle
                    // moves into exactly one child.
                    for (int j = 0; j < indices.Count - 2; j += 3)
                    {
                        // Fresh vertices get only the six copied attributes, so triangle lists and
                        // submesh data are rebuilt in the child by AddTriangle.
                        var vert1 = new VertexData();
                        var vert2 = new VertexData();
                        var vert3 = new VertexData();

                        var oldIndex1 = indices[j];
                        var oldIndex2 = indices[j + 1];
                        var oldIndex3 = indices[j + 2];

                        var newIndex1 = -1;
                        var newIndex2 = -1;
                        var newIndex3 = -1;

                        PopulateVertexData(ref vert1, oldIndex1);
                        PopulateVertexData(ref vert2, oldIndex2);
                        PopulateVertexData(ref vert3, oldIndex3);

                        var subVboIndex = -1;

                        // The first child still under 65000 vertices that already holds any of the
                        // three original indices takes the triangle, and the indices found there
                        // are reused instead of adding copies.
                        if (checkForSharedVertices)
                        {
                            for (int k = 0; k < indexLookup.Count && subVboIndex == -1; k++)
                            {
                                // A child at 65000 vertices or more takes no further triangles
                                // through either lookup.
                                if (subDividedVbos[k].vertexCount >= 65000)
                                {
                                    continue;
                                }

                                var subIndexLookup = indexLookup[k];
                                if (subIndexLookup.ContainsKey(oldIndex1))
                                {
                                    newIndex1 = subIndexLookup[oldIndex1];
                                    subVboIndex = k;
                                }

                                if (subIndexLookup.ContainsKey(oldIndex2))
                                {
                                    newIndex2 = subIndexLookup[oldIndex2];
                                    subVboIndex = k;
                                }

                                if (subIndexLookup.ContainsKey(oldIndex3))
                                {
                                    newIndex3 = subIndexLookup[oldIndex3];
                                    subVboIndex = k;
                                }
                            }
                        }

                        // Fallback: a child holding a vertex at the same position as any corner
                        // takes the triangle, keeping touching triangles together, though its
                        // vertices are still added as new entries.
                        if (checkForSharedPositions && subVboIndex == -1)
                        {
                            for (int k = 0; k < vertexLookup.Count && subVboIndex == -1; k++)
                            {
                                if (subDividedVbos[k].vertexCount >= 65000)
                                {
                                    continue;
                                }

                                var subVertexLookup = vertexLookup[k];
                                if (subVertexLookup.Contains(vert1.position) ||
                                    subVertexLookup.Contains(vert2.position) ||
                                    subVertexLookup.Contains(vert3.position))
                                {
                                    subVboIndex = k;
                                }
                            }
                        }

                        // With no neighbor found, the cell comes from which side of the bounds
                        // center the triangle's center lies on each enabled axis.
                        if (subVboIndex == -1)
                        {
                            var trianglePosition = (vert1.position + vert2.position + vert3.position) / 3f;
                            subVboIndex = 0;
                            // With all axes enabled, the cell index is 4 * (y above) + 2 * (x
                            // above) + (z above); a center above in y and z but not x gives 4 + 0
                            // + 1 = 5, within 0 to 7.
                            subVboIndex += (divideXY ? 2 : 1) * (divideZY ? 2 : 1) * ((divideXZ && trianglePosition.y > m_Bounds.center.y) ? 1 : 0);
                            subVboIndex += (divideXY ? 2 : 1) * ((divideZY && trianglePosition.x > m_Bounds.center.x) ? 1 : 0);
                            subVboIndex += ((divideXY && trianglePosition.z > m_Bounds.center.z) ? 1 : 0);
                        }

                        var subVbo = subDividedVbos[subVboIndex];
                        var subVboIndexLookup = indexLookup[subVboIndex];
                        var subVboVertexLookup = vertexLookup[subVboIndex];

                        // Only corners not matched in the chosen child are added to it.
                        if (newIndex1 == -1)
                        {
                            newIndex1 = subVbo.AddVert(vert1);
                            // The key check is needed because Dictionary.Add throws on a duplicate
                            // key.
                            if (checkForSharedVertices && !subVboIndexLookup.ContainsKey(oldIndex1))
                            {
                                subVboIndexLookup.Add(oldIndex1, newIndex1);
                            }

                            if (checkForSharedPositions)
                            {
                                subVboVertexLookup.Add(vert1.position);
                            }
                        }

                        if (newIndex2 == -1)
                        {
                            newIndex2 = subVbo.AddVert(vert2);
                            if (checkForSharedVertices && !subVboIndexLookup.ContainsKey(oldIndex2))
                            {
                                subVboIndexLookup.Add(oldIndex2, newIndex2);
                            }

                            if (checkForSharedPositions)
                            {
                                subVboVertexLookup.Add(vert2.position);
                            }
                        }

                        if (newIndex3 == -1)
                        {
                            newIndex3 = subVbo.AddVert(vert3);
                            if (checkForSharedVertices && !subVboIndexLookup.ContainsKey(oldIndex3))
                            {
                                subVboIndexLookup.Add(oldIndex3, newIndex3);
                            }

                            if (checkForSharedPositions && !subVboVertexLookup.Contains(vert3.position))
                            {
                                subVboVertexLookup.Add(vert3.position);
                            }
                        }

                        // The child's AddTriangle groups the triangle by material and grows the
                        // child's own bounds.
                        subVbo.AddTriangle(material, newIndex1, newIndex2, newIndex3);
                        MeshTools2.s_OnComputeProgress.Invoke("SubDivide", name,
                            currentIteration++ / (float) totalIterations);
                        // One yield per triangle, with progress measured in indices: each step
                        // adds one to currentIteration while totalIterations counts every index,
                        // so the reported share stays near a third of the work done.
                        yield return null;
                    }
                }

                // save bounds, count etc. for comparison to make sure things are making progress.
                var baseVertexCount = this.m_Vertices.Count;
                // Clear then Dispose returns this buffer's pools and destroys its mesh; m_Name and
                // m_Bounds are left untouched, so the logging below can still read them.
                Clear();
                Dispose();
                ListPool<Dictionary<int, int>>.Release(indexLookup);
                ListPool<HashSet<Vector3>>.Release(vertexLookup);
                Debug.Log(m_Name + " subdivided into: " + subDividedVbos.Count + " divisions.");
                for (int i = 0; i < subDividedVbos.Count; i++)
                {
                    var divisionVbo = subDividedVbos[i];
                    Debug.Log(divisionVbo.name + " : " + i + " count: " + divisionVbo.vertexCount);
                    // A child holding as many vertices as the parent had means the split separated
                    // nothing, which is logged as an error.
                    if (divisionVbo.vertexCount == baseVertexCount)
                    {
                        Debug.LogError(divisionVbo.name + " : No subdivision progress made");
                        Debug.Log(divisionVbo.name + " : Bounds: " + this.m_Bounds.center + " size: " +
                                  this.m_Bounds.size);
                    }
                }

                for (int j = 0; j < subDividedVbos.Count; j++)
                {
                    var newVbo = subDividedVbos[j];
                    // Only children smaller than the parent recurse, with both level counts
                    // reduced by one; a child that did not shrink is added as is, which ends the
                    // recursion for it.
                    if (newVbo.vertexCount < baseVertexCount)
                    {
                        MeshTools2.StartEditorCoroutine(newVbo.SubDivide(subDividedBuffers,
                            minimumDivisionLevels - 1, maxDivisionLevels - 1, slimnessRatio, divideXZ, divideXY,
                            divideZY));
                    }
                    else
                    {
                        subDividedBuffers.Add(newVbo);
                    }
                }

                // Only the list itself goes back to the pool; the child buffers live on in
                // subDividedBuffers or in their own coroutines.
                ListPool<VertexBuffer>.Release(subDividedVbos);
            }
        }

        /// <summary>
        /// Rebuilds m_Mesh from the stored vertices and submeshes; with 65000 or more vertices it
        /// logs an error and leaves the mesh empty, since it was already cleared.
        /// </summary>
        public void UpdateMesh(bool generateSecondaryUVs = false, bool recalculateNormals = false,
            bool optimizeMesh = false)
        {
            m_Mesh.Clear();
            if (m_Vertices.Count >= 65000)
            {
                Debug.LogError("Mesh can not have more than 65000 vertices.");
                Debug.Log(this.name + " vertexCount: " + m_Vertices.Count);
                return;
            }

            List<Vector3> meshVertices = ListPool<Vector3>.Get(m_Vertices.Count);
            List<Vector3> meshNormals = ListPool<Vector3>.Get(m_Vertices.Count);
            List<Vector4> meshTangents = ListPool<Vector4>.Get(m_Vertices.Count);
            List<Vector2> meshUv_0s = ListPool<Vector2>.Get(m_Vertices.Count);
            List<Vector2> meshUv_1s = ListPool<Vector2>.Get(m_Vertices.Count);
            List<Color32> meshColors = ListPool<Color32>.Get(m_Vertices.Count);
            // Every attribute is written for every vertex, so attributes a source mesh lacked are
            // written as default values.
            for (int i = 0; i < m_Vertices.Count; i++)
            {
                var vert = m_Vertices[i];
                meshVertices.Add(vert.position);
                meshNormals.Add(vert.normal);
                meshTangents.Add(vert.tangent);
                meshUv_0s.Add(vert.uv0);
                meshUv_1s.Add(vert.uv1);
                meshColors.Add(vert.color);
            }

            m_Mesh.SetVertices(meshVertices);
            m_Mesh.SetNormals(meshNormals);
            m_Mesh.SetTangents(meshTangents);
            m_Mesh.SetUVs(0, meshUv_0s);
            m_Mesh.SetUVs(1, meshUv_1s);
            m_Mesh.SetColors(meshColors);

            // The submesh count is set first so that each index i passed to SetTriangles is in
            // range.
            m_Mesh.subMeshCount = m_Submeshes.Count;
            for (int i = 0; i < m_Submeshes.Count; i++)
            {
                // The last argument asks Unity to compute bounds from the triangles as they are
                // set.
                m_Mesh.SetTriangles(m_Submeshes[i], i, true);
            }

            m_Mesh.RecalculateBounds();
            if (recalculateNormals)
            {
                // This replaces the transformed normals with ones derived from the final
                // triangles.
                m_Mesh.RecalculateNormals();
            }

            if (optimizeMesh)
            {
            }

            ListPool<Vector3>.Release(meshVertices);
            ListPool<Vector3>.Release(meshNormals);
            ListPool<Vector4>.Release(meshTangents);
            ListPool<Vector2>.Release(meshUv_0s);
            ListPool<Vector2>.Release(meshUv_1s);
            ListPool<Color32>.Release(meshColors);
        }

        /// <summary>
        /// Fits a box to every vertex position, unlike m_Bounds from AddTriangle, which holds
        /// triangle centers; for points (0,0,0) and (2,4,0) the box has center (1,2,0) and size
        /// (2,4,0).
        /// </summary>
        private void RecalculateBounds()
        {
            if (m_Vertices.Count == 0)
            {
                m_Bounds = new Bounds();
            }
            else
            {
                m_Bounds = new Bounds(m_Vertices[0].position, Vector3.zero);
                for (int i = 1; i < m_Vertices.Count; i++)
                {
                    m_Bounds.Encapsulate(m_Vertices[i].position);
                }
            }
        }


        /// <summary>
        /// Logs what m_Mesh currently holds, so it reflects the last UpdateMesh rather than the
        /// working lists.
        /// </summary>
        private void DebugMesh()
        {
            UnityEngine.Debug.Log("vertices: ");
            Vector3[] vertexArray = m_Mesh.vertices;
            if (vertexArray != null)
            {
                for (int i = 0; i < vertexArray.Length; i++)
                {
                    UnityEngine.Debug.Log(i + " : " + vertexArray[i]);
                }
            }

            UnityEngine.Debug.Log("normals: ");
            Vector3[] normalsArray = m_Mesh.normals;
            if (normalsArray != null)
            {
                for (int i = 0; i < normalsArray.Length; i++)
                {
                    UnityEngine.Debug.Log(i + " : " + normalsArray[i]);
                }
            }

            UnityEngine.Debug.Log("tangents: ");
            Vector4[] tangentsArray = m_Mesh.tangents;
            if (tangentsArray != null)
            {
                for (int i = 0; i < tangentsArray.Length; i++)
                {
                    UnityEngine.Debug.Log(i + " : " + tangentsArray[i]);
                }
            }

            UnityEngine.Debug.Log("uv1s: ");
            Vector2[] uvArray = m_Mesh.uv;
            if (uvArray != null)
            {
                for (int i = 0; i < uvArray.Length; i++)
                {
                    UnityEngine.Debug.Log(i + " : " + uvArray[i]);
                }
            }

            UnityEngine.Debug.Log("uv2a: ");
            Vector2[] uv1Array = m_Mesh.uv2;
            if (uv1Array != null)
            {
                for (int i = 0; i < uv1Array.Length; i++)
                {
                    UnityEngine.Debug.Log(i + " : " + uv1Array[i]);
                }
            }

            UnityEngine.Debug.Log("indices: ");
            for (int i = 0; i < m_Mesh.subMeshCount; i++)
            {
                int[] indicesArray = m_Mesh.GetIndices(i);
                // Indices are printed three per line as triangles, one line per triangle with its
                // submesh number first.
                for (int j = 0; j < indicesArray.Length - 2; j += 3)
                {
                    UnityEngine.Debug.Log(i + " : " + indicesArray[j] + ", " + indicesArray[j + 1] + ", " +
                                          indicesArray[j + 2]);
                }
            }
        }

        /// <summary>
        /// Copies only position, normal, tangent, both UV sets and color from vertex i; the
        /// remaining fields of the target keep their values.
        /// </summary>
        private void PopulateVertexData(ref VertexData vertex, int i)
        {
            vertex.position = m_Vertices[i].position;
            vertex.normal = m_Vertices[i].normal;
            vertex.tangent = m_Vertices[i].tangent;
            vertex.uv0 = m_Vertices[i].uv0;
            vertex.uv1 = m_Vertices[i].uv1;
            vertex.color = m_Vertices[i].color;
        }


        /// <summary>
        /// Appends without looking for an equal vertex and marks the vertex dirty, so its collapse
        /// cost is computed before it is first compared. Returns the new index.
        /// </summary>
        private int AddVert(VertexData vert)
        {
            addedVertexCount++;
            vert.SetDirty();
            m_Vertices.Add(vert);
            return m_Vertices.Count - 1;
        }

        /// <summary>
        /// Stores a triangle under its material's submesh, records on each corner which triangle it
        /// belongs to, and grows the bounds by the triangle's center.
        /// </summary>
        private void AddTriangle(Material material, int index1, int index2, int index3)
        {
            // A known material keeps its submesh; a new one gets the next index. With two
            // materials, a third becomes index 2 and both lists grow to three.
            var submeshIndex = m_Materials.Contains(material) ? m_Materials.IndexOf(material) : m_Materials.Count;
            // Add material to material array
            if (submeshIndex == m_Materials.Count)
            {
                m_Materials.Add(material);
            }

            // Add new submesh if needed
            if (submeshIndex == m_Submeshes.Count)
            {
                // Since materials and submeshes are always added together, the new submesh index
                // matches the new material index.
                m_Submeshes.Add(ListPool<int>.Get());
            }

            // Add vertex indices to submesh array
            if (submeshIndex < m_Submeshes.Count)
            {
                // Corner indices are stored in the order given, which keeps the winding chosen by
                // the caller.
                m_Submeshes[submeshIndex].Add(index1);
                m_Submeshes[submeshIndex].Add(index2);
                m_Submeshes[submeshIndex].Add(index3);
                // Each corner records the offset of this triangle's first index in its submesh; if
                // the list held 6 indices before, it holds 9 now and 6 is recorded. A corner used
                // in two submeshes keeps the last submesh index written.
                foreach (var corner in new[] { index1, index2, index3 })
                {
                    m_Vertices[corner].subMesh = submeshIndex;
                    (m_Vertices[corner].triangles ?? (m_Vertices[corner].triangles = new List<int>())).Add(m_Submeshes[submeshIndex].Count - 3);
                }
            }

            // Bounds grow by triangle centers only, which is what SubDivide compares against.
            var triangleCenter = (m_Vertices[index1].position + m_Vertices[index2].position +
                                  m_Vertices[index3].position) / 3f;
            if (!m_BoundsInitialized)
            {
                m_Bounds = new Bounds(triangleCenter, Vector3.zero);
                m_BoundsInitialized = true;
                Debug.Log("Initializing Bounds: " + m_Name + " at: " + triangleCenter);
            }
            else
            {
                m_Bounds.Encapsulate(triangleCenter);
            }
        }

        /// <summary>
        /// The heap is empty when its tracked item count is zero.
        /// </summary>
        private bool isEmpty()
        {
            if (getCount() == 0)
                return true;
            return false;
        }

        private int getCount()
        {
            return s_NumberOfItems;
        }

        /// <summary>
        /// Parent of entry k is (k - 1) / 2 in integer division, so entries 5 and 6 both have
        /// parent 2; the root returns itself and out-of-range indices are clamped to the last
        /// entry.
        /// </summary>
        private int getParentIndex(int index)
        {
            if (index < 1)
            {
                return 0;
            }

            if (index > getCount() - 1)
            {
                return getCount() - 1;
            }

            return (index - 1) / 2;
        }

        /// <summary>
        /// Returns 2 * index + 1, or index itself when that child would lie past the end of the
        /// heap.
        /// </summary>
        private int getLeftChildIndex(int index)
        {
            if (index < 0 || index > getCount() - 1)
                throw new System.InvalidOperationException("Invalid index.");
            int child_index = 2 * index + 1;
            // Check if it is an end
            if (child_index > getCount() - 1)
            {
// No left child, return the index itself as its child
                child_index = index;
            }

            return child_index;
        }

        /// <summary>
        /// Same as the left child with 2 * index + 2; entry 3 in a heap of eight has children 7 and
        /// 8, and 8 is past the end, so 3 is returned for the right child.
        /// </summary>
        private int getRightChildIndex(int index)
        {
            if (index < 0 || index > getCount() - 1)
                throw new System.InvalidOperationException("Invalid index.");
            int childIndex = 2 * index + 2;
            if (childIndex > getCount() - 1)
            {
                // No right child, return the index itself as its child
                childIndex = index;
            }

            return childIndex;
        }

        /// <summary>
        /// The root holds the cheapest vertex; this reads it without removing it.
        /// </summary>
        private int getMin()
        {
            if (isEmpty())
            {
                throw new System.InvalidOperationException("simplifier is empty.");
            }

            return s_SortedCost[0];
        }

        /// <summary>
        /// Reads the root before deleteMin replaces it.
        /// </summary>
        private int extractMin()
        {
            var minIndex = getMin();
            deleteMin();
            return minIndex;
        }

        /// <summary>
        /// Removes the cheapest vertex from the heap, records its collapse into its replacement,
        /// and re-sorts every vertex it touched. A removed vertex never returns to the heap.
        /// </summary>
        private void deleteMin()
        {
            if (isEmpty())
            {
                throw new System.InvalidOperationException("simplifier is empty.");
            }

            var minIndex = s_SortedCost[0];
            VertexData minVertex = s_Vertices[minIndex];
            var replacementIndex = minVertex.replacementIndex;
            // Each vertex is removed at most once, so this key is added only once.
            s_ReplacedVertexIndices.Add(minIndex, minVertex.replacementIndex);
            // The replacement takes over the removed vertex's triangles, so its later costs count
            // them too.
            s_Vertices[replacementIndex].triangles.AddRange(minVertex.triangles);

            // The last entry moves to the root and sinks to its place, which keeps the heap shape
            // with one fewer item.
            switchItems(0, getCount() - 1);
            s_SortedCost.RemoveAt(getCount() - 1);
            s_NumberOfItems--;

            if (!isEmpty())
            {
                bubbleDown(0);
            }

            // Every surviving corner of the removed vertex's triangles now has a stale cost. Each
            // is marked dirty and re-sorted in turn, so the heap recomputes and places it before
            // the next one is touched.
            for (int i = 0; i < minVertex.triangles.Count; i++)
            {
                Resort(SurvivingVertex(s_Submeshes[minVertex.subMesh][minVertex.triangles[i]]));
                Resort(SurvivingVertex(s_Submeshes[minVertex.subMesh][minVertex.triangles[i] + 1]));
                Resort(SurvivingVertex(s_Submeshes[minVertex.subMesh][minVertex.triangles[i] + 2]));
            }
        }

        /// <summary>
        /// Marks a vertex dirty and moves it to its place in the heap for its new cost.
        /// </summary>
        private void Resort(int vertexIndex)
        {
            s_Vertices[vertexIndex].SetDirty();
            // IndexOf scans the whole heap; a vertex already removed is not found and gives -1,
            // which skips it.
            var sortedIndex = s_SortedCost.IndexOf(vertexIndex);
            if (sortedIndex >= 0)
            {
                // An entry whose cost rose moves down and one whose cost fell moves up; running
                // both covers either case.
                bubbleDown(bubbleUp(sortedIndex));
            }
        }

        /// <summary>
        /// Appends at the end and bubbles up, returning the vertex's final heap position.
        /// </summary>
        private int insert(int vertexIndex)
        {
            s_SortedCost.Add(vertexIndex);
            var index = s_SortedCost.Count - 1;
            s_NumberOfItems++;
            index = bubbleUp(index);
            return index;
        }

        /// <summary>
        /// Compares two heap entries by replacementCost, first computing any cost marked dirty, so
        /// costs are only worked out when the heap actually compares them.
        /// </summary>
        private bool isFirstBigger(int firstSortedIndex, int secondSortedIndex)
        {
            var firstIndex = s_SortedCost[firstSortedIndex];
            var secondIndex = s_SortedCost[secondSortedIndex];

            VertexData first = s_Vertices[firstIndex];
            VertexData second = s_Vertices[secondIndex];

            if (first.costIsDirty)
            {
                CalculateCostOfBestReplacement(firstIndex);
            }

            if (second.costIsDirty)
            {
                CalculateCostOfBestReplacement(secondIndex);
            }

            // Strictly greater, so entries with equal cost are never swapped.
            return first.replacementCost > second.replacementCost;
        }

        /// <summary>
        /// Swaps an entry with its parent while the parent costs more; returns the position where
        /// the entry stops.
        /// </summary>
        private int bubbleUp(int index)
        {
            if (index == 0)
                return 0;
            int parentIndex = getParentIndex(index);
            while (index != 0 && isFirstBigger(parentIndex, index))
            {
                switchItems(index, parentIndex);
                index = parentIndex;
                parentIndex = getParentIndex(index);
            }

            return index;
        }

        /// <summary>
        /// Swaps an entry with its cheaper child while that child costs less, and returns where the
        /// entry stops.
        /// </summary>
        private int bubbleDown(int index)
        {
            int left_index;
            int right_index;
            int min_child_index;

            var doneBubbling = false;
            while (!doneBubbling)
            {
                left_index = getLeftChildIndex(index);
                right_index = getRightChildIndex(index);

                // Both child lookups returned the entry itself, meaning it has no children and the
                // sinking ends.
                if (left_index == index && right_index == index)
                {
                    // Indices are the same.  we are done bubblin', exit the loop
                    doneBubbling = true;
                }
                else
                {
                    // check which is a smaller number
                    if (isFirstBigger(left_index, right_index))
                    {
                        min_child_index = right_index;
                    }
                    else
                    {
                        min_child_index = left_index;
                    }

                    if (isFirstBigger(index, min_child_index))
                    {
                        switchItems(min_child_index, index);
                        index = min_child_index;
                    }
                    else
                    {
                        doneBubbling = true;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Swaps two heap entries, which are vertex indices; the vertex data itself stays in place.
        /// </summary>
        private void switchItems(int index1, int index2)
        {
            var temp = s_SortedCost[index1];
            s_SortedCost[index1] = s_SortedCost[index2];
            s_SortedCost[index2] = temp;
        }

        /// <summary>
        /// Sets initialCost to the current summed area of the vertex's triangles, then scores every
        /// other corner of those triangles as a collapse target, keeping the cheapest in
        /// replacementIndex and replacementCost.
        /// </summary>
        private void CalculateCostOfBestReplacement(int vertexIndex)
        {
            // Cleared per vertex, since the set only prevents scoring the same candidate twice for
            // this one vertex.
            s_CheckedReplacements.Clear();

            VertexData currVert = s_Vertices[vertexIndex];
            var submeshIndices = s_Submeshes[currVert.subMesh];
            currVert.initialCost = GetCost(vertexIndex);

            for (int i = 0; i < currVert.triangles.Count; i++)
            {
                CheckReplacement(vertexIndex, submeshIndices[currVert.triangles[i]]);
                CheckReplacement(vertexIndex, submeshIndices[currVert.triangles[i] + 1]);
                CheckReplacement(vertexIndex, submeshIndices[currVert.triangles[i] + 2]);
            }

            // Cleared last, so isFirstBigger reuses the result until SetDirty marks it again.
            currVert.costIsDirty = false;
        }

        /// <summary>
        /// Follows the replacement chain from a vertex to the one it finally collapsed into.
        /// </summary>
        private static int SurvivingVertex(int vertexIndex)
        {
            while (s_ReplacedVertexIndices.ContainsKey(vertexIndex))
            {
                vertexIndex = s_ReplacedVertexIndices[vertexIndex];
            }

            return vertexIndex;
        }

        /// <summary>
        /// Scores collapsing vertexIndex into one candidate, following the candidate to its final
        /// vertex first, and keeps it when cheaper than the best found so far.
        /// </summary>
        private void CheckReplacement(int vertexIndex, int replacementIndex = -1)
        {
            VertexData currVert = s_Vertices[vertexIndex];
            while (s_ReplacedVertexIndices.ContainsKey(replacementIndex))
            {
                replacementIndex = s_ReplacedVertexIndices[replacementIndex];
            }

            // The vertex itself is never a target, and each final candidate is scored only once
            // per calculation.
            if (replacementIndex != vertexIndex && !s_CheckedReplacements.Contains(replacementIndex))
            {
                s_CheckedReplacements.Add(replacementIndex);
                // The cost is how much the summed area changes; a vertex whose triangles total 4.0
                // and total 3.5 after the move costs 0.5.
                var replacementCost =
                    Mathf.Abs(currVert.initialCost - GetCost(vertexIndex, replacementIndex));
                // Strictly lower, so on a tie the candidate scored first is kept.
                if (replacementCost < currVert.replacementCost)
                {
                    currVert.replacementCost = replacementCost;
                    currVert.replacementIndex = replacementIndex;
                }
            }
        }

        /// <summary>
        /// Sums the areas of the vertex's triangles after resolving collapses. When a replacement
        /// is given, every corner that equals the vertex is moved to it.
        /// </summary>
        private float GetCost(int vertexIndex, int replacementIndex = -1)
        {
            // Every triangle the vertex records is included, including ones gained from vertices
            // collapsed into it.
            float cost = 0;
            float edgeLengthCost = 0f;
            VertexData currVert = s_Vertices[vertexIndex];
            List<int> submeshIndices = s_Submeshes[currVert.subMesh];
            for (int i = 0; i < currVert.triangles.Count; i++)
            {
                var i0 = submeshIndices[currVert.triangles[i]];
                var i1 = submeshIndices[currVert.triangles[i] + 1];
                var i2 = submeshIndices[currVert.triangles[i] + 2];
                while (s_ReplacedVertexIndices.ContainsKey(i0))
                {
                    i0 = s_ReplacedVertexIndices[i0];
                }

                while (s_ReplacedVertexIndices.ContainsKey(i1))
                {
                    i1 = s_ReplacedVertexIndices[i1];
                }

                while (s_ReplacedVertexIndices.ContainsKey(i2))
                {
                    i2 = s_ReplacedVertexIndices[i2];
                }


                // Without a replacement the current area is measured; with one, every corner
                // resolving to this vertex is moved to it, so a triangle that contains both
                // collapses to zero area.
                if (replacementIndex != -1)
                {
                    if (i0 == vertexIndex)
                    {
                        i0 = replacementIndex;
                    }
                    if (i1 == vertexIndex)
                    {
                        i1 = replacementIndex;
                    }
                    if (i2 == vertexIndex)
                    {
                        i2 = replacementIndex;
                    }
                }

                cost += TriangleArea(i0, i1, i2);
            }

            return cost + edgeLengthCost;
        }

        /// <summary>
        /// Heron's formula from the three edge lengths; for sides 3, 4 and 5, s = 6 and the area is
        /// sqrt(6 * 3 * 2 * 1) = 6.
        /// </summary>
        private float TriangleArea(int index1, int index2, int index3)
        {
            var p1 = s_Vertices[index1].position;
            var p2 = s_Vertices[index2].position;
            var p3 = s_Vertices[index3].position;
            var a = (p1 - p2).magnitude;
            var b = (p2 - p3).magnitude;
            var c = (p3 - p1).magnitude;
            //from https://www.mathsisfun.com/geometry/herons-formula.html
            var s = (a + b + c) / 2f; //half-perimeter
            var area = Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
            return area;
        }

        /// <summary>
        /// Returns the sum of the squared edge lengths; for sides 3, 4 and 5 that is 9 + 16 + 25 =
        /// 50.
        /// </summary>
        private float TrianglePerimeterSquared(int index1, int index2, int index3)
        {
            var p1 = s_Vertices[index1].position;
            var p2 = s_Vertices[index2].position;
            var p3 = s_Vertices[index3].position;
            var a = (p1 - p2).sqrMagnitude;
            var b = (p2 - p3).sqrMagnitude;
            var c = (p3 - p1).sqrMagnitude;

            return (a + b + c);
        }
    }
}
