// Notifications, long press, radial menu, the touch layout editor and an unselectable element.
using System.Linq;
using DralaLia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InGameUITests : InputScene
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this constructor runs before every test and
    /// each test gets its own freshly built scene.
    /// </summary>
    public InGameUITests()
    {
        // Saved preferences are cleared before the scene is built. Otherwise a touch layout
        // confirmed by another test could be loaded here, and the cancelled-apply test checks that
        // no layout key exists.
        PlayerPrefs.DeleteAll();
        // Scene is kept separate from the constructor because the reload test calls it again after
        // Host.Reset to rebuild the same scene from scratch.
        Scene();
    }

    void Scene()
    {
        MakeInputScene();
        Make("UI Modules", null, typeof(UIModuleManager));
    }

    /// <summary>
    /// Builds a notification UI whose stacking direction comes from the data asset. The element
    /// prefab's image, text and rect fields are wired by hand before the UI is built.
    /// </summary>
    InGameNotificationUI Notifications(InGameNotificationUIData.StackDirection direction)
    {
        var data = ScriptableObject.CreateInstance<InGameNotificationUIData>();
        data.direction = direction;
        var prefab = Host.CreatePrefab("Notification", typeof(RectTransform));
        var element = prefab.AddComponent<InGameNotificationElement>();
        element.rectTransform = (RectTransform)prefab.transform;
        element.image = Make("Icon", prefab.transform, typeof(Image)).GetComponent<Image>();
        element.text = Make("Text", prefab.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return Build<InGameNotificationUI>("Notifications", null, ui =>
        {
            ui.data = data;
            ui.elementPrefab = prefab;
            ui.elementsFolder = ui.transform;
            ui.initialElement = 2;
        });
    }

    /// <summary>
    /// Pooled elements stay as children of the folder after they hide, so only those whose
    /// IsDisplay is true count as shown.
    /// </summary>
    static InGameNotificationElement[] Shown(InGameNotificationUI ui) =>
        ui.elementsFolder.GetComponentsInChildren<InGameNotificationElement>().Where(e => e.IsDisplay).ToArray();

    [Fact]
    public void NotificationsStackByDirectionHideAfterTheirLifetimeAndAreReused()
    {
        var ui = Notifications(InGameNotificationUIData.StackDirection.Downward);
        ui.AddNotification(null, "first");
        ui.AddNotification(null, "second");

        var shown = Shown(ui);
        Assert.True(ui.IsDisplay);
        // Ordering by the boolean puts "first" (false) before "second" (true). In the downward
        // direction, the first notification sits at 0 and the next one sits 50 below it.
        Assert.Equal(new[] { 0f, -50f }, shown.OrderBy(e => e.text.text == "second").Select(e => e.rectTransform.anchoredPosition.y));

        // Both notifications must hide within 2.7 seconds, stepped at 0.1 s. Once nothing is
        // shown, the UI itself reports not displayed.
        Host.RunFor(2.7f, 0.1f);
        Assert.Empty(Shown(ui));
        Assert.False(ui.IsDisplay);

        ui.AddNotification(null, "third");
        var reused = Shown(ui).Single();
        // The third notification must be one of the two element instances shown before, not a new
        // one. With the stack empty, it goes back to the top slot at 0.
        Assert.Contains(reused, shown);
        Assert.Equal(0f, reused.rectTransform.anchoredPosition.y);

        var upward = Notifications(InGameNotificationUIData.StackDirection.Upward);
        upward.AddNotification(null, "a");
        upward.AddNotification(null, "b");
        // In the upward direction the second notification goes 50 above the first, the mirror of
        // the downward case.
        Assert.Equal(50f, Shown(upward).Max(e => e.rectTransform.anchoredPosition.y));

        // The first two expire while a later one stays: the next is stacked past it.
        Host.RunFor(1f, 0.1f);
        // "c" arrives at one second, while "a" and "b" still show, so it takes the third slot at
        // 100. "d" then lands at 150: the slots at 0 and 50, freed by the expired pair, are not
        // refilled while "c" remains.
        upward.AddNotification(null, "c");
        Host.RunFor(1.5f, 0.1f);
        upward.AddNotification(null, "d");
        Assert.Equal(new[] { 100f, 150f }, Shown(upward).Select(e => e.rectTransform.anchoredPosition.y).OrderBy(y => y));
    }

    [Fact]
    public void ClearNotificationHidesAllAndQueuesEachElementOnce()
    {
        var ui = Notifications(InGameNotificationUIData.StackDirection.Downward);
        ui.AddNotification(null, "a");
        ui.AddNotification(null, "b");

        // Clearing hides both elements at once and returns them to the pool.
        ui.ClearNotification();
        Assert.Empty(Shown(ui));
        Assert.False(ui.IsDisplay);

        // If clearing had queued an element twice, "c" and "d" could be handed the same instance,
        // and only one of the two texts would be shown.
        ui.AddNotification(null, "c");
        ui.AddNotification(null, "d");
        Assert.Equal(new[] { "c", "d" }, Shown(ui).Select(e => e.text.text).OrderBy(t => t));
    }

    [Fact]
    public void HoldingValidateFillsAndValidatesReleasingDrainsBackToZero()
    {
        // Each counter counts how often one of the long-press events fires.
        int begun = 0, validated = 0, released = 0, backToZero = 0;
        var press = Build<PlayerLongPressValidationUI>("LongPress", null, p =>
        {
            p.fillImage = Make("Fill", p.transform, typeof(Image)).GetComponent<Image>();
            p.OnBeginValidation += () => begun++;
            p.OnValidate += () => validated++;
            p.OnReleaseButton += () => released++;
            p.OnValidationBackToZero += () => backToZero++;
        });

        Input.SetKey(KeyCode.Return, true);
        // After 0.6 s of holding, the begin event has fired exactly once, validation has not
        // happened yet, and the fill is about half.
        Host.RunFor(0.6f, 0.1f);
        Assert.Equal((1, 0), (begun, validated));
        Assert.InRange(press.fillImage.fillAmount, 0.4f, 0.6f);

        // Letting go fires the release event once. Within 0.7 s the fill drains to exactly zero,
        // which fires the back-to-zero event once without ever validating.
        Input.SetKey(KeyCode.Return, false);
        Host.RunFor(0.7f, 0.1f);
        Assert.Equal((1, 1, 0), (released, backToZero, validated));
        Assert.Equal(0f, press.fillImage.fillAmount);

        Input.SetKey(KeyCode.Return, true);
        // Holding for 1.3 s from zero fills completely and validates. The check is only validated
        // > 0, so the exact count is left open.
        Host.RunFor(1.3f, 0.1f);
        Assert.True(validated > 0);
        Assert.Equal(1f, press.fillImage.fillAmount);
    }

    /// <summary>
    /// Builds a radial menu with two buttons covering 0–180 and 180–360 degrees of arrow angle.
    /// Each button gets an Animator so the test can read its "Select" bool.
    /// </summary>
    PlayerRadialMenuUI Radial()
    {
        return Build<PlayerRadialMenuUI>("Radial", null, menu =>
        {
            menu.arrow = (RectTransform)Make("Arrow", menu.transform).transform;
            menu.buttons = new System.Collections.Generic.List<RadialMenuButton>();
            foreach (var bounds in new[] { new Vector2(0, 180), new Vector2(180, 360) })
            {
                var button = Make("Button", menu.transform, typeof(Animator)).AddComponent<RadialMenuButton>();
                button.animator = button.GetComponent<Animator>();
                button.angleBounds = bounds;
                menu.buttons.Add(button);
            }
        });
    }

    [Fact]
    public void RadialMenuSelectsByArrowAngleValidatesAndCancels()
    {
        var menu = Radial();
        int pressed = -1;
        menu.onButtonPress += i => pressed = i;
        menu.DisplayUI();

        // Holding S points the stick down, so the arrow turns to 270 degrees. That angle falls in
        // the second button's 180–360 range, so only that button is selected.
        Input.SetKey(KeyCode.S, true);
        Host.Frame();
        Assert.Equal(270f, menu.arrow.localEulerAngles.z, 3);
        Assert.True(menu.buttons[1].animator.GetBool("Select"));
        Assert.False(menu.buttons[0].animator.GetBool("Select"));
        // Once the stick is released, the last selected button stays selected; a zero axis does
        // not clear the choice.
        Input.SetKey(KeyCode.S, false);
        Host.Frame();
        Assert.True(menu.buttons[1].animator.GetBool("Select"));

        // Validating reports the selected index (1) to onButtonPress and hides the menu.
        Press(KeyCode.Return);
        Assert.Equal(1, pressed);
        Assert.False(menu.IsDisplay);

        menu.DisplayUI();
        // Escape hides the menu without calling onButtonPress, so pressed keeps its earlier value
        // of 1.
        Press(KeyCode.Escape);
        Assert.False(menu.IsDisplay);
        Assert.Equal(1, pressed);
    }

    /// <summary>
    /// Builds a touch layout editor on a canvas sized to the screen divided by scale, then scaled
    /// by scale, so with scale 2 one canvas unit covers two screen pixels. The jump element starts
    /// at the button's position (300, -200), and its region starts at the zone's 150 width. The
    /// forbidden zone is centred at x 900 and is 100 wide, so its left edge is at 850, and it is
    /// 400 tall.
    /// </summary>
    CustomizableTouchUiManager TouchLayout(out CustomizableTouchUiElement element, out RectTransform button, float scale = 1f)
    {
        var canvas = Make("Canvas");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
        canvas.transform.localScale = Vector3.one * scale;
        var windowPrefab = Host.CreatePrefab("ConfirmWindow", typeof(RectTransform), typeof(ConfirmWindow));
        button = (RectTransform)Make("JumpButton", canvas.transform).transform;
        button.anchoredPosition = new Vector2(300, -200);
        var zone = (RectTransform)Make("JumpZone", canvas.transform).transform;
        zone.sizeDelta = new Vector2(150, 150);
        var forbidden = (RectTransform)Make("Forbidden", canvas.transform).transform;
        forbidden.localPosition = new Vector2(900, -200);
        forbidden.sizeDelta = new Vector2(100, 400);

        element = Make("Jump", canvas.transform).AddComponent<CustomizableTouchUiElement>();
        element.elementRect = (RectTransform)element.transform;
        element.touchRegion = (RectTransform)Make("Region", element.transform, typeof(Image)).transform;
        element.touchRegionImage = element.touchRegion.GetComponent<Image>();
        var link = new CustomizableTouchUiManager.CustomizableTouchLink
        {
            customTouchElement = element,
            associatedTouchButtons = new[] { button },
            associatedTouchZones = new[] { zone }
        };
        return Build<PlayerPrefsCustomizableTouchUiManager>("TouchLayout", canvas.transform, m =>
        {
            m.customizableElements = new[] { link };
            m.forbiddenZone = new[] { forbidden };
            m.confirmationWindowPrefab = windowPrefab;
            m.mainCanvas = (RectTransform)canvas.transform;
            m.onExitCustimizeMenu = () => { };
        });
    }

    /// <summary>
    /// Sets this frame's touches and then advances exactly one frame, so each call is one touch
    /// step.
    /// </summary>
    static void Touch(params Touch[] touches)
    {
        Input.SetTouches(touches);
        Host.Frame();
    }

    static Touch At(Vector2 position, TouchPhase phase, Vector2 delta = default) =>
        new Touch { position = position, deltaPosition = delta, phase = phase };

    /// <summary>
    /// Keeps one finger still at the origin and moves the other along x by growth, so the distance
    /// between the fingers changes by growth pixels.
    /// </summary>
    static void Pinch(float growth) => Touch(
        At(Vector2.zero, TouchPhase.Stationary),
        At(new Vector2(1000 + growth, 0), TouchPhase.Moved, new Vector2(growth, 0)));

    [Fact]
    public void TouchDragsUpToForbiddenZonePinchResizesAndConfirmedLayoutSurvivesReload()
    {
        var manager = TouchLayout(out var element, out var button);
        Assert.Equal(new Vector2(300, -200), element.elementRect.anchoredPosition);
        Assert.Equal(150f, element.touchRegion.sizeDelta.x);

        // A touch that begins on the element's position picks that element for the pinches and
        // drags that follow.
        Touch(At(new Vector2(300, -200), TouchPhase.Began));
        // 150 + 100 = 250. The next pinch would give 650 but is capped at 350, and the shrink by
        // 1000 stops at the minimum of 100.
        Pinch(100);
        Assert.Equal(250f, element.touchRegion.sizeDelta.x);
        Pinch(400);
        Assert.Equal(350f, element.touchRegion.sizeDelta.x);
        Pinch(-1000);
        Assert.Equal(100f, element.touchRegion.sizeDelta.x);

        Touch(At(new Vector2(300, -200), TouchPhase.Began));
        // A drag of 100 moves the element from 300 to 400. The next drag of 500 would reach 900,
        // but the element stops at 800: the zone's left edge at 850 minus half of the 100-wide
        // region.
        Touch(At(new Vector2(400, -200), TouchPhase.Moved, new Vector2(100, 0)));
        Assert.Equal(400f, element.elementRect.anchoredPosition.x, 3);
        Touch(At(new Vector2(900, -200), TouchPhase.Moved, new Vector2(500, 0)));
        Assert.Equal(800f, element.elementRect.anchoredPosition.x, 3);
        Touch(At(new Vector2(900, -200), TouchPhase.Ended));

        // Applying opens a confirm window. Confirming copies the element's position onto the
        // associated button and saves the layout.
        manager.ApplyModification();
        Object.FindObjectOfType<ConfirmWindow>().ConfirmButtonDown();
        Assert.Equal(800f, button.anchoredPosition.x, 3);

        // After a reset and rebuild, the new button is back at its default 300. The constructor
        // does not run again, so the saved preferences survive, and loading restores position 800
        // and region size 100.
        Host.Reset();
        Scene();
        manager = TouchLayout(out element, out button);
        Assert.Equal(300f, button.anchoredPosition.x);
        manager.LoadElementValuesFromSave();
        Assert.Equal(800f, element.elementRect.anchoredPosition.x, 3);
        Assert.Equal(800f, button.anchoredPosition.x, 3);
        Assert.Equal(100f, element.touchRegion.sizeDelta.x);
    }

    [Fact]
    public void AnElementTallerThanAForbiddenZoneStopsAtItsEdge()
    {
        var manager = TouchLayout(out var element, out _);
        // The zone is made 50 tall, shorter than the element's 150 region, and the element still
        // stops at the zone's edge.
        manager.forbiddenZone[0].sizeDelta = new Vector2(100, 50);
        Touch(At(new Vector2(300, -200), TouchPhase.Began));
        Touch(At(new Vector2(900, -200), TouchPhase.Moved, new Vector2(600, 0)));
        // 850 minus half of the 150 region gives 775.
        Assert.Equal(775f, element.elementRect.anchoredPosition.x, 3);
        Pinch(100);
        // Growing the region by 100 would push it into the zone while it already touches the edge,
        // so the region stays at 150.
        Assert.Equal(150f, element.touchRegion.sizeDelta.x);
    }

    [Fact]
    public void APinchOnACanvasDrawnTwiceAsLargeGrowsTheRegionByHalfThePixels()
    {
        // The touch at (600, -400) in screen pixels is the element's (300, -200) in canvas units.
        // A 100-pixel pinch adds 50 units: 150 + 50 = 200.
        TouchLayout(out var element, out _, 2f);
        Touch(At(new Vector2(600, -400), TouchPhase.Began));
        Pinch(100);
        Assert.Equal(200f, element.touchRegion.sizeDelta.x);
    }

    [Fact]
    public void CancelledApplyRestoresTheLastValidLayout()
    {
        var manager = TouchLayout(out var element, out var button);
        Touch(At(new Vector2(300, -200), TouchPhase.Began));
        Touch(At(new Vector2(400, -100), TouchPhase.Moved, new Vector2(100, 100)));
        Assert.Equal(new Vector2(400, -100), element.elementRect.anchoredPosition);

        // Cancelling puts both the element and its button back at the last confirmed position, and
        // writes nothing to preferences.
        manager.ApplyModification();
        Object.FindObjectOfType<ConfirmWindow>().CancelButtonDown();
        Assert.Equal(new Vector2(300, -200), element.elementRect.anchoredPosition);
        Assert.Equal(new Vector2(300, -200), button.anchoredPosition);
        Assert.False(PlayerPrefs.HasKey("CustomizableTouchUi"));
    }

    [Fact]
    public void UnSelectableElementIsDeselectedOnTheFrameAfterItsSelection()
    {
        var go = Make("Unselectable", null, typeof(Image), typeof(Button), typeof(UnSelectableUIElement));
        // The selection holds for the frame in which it is made and is cleared by the next frame.
        EventSystem.current.SetSelectedGameObject(go);
        Assert.Same(go, EventSystem.current.currentSelectedGameObject);
        Host.Frame();
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }
}
