using System.Text;
using EvviVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace App.Tests.Components;

// C15: the app's UI controls.
[Collection("Engine")]
public class UIControlTests : ComponentTest
{
    RectTransform Canvas()
    {
        var c = R("Canvas", null, 800, 600, typeof(Canvas));
        c.GetComponent<Canvas>().sortingOrder = 1000;
        c.anchoredPosition = new Vector2(400, 300);
        c.gameObject.SetActive(true);
        return c;
    }

    [Theory]
    [InlineData(2, "", "Click ")]                       // released after 0.2 s
    [InlineData(8, "StartHold ", "StartHold EndHold ")] // held past 0.5 s
    public void CameraButtonTellsATapFromAHold(int frames, string held, string released)
    {
        var log = new StringBuilder();
        var b = R("Record", null, 100, 100, typeof(Image)).gameObject.AddComponent<CameraButton>();
        foreach (var ev in new[] { "m_OnClick", "m_OnDoubleClick", "m_OnStartHold", "m_OnEndHold" })
        {
            var u = new UnityEvent(); u.AddListener(() => log.Append(ev.Substring(4) + " ")); Set(b, ev, u);
        }
        b.gameObject.SetActive(true);
        EventSystem.HostPointerDown(b.gameObject);
        Frames(frames);
        Assert.Equal(held, log.ToString());
        EventSystem.HostPointerUp(b.gameObject);
        Frames(2);
        Assert.Equal(released, log.ToString());
    }

    [Fact]
    public void ClickableRectCatchesRaycastsAndDrawsNothing()
    {
        var rect = R("Catcher", Canvas(), 200, 200, typeof(ClickableRect));
        rect.localPosition = new Vector3(250, 0, 0);
        rect.gameObject.SetActive(true);
        Frames(1);
        Assert.Same(rect.gameObject, EventSystem.HostRaycast(new Vector2(650, 300)));
        Assert.Empty(rect.GetComponent<ClickableRect>().HostVertices);
    }

    PanelController Panel(PanelController.AnimatedSize size, bool useScale = false, bool layout = false, bool fade = true)
    {
        var rt = R("Panel", null, 200, 100, typeof(CanvasGroup));
        if (layout) { var le = rt.gameObject.AddComponent<LayoutElement>(); le.minWidth = le.preferredWidth = 200; le.minHeight = le.preferredHeight = 100; }
        var p = rt.gameObject.AddComponent<PanelController>();
        p.animatedSize = size; p.useScale = useScale; p.fadeAlpha = fade;
        rt.gameObject.SetActive(true);
        return p;
    }

    [Theory]
    [InlineData(PanelController.AnimatedSize.Height, false, false, true, "(200.0, 0.0) (1.0, 1.0, 1.0) 0")]
    [InlineData(PanelController.AnimatedSize.Both, true, false, true, "(200.0, 100.0) (0.0, 0.0, 1.0) 0")]
    [InlineData(PanelController.AnimatedSize.Height, false, true, true, "(200.0, 100.0) (1.0, 1.0, 1.0) 0 200x0 ignored")]
    [InlineData(PanelController.AnimatedSize.None, false, false, false, "(200.0, 100.0) (1.0, 1.0, 1.0) 1")]
    public void PanelControllerAnimatesToTheFinalValues(PanelController.AnimatedSize size, bool useScale, bool layout, bool fade, string off)
    {
        var p = Panel(size, useScale, layout, fade);
        string State()
        {
            var le = p.GetComponent<LayoutElement>();
            return ((RectTransform)p.transform).sizeDelta + " " + p.transform.localScale + " " + p.GetComponent<CanvasGroup>().alpha
                + (le == null ? "" : " " + le.preferredWidth + "x" + le.preferredHeight + (le.ignoreLayout ? " ignored" : ""));
        }
        string on = State();
        p.EnablePanel(false); Frames(3); // easeOutQuad at 0.3 of 0.5 s is 0.84
        Assert.Equal((fade ? 0.16f : 1f, true), ((float)System.Math.Round(p.GetComponent<CanvasGroup>().alpha, 3), p.GetComponent<CanvasGroup>().blocksRaycasts));
        Frames(3);
        Assert.Equal(off + " False", State() + " " + p.GetComponent<CanvasGroup>().blocksRaycasts);
        p.EnablePanel(true); Frames(6);
        Assert.Equal(on, State());
    }

    [Theory]
    [InlineData(ScaleMode.StretchToFill, 100, 100)]
    [InlineData(ScaleMode.ScaleToFit, 100, 50)]
    [InlineData(ScaleMode.ScaleAndCrop, 200, 100)]
    public void ScaledRawImageKeepsTheTexturesAspect(ScaleMode mode, float w, float h)
    {
        var img = R("Photo", null, 100, 100).gameObject.AddComponent<ScaledRawImage>();
        Set(img, "m_ScaleMode", mode);
        img.texture = new Texture2D(200, 100);
        img.gameObject.SetActive(true);
        var v = img.HostVertices;
        Assert.Equal(new Vector3(w, h, 0), v[2].position - v[0].position);
        Assert.Equal(Vector3.zero, v[2].position + v[0].position); // centred on the pivot
    }

    [Fact]
    public void Shadow3DAddsShadowCopiesOfTheVertices()
    {
        var rt = R("Label", null, 40, 20, typeof(Image), typeof(Shadow3D));
        rt.gameObject.SetActive(true);
        var v = rt.GetComponent<Image>().HostVertices;
        Assert.Equal(12, v.Count);
        for (int i = 0; i < 6; i++) // shadows first at the authored place in the effect colour, then the graphic moved forward
            Assert.Equal((0f, (byte)128, -0.006f, v[i].position.x), (v[i].position.z, v[i].color.a, v[i + 6].position.z, v[i + 6].position.x));
    }

    [Fact]
    public void ToggleControllerKeepsOneOfTwoObjectsActive()
    {
        var tc = N("Toggle", null, typeof(RectTransform)).AddComponent<ToggleController>();
        tc.onGameObject = N("On"); tc.offGameObject = N("Off");
        var toggle = tc.GetComponent<Toggle>();
        tc.gameObject.SetActive(true);
        Assert.Equal((false, true), (tc.onGameObject.activeSelf, tc.offGameObject.activeSelf));
        toggle.isOn = true;
        Assert.Equal((true, false), (tc.onGameObject.activeSelf, tc.offGameObject.activeSelf));
        tc.enabled = false;
        toggle.isOn = false; // not listening while disabled
        Assert.True(tc.onGameObject.activeSelf);
        tc.enabled = true; // applies the current state again
        Assert.Equal((false, true), (tc.onGameObject.activeSelf, tc.offGameObject.activeSelf));
    }

    [Fact]
    public void AnimatedContentSizeFitterGrowsToThePreferredOrMinSize()
    {
        var rt = R("Fitter", Canvas(), 10, 10, typeof(LayoutElement));
        var le = rt.GetComponent<LayoutElement>(); le.minWidth = 50; le.preferredWidth = 300; le.minHeight = 40;
        var f = rt.gameObject.AddComponent<AnimatedContentSizeFitter>();
        f.horizontalFit = AnimatedContentSizeFitter.FitMode.PreferredSize; f.verticalFit = AnimatedContentSizeFitter.FitMode.MinSize;
        rt.gameObject.SetActive(true);
        Frames(1);
        Assert.InRange(rt.sizeDelta.x, 11, 299);
        Frames(60);
        Assert.Equal(new Vector2(300, 40), rt.sizeDelta);
    }
}
