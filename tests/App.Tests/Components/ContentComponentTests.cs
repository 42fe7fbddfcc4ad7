using UnityEngine;
using Xunit;

namespace App.Tests.Components;

// C1-C11: components that AR content puts on its objects.
[Collection("Engine")]
public class ContentComponentTests : ComponentTest
{
    Camera Cam()
    {
        var cam = N("Cam", null, typeof(Camera)); cam.tag = "MainCamera"; cam.SetActive(true);
        cam.transform.position = new Vector3(0, 2, -10); cam.transform.rotation = Quaternion.Euler(10, 0, 0);
        return cam.GetComponent<Camera>();
    }

    [Theory, InlineData(false), InlineData(true)]
    public void BillboardFacesTheCamera(bool noPitch)
    {
        Camera cam = Cam();
        var go = N("Billboard"); go.transform.position = new Vector3(3, 0, 0);
        var b = go.AddComponent<Billboard>(); b.targetCamera = cam; b.noPitchMode = noPitch;
        go.SetActive(true);
        Frames(1);
        if (noPitch) Near(new Vector3(3, 0, 10).normalized, go.transform.forward); // about y only, away from the camera
        else { Near(cam.transform.forward, go.transform.forward); Near(cam.transform.up, go.transform.up); }
    }

    [Fact]
    public void SpinProgressRotatesBySpeedTimesFrameTime()
    {
        var go = N("Spin"); go.AddComponent<SpinProgress>()._spinSpeed = new Vector3(0, 90, 0); go.SetActive(true);
        Frames(5);
        Assert.Equal(45f, go.transform.localEulerAngles.y, 2);
    }

    [Fact]
    public void EnableRandomChildLeavesExactlyOneChildActive()
    {
        var go = N("Random");
        for (int i = 0; i < 4; i++) N("c" + i, go.transform).SetActive(true);
        go.AddComponent<EnableRandomChild>(); go.SetActive(true);
        Assert.Single(go.GetComponentsInChildren<Transform>(), t => t != go.transform);
    }

    GameObject Masked(int lightMask = -1, int layer = 0)
    {
        var go = N("Masked", null, typeof(Light), typeof(LightingMask)); go.layer = layer;
        go.GetComponent<Light>().cullingMask = lightMask; go.SetActive(true);
        return go;
    }

    [Fact]
    public void LightingMaskPutsUpToFourObjectsOnLayers8To11()
    {
        var gos = new GameObject[5];
        for (int i = 0; i < 5; i++) gos[i] = Masked();
        for (int i = 0; i < 4; i++) Assert.Equal((8 + i, (1 << (8 + i)) + (1 << 12)), (gos[i].layer, gos[i].GetComponent<Light>().cullingMask));
        Assert.Equal((0, -1), (gos[4].layer, gos[4].GetComponent<Light>().cullingMask)); // all slots taken
        gos[1].SetActive(false); // frees slot 1
        Assert.Equal(9, Masked().layer);
        var custom = Masked(lightMask: 1 << 3, layer: 5); // other layers and custom masks are kept
        Assert.Equal((5, 1 << 3), (custom.layer, custom.GetComponent<Light>().cullingMask));
    }

    [Fact]
    public void ChangeDrawOrderOffsetsItsOwnMaterialsRenderQueue()
    {
        var shared = new Material(Lit);
        var go = M("Draw", null, Grid(Vector3.zero), shared);
        Set(go.AddComponent<ChangeDrawOrder>(), "drawOrderOffset", 5); go.SetActive(true);
        Frames(1);
        Assert.Equal(2005, go.GetComponent<Renderer>().sharedMaterial.renderQueue);
        Assert.Equal(2000, shared.renderQueue);
    }

    [Fact]
    public void QualitySettingsHelperSetsOnlyTheChosenValues()
    {
        float distance = QualitySettings.shadowDistance, near = QualitySettings.shadowNearPlaneOffset;
        try
        {
            var q = N("Quality").AddComponent<QualitySettingsHelper>();
            q.setShadowDistance = true; q.newShadowDistance = 12; q.newShadowNearPlane = near + 1; q.gameObject.SetActive(true);
            Assert.Equal((12f, near), (QualitySettings.shadowDistance, QualitySettings.shadowNearPlaneOffset));
        }
        finally { QualitySettings.shadowDistance = distance; QualitySettings.shadowNearPlaneOffset = near; }
    }

    [Fact]
    public void DebugEnablerSwitchesDebugModeOnEachEnable()
    {
        try
        {
            var d = N("Debug").AddComponent<DebugEnabler>(); d.gameObject.SetActive(true);
            Assert.False(DebugManager.IsDebugMode);
            d.gameObject.SetActive(false); d.showLog = true; d.gameObject.SetActive(true);
            Assert.True(DebugManager.IsDebugMode);
        }
        finally { DebugManager.EnableDebugMode(true); }
    }

    [Fact]
    public void RealtimeReflectionMirrorsAcrossThePlaneEverySecondFrame()
    {
        Cam();
        var plane = N("Floor"); plane.transform.position = new Vector3(0, -1, 0); plane.SetActive(true);
        var probe = N("Probe", null, typeof(ReflectionProbe));
        probe.AddComponent<RealtimeReflection>().reflectionPlaneTransform = plane.transform; probe.SetActive(true);
        Vector3 c = Camera.main.transform.position;
        Near(new Vector3(c.x, -2 - c.y, c.z), probe.transform.position);
        var counts = new int[4];
        for (int i = 0; i < 4; i++) { Frames(1); counts[i] = probe.GetComponent<ReflectionProbe>().renderCount; }
        Assert.Equal(new[] { 1, 2, 2, 3 }, counts);
    }

    [Theory]
    [InlineData(SimpleButton.Button_Function.APP_MESSAGE, "none")]
    [InlineData(SimpleButton.Button_Function.EMAIL, "mailto:hello@studio.example?subject=Hello%20there&body=Your%20message%20here%3a")]
    [InlineData(SimpleButton.Button_Function.WEB_URL, "http://shop.example/a")]
    public void SimpleButtonInvokesItsEventOrOpensItsUrl(SimpleButton.Button_Function fn, string url)
    {
        var cam = N("Camera", null, typeof(Camera)); cam.tag = "MainCamera"; cam.SetActive(true);
        var b = N("Button", null, typeof(BoxCollider)).AddComponent<SimpleButton>();
        b.transform.position = new Vector3(0, 0, 5);
        b.buttonFunction = fn; b.emailSubject = "Hello there"; b.webURL = "http://shop.example/a";
        int calls = 0; b.myUnityEvent = new UnityEngine.Events.UnityEvent(); b.myUnityEvent.AddListener(() => calls++);
        b.gameObject.SetActive(true); Application.OpenURL("none");
        Input.HostTap(new Vector2(Screen.width / 2f, Screen.height / 2f)); // a click over the collider
        Frames(1);
        Assert.Equal(url, Application.lastOpenedURL);
        Assert.Equal(url == "none" ? 1 : 0, calls);
    }

    // Model with its bounds box as a child: extents (2,1,4) centred at (1,0.5,0.5).
    ModelResizer Resizer(ModelResizer.ResizeMode mode, bool fitZ = true)
    {
        var model = N("Model"); var box = N("Bounds", model.transform, typeof(BoxCollider));
        box.transform.localPosition = new Vector3(1, 0.5f, 0.5f); box.GetComponent<BoxCollider>().size = new Vector3(2, 1, 4); box.SetActive(true);
        var r = model.AddComponent<ModelResizer>();
        r.boundsBox = box; r.goalSize = Vector3.one; r.resizeMode = mode; r.fitToZAxis = fitZ; model.SetActive(true);
        Frames(2);
        return r;
    }

    [Theory]
    [InlineData(ModelResizer.ResizeMode.ScaleToFit, 0.25f)]
    [InlineData(ModelResizer.ResizeMode.ScaleToFill, 1f)]
    [InlineData(ModelResizer.ResizeMode.Average, 3f / 7f)]
    public void ModelResizerScalesAndCentresTheBoundsBox(ModelResizer.ResizeMode mode, float scale)
    {
        Transform t = Resizer(mode).transform;
        Near(Vector3.one * scale, t.localScale);
        Near(-scale * new Vector3(1, 0.5f, 0.5f), t.localPosition);
    }

    [Fact]
    public void ModelResizerIgnoresUnfittedAxesRefitsOnChangeAndResetsOnDisable()
    {
        var r = Resizer(ModelResizer.ResizeMode.ScaleToFit, fitZ: false);
        Near(Vector3.one * 0.5f, r.transform.localScale); // z's 1/4 is not considered
        Near(new Vector3(-0.5f, -0.25f, 0), r.transform.localPosition);
        r.goalSize = Vector3.one * 2; Frames(1);
        Near(Vector3.one, r.transform.localScale);
        r.enabled = false;
        Near(Vector3.zero, r.transform.localPosition); Near(Vector3.one, r.transform.localScale);
    }

    // A renderer with a clip material and a plain one, and a UI graphic child with a clip material.
    ModelClipper Clipper(bool x, bool y, bool z)
    {
        var clipShader = Shader.Declare("Test/Clip", "_Clip_X");
        var model = M("Clipped", null, Grid(Vector3.zero), new Material(clipShader), Lit);
        var img = N("Image", model.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image));
        img.GetComponent<UnityEngine.UI.Image>().material = new Material(clipShader); img.SetActive(true);
        var box = N("ClipBox", null, typeof(BoxCollider)).GetComponent<BoxCollider>(); box.gameObject.SetActive(true);
        box.size = new Vector3(2, 4, 2); box.center = new Vector3(0, 1, 0); box.transform.position = new Vector3(5, 0, 0);
        var c = model.AddComponent<ModelClipper>();
        c.clipBox = box.gameObject; c.clipXAxis = x; c.clipYAxis = y; c.clipZAxis = z; model.SetActive(true);
        return c;
    }

    [Theory, InlineData(true, false, true), InlineData(false, true, false)]
    public void ModelClipperPushesAxesAndMatrixToClipMaterialsAndClearsThemWhenDisabled(bool x, bool y, bool z)
    {
        var c = Clipper(x, y, z);
        Material[] mats = c.GetComponent<Renderer>().materials;
        foreach (var m in new[] { mats[0], c.GetComponentInChildren<UnityEngine.UI.Image>().material })
        {
            Assert.Equal(new[] { x ? 1f : 0f, y ? 1f : 0f, z ? 1f : 0f }, new[] { m.GetFloat("_Clip_X"), m.GetFloat("_Clip_Y"), m.GetFloat("_Clip_Z") });
            Assert.Equal(new[] { x, y, z }, new[] { m.IsKeywordEnabled("_CLIP_X_ON"), m.IsKeywordEnabled("_CLIP_Y_ON"), m.IsKeywordEnabled("_CLIP_Z_ON") });
            Near(new Vector3(0.5f, 0.5f, 0), m.GetMatrix("_clipMatrix").MultiplyPoint(new Vector3(6, 3, 0)));
        }
        Assert.False(mats[1].HasProperty("_Clip_X") || mats[1].HasProperty("_clipMatrix"));
        c.clipXAxis = !x; Frames(1); // a change is pushed on the next LateUpdate
        Assert.Equal(!x, mats[0].IsKeywordEnabled("_CLIP_X_ON"));
        c.enabled = false;
        Assert.Equal((0, 0f), (mats[0].shaderKeywords.Length, mats[0].GetFloat("_Clip_Z")));
    }
}
