/*
 * Tests the app's UI components in the engine host. Each test builds objects with NewRectObject
 * and the components to attach, sets private serialized fields through Set, and calls
 * SetActive(true) so component startup runs before Frames advances time. Canvas gives a root
 * canvas to the raycast and layout tests, and Panel builds a configured PanelController for the
 * animation theories. The inline notes pair two frames with 0.2 s and three with 0.3 s, so the
 * frame counts here are tied to the animation and hold durations the asserts expect.
 */
using System.Text;
using EvviVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace App.Tests.Components;

// The app's UI controls.
[Collection("Engine")]
public class UIControlTests : ComponentTest
{
    /// <summary>
    /// Builds an 800x600 root canvas and moves its centre to (400, 300), so canvas points line up
    /// with screen points, as the ClickableRect raycast at x 650 relies on. The sorting order of
    /// 1000 places it above canvases with a lower order.
    /// </summary>
    RectTransform Canvas()
    {
        var canvas = NewRectObject("Canvas", null, 800, 600, typeof(Canvas));
        canvas.GetComponent<Canvas>().sortingOrder = 1000;
        canvas.anchoredPosition = new Vector2(400, 300);
        canvas.gameObject.SetActive(true);
        return canvas;
    }

    /// <summary>
    /// Each listener appends its field name without the four-character "m_On" prefix, so the log
    /// reads "Click " or "StartHold EndHold ". After two frames the press ends before the hold
    /// threshold, so nothing fires while held and only Click fires on release. After eight frames
    /// StartHold has fired while still pressed, then EndHold fires on release and no Click follows.
    /// </summary>
    [Theory]
    [InlineData(2, "", "Click ")]                       // released after 0.2 s
    [InlineData(8, "StartHold ", "StartHold EndHold ")] // held past 0.5 s
    public void CameraButtonTellsATapFromAHold(int frames, string held, string released)
    {
        var log = new StringBuilder();
        var button = NewRectObject("Record", null, 100, 100, typeof(Image)).gameObject.AddComponent<CameraButton>();
        // All four private events are replaced, including the double click, so any extra event
        // that fires shows up in the log and fails the string compare.
        foreach (var eventField in new[] { "m_OnClick", "m_OnDoubleClick", "m_OnStartHold", "m_OnEndHold" })
        {
            var buttonEvent = new UnityEvent();
            buttonEvent.AddListener(() => log.Append(eventField.Substring(4) + " "));
            Set(button, eventField, buttonEvent);
        }
        button.gameObject.SetActive(true);
        EventSystem.HostPointerDown(button.gameObject);
        Frames(frames);
        Assert.Equal(held, log.ToString());
        EventSystem.HostPointerUp(button.gameObject);
        // Two frames after the release give the button time to report it before the final log
        // check.
        Frames(2);
        Assert.Equal(released, log.ToString());
    }

    /// <summary>
    /// The 200x200 rect sits 250 right of the canvas centre, which is at screen (400, 300), so
    /// screen point (650, 300) is its centre. The raycast must return this object while its vertex
    /// list stays empty, so it catches input without drawing.
    /// </summary>
    [Fact]
    public void ClickableRectCatchesRaycastsAndDrawsNothing()
    {
        var rect = NewRectObject("Catcher", Canvas(), 200, 200, typeof(ClickableRect));
        rect.localPosition = new Vector3(250, 0, 0);
        rect.gameObject.SetActive(true);
        Frames(1);
        Assert.Same(rect.gameObject, EventSystem.HostRaycast(new Vector2(650, 300)));
        Assert.Empty(rect.GetComponent<ClickableRect>().HostVertices);
    }

    /// <summary>
    /// Builds a 200x100 panel with the CanvasGroup that PanelController fades. The optional
    /// LayoutElement fixes min and preferred size at the same 200x100, so a collapse must also show
    /// in the layout values. All options are set before SetActive so the controller's startup reads
    /// them.
    /// </summary>
    PanelController Panel(PanelController.AnimatedSize size, bool useScale = false, bool layout = false, bool fade = true)
    {
        var rectTransform = NewRectObject("Panel", null, 200, 100, typeof(CanvasGroup));
        if (layout)
        {
            var layoutElement = rectTransform.gameObject.AddComponent<LayoutElement>();
            layoutElement.minWidth = layoutElement.preferredWidth = 200;
            layoutElement.minHeight = layoutElement.preferredHeight = 100;
        }
        var panel = rectTransform.gameObject.AddComponent<PanelController>();
        panel.animatedSize = size;
        panel.useScale = useScale;
        panel.fadeAlpha = fade;
        rectTransform.gameObject.SetActive(true);
        return panel;
    }

    /// <summary>
    /// off is the expected state after hiding: sizeDelta, localScale, alpha, then the preferred
    /// size and an ignored flag when a LayoutElement exists. Height collapses only the height to 0.
    /// Both with useScale zeroes scale x and y and leaves sizeDelta alone. With a layout element
    /// the rect keeps its size while the preferred height drops to 0 and the element is ignored.
    /// None without fade changes only blocksRaycasts.
    /// </summary>
    [Theory]
    [InlineData(PanelController.AnimatedSize.Height, false, false, true, "(200.0, 0.0) (1.0, 1.0, 1.0) 0")]
    [InlineData(PanelController.AnimatedSize.Both, true, false, true, "(200.0, 100.0) (0.0, 0.0, 1.0) 0")]
    [InlineData(PanelController.AnimatedSize.Height, false, true, true, "(200.0, 100.0) (1.0, 1.0, 1.0) 0 200x0 ignored")]
    [InlineData(PanelController.AnimatedSize.None, false, false, false, "(200.0, 100.0) (1.0, 1.0, 1.0) 1")]
    public void PanelControllerAnimatesToTheFinalValues(PanelController.AnimatedSize size, bool useScale, bool layout, bool fade, string off)
    {
        var panel = Panel(size, useScale, layout, fade);
        string State()
        {
            var layoutElement = panel.GetComponent<LayoutElement>();
            return ((RectTransform)panel.transform).sizeDelta + " " + panel.transform.localScale + " " + panel.GetComponent<CanvasGroup>().alpha
                + (layoutElement == null ? "" : " " + layoutElement.preferredWidth + "x" + layoutElement.preferredHeight + (layoutElement.ignoreLayout ? " ignored" : ""));
        }
        string on = State();
        panel.EnablePanel(false);
        Frames(3); // easeOutQuad at 0.3 of 0.5 s is 0.84
        // Alpha goes from 1 to 1 - 0.84 = 0.16 and is rounded to three places because the eased
        // float is not exact. Raycasts are still blocked while the animation runs.
        Assert.Equal((fade ? 0.16f : 1f, true), ((float)System.Math.Round(panel.GetComponent<CanvasGroup>().alpha, 3), panel.GetComponent<CanvasGroup>().blocksRaycasts));
        Frames(3);
        // After six frames the hide has finished and blocksRaycasts is off in every case.
        Assert.Equal(off + " False", State() + " " + panel.GetComponent<CanvasGroup>().blocksRaycasts);
        // Showing again must restore everything captured in on, including alpha 1 and a layout
        // element that is no longer ignored.
        panel.EnablePanel(true);
        Frames(6);
        Assert.Equal(on, State());
    }

    /// <summary>
    /// The panel's anchors span the list's width with a sizeDelta.x of 0, so its 300 width comes
    /// from the parent. Any non-zero sizeDelta.x written while hiding or showing would change that
    /// width. Only the height may go to 0 and back to 100.
    /// </summary>
    [Fact]
    public void PanelControllerStretchedAcrossItsParentKeepsItsWidth()
    {
        var list = NewRectObject("List", null, 300, 200);
        var rectTransform = NewRectObject("Panel", list, 0, 100); // anchored along the top edge, as wide as the list
        Set(rectTransform, "m_AnchorMin", new Vector2(0, 1));
        Set(rectTransform, "m_AnchorMax", Vector2.one);
        var panel = rectTransform.gameObject.AddComponent<PanelController>();
        list.gameObject.SetActive(true);
        rectTransform.gameObject.SetActive(true);
        panel.EnablePanel(false);
        Frames(6);
        Assert.Equal(new Vector2(300, 0), rectTransform.rect.size);
        panel.EnablePanel(true);
        Frames(6);
        Assert.Equal(new Vector2(300, 100), rectTransform.rect.size);
    }

    /// <summary>
    /// The texture is 200x100 and the rect is 100x100. StretchToFill fills the rect at 100x100.
    /// ScaleToFit keeps the 2:1 aspect inside it at 100x50. ScaleAndCrop covers the rect at
    /// 200x100. Vertex 2 minus vertex 0 gives the quad's size.
    /// </summary>
    [Theory]
    [InlineData(ScaleMode.StretchToFill, 100, 100)]
    [InlineData(ScaleMode.ScaleToFit, 100, 50)]
    [InlineData(ScaleMode.ScaleAndCrop, 200, 100)]
    public void ScaledRawImageKeepsTheTexturesAspect(ScaleMode mode, float width, float height)
    {
        var image = NewRectObject("Photo", null, 100, 100).gameObject.AddComponent<ScaledRawImage>();
        Set(image, "m_ScaleMode", mode);
        image.texture = new Texture2D(200, 100);
        image.gameObject.SetActive(true);
        var vertices = image.HostVertices;
        Assert.Equal(new Vector3(width, height, 0), vertices[2].position - vertices[0].position);
        Assert.Equal(Vector3.zero, vertices[2].position + vertices[0].position); // centred on the pivot
    }

    /// <summary>
    /// Shadow3D turns the Image's vertices into 12, twice the graphic's own six. The first six are
    /// at z 0 with alpha 128. Each of the last six lies at z -0.006 with the same x as its shadow,
    /// so the offset is in depth only.
    /// </summary>
    [Fact]
    public void Shadow3DAddsShadowCopiesOfTheVertices()
    {
        var rectTransform = NewRectObject("Label", null, 40, 20, typeof(Image), typeof(Shadow3D));
        rectTransform.gameObject.SetActive(true);
        var vertices = rectTransform.GetComponent<Image>().HostVertices;
        Assert.Equal(12, vertices.Count);
        for (int i = 0; i < 6; i++) // shadows first at the authored place in the effect colour, then the graphic moved forward
        {
            Assert.Equal((0f, (byte)128, -0.006f, vertices[i].position.x), (vertices[i].position.z, vertices[i].color.a, vertices[i + 6].position.z, vertices[i + 6].position.x));
        }
    }

    /// <summary>
    /// The test never adds a Toggle, so it comes with ToggleController. When enabled, the
    /// controller shows offGameObject while the toggle is off, and setting isOn swaps which of the
    /// two objects is active.
    /// </summary>
    [Fact]
    public void ToggleControllerKeepsOneOfTwoObjectsActive()
    {
        var toggleController = NewObject("Toggle", null, typeof(RectTransform)).AddComponent<ToggleController>();
        toggleController.onGameObject = NewObject("On");
        toggleController.offGameObject = NewObject("Off");
        var toggle = toggleController.GetComponent<Toggle>();
        toggleController.gameObject.SetActive(true);
        Assert.Equal((false, true), (toggleController.onGameObject.activeSelf, toggleController.offGameObject.activeSelf));
        toggle.isOn = true;
        Assert.Equal((true, false), (toggleController.onGameObject.activeSelf, toggleController.offGameObject.activeSelf));
        toggleController.enabled = false;
        toggle.isOn = false; // not listening while disabled
        Assert.True(toggleController.onGameObject.activeSelf);
        toggleController.enabled = true; // applies the current state again
        Assert.Equal((false, true), (toggleController.onGameObject.activeSelf, toggleController.offGameObject.activeSelf));
    }

    /// <summary>
    /// The width fits the preferred 300 and the height the min 40, starting from 10x10. After one
    /// frame the width must be only part of the way there. Sixty frames must land exactly on
    /// 300x40.
    /// </summary>
    [Fact]
    public void AnimatedContentSizeFitterGrowsToThePreferredOrMinSize()
    {
        var rectTransform = NewRectObject("Fitter", Canvas(), 10, 10, typeof(LayoutElement));
        var layoutElement = rectTransform.GetComponent<LayoutElement>();
        layoutElement.minWidth = 50;
        layoutElement.preferredWidth = 300;
        layoutElement.minHeight = 40;
        var fitter = rectTransform.gameObject.AddComponent<AnimatedContentSizeFitter>();
        fitter.horizontalFit = AnimatedContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = AnimatedContentSizeFitter.FitMode.MinSize;
        rectTransform.gameObject.SetActive(true);
        Frames(1);
        Assert.InRange(rectTransform.sizeDelta.x, 11, 299);
        Frames(60);
        Assert.Equal(new Vector2(300, 40), rectTransform.sizeDelta);
    }
}
