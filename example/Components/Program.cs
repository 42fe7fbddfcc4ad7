// Components example: puts each library component (jobs C1-C18) on objects, runs frames and prints what each computed.
using System;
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
using V3 = UnityEngine.Vector3;
using Obj = UnityEngine.Object;

var lit = new Material(Shader.Find("Standard")) { name = "Lit" };
EngineHost.LoadScene(() => { }); // runs the [RuntimeInitializeOnLoadMethod]s
P("C16 VuforiaRuntimeInitialization: factory " + BehaviourComponentFactory.Instance.GetType().Name);
var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
cam.transform.position = new V3(0, 2, -10); cam.transform.rotation = Quaternion.Euler(10, 0, 0);

var bb = N("Billboard"); bb.transform.position = new V3(3, 0, 0); On<Billboard>(bb);
var flat = N("NoPitch"); flat.transform.position = new V3(3, 0, 0); On<Billboard>(flat).noPitchMode = true;
var spin = N("Spin"); On<SpinProgress>(spin)._spinSpeed = new V3(0, 90, 0);
var rnd = N("Random"); for (int i = 0; i < 4; i++) N("Child" + i, rnd.transform).SetActive(true);
On<EnableRandomChild>(rnd); UnityEngine.Random.InitState(7);
var draw = M("Draw", null, Grid(V3.zero), lit); draw.SetActive(false); S(On<ChangeDrawOrder>(draw), "drawOrderOffset", 5);
var qh = On<QualitySettingsHelper>(N("Quality")); qh.setShadowDistance = qh.setShadowNearPlane = true; qh.newShadowDistance = 12; qh.newShadowNearPlane = 0.2f;
var dbg = N("Debug"); On<DebugEnabler>(dbg).showLog = false;
var floor = new GameObject("Floor"); floor.transform.position = new V3(0, -1, 0);
var probe = N("Probe", null, typeof(ReflectionProbe)); On<RealtimeReflection>(probe).reflectionPlaneTransform = floor.transform;
foreach (var go in new[] { bb, flat, spin, rnd, draw, qh.gameObject, dbg, probe }) go.SetActive(true);
var masks = "";
for (int i = 0; i < 5; i++) { var g = N("L", null, typeof(Light), typeof(LightingMask)); g.SetActive(true); masks += " " + g.layer + "/" + g.GetComponent<Light>().cullingMask; }
F(5);
P("C1 Billboard: forward " + bb.transform.forward + " = camera's " + cam.transform.forward + "; noPitch euler " + flat.transform.eulerAngles);
P("C9 SpinProgress: 90 deg/s, 0.5 s -> euler y " + spin.transform.eulerAngles.y.ToString("0.#"));
P("C4 EnableRandomChild: active children " + (rnd.GetComponentsInChildren<Transform>().Length - 1));
P("C5 LightingMask: layer/light mask" + masks);
P("C2 ChangeDrawOrder: render queue " + draw.GetComponent<Renderer>().material.renderQueue + " (shared " + lit.renderQueue + ")");
P("C6 QualitySettingsHelper: shadowDistance " + QualitySettings.shadowDistance + ", near plane " + QualitySettings.shadowNearPlaneOffset);
P("C3 DebugEnabler: DebugManager.IsDebugMode " + DebugManager.IsDebugMode); DebugManager.EnableDebugMode(true);
P("C7 RealtimeReflection: probe at " + probe.transform.position + ", rendered " + probe.GetComponent<ReflectionProbe>().renderCount + "x in 5 frames");

var sb = On<SimpleButton>(N("Button")); sb.myUnityEvent = new UnityEvent(); sb.myUnityEvent.AddListener(() => P("C8 SimpleButton: event invoked"));
sb.emailSubject = "Hello there"; sb.gameObject.SetActive(true);
On<BoxCollider>(sb.gameObject); sb.transform.position = cam.transform.position + cam.transform.forward * 10; // a click on its collider
foreach (int fn in new[] { 0, 1, -1 }) { sb.buttonFunction = (SimpleButton.Button_Function)fn; Input.HostTap(new Vector2(Screen.width / 2f, Screen.height / 2f)); F(1); }

foreach (ModelResizer.ResizeMode mode in Enum.GetValues(typeof(ModelResizer.ResizeMode)))
{   // the bounds box is the model's child: extents (2,1,4) at (1,0.5,0), goal (1,1,1)
    var model = N("Model"); var box = N("Bounds", model.transform); box.transform.localPosition = new V3(1, 0.5f, 0);
    On<BoxCollider>(box).size = new V3(2, 1, 4); box.SetActive(true);
    var mr = On<ModelResizer>(model); mr.boundsBox = box; mr.goalSize = V3.one; mr.resizeMode = mode; model.SetActive(true); F(2);
    P("C10 ModelResizer " + mode + ": scale/offset " + model.transform.localScale.x.ToString("0.###") + " " + model.transform.localPosition.ToString("0.###"));
}

var clipped = M("Clipped", null, Grid(V3.zero), new Material(Shader.Declare("Clip", "_Clip_X")), lit); clipped.SetActive(false);
var bc = On<BoxCollider>(new GameObject("ClipBox")); bc.size = new V3(2, 4, 2); bc.center = new V3(0, 1, 0);
var clip = On<ModelClipper>(clipped); clip.clipBox = bc.gameObject; clip.clipYAxis = false; clipped.SetActive(true); F(1);
var cm = clipped.GetComponent<Renderer>().materials;
P("C11 ModelClipper: _Clip_Y " + cm[0].GetFloat("_Clip_Y") + ", keywords " + string.Join(" ", cm[0].shaderKeywords) + ", (1,3,0) clips to "
    + cm[0].GetMatrix("_clipMatrix").MultiplyPoint(new V3(1, 3, 0)) + ", plain material untouched " + !cm[1].HasProperty("_clipMatrix"));

var root = N("Root");
M("A1", root.transform, Grid(V3.zero), lit); M("B1", root.transform, Grid(V3.right * 2), new Material(lit)).transform.localScale = new V3(-1, 1, 1);
M("A2", root.transform, Grid(V3.forward * 2), lit); On<MeshTools>(root).combineOnAwake = true; root.SetActive(true);
var comb = root.transform.Find("Root : 0").GetComponent<MeshFilter>().sharedMesh;
P("C12 MeshTools: 3 children -> " + comb.vertexCount + " vertices, submeshes of " + comb.GetIndices(0).Length / 3 + " and " + comb.GetIndices(1).Length / 3 + " triangles");

var grid = N("Grid"); M("Part", grid.transform, Grid(V3.zero, 4), lit);
var mt = On<MeshTools2>(grid); mt.combineOnAwake = mt.simplifyMesh = true; Quiet(grid);
var simple = grid.transform.Find("Grid_Combined").GetComponent<MeshFilter>().sharedMesh;
var parts = N("Parts");
foreach (var p in new[] { new V3(-3, 0, -3), new V3(2, 0, -3), new V3(-3, 0, 2), new V3(2, 0, 2) }) M("Part", parts.transform, Grid(p, 2), lit);
var mt2 = On<MeshTools2>(parts); mt2.combineOnAwake = true; mt2.minimumDivisionLevels = 1; Quiet(parts);
var pieces = ""; foreach (Transform c in parts.transform) if (c.name.StartsWith("Parts_")) pieces += " " + c.GetComponent<MeshFilter>().sharedMesh.vertexCount;
P("C13 MeshTools2: simplify 25 -> " + simple.vertexCount + " vertices, bounds " + simple.bounds.size + "; 4 parts subdivided into objects of" + pieces + " vertices");

var group = new LW_Group();
group.Add(new LW_Shape(new[] { new V3(0, 0), new V3(1, 0), new V3(1, 1), new V3(0, 1) }, true));
group.Add(new LW_Shape(new[] { new V3(2, 0), new V3(3, 0), new V3(2.5f, 1) }, true));
var lw = new LW_ColliderBuffer(); lw.Rebuild(group, new LW_Collider(), new LW_Canvas(), true);
var pts = lw.GetPoints(Matrix4x4.TRS(new V3(10, 0, 0), Quaternion.identity, V3.one * 2));
P("C14 LW_ColliderBuffer: " + lw.paths.Count + " paths, " + pts.Length + " points, last mapped to " + pts[6]);

// C15 UI controls
var canvas = R("Canvas", null, 800, 600, typeof(Canvas)); canvas.anchoredPosition = new Vector2(400, 300);
new GameObject("EventSystem", typeof(EventSystem)); canvas.gameObject.SetActive(true);
var cb = On<CameraButton>(R("Record", canvas, 100, 100, typeof(Image)).gameObject);
foreach (var ev in new[] { "m_OnClick", "m_OnStartHold", "m_OnEndHold" })
{ var u = new UnityEvent(); u.AddListener(() => P("C15 CameraButton: " + ev.Substring(4) + " at t=" + Time.time.ToString("0.0"))); S(cb, ev, u); }
cb.gameObject.SetActive(true);
foreach (int frames in new[] { 2, 8 }) { EventSystem.HostPointerDown(cb.gameObject); F(frames); EventSystem.HostPointerUp(cb.gameObject); F(2); }

var cr = R("Catcher", canvas, 200, 200, typeof(ClickableRect)); cr.localPosition = new V3(250, 0, 0); cr.gameObject.SetActive(true); F(1);
P("C15 ClickableRect: (650,300) hits " + EventSystem.HostRaycast(new Vector2(650, 300)).name + ", vertices " + cr.GetComponent<ClickableRect>().HostVertices.Count);

var prt = R("Panel", canvas, 200, 100, typeof(CanvasGroup)); var panel = On<PanelController>(prt.gameObject); prt.gameObject.SetActive(true);
var grp = prt.GetComponent<CanvasGroup>(); Func<string> state = () => prt.sizeDelta + " alpha " + grp.alpha.ToString("0.##");
panel.EnablePanel(false); F(3); string mid = state(); F(5); string hid = state(); panel.EnablePanel(true); F(8);
P("C15 PanelController: off at 0.3 s " + mid + ", end " + hid + "; on " + state());

var sri = On<ScaledRawImage>(R("Photo", canvas, 100, 100).gameObject); sri.texture = new Texture2D(200, 100);
var sh = R("Label", canvas, 40, 20, typeof(Image), typeof(Shadow3D)); sri.gameObject.SetActive(true); sh.gameObject.SetActive(true); F(1);
P("C15 ScaledRawImage: 200x100 texture in 100x100 rect -> quad " + (sri.HostVertices[2].position - sri.HostVertices[0].position));
var shv = sh.GetComponent<Image>().HostVertices;
P("C15 Shadow3D: " + shv.Count + " vertices (shadow + original), z " + shv[0].position.z + " / " + shv[11].position.z);

var tc = On<ToggleController>(R("Toggle", canvas, 50, 50).gameObject); tc.onGameObject = N("On"); tc.offGameObject = N("Off"); tc.gameObject.SetActive(true);
string before = tc.offGameObject.activeSelf + ""; tc.GetComponent<Toggle>().isOn = true;
P("C15 ToggleController: off object active " + before + ", after isOn on/off " + tc.onGameObject.activeSelf + "/" + tc.offGameObject.activeSelf);

var fit = R("Fitter", canvas, 10, 10); var le = On<LayoutElement>(fit.gameObject); le.minWidth = 50; le.preferredWidth = 300; le.minHeight = 40;
var acsf = On<AnimatedContentSizeFitter>(fit.gameObject); acsf.horizontalFit = AnimatedContentSizeFitter.FitMode.PreferredSize; acsf.verticalFit = (AnimatedContentSizeFitter.FitMode)1;
fit.gameObject.SetActive(true); F(2); string early = fit.sizeDelta.ToString(); F(60);
P("C15 AnimatedContentSizeFitter: (preferred w, min h) " + early + " after 2 frames, " + fit.sizeDelta + " after 62");

// C16 Vuforia scripts
var mo = M("Occluder", null, new Mesh(), lit, lit, lit); mo.SetActive(false); On<MaskOutBehaviour>(mo).maskMaterial = new Material(lit) { name = "Mask" };
var off = M("Hidden", null, new Mesh(), lit); off.SetActive(false); On<TurnOffBehaviour>(off);
var word = N("Word", null, typeof(MeshRenderer)); N("Text", word.transform).SetActive(true); On<TurnOffWordBehaviour>(word);
mo.SetActive(true); off.SetActive(true); word.SetActive(true); F(1);
P("C16 MaskOutBehaviour: slots " + string.Join(",", Array.ConvertAll(mo.GetComponent<Renderer>().sharedMaterials, m => m.name)));
P("C16 TurnOff(Word)Behaviour: removed " + (!off.GetComponent<MeshRenderer>() && !off.GetComponent<MeshFilter>() && !word.GetComponent<MeshRenderer>() && !word.transform.Find("Text")));

var f = new VuforiaBehaviourComponentFactory(); var names = "";
foreach (var m in f.GetType().GetMethods()) if (m.Name.StartsWith("Add")) names += " " + m.Invoke(f, new object[] { N("x") }).GetType().Name;
P("C16 factory:" + names + " " + f.CreateVuforiaConfiguration().GetType().Name);

var target = N("Target"); S(f.AddImageTargetBehaviour(target), "mTrackableName", "rose");
var h = On<WireframeTrackableEventHandler>(target); var cc = On<BoxCollider>(M("Content", target.transform, new Mesh(), lit)); target.SetActive(true); F(1);
h.OnTrackableStateChanged(0, TrackableBehaviour.Status.TRACKED); string found = cc.enabled + "/" + cc.GetComponent<Renderer>().enabled; // as the tracker calls it
h.OnTrackableStateChanged(0, TrackableBehaviour.Status.NOT_FOUND);
P("C16 WireframeTrackableEventHandler: collider/renderer found " + found + ", lost " + cc.enabled + "/" + cc.GetComponent<Renderer>().enabled);

var b1 = On<Benchmark03>(N("Bench")); var b2 = On<Benchmark03>(N("Bench")); b1.NumberOfNPC = 3; b2.NumberOfNPC = 2; b2.SpawnType = 1;
b2.TheFont = new Font("Arial") { material = lit }; b1.gameObject.SetActive(true); b2.gameObject.SetActive(true); F(1);
P("C17 Benchmark03: " + Obj.FindObjectsOfType<TextMeshPro>().Length + " TextMeshPro + " + Obj.FindObjectsOfType<TextMesh>().Length + " TextMesh");

var data = new AppData(); data.Bundles.Add(new BundleDefinition { _name = "dragon", _versionAndroid = 3 });
var tgt = new TargetData { _name = "rose", _minimumAge = 13 }; tgt.Augmentations.Add(new BundleInstance { _bundleName = "dragon" });
data.Collections.Add(new CollectionData { _name = "tattoos", _targets = { tgt } });
string xml = Path.Combine(Path.GetTempPath(), "evvivan-components", "appdata.xml"), ovXml = xml + ".ov";
data.SaveXML(xml); data.SaveOverridesXML(ovXml, new() { new Override { _overrideType = "set_active", _targetName = "wing", _delay = 1.5f } });
var t = AppData.LoadFromXML(File.ReadAllText(xml)).targetDict["rose"]; var bi = (BundleInstance)t.Augmentations[0]; var o = AppData.LoadOverridesXML(File.ReadAllText(ovXml))[0];
P("C18 AppData XML: target " + t.Name + " age " + t._minimumAge + ", bundle " + bi.BundleName + " linked v" + bi.bundle._versionAndroid + "; overrides XML: " + o.OverrideType + " " + o.TargetName + " delay " + o.Delay);

void P(object s) { Console.WriteLine(s); }
// Built inactive, fields set, then activated: as a scene load sets fields before Awake.
GameObject N(string name, Transform parent = null, params Type[] types)
{
    var go = new GameObject(name); go.SetActive(false); go.transform.SetParent(parent, false);
    foreach (var t in types) go.AddComponent(t);
    return go;
}
T On<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }
void S(object o, string field, object v)
{
    for (var t = o.GetType(); t != null; t = t.BaseType) t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(o, v);
}
void F(int n) { for (int i = 0; i < n; i++) EngineHost.Step(0.1f); }
void Quiet(GameObject go) { var o = Console.Out; Console.SetOut(TextWriter.Null); go.SetActive(true); Console.SetOut(o); }
Mesh Grid(V3 o, int c = 1)
{
    var m = new Mesh(); int n = c + 1; var v = new V3[n * n]; var tri = new int[c * c * 6];
    for (int i = 0; i < v.Length; i++) v[i] = o + new V3(i % n, 0, i / n) / c;
    for (int k = 0; k < c * c; k++) { int i = k / c * n + k % c; new[] { i, i + n, i + 1, i + 1, i + n, i + n + 1 }.CopyTo(tri, k * 6); }
    m.vertices = v; m.SetTriangles(tri, 0); return m;
}
GameObject M(string name, Transform parent, Mesh mesh, params Material[] mats)
{
    var go = N(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
    go.GetComponent<MeshFilter>().sharedMesh = mesh; go.GetComponent<MeshRenderer>().sharedMaterials = mats;
    go.SetActive(true); return go;
}
RectTransform R(string name, Transform parent, float w, float h, params Type[] types)
{
    var rt = (RectTransform)N(name, parent, typeof(RectTransform)).transform; rt.sizeDelta = new Vector2(w, h);
    foreach (var t in types) rt.gameObject.AddComponent(t);
    return rt;
}

