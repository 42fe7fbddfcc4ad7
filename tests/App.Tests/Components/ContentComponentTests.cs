/*
 * Tests the components that AR content carries: billboards, spinners, random-child, light layer
 * masks, draw order, quality and debug switches, reflection probes, buttons, model resizing and
 * clipping. Each test builds inactive objects with ComponentTest, sets the public fields or uses
 * Set for private ones, activates the objects, steps frames with Frames, and checks transforms,
 * material properties or global settings. Tests that change global state (quality settings, debug
 * mode, the last opened URL) put it back or start by setting it themselves.
 */
using UnityEngine;
using Xunit;

namespace App.Tests.Components;

// Components that AR content puts on its objects.
[Collection("Engine")]
public class ContentComponentTests : ComponentTest
{
    Camera Cam()
    {
        // The MainCamera tag is what lets Camera.main and the components that look for the main
        // camera find this camera. It sits at (0, 2, -10), pitched down 10°.
        var cameraObject = NewObject("Cam", null, typeof(Camera));
        cameraObject.tag = "MainCamera";
        cameraObject.SetActive(true);
        cameraObject.transform.position = new Vector3(0, 2, -10);
        cameraObject.transform.rotation = Quaternion.Euler(10, 0, 0);
        return cameraObject.GetComponent<Camera>();
    }

    /// <summary>
    /// In no-pitch mode the expected forward is the camera-to-object direction without its height.
    /// The object at (3, 0, 0) minus the camera at (0, 2, -10) gives (3, -2, 10), which flattens to
    /// (3, 0, 10). Otherwise the billboard must take the camera's own forward and up.
    /// </summary>
    [Theory, InlineData(false), InlineData(true)]
    public void BillboardFacesTheCamera(bool noPitch)
    {
        Camera camera = Cam();
        var gameObject = NewObject("Billboard");
        gameObject.transform.position = new Vector3(3, 0, 0);
        var billboard = gameObject.AddComponent<Billboard>();
        billboard.targetCamera = camera;
        billboard.noPitchMode = noPitch;
        gameObject.SetActive(true);
        Frames(1);
        if (noPitch)
        {
            Near(new Vector3(3, 0, 10).normalized, gameObject.transform.forward); // about y only, away from the camera
        }
        else
        {
            Near(camera.transform.forward, gameObject.transform.forward);
            Near(camera.transform.up, gameObject.transform.up);
        }
    }

    /// <summary>
    /// 90°/s for five frames of 0.1 s gives 45° about y, checked to two decimals.
    /// </summary>
    [Fact]
    public void SpinProgressRotatesBySpeedTimesFrameTime()
    {
        var spinner = NewObject("Spin");
        spinner.AddComponent<SpinProgress>()._spinSpeed = new Vector3(0, 90, 0);
        spinner.SetActive(true);
        Frames(5);
        Assert.Equal(45f, spinner.transform.localEulerAngles.y, 2);
    }

    /// <summary>
    /// Four active children. GetComponentsInChildren leaves out inactive objects, so after
    /// activation only the parent and one child's Transform may be found.
    /// </summary>
    [Fact]
    public void EnableRandomChildLeavesExactlyOneChildActive()
    {
        var parent = NewObject("Random");
        for (int i = 0; i < 4; i++)
        {
            NewObject("c" + i, parent.transform).SetActive(true);
        }
        parent.AddComponent<EnableRandomChild>();
        parent.SetActive(true);
        Assert.Single(parent.GetComponentsInChildren<Transform>(), transform => transform != parent.transform);
    }

    /// <summary>
    /// A culling mask of -1 has every bit set, which is the light's default meaning all layers.
    /// Layer 0 is the default layer.
    /// </summary>
    GameObject Masked(int lightMask = -1, int layer = 0)
    {
        var maskedObject = NewObject("Masked", null, typeof(Light), typeof(LightingMask));
        maskedObject.layer = layer;
        maskedObject.GetComponent<Light>().cullingMask = lightMask;
        maskedObject.SetActive(true);
        return maskedObject;
    }

    /// <summary>
    /// Each of the first four objects is expected on its own layer 8 + i, with a mask of its own
    /// layer bit plus bit 12. For i = 0 that is layer 8 and mask 256 + 4096 = 4352. The fifth finds
    /// no free layer and is left at layer 0 with mask -1. Deactivating the second object frees
    /// layer 9 for the next one, and an object already on another layer with its own mask is not
    /// touched.
    /// </summary>
    [Fact]
    public void LightingMaskPutsUpToFourObjectsOnLayers8To11()
    {
        var maskedObjects = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            maskedObjects[i] = Masked();
        }
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal((8 + i, (1 << (8 + i)) + (1 << 12)), (maskedObjects[i].layer, maskedObjects[i].GetComponent<Light>().cullingMask));
        }
        Assert.Equal((0, -1), (maskedObjects[4].layer, maskedObjects[4].GetComponent<Light>().cullingMask)); // all slots taken
        maskedObjects[1].SetActive(false); // frees slot 1
        Assert.Equal(9, Masked().layer);
        var custom = Masked(lightMask: 1 << 3, layer: 5); // other layers and custom masks are kept
        Assert.Equal((5, 1 << 3), (custom.layer, custom.GetComponent<Light>().cullingMask));
    }

    /// <summary>
    /// drawOrderOffset is set through Set, so it is a non-public field. The renderer's material
    /// must end at the Standard shader's geometry queue 2000 plus 5, while the material passed in
    /// keeps 2000. This shows the component changes a copy rather than the shared material.
    /// </summary>
    [Fact]
    public void ChangeDrawOrderOffsetsItsOwnMaterialsRenderQueue()
    {
        var shared = new Material(Lit);
        var drawnObject = NewMeshObject("Draw", null, GridMesh(Vector3.zero), shared);
        Set(drawnObject.AddComponent<ChangeDrawOrder>(), "drawOrderOffset", 5);
        drawnObject.SetActive(true);
        Frames(1);
        Assert.Equal(2005, drawnObject.GetComponent<Renderer>().sharedMaterial.renderQueue);
        Assert.Equal(2000, shared.renderQueue);
    }

    /// <summary>
    /// QualitySettings are global, so the finally block restores both values whatever the test
    /// does. Only the shadow distance has its set flag on. The near plane value is changed but has
    /// to stay as it was.
    /// </summary>
    [Fact]
    public void QualitySettingsHelperSetsOnlyTheChosenValues()
    {
        float distance = QualitySettings.shadowDistance, near = QualitySettings.shadowNearPlaneOffset;
        try
        {
            var qualityHelper = NewObject("Quality").AddComponent<QualitySettingsHelper>();
            qualityHelper.setShadowDistance = true;
            qualityHelper.newShadowDistance = 12;
            qualityHelper.newShadowNearPlane = near + 1;
            qualityHelper.gameObject.SetActive(true);
            Assert.Equal((12f, near), (QualitySettings.shadowDistance, QualitySettings.shadowNearPlaneOffset));
        }
        finally
        {
            QualitySettings.shadowDistance = distance;
            QualitySettings.shadowNearPlaneOffset = near;
        }
    }

    /// <summary>
    /// The first enable, with showLog at its default, must leave debug mode off. After
    /// deactivating, setting showLog and activating again, it must be on. The finally block leaves
    /// debug mode switched on for the tests that follow.
    /// </summary>
    [Fact]
    public void DebugEnablerSwitchesDebugModeOnEachEnable()
    {
        try
        {
            var debugEnabler = NewObject("Debug").AddComponent<DebugEnabler>();
            debugEnabler.gameObject.SetActive(true);
            Assert.False(DebugManager.IsDebugMode);
            debugEnabler.gameObject.SetActive(false);
            debugEnabler.showLog = true;
            debugEnabler.gameObject.SetActive(true);
            Assert.True(DebugManager.IsDebugMode);
        }
        finally
        {
            DebugManager.EnableDebugMode(true);
        }
    }

    /// <summary>
    /// The probe is mirrored across the plane at y = -1 as soon as it is enabled, with no frame
    /// stepped. A point at height y maps to -1 - (y + 1) = -2 - y, so the camera at y = 2 puts the
    /// probe at y = -4. Over four frames the render counts 1, 2, 2, 3 mean a render on the first
    /// frame and on every second frame after it.
    /// </summary>
    [Fact]
    public void RealtimeReflectionMirrorsAcrossThePlaneEverySecondFrame()
    {
        Cam();
        var plane = NewObject("Floor");
        plane.transform.position = new Vector3(0, -1, 0);
        plane.SetActive(true);
        var probe = NewObject("Probe", null, typeof(ReflectionProbe));
        probe.AddComponent<RealtimeReflection>().reflectionPlaneTransform = plane.transform;
        probe.SetActive(true);
        Vector3 cameraPosition = Camera.main.transform.position;
        Near(new Vector3(cameraPosition.x, -2 - cameraPosition.y, cameraPosition.z), probe.transform.position);
        var counts = new int[4];
        for (int i = 0; i < 4; i++)
        {
            Frames(1);
            counts[i] = probe.GetComponent<ReflectionProbe>().renderCount;
        }
        Assert.Equal(new[] { 1, 2, 2, 3 }, counts);
    }

    /// <summary>
    /// Screen centre casts a ray straight ahead from the camera at the origin, so it hits the
    /// collider 5 units away. Opening "none" first makes it a marker: lastOpenedURL stays "none"
    /// unless the button opens a link. Only APP_MESSAGE may raise the event, and it must do so
    /// exactly once.
    /// </summary>
    [Theory]
    [InlineData(SimpleButton.Button_Function.APP_MESSAGE, "none")]
    [InlineData(SimpleButton.Button_Function.EMAIL, "mailto:hello@studio.example?subject=Hello%20there&body=Your%20message%20here%3a")]
    [InlineData(SimpleButton.Button_Function.WEB_URL, "http://shop.example/a")]
    public void SimpleButtonInvokesItsEventOrOpensItsUrl(SimpleButton.Button_Function buttonFunction, string url)
    {
        var cameraObject = NewObject("Camera", null, typeof(Camera));
        cameraObject.tag = "MainCamera";
        cameraObject.SetActive(true);
        var button = NewObject("Button", null, typeof(BoxCollider)).AddComponent<SimpleButton>();
        button.transform.position = new Vector3(0, 0, 5);
        button.buttonFunction = buttonFunction;
        button.emailSubject = "Hello there";
        button.webURL = "http://shop.example/a";
        int calls = 0;
        button.myUnityEvent = new UnityEngine.Events.UnityEvent();
        button.myUnityEvent.AddListener(() => calls++);
        button.gameObject.SetActive(true);
        Application.OpenURL("none");
        Input.HostTap(new Vector2(Screen.width / 2f, Screen.height / 2f)); // a click over the collider
        Frames(1);
        Assert.Equal(url, Application.lastOpenedURL);
        Assert.Equal(url == "none" ? 1 : 0, calls);
    }

    // Model with its bounds box as a child, scaled by (2,1,1) with its collider off-centre: extents
    // (2,1,4) centred at (1,0.5,0.5).
    ModelResizer Resizer(ModelResizer.ResizeMode mode, bool fitZ = true)
    {
        // The extents follow from the collider size times the child's scale, (1,1,4) × (2,1,1) =
        // (2,1,4). The centre is the local position plus scale times the collider centre,
        // (0.5,0.5,0.5) + (0.5,0,0) = (1,0.5,0.5). The model is activated after its fields are
        // set, then given two frames.
        var model = NewObject("Model");
        var box = NewObject("Bounds", model.transform, typeof(BoxCollider));
        box.transform.localPosition = new Vector3(0.5f, 0.5f, 0.5f);
        box.transform.localScale = new Vector3(2, 1, 1);
        box.GetComponent<BoxCollider>().size = new Vector3(1, 1, 4);
        box.GetComponent<BoxCollider>().center = new Vector3(0.25f, 0, 0);
        box.SetActive(true);
        var resizer = model.AddComponent<ModelResizer>();
        resizer.boundsBox = box;
        resizer.goalSize = Vector3.one;
        resizer.resizeMode = mode;
        resizer.fitToZAxis = fitZ;
        model.SetActive(true);
        Frames(2);
        return resizer;
    }

    /// <summary>
    /// With a unit goal the per-axis ratios are 1/2, 1/1 and 1/4. ScaleToFit takes the smallest
    /// (0.25) and ScaleToFill the largest (1). Average divides the goal by the mean extent, 7/3,
    /// giving 3/7. The model is then moved by -scale × centre so the bounds centre lands on the
    /// origin.
    /// </summary>
    [Theory]
    [InlineData(ModelResizer.ResizeMode.ScaleToFit, 0.25f)]
    [InlineData(ModelResizer.ResizeMode.ScaleToFill, 1f)]
    [InlineData(ModelResizer.ResizeMode.Average, 3f / 7f)]
    public void ModelResizerScalesAndCentresTheBoundsBox(ModelResizer.ResizeMode mode, float scale)
    {
        Transform modelTransform = Resizer(mode).transform;
        Near(Vector3.one * scale, modelTransform.localScale);
        Near(-scale * new Vector3(1, 0.5f, 0.5f), modelTransform.localPosition);
    }

    /// <summary>
    /// With z left out, the ratios are 0.5 and 1, so the scale is 0.5 and the position moves only
    /// in x and y: -0.5 × (1, 0.5) = (-0.5, -0.25), with z at 0. A goal of 2 is picked up after one
    /// frame, giving ratios 1 and 2 and a scale of 1. Disabling puts back unit scale and zero
    /// position at once, without a frame.
    /// </summary>
    [Fact]
    public void ModelResizerIgnoresUnfittedAxesRefitsOnChangeAndResetsOnDisable()
    {
        var resizer = Resizer(ModelResizer.ResizeMode.ScaleToFit, fitZ: false);
        Near(Vector3.one * 0.5f, resizer.transform.localScale); // z's 1/4 is not considered
        Near(new Vector3(-0.5f, -0.25f, 0), resizer.transform.localPosition);
        resizer.goalSize = Vector3.one * 2;
        Frames(1);
        Near(Vector3.one, resizer.transform.localScale);
        resizer.enabled = false;
        Near(Vector3.zero, resizer.transform.localPosition);
        Near(Vector3.one, resizer.transform.localScale);
    }

    // A renderer with a clip material and a plain one, and a UI graphic child with a clip material.
    ModelClipper Clipper(bool clipX, bool clipY, bool clipZ)
    {
        // Shader.Declare in the engine used here makes a shader that has the _Clip_X property. The
        // second material, Lit, does not have it and must stay without clip values.
        var clipShader = Shader.Declare("Test/Clip", "_Clip_X");
        var model = NewMeshObject("Clipped", null, GridMesh(Vector3.zero), new Material(clipShader), Lit);
        var image = NewObject("Image", model.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image));
        image.GetComponent<UnityEngine.UI.Image>().material = new Material(clipShader);
        image.SetActive(true);
        var box = NewObject("ClipBox", null, typeof(BoxCollider)).GetComponent<BoxCollider>();
        box.gameObject.SetActive(true);
        box.size = new Vector3(2, 4, 2);
        box.center = new Vector3(0, 1, 0);
        box.transform.position = new Vector3(5, 0, 0);
        var clipper = model.AddComponent<ModelClipper>();
        clipper.clipBox = box.gameObject;
        clipper.clipXAxis = clipX;
        clipper.clipYAxis = clipY;
        clipper.clipZAxis = clipZ;
        model.SetActive(true);
        return clipper;
    }

    /// <summary>
    /// The box's world centre is (5, 0, 0) + (0, 1, 0) = (5, 1, 0) and its size is (2, 4, 2). The
    /// point (6, 3, 0) is (1, 2, 0) from that centre, and dividing by the size gives (0.5, 0.5, 0),
    /// so _clipMatrix maps world space into the box's size-normalised space. Each axis flag must
    /// show up as a 0 or 1 float and as its _ON keyword. Disabling the component must clear every
    /// keyword and the floats.
    /// </summary>
    [Theory, InlineData(true, false, true), InlineData(false, true, false)]
    public void ModelClipperPushesAxesAndMatrixToClipMaterialsAndClearsThemWhenDisabled(bool clipX, bool clipY, bool clipZ)
    {
        var clipper = Clipper(clipX, clipY, clipZ);
        Material[] materials = clipper.GetComponent<Renderer>().materials;
        foreach (var material in new[] { materials[0], clipper.GetComponentInChildren<UnityEngine.UI.Image>().material })
        {
            Assert.Equal(new[] { clipX ? 1f : 0f, clipY ? 1f : 0f, clipZ ? 1f : 0f }, new[] { material.GetFloat("_Clip_X"), material.GetFloat("_Clip_Y"), material.GetFloat("_Clip_Z") });
            Assert.Equal(new[] { clipX, clipY, clipZ }, new[] { material.IsKeywordEnabled("_CLIP_X_ON"), material.IsKeywordEnabled("_CLIP_Y_ON"), material.IsKeywordEnabled("_CLIP_Z_ON") });
            Near(new Vector3(0.5f, 0.5f, 0), material.GetMatrix("_clipMatrix").MultiplyPoint(new Vector3(6, 3, 0)));
        }
        Assert.False(materials[1].HasProperty("_Clip_X") || materials[1].HasProperty("_clipMatrix"));
        clipper.clipXAxis = !clipX;
        Frames(1); // a change is pushed on the next LateUpdate
        Assert.Equal(!clipX, materials[0].IsKeywordEnabled("_CLIP_X_ON"));
        clipper.enabled = false;
        Assert.Equal((0, 0f), (materials[0].shaderKeywords.Length, materials[0].GetFloat("_Clip_Z")));
    }
}
