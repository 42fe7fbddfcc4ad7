using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvviVan;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using Vuforia;
using Xunit;

namespace App.Tests.Components;

// C16 Vuforia scripts, C17 TMPro Benchmark03, C18 data files.
[Collection("Engine")]
public class VuforiaAndDataTests : ComponentTest
{
    [Theory, InlineData(1), InlineData(3)]
    public void MaskOutBehaviourGivesEverySlotTheMaskMaterial(int slots)
    {
        var mask = new Material(Lit);
        var go = M("Occluder", null, new Mesh(), Enumerable.Repeat(Lit, slots).ToArray());
        go.AddComponent<MaskOutBehaviour>().maskMaterial = mask;
        go.SetActive(true);
        Frames(1);
        Assert.Equal(Enumerable.Repeat(mask, slots), go.GetComponent<Renderer>().sharedMaterials);
    }

    [Fact]
    public void TurnOffBehaviourRemovesRendererAndFilter()
    {
        var go = M("Hidden", null, new Mesh(), Lit);
        go.AddComponent<TurnOffBehaviour>();
        go.SetActive(true);
        Frames(1);
        Assert.Equal((null, null), (go.GetComponent<MeshRenderer>(), go.GetComponent<MeshFilter>()));
    }

    [Fact]
    public void TurnOffWordBehaviourRemovesRendererAndTextChild()
    {
        var go = N("Word", null, typeof(MeshRenderer), typeof(TurnOffWordBehaviour));
        N("Text", go.transform).SetActive(true);
        N("Other", go.transform).SetActive(true);
        go.SetActive(true);
        Frames(1);
        Assert.Null(go.GetComponent<MeshRenderer>());
        Assert.Equal(new[] { "Other" }, go.transform.Cast<Transform>().Select(t => t.name));
    }

    [Theory]
    [InlineData(TrackableBehaviour.Status.TRACKED, true)]
    [InlineData(TrackableBehaviour.Status.EXTENDED_TRACKED, false)]
    public void WireframeHandlerShowsContentOnlyWhileFound(TrackableBehaviour.Status status, bool shown)
    {
        var target = N("Target", null, typeof(ImageTargetBehaviour));
        var handler = target.AddComponent<WireframeTrackableEventHandler>();
        var content = M("Content", target.transform, new Mesh(), Lit); // left inactive: toggled too
        content.AddComponent<BoxCollider>();
        content.AddComponent<WireframeBehaviour>();
        target.SetActive(true);
        Frames(1);
        handler.OnTrackableStateChanged(TrackableBehaviour.Status.NOT_FOUND, shown ? TrackableBehaviour.Status.NOT_FOUND : TrackableBehaviour.Status.DETECTED);
        handler.OnTrackableStateChanged(TrackableBehaviour.Status.NOT_FOUND, status); // as the tracker calls it
        Assert.Equal((shown, shown, shown), (content.GetComponent<Renderer>().enabled, content.GetComponent<Collider>().enabled, content.GetComponent<WireframeBehaviour>().enabled));
    }

    [Fact]
    public void FactoryAddsEachConcreteBehaviour()
    {
        var factory = new VuforiaBehaviourComponentFactory();
        foreach (MethodInfo m in typeof(IBehaviourComponentFactory).GetMethods().Where(m => m.Name.StartsWith("Add")))
        {
            var go = N("Target");
            var c = (Component)m.Invoke(factory, new object[] { go });
            Assert.False(c.GetType().IsAbstract);
            Assert.Same(c, go.GetComponent(m.ReturnType));
        }
        Assert.IsType<VuforiaConfiguration>(factory.CreateVuforiaConfiguration());
    }

    [Fact]
    public void RuntimeInitializationRegistersTheFactoryBeforeTheSceneLoads()
    {
        var init = typeof(VuforiaBehaviourComponentFactory).Assembly.GetType("Vuforia.VuforiaRuntimeInitialization").GetMethod("InitPlatform", BindingFlags.Static | BindingFlags.NonPublic);
        Assert.Equal(RuntimeInitializeLoadType.BeforeSceneLoad, init.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType);
        BehaviourComponentFactory.Instance = null;
        init.Invoke(null, null); // as EngineHost's first scene load does
        Assert.IsType<VuforiaBehaviourComponentFactory>(BehaviourComponentFactory.Instance);
    }

    [Theory, InlineData(0, typeof(TextMeshPro)), InlineData(1, typeof(TextMesh))]
    public void Benchmark03SpawnsItsTextObjects(int spawnType, Type textType)
    {
        var before = new HashSet<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(textType));
        var b = N("Bench").AddComponent<Benchmark03>();
        b.SpawnType = spawnType; b.NumberOfNPC = 3; b.TheFont = new Font("Arial") { material = Lit };
        b.gameObject.SetActive(true);
        Frames(1);
        var spawned = UnityEngine.Object.FindObjectsOfType(textType).Where(o => !before.Contains(o)).Cast<Component>().ToList();
        foreach (var c in spawned) UnityEngine.Object.DestroyImmediate(c.gameObject);
        Assert.Equal(3, spawned.Count);
        Assert.All(spawned, c => Assert.Equal("@", c is TextMesh tm ? tm.text : ((TextMeshPro)c).text));
    }

    [Fact]
    public void AppDataAndOverridesXmlSaveAndLoadBackTheSameData()
    {
        string dir = Path.Combine(Path.GetTempPath(), "components-" + Guid.NewGuid().ToString("N"));
        var data = new AppData();
        data.Bundles.Add(new BundleDefinition { _name = "dragon", _versionAndroid = 3 });
        var target = new TargetData { _name = "rose", _minimumAge = 13 };
        target.Augmentations.Add(new BundleInstance { _bundleName = "dragon" });
        data.Collections.Add(new CollectionData { _name = "tattoos", _version = 2, _targets = { target } });
        data.Settings.maxAugmentations = 2;
        data.SaveXML(Path.Combine(dir, "appdata.xml"));
        data.SaveOverridesXML(Path.Combine(dir, "overrides.xml"), new List<Override> { new Override { _overrideType = "set_active", _targetName = "wing", _delay = 1.5f, _oneTime = true } });

        AppData back = AppData.LoadFromXML(File.ReadAllText(Path.Combine(dir, "appdata.xml")));
        TargetData t = back.targetDict["rose"];
        Assert.Equal((2, 2, 13, 3), (back.Settings.maxAugmentations, back.collectionDict["tattoos"]._version, t._minimumAge, ((BundleInstance)t.Augmentations[0]).bundle._versionAndroid));
        Override o = Assert.Single(AppData.LoadOverridesXML(File.ReadAllText(Path.Combine(dir, "overrides.xml"))));
        Assert.Equal(("set_active", "wing", 1.5f, true), (o.OverrideType, o.TargetName, o.Delay, o.OneTime));
        Directory.Delete(dir, true);
    }
}
