// Components example: puts each library component on objects, runs frames and prints what each computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvviVan;
using LineWorks;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuforia;

var lit = new Material(Shader.Find("Standard")) { name = "Lit" };
EngineHost.LoadScene(() => { }); // runs the [RuntimeInitializeOnLoadMethod]s
Print("VuforiaRuntimeInitialization: factory " + BehaviourComponentFactory.Instance.GetType().Name);
var mainCamera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
mainCamera.transform.position = new Vector3(0, 2, -10);
mainCamera.transform.rotation = Quaternion.Euler(10, 0, 0);

var billboard = NewObject("Billboard");
billboard.transform.position = new Vector3(3, 0, 0);
billboard.AddComponent<Billboard>();
var noPitchBillboard = NewObject("NoPitch");
noPitchBillboard.transform.position = new Vector3(3, 0, 0);
noPitchBillboard.AddComponent<Billboard>().noPitchMode = true;
var spinner = NewObject("Spin");
spinner.AddComponent<SpinProgress>()._spinSpeed = new Vector3(0, 90, 0);
var randomParent = NewObject("Random");
for (int i = 0; i < 4; i++)
{
    NewObject("Child" + i, randomParent.transform).SetActive(true);
}
randomParent.AddComponent<EnableRandomChild>();
UnityEngine.Random.InitState(7);
var drawOrderObject = NewMeshObject("Draw", null, GridMesh(Vector3.zero), lit);
drawOrderObject.SetActive(false);
SetPrivateField(drawOrderObject.AddComponent<ChangeDrawOrder>(), "drawOrderOffset", 5);
var qualityHelper = NewObject("Quality").AddComponent<QualitySettingsHelper>();
qualityHelper.setShadowDistance = true;
qualityHelper.setShadowNearPlane = true;
qualityHelper.newShadowDistance = 12;
qualityHelper.newShadowNearPlane = 0.2f;
var debugObject = NewObject("Debug");
debugObject.AddComponent<DebugEnabler>().showLog = false;
var floor = new GameObject("Floor");
floor.transform.position = new Vector3(0, -1, 0);
var probe = NewObject("Probe", null, typeof(ReflectionProbe));
probe.AddComponent<RealtimeReflection>().reflectionPlaneTransform = floor.transform;
foreach (var sceneObject in new[] { billboard, noPitchBillboard, spinner, randomParent, drawOrderObject, qualityHelper.gameObject, debugObject, probe })
{
    sceneObject.SetActive(true);
}
var layerMasks = "";
for (int i = 0; i < 5; i++)
{
    var lightObject = NewObject("Light", null, typeof(Light), typeof(LightingMask));
    lightObject.SetActive(true);
    layerMasks += " " + lightObject.layer + "/" + lightObject.GetComponent<Light>().cullingMask;
}
RunFrames(5);
Print("Billboard: forward " + billboard.transform.forward + " = camera's " + mainCamera.transform.forward + "; noPitch euler " + noPitchBillboard.transform.eulerAngles);
Print("SpinProgress: 90 deg/s, 0.5 s -> euler y " + spinner.transform.eulerAngles.y.ToString("0.#"));
Print("EnableRandomChild: active children " + (randomParent.GetComponentsInChildren<Transform>().Length - 1));
Print("LightingMask: layer/light mask" + layerMasks);
Print("ChangeDrawOrder: render queue " + drawOrderObject.GetComponent<Renderer>().material.renderQueue + " (shared " + lit.renderQueue + ")");
Print("QualitySettingsHelper: shadowDistance " + QualitySettings.shadowDistance + ", near plane " + QualitySettings.shadowNearPlaneOffset);
Print("DebugEnabler: DebugManager.IsDebugMode " + DebugManager.IsDebugMode);
DebugManager.EnableDebugMode(true);
Print("RealtimeReflection: probe at " + probe.transform.position + ", rendered " + probe.GetComponent<ReflectionProbe>().renderCount + "x in 5 frames");

var simpleButton = NewObject("Button").AddComponent<SimpleButton>();
simpleButton.myUnityEvent = new UnityEvent();
simpleButton.myUnityEvent.AddListener(() => Print("SimpleButton: event invoked"));
simpleButton.emailSubject = "Hello there";
simpleButton.gameObject.SetActive(true);
// A click lands on the button's collider in front of the camera.
simpleButton.gameObject.AddComponent<BoxCollider>();
simpleButton.transform.position = mainCamera.transform.position + mainCamera.transform.forward * 10;
foreach (int buttonFunction in new[] { 0, 1, -1 })
{
    simpleButton.buttonFunction = (SimpleButton.Button_Function)buttonFunction;
    Input.HostTap(new Vector2(Screen.width / 2f, Screen.height / 2f));
    RunFrames(1);
}

foreach (ModelResizer.ResizeMode mode in Enum.GetValues(typeof(ModelResizer.ResizeMode)))
{
    // The bounds box is the model's child, scaled by (2,1,1) with its collider off-centre: extents
    // (2,1,4) around (1,0.5,0), goal (1,1,1).
    var model = NewObject("Model");
    var boundsBox = NewObject("Bounds", model.transform);
    boundsBox.transform.localPosition = new Vector3(0.5f, 0.5f, 0);
    boundsBox.transform.localScale = new Vector3(2, 1, 1);
    var boundsCollider = boundsBox.AddComponent<BoxCollider>();
    boundsCollider.size = new Vector3(1, 1, 4);
    boundsCollider.center = new Vector3(0.25f, 0, 0);
    boundsBox.SetActive(true);
    var resizer = model.AddComponent<ModelResizer>();
    resizer.boundsBox = boundsBox;
    resizer.goalSize = Vector3.one;
    resizer.resizeMode = mode;
    model.SetActive(true);
    RunFrames(2);
    Print("ModelResizer " + mode + ": scale/offset " + model.transform.localScale.x.ToString("0.###") + " " + model.transform.localPosition.ToString("0.###")
        + ", bounds centre at " + boundsBox.transform.TransformPoint(boundsCollider.center).ToString("0.###"));
}

var clipped = NewMeshObject("Clipped", null, GridMesh(Vector3.zero), new Material(Shader.Declare("Clip", "_Clip_X")), lit);
clipped.SetActive(false);
var clipBox = new GameObject("ClipBox").AddComponent<BoxCollider>();
clipBox.size = new Vector3(2, 4, 2);
clipBox.center = new Vector3(0, 1, 0);
var clipper = clipped.AddComponent<ModelClipper>();
clipper.clipBox = clipBox.gameObject;
clipper.clipYAxis = false;
clipped.SetActive(true);
RunFrames(1);
var clippedMaterials = clipped.GetComponent<Renderer>().materials;
Print("ModelClipper: _Clip_Y " + clippedMaterials[0].GetFloat("_Clip_Y") + ", keywords " + string.Join(" ", clippedMaterials[0].shaderKeywords) + ", (1,3,0) clips to "
    + clippedMaterials[0].GetMatrix("_clipMatrix").MultiplyPoint(new Vector3(1, 3, 0)) + ", plain material untouched " + !clippedMaterials[1].HasProperty("_clipMatrix"));

// The first part has normals and tangents with w = -1 (mirrored UVs), the others have neither; the
// root is mirrored itself.
var combineRoot = NewObject("Root");
combineRoot.transform.localScale = new Vector3(-1, 1, 1);
var shadedGrid = GridMesh(Vector3.zero);
shadedGrid.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
shadedGrid.tangents = new[] { new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1) };
NewMeshObject("A1", combineRoot.transform, shadedGrid, lit);
NewMeshObject("B1", combineRoot.transform, GridMesh(Vector3.right * 2), new Material(lit)).transform.localScale = new Vector3(-1, 1, 1);
NewMeshObject("A2", combineRoot.transform, GridMesh(Vector3.forward * 2), lit);
var meshTools = combineRoot.AddComponent<MeshTools>();
meshTools.combineOnAwake = true;
combineRoot.SetActive(true);
var combined = combineRoot.transform.Find("Root : 0").GetComponent<MeshFilter>().sharedMesh;
meshTools.CombineChildren();
Print("MeshTools: 3 children -> " + combined.vertexCount + " vertices, " + combined.normals.Length + " normals, tangent w " + combined.tangents[0].w
    + ", submeshes of " + combined.GetIndices(0).Length / 3 + " and " + combined.GetIndices(1).Length / 3 + " triangles, first facing " + TriangleNormal(combined, 0)
    + "; second combine adds " + (combineRoot.transform.childCount - 4) + " object");

var simplifiedRoot = NewObject("Grid");
NewMeshObject("Part", simplifiedRoot.transform, GridMesh(Vector3.zero, 4), lit);
var simplifier = simplifiedRoot.AddComponent<MeshTools2>();
simplifier.simplifyMesh = true;
var simplifyProgress = new List<float>();
RunQuietly(() =>
{
    simplifiedRoot.SetActive(true);
    simplifier.ComputeMesh((step, objectName, progress) =>
    {
        if (step == "Simplify")
        {
            simplifyProgress.Add(progress);
        }
    });
});
var simplified = simplifiedRoot.transform.Find("Grid_Combined").GetComponent<MeshFilter>().sharedMesh;
float surfaceArea = 0;
for (int triangle = 0; triangle < simplified.GetIndices(0).Length / 3; triangle++)
{
    surfaceArea += TriangleNormal(simplified, triangle).magnitude / 2;
}
var partsRoot = NewObject("Parts");
foreach (var corner in new[] { new Vector3(-3, 0, -3), new Vector3(2, 0, -3), new Vector3(-3, 0, 2), new Vector3(2, 0, 2) })
{
    NewMeshObject("Part", partsRoot.transform, GridMesh(corner, 2), lit);
}
var subdivider = partsRoot.AddComponent<MeshTools2>();
subdivider.combineOnAwake = true;
subdivider.minimumDivisionLevels = 1;
RunQuietly(() => partsRoot.SetActive(true));
var pieceSizes = "";
foreach (Transform child in partsRoot.transform)
{
    if (child.name.StartsWith("Parts_"))
    {
        pieceSizes += " " + child.GetComponent<MeshFilter>().sharedMesh.vertexCount;
    }
}
// With combineChildren off only the root's own mesh is combined, into one object.
var singleRoot = NewMeshObject("Single", null, GridMesh(Vector3.zero, 2), lit);
singleRoot.SetActive(false);
var singleTools = singleRoot.AddComponent<MeshTools2>();
singleTools.combineOnAwake = true;
singleTools.combineChildren = false;
singleTools.recalculateNormals = true;
RunQuietly(() => singleRoot.SetActive(true));
var singleCombined = singleRoot.transform.Find("Single_Combined")?.GetComponent<MeshFilter>().sharedMesh;
Print("MeshTools2: simplify 25 -> " + simplified.vertexCount + " vertices, " + simplified.GetIndices(0).Length / 3 + " triangles of area " + surfaceArea.ToString("0.##")
    + ", bounds " + simplified.bounds.size + ", progress " + simplifyProgress[0].ToString("0.##") + " to " + simplifyProgress[^1].ToString("0.##")
    + "; 4 parts subdivided into objects of" + pieceSizes + " vertices; combineChildren off: "
    + (singleCombined == null ? "no object" : singleCombined.vertexCount + " vertices, normal " + singleCombined.normals[0]));

var group = new LW_Group();
group.Add(new LW_Shape(new[] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) }, true));
group.Add(new LW_Shape(new[] { new Vector3(2, 0), new Vector3(3, 0), new Vector3(2.5f, 1) }, true));
var colliderBuffer = new LW_ColliderBuffer();
colliderBuffer.Rebuild(group, new LW_Collider(), new LW_Canvas(), true);
var colliderPoints = colliderBuffer.GetPoints(Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one * 2));
Print("LW_ColliderBuffer: " + colliderBuffer.paths.Count + " paths, " + colliderPoints.Length + " points, last mapped to " + colliderPoints[6]);

// UI controls
var canvas = NewRectObject("Canvas", null, 800, 600, typeof(Canvas));
canvas.anchoredPosition = new Vector2(400, 300);
new GameObject("EventSystem", typeof(EventSystem));
canvas.gameObject.SetActive(true);
var cameraButton = NewRectObject("Record", canvas, 100, 100, typeof(Image)).gameObject.AddComponent<CameraButton>();
foreach (var eventField in new[] { "m_OnClick", "m_OnStartHold", "m_OnEndHold" })
{
    var buttonEvent = new UnityEvent();
    buttonEvent.AddListener(() => Print("CameraButton: " + eventField.Substring(4) + " at t=" + Time.time.ToString("0.0")));
    SetPrivateField(cameraButton, eventField, buttonEvent);
}
cameraButton.gameObject.SetActive(true);
foreach (int heldFrames in new[] { 2, 8 })
{
    EventSystem.HostPointerDown(cameraButton.gameObject);
    RunFrames(heldFrames);
    EventSystem.HostPointerUp(cameraButton.gameObject);
    RunFrames(2);
}

var catcher = NewRectObject("Catcher", canvas, 200, 200, typeof(ClickableRect));
catcher.localPosition = new Vector3(250, 0, 0);
catcher.gameObject.SetActive(true);
RunFrames(1);
Print("ClickableRect: (650,300) hits " + EventSystem.HostRaycast(new Vector2(650, 300)).name + ", vertices " + catcher.GetComponent<ClickableRect>().HostVertices.Count);

var panelRect = NewRectObject("Panel", canvas, 200, 100, typeof(CanvasGroup));
var panel = panelRect.gameObject.AddComponent<PanelController>();
panelRect.gameObject.SetActive(true);
var panelGroup = panelRect.GetComponent<CanvasGroup>();
Func<string> panelState = () => panelRect.sizeDelta + " alpha " + panelGroup.alpha.ToString("0.##");
panel.EnablePanel(false);
RunFrames(3);
string halfwayState = panelState();
RunFrames(5);
string hiddenState = panelState();
panel.EnablePanel(true);
RunFrames(8);
Print("PanelController: off at 0.3 s " + halfwayState + ", end " + hiddenState + "; on " + panelState());

var scaledImage = NewRectObject("Photo", canvas, 100, 100).gameObject.AddComponent<ScaledRawImage>();
scaledImage.texture = new Texture2D(200, 100);
var shadowLabel = NewRectObject("Label", canvas, 40, 20, typeof(Image), typeof(Shadow3D));
scaledImage.gameObject.SetActive(true);
shadowLabel.gameObject.SetActive(true);
RunFrames(1);
Print("ScaledRawImage: 200x100 texture in 100x100 rect -> quad " + (scaledImage.HostVertices[2].position - scaledImage.HostVertices[0].position));
var shadowVertices = shadowLabel.GetComponent<Image>().HostVertices;
Print("Shadow3D: " + shadowVertices.Count + " vertices (shadow + original), z " + shadowVertices[0].position.z + " / " + shadowVertices[11].position.z);

var toggleController = NewRectObject("Toggle", canvas, 50, 50).gameObject.AddComponent<ToggleController>();
toggleController.onGameObject = NewObject("On");
toggleController.offGameObject = NewObject("Off");
toggleController.gameObject.SetActive(true);
string offActiveBefore = toggleController.offGameObject.activeSelf.ToString();
toggleController.GetComponent<Toggle>().isOn = true;
Print("ToggleController: off object active " + offActiveBefore + ", after isOn on/off " + toggleController.onGameObject.activeSelf + "/" + toggleController.offGameObject.activeSelf);

var fittedRect = NewRectObject("Fitter", canvas, 10, 10);
var layoutElement = fittedRect.gameObject.AddComponent<LayoutElement>();
layoutElement.minWidth = 50;
layoutElement.preferredWidth = 300;
layoutElement.minHeight = 40;
var sizeFitter = fittedRect.gameObject.AddComponent<AnimatedContentSizeFitter>();
sizeFitter.horizontalFit = AnimatedContentSizeFitter.FitMode.PreferredSize;
sizeFitter.verticalFit = AnimatedContentSizeFitter.FitMode.MinSize;
fittedRect.gameObject.SetActive(true);
RunFrames(2);
string earlySize = fittedRect.sizeDelta.ToString();
RunFrames(60);
Print("AnimatedContentSizeFitter: (preferred w, min h) " + earlySize + " after 2 frames, " + fittedRect.sizeDelta + " after 62");

// Vuforia scripts
var occluder = NewMeshObject("Occluder", null, new Mesh(), lit, lit, lit);
occluder.SetActive(false);
occluder.AddComponent<MaskOutBehaviour>().maskMaterial = new Material(lit) { name = "Mask" };
var hiddenObject = NewMeshObject("Hidden", null, new Mesh(), lit);
hiddenObject.SetActive(false);
hiddenObject.AddComponent<TurnOffBehaviour>();
var word = NewObject("Word", null, typeof(MeshRenderer));
NewObject("Text", word.transform).SetActive(true);
word.AddComponent<TurnOffWordBehaviour>();
occluder.SetActive(true);
hiddenObject.SetActive(true);
word.SetActive(true);
RunFrames(1);
Print("MaskOutBehaviour: slots " + string.Join(",", Array.ConvertAll(occluder.GetComponent<Renderer>().sharedMaterials, material => material.name)));
Print("TurnOff(Word)Behaviour: removed " + (!hiddenObject.GetComponent<MeshRenderer>() && !hiddenObject.GetComponent<MeshFilter>() && !word.GetComponent<MeshRenderer>() && !word.transform.Find("Text")));

var factory = new VuforiaBehaviourComponentFactory();
var behaviourNames = "";
foreach (var method in factory.GetType().GetMethods())
{
    if (method.Name.StartsWith("Add"))
    {
        behaviourNames += " " + method.Invoke(factory, new object[] { NewObject("Behaviour") }).GetType().Name;
    }
}
Print("factory:" + behaviourNames + " " + factory.CreateVuforiaConfiguration().GetType().Name);

var target = NewObject("Target");
SetPrivateField(factory.AddImageTargetBehaviour(target), "mTrackableName", "rose");
var trackableHandler = target.AddComponent<WireframeTrackableEventHandler>();
var contentCollider = NewMeshObject("Content", target.transform, new Mesh(), lit).AddComponent<BoxCollider>();
target.SetActive(true);
RunFrames(1);
// Called as the tracker calls it.
trackableHandler.OnTrackableStateChanged(0, TrackableBehaviour.Status.TRACKED);
string foundState = contentCollider.enabled + "/" + contentCollider.GetComponent<Renderer>().enabled;
trackableHandler.OnTrackableStateChanged(0, TrackableBehaviour.Status.NOT_FOUND);
Print("WireframeTrackableEventHandler: collider/renderer found " + foundState + ", lost " + contentCollider.enabled + "/" + contentCollider.GetComponent<Renderer>().enabled);

var textBenchmark = NewObject("Bench").AddComponent<Benchmark03>();
var meshBenchmark = NewObject("Bench").AddComponent<Benchmark03>();
textBenchmark.NumberOfNPC = 3;
meshBenchmark.NumberOfNPC = 2;
meshBenchmark.SpawnType = 1;
meshBenchmark.TheFont = new Font("Arial") { material = lit };
textBenchmark.gameObject.SetActive(true);
meshBenchmark.gameObject.SetActive(true);
RunFrames(1);
Print("Benchmark03: " + UnityEngine.Object.FindObjectsOfType<TextMeshPro>().Length + " TextMeshPro + " + UnityEngine.Object.FindObjectsOfType<TextMesh>().Length + " TextMesh");

var appData = new AppData();
appData.Bundles.Add(new BundleDefinition { _name = "dragon", _versionAndroid = 3 });
var roseData = new TargetData { _name = "rose", _minimumAge = 13 };
roseData.Augmentations.Add(new BundleInstance { _bundleName = "dragon" });
appData.Collections.Add(new CollectionData { _name = "tattoos", _targets = { roseData } });
string appDataPath = Path.Combine(Path.GetTempPath(), "evvivan-components", "appdata.xml");
string overridesPath = appDataPath + ".ov";
appData.SaveXML(appDataPath);
appData.SaveOverridesXML(overridesPath, new() { new Override { _overrideType = "set_active", _targetName = "wing", _delay = 1.5f } });
var loadedTarget = AppData.LoadFromXML(File.ReadAllText(appDataPath)).targetDict["rose"];
var loadedBundle = (BundleInstance)loadedTarget.Augmentations[0];
var loadedOverride = AppData.LoadOverridesXML(File.ReadAllText(overridesPath))[0];
Print("AppData XML: target " + loadedTarget.Name + " age " + loadedTarget._minimumAge + ", bundle " + loadedBundle.BundleName + " linked v" + loadedBundle.bundle._versionAndroid
    + "; overrides XML: " + loadedOverride.OverrideType + " " + loadedOverride.TargetName + " delay " + loadedOverride.Delay);

void Print(object line)
{
    Console.WriteLine(line);
}

// Built inactive, fields set, then activated: as a scene load sets fields before Awake.
GameObject NewObject(string name, Transform parent = null, params Type[] componentTypes)
{
    var gameObject = new GameObject(name);
    gameObject.SetActive(false);
    gameObject.transform.SetParent(parent, false);
    foreach (var componentType in componentTypes)
    {
        gameObject.AddComponent(componentType);
    }
    return gameObject;
}

GameObject NewMeshObject(string name, Transform parent, Mesh mesh, params Material[] materials)
{
    var gameObject = NewObject(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
    gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
    gameObject.GetComponent<MeshRenderer>().sharedMaterials = materials;
    gameObject.SetActive(true);
    return gameObject;
}

RectTransform NewRectObject(string name, Transform parent, float width, float height, params Type[] componentTypes)
{
    var rectTransform = (RectTransform)NewObject(name, parent, typeof(RectTransform)).transform;
    rectTransform.sizeDelta = new Vector2(width, height);
    foreach (var componentType in componentTypes)
    {
        rectTransform.gameObject.AddComponent(componentType);
    }
    return rectTransform;
}

void SetPrivateField(object target, string fieldName, object value)
{
    for (var type = target.GetType(); type != null; type = type.BaseType)
    {
        type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
    }
}

void RunFrames(int count)
{
    for (int i = 0; i < count; i++)
    {
        EngineHost.Step(0.1f);
    }
}

// The mesh tools log every step; their log is left out here.
void RunQuietly(Action action)
{
    var output = Console.Out;
    Console.SetOut(TextWriter.Null);
    action();
    Console.SetOut(output);
}

// A flat grid of cells x cells squares on the XZ plane from origin to origin + (1,0,1).
Mesh GridMesh(Vector3 origin, int cells = 1)
{
    int rowLength = cells + 1;
    var vertices = new Vector3[rowLength * rowLength];
    for (int i = 0; i < vertices.Length; i++)
    {
        vertices[i] = origin + new Vector3(i % rowLength, 0, i / rowLength) / cells;
    }
    var triangles = new int[cells * cells * 6];
    for (int cell = 0; cell < cells * cells; cell++)
    {
        int corner = cell / cells * rowLength + cell % cells;
        new[] { corner, corner + rowLength, corner + 1, corner + 1, corner + rowLength, corner + rowLength + 1 }.CopyTo(triangles, cell * 6);
    }
    var mesh = new Mesh();
    mesh.vertices = vertices;
    mesh.SetTriangles(triangles, 0);
    return mesh;
}

// The cross product of the edges of a triangle in the first submesh: it points to the front face and its length is twice the area.
Vector3 TriangleNormal(Mesh mesh, int triangle)
{
    var vertices = mesh.vertices;
    var triangles = mesh.GetIndices(0);
    Vector3 first = vertices[triangles[triangle * 3]];
    return Vector3.Cross(vertices[triangles[triangle * 3 + 1]] - first, vertices[triangles[triangle * 3 + 2]] - first);
}
