using System.Collections.Generic;
using EvviVan;
using LineWorks;
using UnityEngine;
using Xunit;

namespace App.Tests.Components;

// C12 MeshTools, C13 MeshTools2 + VertexBuffer, C14 LW_ColliderBuffer.
[Collection("Engine")]
public class MeshToolTests : ComponentTest
{
    static Mesh MeshOf(GameObject root, string child) { return root.transform.Find(child).GetComponent<MeshFilter>().sharedMesh; }

    GameObject Root<T>(string name, Vector3[] parts, int cells, System.Action<T> setup, params Material[] mats) where T : Component
    {
        var root = N(name);
        for (int i = 0; i < parts.Length; i++) M("Part" + i, root.transform, Grid(parts[i], cells), i < mats.Length ? mats[i] : Lit).SetActive(true);
        setup(root.AddComponent<T>());
        root.SetActive(true);
        return root;
    }

    [Fact]
    public void MeshToolsCombinesChildrenIntoOneSubmeshPerMaterial()
    {
        var b = new Material(Lit);
        var root = Root<MeshTools>("Root", new[] { Vector3.zero, Vector3.right * 2, Vector3.forward }, 1, t => t.combineOnAwake = true, Lit, b);
        Mesh mesh = MeshOf(root, "Root : 0");
        Assert.Equal(12, mesh.vertexCount);
        Assert.Equal(new[] { Lit, b }, root.transform.Find("Root : 0").GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Equal(12, mesh.GetIndices(0).Length); // the two Lit parts share submesh 0
        Assert.Equal(6, mesh.GetIndices(1).Length);
    }

    [Fact]
    public void MeshToolsFlipsMirroredWindingAndSkipsMismatchedMaterials()
    {
        var root = N("Root");
        M("Mirrored", root.transform, Grid(Vector3.zero), Lit).transform.localScale = new Vector3(-1, 1, 1);
        M("TwoSlots", root.transform, Grid(Vector3.zero), Lit, Lit);
        foreach (Transform c in root.transform) c.gameObject.SetActive(true);
        root.transform.position = new Vector3(5, 0, 0);
        root.AddComponent<MeshTools>().combineOnAwake = true;
        root.SetActive(true);
        Mesh mesh = MeshOf(root, "Root : 0");
        Assert.Equal(new Vector3(-1, 0, 0), mesh.vertices[1]); // in the root's local space
        Assert.Equal(4, mesh.vertexCount);
        Assert.Equal(new[] { 1, 2, 0, 3, 2, 1 }, mesh.GetIndices(0));
    }

    static readonly Vector3[] Quadrants = { new Vector3(-3, 0, -3), new Vector3(2, 0, -3), new Vector3(-3, 0, 2), new Vector3(2, 0, 2) };

    static List<int> Pieces(GameObject root)
    {
        var counts = new List<int>();
        foreach (Transform c in root.transform) if (c.name.StartsWith(root.name + "_Combined")) counts.Add(c.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        return counts;
    }

    [Fact]
    public void MeshTools2SubdividesSeparatePartsIntoObjects()
    {
        var root = Root<MeshTools2>("Parts", Quadrants, 2, t => { t.combineOnAwake = true; t.minimumDivisionLevels = 1; });
        Assert.Equal(new[] { 9, 9, 9, 9 }, Pieces(root));
        var whole = Root<MeshTools2>("Whole", new[] { Vector3.zero }, 2, t => { t.combineOnAwake = true; t.minimumDivisionLevels = 1; });
        Assert.Equal(new[] { 9 }, Pieces(whole)); // a connected mesh: shared vertices pull every triangle into one piece
    }

    [Theory]
    [InlineData(0f, 7, 1f)] // only area-preserving collapses: the outline survives
    [InlineData(1f, 1, 0f)] // every collapse is cheap enough: one vertex is left
    public void MeshTools2SimplifiesUpToTheThreshold(float threshold, int vertices, float size)
    {
        var root = Root<MeshTools2>("Grid", new[] { Vector3.zero }, 4, t => { t.combineOnAwake = t.simplifyMesh = true; t.simplifyThreshold = threshold; });
        Mesh mesh = MeshOf(root, "Grid_Combined");
        Assert.Equal(vertices, mesh.vertexCount);
        Assert.Equal(new Vector3(size, 0, size), mesh.bounds.size);
    }

    static readonly Vector3[] Square = { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) };
    static readonly Vector3[] Triangle = { new Vector3(2, 0), new Vector3(3, 0), new Vector3(2.5f, 1) };
    static LW_Group Shapes(params Vector3[][] shapes)
    {
        var g = new LW_Group();
        foreach (var s in shapes) g.Add(new LW_Shape(s, true));
        return g;
    }

    [Fact]
    public void ColliderBufferBuildsPathsFromShapesAndMapsThem()
    {
        var buffer = new LW_ColliderBuffer();
        buffer.Rebuild(Shapes(Square, Triangle), new LW_Collider { colliderType = ColliderType.Edge }, new LW_Canvas(), true);
        Assert.Equal((ColliderType.Edge, 2), (buffer.colliderType, buffer.paths.Count));
        Assert.Equal(new Vector3(3, 1, 0), buffer.bounds.size);
        Matrix4x4 m = Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one * 2);
        Vector2[] all = buffer.GetPoints(m);
        Assert.Equal((7, new Vector2(15, 2)), (all.Length, all[6]));
        Assert.Equal(new[] { new Vector2(14, 0), new Vector2(16, 0), new Vector2(15, 2) }, buffer.GetPath(1, m));
        Assert.Empty(buffer.GetPath(2, m));
    }

    [Fact]
    public void ColliderBufferSkipsShortContoursAndNonColliderStyles()
    {
        var buffer = new LW_ColliderBuffer(); var group = Shapes(Square, new[] { Vector3.one }); var canvas = new LW_Canvas();
        buffer.Rebuild(group, new LW_Collider(), canvas, true);
        Assert.Single(buffer.paths);
        buffer.Rebuild(group, new LW_Style(), canvas, true);
        Assert.Empty(buffer.paths);
    }
}
