/*
 * Tests the mesh combining and simplifying components and the LineWorks collider buffer. Root<T>
 * builds a parent with one GridMesh child per offset, configures the component before the parent
 * is activated, and so lets its Awake combine the children. The tests then read back the generated
 * children by name, either "<root> : 0" for MeshTools or a "<root>_Combined" prefix for
 * MeshTools2, and check vertex counts, indices, attributes and bounds. The collider buffer tests
 * build LW_Shapes directly and check the paths, points and cache ids that Rebuild produces.
 */
using System.Collections.Generic;
using System.Linq;
using EvviVan;
using LineWorks;
using UnityEngine;
using Xunit;

namespace App.Tests.Components;

// MeshTools, MeshTools2 + VertexBuffer, LW_ColliderBuffer.
[Collection("Engine")]
public class MeshToolTests : ComponentTest
{
    static Mesh MeshOf(GameObject root, string child)
    {
        return root.transform.Find(child).GetComponent<MeshFilter>().sharedMesh;
    }

    GameObject Root<T>(string name, Vector3[] parts, int cells, System.Action<T> setup, params Material[] materials) where T : Component
    {
        var root = NewObject(name);
        for (int i = 0; i < parts.Length; i++)
        {
            // Part i gets materials[i] when one is given, and Lit otherwise.
            NewMeshObject("Part" + i, root.transform, GridMesh(parts[i], cells), i < materials.Length ? materials[i] : Lit).SetActive(true);
        }
        setup(root.AddComponent<T>());
        root.SetActive(true);
        return root;
    }

    // A unit grid with upward normals and tangents whose w is -1 (mirrored UVs).
    static Mesh ShadedGridMesh(int cells)
    {
        var mesh = GridMesh(Vector3.zero, cells);
        int count = mesh.vertexCount;
        mesh.normals = Enumerable.Repeat(Vector3.up, count).ToArray();
        mesh.tangents = Enumerable.Repeat(new Vector4(1, 0, 0, -1), count).ToArray();
        return mesh;
    }

    /// <summary>
    /// The third part falls back to Lit, so submesh 0 holds two quads (12 indices) and submesh 1
    /// the one quad in `second`. Three four-vertex grids make 12 vertices.
    /// </summary>
    [Fact]
    public void MeshToolsCombinesChildrenIntoOneSubmeshPerMaterial()
    {
        var second = new Material(Lit);
        var root = Root<MeshTools>("Root", new[] { Vector3.zero, Vector3.right * 2, Vector3.forward }, 1, tools => tools.combineOnAwake = true, Lit, second);
        Mesh mesh = MeshOf(root, "Root : 0");
        Assert.Equal(12, mesh.vertexCount);
        Assert.Equal(new[] { Lit, second }, root.transform.Find("Root : 0").GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Equal(12, mesh.GetIndices(0).Length); // the two Lit parts share submesh 0
        Assert.Equal(6, mesh.GetIndices(1).Length);
    }

    /// <summary>
    /// TwoSlots has two materials for a mesh with one submesh and is expected to be left out, which
    /// leaves the 4 vertices of the mirrored quad. Vertex 1, at (1,0,0), must come out at (-1,0,0)
    /// in the root's space even though the root sits at (5,0,0). The grid's triangles
    /// (0,2,1)(1,2,3) come back as (1,2,0)(3,2,1), each with its winding reversed.
    /// </summary>
    [Fact]
    public void MeshToolsFlipsMirroredWindingAndSkipsMismatchedMaterials()
    {
        var root = NewObject("Root");
        NewMeshObject("Mirrored", root.transform, GridMesh(Vector3.zero), Lit).transform.localScale = new Vector3(-1, 1, 1);
        NewMeshObject("TwoSlots", root.transform, GridMesh(Vector3.zero), Lit, Lit);
        foreach (Transform child in root.transform)
        {
            child.gameObject.SetActive(true);
        }
        root.transform.position = new Vector3(5, 0, 0);
        root.AddComponent<MeshTools>().combineOnAwake = true;
        root.SetActive(true);
        Mesh mesh = MeshOf(root, "Root : 0");
        Assert.Equal(new Vector3(-1, 0, 0), mesh.vertices[1]); // in the root's local space
        Assert.Equal(4, mesh.vertexCount);
        Assert.Equal(new[] { 1, 2, 0, 3, 2, 1 }, mesh.GetIndices(0));
    }

    /// <summary>
    /// Shaded brings normals and tangents and Plain brings none. All four attribute arrays must
    /// still have 8 entries, with Plain's normals at zero and its tangent w at 0. Calling
    /// CombineChildren again must add a second "Root : 0" beside the first one.
    /// </summary>
    [Fact]
    public void MeshToolsKeepsAttributesInStepOnAMirroredRootAndCombinesAgain()
    {
        var root = NewObject("Root");
        root.transform.localScale = new Vector3(-1, 1, 1); // the vertices stay in the root's space: no flip
        NewMeshObject("Shaded", root.transform, ShadedGridMesh(1), Lit).SetActive(true);
        NewMeshObject("Plain", root.transform, GridMesh(Vector3.right * 2), Lit).SetActive(true);
        var tools = root.AddComponent<MeshTools>();
        tools.combineOnAwake = true;
        root.SetActive(true);
        Mesh mesh = MeshOf(root, "Root : 0");
        Assert.Equal((8, 8, 8, 8), (mesh.normals.Length, mesh.tangents.Length, mesh.uv.Length, mesh.colors32.Length));
        Assert.Equal((Vector3.up, Vector3.zero), (mesh.normals[0], mesh.normals[4]));
        Assert.Equal((-1f, 0f), (mesh.tangents[0].w, mesh.tangents[4].w));
        Assert.Equal(new[] { 0, 2, 1, 1, 2, 3 }, mesh.GetIndices(0).Take(6));
        tools.CombineChildren();
        Assert.Equal(2, root.transform.Cast<Transform>().Count(child => child.name == "Root : 0"));
    }

    [Fact]
    public void MeshToolsOnAwakeKeepsTheCombinedObjectAndRecalculatesNormals()
    {
        // The grids have no normals, so the upward normal can only come from recalculation. With
        // destroyChildrenOnAwake only the combined child may remain.
        var root = Root<MeshTools>("Root", new[] { Vector3.zero, Vector3.right * 2 }, 1, tools =>
        {
            tools.combineOnAwake = true;
            tools.destroyChildrenOnAwake = true;
            tools.recalculateNormals = true;
        });
        Assert.Equal(new[] { "Root : 0" }, root.transform.Cast<Transform>().Select(child => child.name));
        Near(Vector3.up, MeshOf(root, "Root : 0").normals[0]); // the grids have no normals of their own
    }

    /// <summary>
    /// Four 2×2-cell grids of size 1 set well apart, for example from (-3,0,-3) to (-2,0,-2), so no
    /// part shares a vertex with another.
    /// </summary>
    static readonly Vector3[] Quadrants = { new Vector3(-3, 0, -3), new Vector3(2, 0, -3), new Vector3(-3, 0, 2), new Vector3(2, 0, 2) };

    /// <summary>
    /// Collects the vertex counts of the root's direct children whose names start with
    /// "&lt;root&gt;_Combined", in child order.
    /// </summary>
    static List<int> Pieces(GameObject root)
    {
        var counts = new List<int>();
        foreach (Transform child in root.transform)
        {
            if (child.name.StartsWith(root.name + "_Combined"))
            {
                counts.Add(child.GetComponent<MeshFilter>().sharedMesh.vertexCount);
            }
        }
        return counts;
    }

    /// <summary>
    /// Each unconnected 3×3-vertex grid must become its own piece of 9 vertices. A single grid
    /// stays as one piece.
    /// </summary>
    [Fact]
    public void MeshTools2SubdividesSeparatePartsIntoObjects()
    {
        var root = Root<MeshTools2>("Parts", Quadrants, 2, tools =>
        {
            tools.combineOnAwake = true;
            tools.minimumDivisionLevels = 1;
        });
        Assert.Equal(new[] { 9, 9, 9, 9 }, Pieces(root));
        var whole = Root<MeshTools2>("Whole", new[] { Vector3.zero }, 2, tools =>
        {
            tools.combineOnAwake = true;
            tools.minimumDivisionLevels = 1;
        });
        Assert.Equal(new[] { 9 }, Pieces(whole)); // a connected mesh: shared vertices pull every triangle into one piece
    }

    [Fact]
    public void MeshTools2OnAwakeDestroysOnlyTheOriginalChildren()
    {
        var root = Root<MeshTools2>("Parts", Quadrants, 2, tools =>
        {
            tools.combineOnAwake = true;
            tools.destroyChildrenOnAwake = true;
            tools.minimumDivisionLevels = 1;
        });
        // With the originals gone, the root's four remaining children are exactly the four
        // combined pieces.
        Assert.Equal(new[] { 9, 9, 9, 9 }, Pieces(root));
        Assert.Equal(4, root.transform.childCount);
    }

    /// <summary>
    /// With combineChildren off, ComputeMesh works on the root's own 9-vertex shaded grid and
    /// ignores the child. The tangent w of -1 is kept, and the normals are rebuilt upward.
    /// </summary>
    [Fact]
    public void MeshTools2WithoutCombineChildrenMakesOneObjectOfItsOwnMesh()
    {
        var root = NewMeshObject("Single", null, ShadedGridMesh(2), Lit);
        NewMeshObject("Child", root.transform, GridMesh(Vector3.right * 2), Lit).SetActive(true);
        var tools = root.AddComponent<MeshTools2>();
        tools.combineChildren = false;
        tools.recalculateNormals = true;
        root.SetActive(true);
        tools.ComputeMesh();
        Mesh mesh = MeshOf(root, "Single_Combined");
        Assert.Equal((9, -1f), (mesh.vertexCount, mesh.tangents[0].w));
        Near(Vector3.up, mesh.normals[0]); // recalculated from the triangles
    }

    [Theory]
    [InlineData(0f, 10, 10, 1f, 1f)]                   // only area-preserving collapses: the outline and the whole surface survive
    [InlineData(1f, 1, 0, 0f, 0f)]                     // every collapse is cheap enough: one vertex is left
    [InlineData(float.PositiveInfinity, 1, 0, 0f, 0f)] // the last vertex has nothing to collapse into
    public void MeshTools2SimplifiesUpToTheThreshold(float threshold, int vertices, int triangles, float area, float size)
    {
        // A 4×4-cell grid starts with 25 vertices and 32 triangles of total area 1. The surface
        // below is summed as half of each triangle's cross product and rounded to three decimals.
        // The reported Simplify progress must start at 0.5 or more, never decrease, and end at 1
        // or less.
        var root = Root<MeshTools2>("Grid", new[] { Vector3.zero }, 4, tools =>
        {
            tools.simplifyMesh = true;
            tools.simplifyThreshold = threshold;
        });
        var progress = new List<float>();
        root.GetComponent<MeshTools2>().ComputeMesh((step, name, value) =>
        {
            if (step == "Simplify")
            {
                progress.Add(value);
            }
        });
        Mesh mesh = MeshOf(root, "Grid_Combined");
        int[] indices = mesh.GetIndices(0);
        Vector3[] corners = mesh.vertices;
        float surface = 0;
        for (int i = 0; i < indices.Length; i += 3)
        {
            surface += Vector3.Cross(corners[indices[i + 1]] - corners[indices[i]], corners[indices[i + 2]] - corners[indices[i]]).magnitude / 2;
        }
        Assert.Equal((vertices, triangles, area), (mesh.vertexCount, indices.Length / 3, (float)System.Math.Round(surface, 3)));
        Assert.Equal(new Vector3(size, 0, size), mesh.bounds.size);
        Assert.True(progress[0] >= 0.5f && progress.SequenceEqual(progress.OrderBy(value => value)) && progress[^1] <= 1f, string.Join(" ", progress));
    }

    /// <summary>
    /// An empty buffer must go through Simplify and still have zero vertices.
    /// </summary>
    [Fact]
    public void VertexBufferSimplifiesAnEmptyBuffer()
    {
        var buffer = new VertexBuffer("Empty", NewObject("Root").transform);
        MeshTools2.StartEditorCoroutine(buffer.Simplify(0));
        Assert.Equal(0, buffer.vertexCount);
    }

    /// <summary>
    /// A unit square and a triangle spanning x 2 to 3, so together their bounds are (3, 1, 0).
    /// </summary>
    static readonly Vector3[] Square = { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) };
    static readonly Vector3[] Triangle = { new Vector3(2, 0), new Vector3(3, 0), new Vector3(2.5f, 1) };
    static LW_Group Shapes(params Vector3[][] shapes)
    {
        var group = new LW_Group();
        foreach (var shape in shapes)
        {
            group.Add(new LW_Shape(shape, true));
        }
        return group;
    }

    /// <summary>
    /// The matrix scales by 2 and then moves 10 in x. The seven points are the square's four plus
    /// the triangle's three. The last one, (2.5,1), maps to (15,2), and the triangle path (index 1)
    /// becomes (14,0)(16,0)(15,2). Path index 2 does not exist and must give an empty array.
    /// </summary>
    [Fact]
    public void ColliderBufferBuildsPathsFromShapesAndMapsThem()
    {
        var buffer = new LW_ColliderBuffer();
        buffer.Rebuild(Shapes(Square, Triangle), new LW_Collider { colliderType = ColliderType.Edge }, new LW_Canvas(), true);
        Assert.Equal((ColliderType.Edge, 2), (buffer.colliderType, buffer.paths.Count));
        Assert.Equal(new Vector3(3, 1, 0), buffer.bounds.size);
        Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one * 2);
        Vector2[] all = buffer.GetPoints(matrix);
        Assert.Equal((7, new Vector2(15, 2)), (all.Length, all[6]));
        Assert.Equal(new[] { new Vector2(14, 0), new Vector2(16, 0), new Vector2(15, 2) }, buffer.GetPath(1, matrix));
        Assert.Empty(buffer.GetPath(2, matrix));
    }

    /// <summary>
    /// Rebuild must not change the group's id. The buffer's id must equal GetCacheKey of the
    /// graphic, style and canvas ids, so a different graphic with the same style and canvas gives a
    /// different id.
    /// </summary>
    [Fact]
    public void ColliderBufferKeysOnTheIdsOfItsGraphicStyleAndCanvas()
    {
        var (square, style, canvas) = (Shapes(Square), new LW_Collider(), new LW_Canvas());
        int squareId = square.id;
        var first = new LW_ColliderBuffer();
        first.Rebuild(square, style, canvas, true);
        var second = new LW_ColliderBuffer();
        second.Rebuild(Shapes(Triangle), style, canvas, true);
        Assert.Equal((squareId, LW_Buffer.GetCacheKey(squareId, style.id, canvas.id)), (square.id, first.id));
        Assert.NotEqual(first.id, second.id);
    }

    /// <summary>
    /// A one-point contour must give no path. Rebuilding with a plain LW_Style instead of an
    /// LW_Collider must leave no paths at all.
    /// </summary>
    [Fact]
    public void ColliderBufferSkipsShortContoursAndNonColliderStyles()
    {
        var buffer = new LW_ColliderBuffer();
        var group = Shapes(Square, new[] { Vector3.one });
        var canvas = new LW_Canvas();
        buffer.Rebuild(group, new LW_Collider(), canvas, true);
        Assert.Single(buffer.paths);
        buffer.Rebuild(group, new LW_Style(), canvas, true);
        Assert.Empty(buffer.paths);
    }
}
