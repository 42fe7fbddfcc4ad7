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
    protected static readonly Material Lit = new Material(Shader.Find("Standard")) { name = "Lit" };

    protected GameObject N(string name, Transform parent = null, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (var t in types) go.AddComponent(t);
        _made.Add(go);
        return go;
    }
    protected GameObject M(string name, Transform parent, Mesh mesh, params Material[] mats)
    {
        var go = N(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshRenderer>().sharedMaterials = mats;
        return go;
    }
    protected RectTransform R(string name, Transform parent, float w, float h, params Type[] types)
    {
        var rt = (RectTransform)N(name, parent, typeof(RectTransform)).transform;
        rt.sizeDelta = new Vector2(w, h);
        foreach (var t in types) rt.gameObject.AddComponent(t);
        return rt;
    }
    protected static void Set(object o, string field, object v)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(o, v);
    }
    protected static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(0.1f); }
    protected static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-3f, expected.ToString("F4") + " != " + actual.ToString("F4")); }

    // A flat grid of c x c cells on the XZ plane from o to o + (1,0,1).
    protected static Mesh Grid(Vector3 o, int c = 1)
    {
        var m = new Mesh(); int n = c + 1; var v = new Vector3[n * n]; var tri = new int[c * c * 6];
        for (int i = 0; i < v.Length; i++) v[i] = o + new Vector3(i % n, 0, i / n) / c;
        for (int k = 0; k < c * c; k++) { int i = k / c * n + k % c; new[] { i, i + n, i + 1, i + 1, i + n, i + n + 1 }.CopyTo(tri, k * 6); }
        m.vertices = v; m.SetTriangles(tri, 0); return m;
    }

    public void Dispose()
    {
        foreach (var go in _made) if (go != null) UnityEngine.Object.DestroyImmediate(go);
    }
}
