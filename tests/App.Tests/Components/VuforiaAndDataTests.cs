/*
 * Tests the Vuforia helper behaviours, the Vuforia component factory and its runtime registration
 * hook, the TMPro Benchmark03 spawner, and the XML round trip of app data and overrides. Scene
 * tests build objects inactive, attach behaviours, activate them and step one frame so startup
 * code has run before the asserts. The factory tests use reflection to reach every Add method of
 * IBehaviourComponentFactory and the non-public InitPlatform hook. The data test writes into a
 * fresh, uniquely named temp directory.
 */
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

// Vuforia scripts, TMPro Benchmark03, data files.
[Collection("Engine")]
public class VuforiaAndDataTests : ComponentTest
{
    /// <summary>
    /// With one or three slots, every entry of sharedMaterials must become the same mask material
    /// instance, not only the first slot.
    /// </summary>
    [Theory, InlineData(1), InlineData(3)]
    public void MaskOutBehaviourGivesEverySlotTheMaskMaterial(int slots)
    {
        var mask = new Material(Lit);
        var occluder = NewMeshObject("Occluder", null, new Mesh(), Enumerable.Repeat(Lit, slots).ToArray());
        occluder.AddComponent<MaskOutBehaviour>().maskMaterial = mask;
        occluder.SetActive(true);
        Frames(1);
        Assert.Equal(Enumerable.Repeat(mask, slots), occluder.GetComponent<Renderer>().sharedMaterials);
    }

    /// <summary>
    /// One frame after activation, both the MeshRenderer and the MeshFilter must be gone from the
    /// object.
    /// </summary>
    [Fact]
    public void TurnOffBehaviourRemovesRendererAndFilter()
    {
        var hiddenObject = NewMeshObject("Hidden", null, new Mesh(), Lit);
        hiddenObject.AddComponent<TurnOffBehaviour>();
        hiddenObject.SetActive(true);
        Frames(1);
        Assert.Equal((null, null), (hiddenObject.GetComponent<MeshRenderer>(), hiddenObject.GetComponent<MeshFilter>()));
    }

    /// <summary>
    /// Only the child called Text is removed and its sibling Other stays. The word's own
    /// MeshRenderer is also gone after one frame.
    /// </summary>
    [Fact]
    public void TurnOffWordBehaviourRemovesRendererAndTextChild()
    {
        var word = NewObject("Word", null, typeof(MeshRenderer), typeof(TurnOffWordBehaviour));
        NewObject("Text", word.transform).SetActive(true);
        NewObject("Other", word.transform).SetActive(true);
        word.SetActive(true);
        Frames(1);
        Assert.Null(word.GetComponent<MeshRenderer>());
        Assert.Equal(new[] { "Other" }, word.transform.Cast<Transform>().Select(child => child.name));
    }

    /// <summary>
    /// The renderer, the collider and the WireframeBehaviour must all share one enabled state. The
    /// first call puts the handler in the opposite state to the expected one: NOT_FOUND when
    /// content should appear, DETECTED when it should not. That way the second call has to change
    /// something. TRACKED then shows the content and EXTENDED_TRACKED hides it.
    /// </summary>
    [Theory]
    [InlineData(TrackableBehaviour.Status.TRACKED, true)]
    [InlineData(TrackableBehaviour.Status.EXTENDED_TRACKED, false)]
    public void WireframeHandlerShowsContentOnlyWhileFound(TrackableBehaviour.Status status, bool shown)
    {
        var target = NewObject("Target", null, typeof(ImageTargetBehaviour));
        var handler = target.AddComponent<WireframeTrackableEventHandler>();
        var content = NewMeshObject("Content", target.transform, new Mesh(), Lit); // left inactive: toggled too
        content.AddComponent<BoxCollider>();
        content.AddComponent<WireframeBehaviour>();
        target.SetActive(true);
        Frames(1);
        handler.OnTrackableStateChanged(TrackableBehaviour.Status.NOT_FOUND, shown ? TrackableBehaviour.Status.NOT_FOUND : TrackableBehaviour.Status.DETECTED);
        handler.OnTrackableStateChanged(TrackableBehaviour.Status.NOT_FOUND, status); // as the tracker calls it
        Assert.Equal((shown, shown, shown), (content.GetComponent<Renderer>().enabled, content.GetComponent<Collider>().enabled, content.GetComponent<WireframeBehaviour>().enabled));
    }

    /// <summary>
    /// Every interface method whose name starts with Add is called with a fresh object. Each must
    /// return a concrete component, and it must be the same one GetComponent finds for the method's
    /// declared return type.
    /// </summary>
    [Fact]
    public void FactoryAddsEachConcreteBehaviour()
    {
        var factory = new VuforiaBehaviourComponentFactory();
        foreach (MethodInfo method in typeof(IBehaviourComponentFactory).GetMethods().Where(candidate => candidate.Name.StartsWith("Add")))
        {
            var gameObject = NewObject("Target");
            // The cast to Component throws if an Add method returns anything else.
            var component = (Component)method.Invoke(factory, new object[] { gameObject });
            Assert.False(component.GetType().IsAbstract);
            Assert.Same(component, gameObject.GetComponent(method.ReturnType));
        }
        Assert.IsType<VuforiaConfiguration>(factory.CreateVuforiaConfiguration());
    }

    /// <summary>
    /// InitPlatform is private and static, found through the assembly that holds the factory. The
    /// attribute check requires it to run before the first scene loads. Clearing Instance first
    /// shows that the call itself installs a VuforiaBehaviourComponentFactory.
    /// </summary>
    [Fact]
    public void RuntimeInitializationRegistersTheFactoryBeforeTheSceneLoads()
    {
        var initPlatform = typeof(VuforiaBehaviourComponentFactory).Assembly.GetType("Vuforia.VuforiaRuntimeInitialization").GetMethod("InitPlatform", BindingFlags.Static | BindingFlags.NonPublic);
        Assert.Equal(RuntimeInitializeLoadType.BeforeSceneLoad, initPlatform.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType);
        BehaviourComponentFactory.Instance = null;
        initPlatform.Invoke(null, null); // as EngineHost's first scene load does
        Assert.IsType<VuforiaBehaviourComponentFactory>(BehaviourComponentFactory.Instance);
    }

    /// <summary>
    /// SpawnType 0 spawns TextMeshPro objects and 1 spawns legacy TextMesh objects. Text objects of
    /// that type that existed beforehand are recorded, so only the three new ones are counted.
    /// Those are destroyed before the asserts, so none stay in the scene even when a check fails.
    /// </summary>
    [Theory, InlineData(0, typeof(TextMeshPro)), InlineData(1, typeof(TextMesh))]
    public void Benchmark03SpawnsItsTextObjects(int spawnType, Type textType)
    {
        var before = new HashSet<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(textType));
        var benchmark = NewObject("Bench").AddComponent<Benchmark03>();
        benchmark.SpawnType = spawnType;
        benchmark.NumberOfNPC = 3;
        benchmark.TheFont = new Font("Arial") { material = Lit };
        benchmark.gameObject.SetActive(true);
        Frames(1);
        var spawned = UnityEngine.Object.FindObjectsOfType(textType).Where(textObject => !before.Contains(textObject)).Cast<Component>().ToList();
        foreach (var textComponent in spawned)
        {
            UnityEngine.Object.DestroyImmediate(textComponent.gameObject);
        }
        Assert.Equal(3, spawned.Count);
        Assert.All(spawned, textComponent => Assert.Equal("@", textComponent is TextMesh textMesh ? textMesh.text : ((TextMeshPro)textComponent).text));
    }

    /// <summary>
    /// One bundle, one collection whose target refers to the bundle by name, and a settings value
    /// are saved, then loaded back from the file text. They are checked through the loader's
    /// targetDict and collectionDict. The target's augmentation must be linked to the reloaded
    /// bundle with its Android version 3.
    /// </summary>
    [Fact]
    public void AppDataAndOverridesXmlSaveAndLoadBackTheSameData()
    {
        string directory = Path.Combine(Path.GetTempPath(), "components-" + Guid.NewGuid().ToString("N"));
        var data = new AppData();
        data.Bundles.Add(new BundleDefinition { _name = "dragon", _versionAndroid = 3 });
        var target = new TargetData { _name = "rose", _minimumAge = 13 };
        target.Augmentations.Add(new BundleInstance { _bundleName = "dragon" });
        data.Collections.Add(new CollectionData { _name = "tattoos", _version = 2, _targets = { target } });
        data.Settings.maxAugmentations = 2;
        // The directory does not exist yet, so SaveXML must create it for the test to pass.
        data.SaveXML(Path.Combine(directory, "appdata.xml"));
        data.SaveOverridesXML(Path.Combine(directory, "overrides.xml"), new List<Override> { new Override { _overrideType = "set_active", _targetName = "wing", _delay = 1.5f, _oneTime = true } });

        AppData loadedData = AppData.LoadFromXML(File.ReadAllText(Path.Combine(directory, "appdata.xml")));
        TargetData loadedTarget = loadedData.targetDict["rose"];
        Assert.Equal((2, 2, 13, 3), (loadedData.Settings.maxAugmentations, loadedData.collectionDict["tattoos"]._version, loadedTarget._minimumAge, ((BundleInstance)loadedTarget.Augmentations[0]).bundle._versionAndroid));
        // The overrides file must load back as exactly one Override, with its type, target, delay
        // and one-time flag intact.
        Override loadedOverride = Assert.Single(AppData.LoadOverridesXML(File.ReadAllText(Path.Combine(directory, "overrides.xml"))));
        Assert.Equal(("set_active", "wing", 1.5f, true), (loadedOverride.OverrideType, loadedOverride.TargetName, loadedOverride.Delay, loadedOverride.OneTime));
        Directory.Delete(directory, true);
    }
}
