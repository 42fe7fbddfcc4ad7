/*
 * Base for the component tests. Every GameObject made through NewObject, NewMeshObject or
 * NewRectObject is recorded in one list that Dispose walks after the test. Set reaches non-public
 * fields by reflection, Frames advances the engine in fixed steps, and Near compares vectors with
 * a tolerance. GridMesh builds the flat test meshes that the mesh and renderer tests combine.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace App.Tests.Components;

// Base of the component tests: objects are built inactive so fields are set before Awake (as a
// scene load does); everything made is destroyed after each test.
public abstract class ComponentTest : IDisposable
{
    readonly List<GameObject> _made = new List<GameObject>();
    /// <summary>
    /// Static, so one instance is shared by every test. Assertions compare against it by reference,
    /// and it is the default material for grid parts.
    /// </summary>
    protected static readonly Material Lit = new Material(Shader.Find("Standard")) { name = "Lit" };

    protected GameObject NewObject(string name, Transform parent = null, params Type[] componentTypes)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        // With false the local position, rotation and scale are kept as they are. A null parent
        // leaves the object at the scene root.
        gameObject.transform.SetParent(parent, false);
        foreach (var componentType in componentTypes)
        {
            gameObject.AddComponent(componentType);
        }
        _made.Add(gameObject);
        return gameObject;
    }

    protected GameObject NewMeshObject(string name, Transform parent, Mesh mesh, params Material[] materials)
    {
        // The order of the materials sets the renderer's material slots, slot i going with submesh
        // i.
        var gameObject = NewObject(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
        gameObject.GetComponent<MeshRenderer>().sharedMaterials = materials;
        return gameObject;
    }

    protected RectTransform NewRectObject(string name, Transform parent, float width, float height, params Type[] componentTypes)
    {
        // Adding a RectTransform replaces the object's Transform, which is why the cast holds. The
        // extra components are added only after the size is set.
        var rectTransform = (RectTransform)NewObject(name, parent, typeof(RectTransform)).transform;
        rectTransform.sizeDelta = new Vector2(width, height);
        foreach (var componentType in componentTypes)
        {
            rectTransform.gameObject.AddComponent(componentType);
        }
        return rectTransform;
    }

    protected static void Set(object target, string fieldName, object value)
    {
        // Walks the type and each base type in turn, setting the field at every level that
        // declares a non-public instance field of that name. A public field, or a name that is not
        // found, is silently left alone.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
        }
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Each frame advances 0.1 s, so Frames(5) simulates half a second.
            EngineHost.Step(0.1f);
        }
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        // Passes when the vectors are within 0.001 of each other, measured as a distance. The
        // failure message shows both vectors to four decimals.
        Assert.True((expected - actual).magnitude < 1e-3f, expected.ToString("F4") + " != " + actual.ToString("F4"));
    }

    // A flat grid of cells x cells squares on the XZ plane from origin to origin + (1,0,1).
    protected static Mesh GridMesh(Vector3 origin, int cells = 1)
    {
        // rowLength is the number of vertices per side. With cells = 2 there are 9 vertices, and
        // vertex 4 lands at origin + (0.5, 0, 0.5).
        int rowLength = cells + 1;
        var vertices = new Vector3[rowLength * rowLength];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = origin + new Vector3(i % rowLength, 0, i / rowLength) / cells;
        }
        var triangles = new int[cells * cells * 6];
        for (int cell = 0; cell < cells * cells; cell++)
        {
            // Converts the cell index to its lower-left vertex: row cell / cells, column cell %
            // cells. With cells = 2, cell 3 gives corner 4 and triangles (4, 7, 5) and (5, 7, 8).
            // With cells = 1 the indices are {0, 2, 1, 1, 2, 3}, and the cross product of each
            // triangle's edges points along +y.
            int corner = cell / cells * rowLength + cell % cells;
            new[] { corner, corner + rowLength, corner + 1, corner + 1, corner + rowLength, corner + rowLength + 1 }.CopyTo(triangles, cell * 6);
        }
        var mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.SetTriangles(triangles, 0);
        return mesh;
    }

    public void Dispose()
    {
        foreach (var gameObject in _made)
        {
            // Unity's overloaded null check skips objects that are already destroyed, for example
            // by a component under test.
            if (gameObject != null)
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }
    }
}
