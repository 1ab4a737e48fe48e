// The components that run on the engine alone (menus, selection helpers, counter, toggle, UI optimizer, cutout mask),
// through their components in a scene run frame by frame.
using System.Collections.Generic;
using DralaLia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds its own objects under the canvas made by the constructor. It drives them with
/// Host.Frame and pointer events sent straight to their handlers, then checks the selection held by
/// EventSystem.current.
/// </summary>
public class EngineTests : TestScene
{
    /// <summary>
    /// Kept so tests can clear the selection directly with SetSelectedGameObject(null), which is
    /// how they simulate a lost selection.
    /// </summary>
    readonly EventSystem events;
    /// <summary>
    /// Parent of every UI object the tests create. Its GraphicRaycaster is checked in the
    /// UIOptimizer test to stay enabled, because this canvas sits above the optimizer.
    /// </summary>
    readonly GameObject canvas;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with its own event system
    /// and canvas.
    /// </summary>
    public EngineTests()
    {
        events = Make("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();
        canvas = Make("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
    }

    /// <summary>
    /// Reads the selection through EventSystem.current rather than the events field, so the
    /// assertions follow whichever event system is current.
    /// </summary>
    GameObject Selected => EventSystem.current.currentSelectedGameObject;

    static Button MakeButton(string name, GameObject parent) => Make(name, parent.transform, typeof(Button)).GetComponent<Button>();

    /// <summary>
    /// ExecuteEvents calls the click handlers on the target's GameObject directly, without
    /// raycasts, so a Button fires onClick with no layout or pointer position.
    /// </summary>
    static void Click(Component target) => ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// Only the pointer delta varies here. The SelectHighlightElementUI tests pass zero or non-zero
    /// motion to see whether an entry alone selects.
    /// </summary>
    static void Enter(Component target, Vector2 delta) => ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { delta = delta }, ExecuteEvents.pointerEnterHandler);

    /// <summary>
    /// Builds a main menu with two buttons and an options menu with one back button, handing each
    /// piece out to the test. Options starts inactive, so only the manager can reveal it.
    /// </summary>
    MenuManager MakeMenus(out GameObject main, out Button play, out Button toOptions, out GameObject options, out Button back)
    {
        var manager = Make("MenuManager", null, typeof(MenuManager)).GetComponent<MenuManager>();
        main = Make("Main", canvas.transform);
        play = MakeButton("Play", main);
        toOptions = MakeButton("Options", main);
        options = Make("Options", canvas.transform);
        back = MakeButton("Back", options);
        options.SetActive(false);
        return manager;
    }

    [Fact]
    public void MenuManagerShowsMenusFromButtonsAndSelectsTheirFirstSelectable()
    {
        var manager = MakeMenus(out var main, out var play, out var toOptions, out var options, out var back);
        var target = options;
        toOptions.onClick.AddListener(() => manager.ShowMenu(target));
        back.onClick.AddListener(manager.ShowLastMenu);

        // The first ShowMenu has no earlier menu. The frame afterwards lets the selection settle
        // on Play, the first button under Main.
        manager.ShowMenu(main);
        Host.Frame();
        Assert.Same(play.gameObject, Selected);

        // Clicking Options hides Main and selects Back. Clicking Back then returns to Main through
        // ShowLastMenu and restores Play as the selection.
        Click(toOptions);
        Host.Frame();
        Assert.False(main.activeSelf);
        Assert.True(options.activeSelf);
        Assert.Same(back.gameObject, Selected);

        Click(back);
        Host.Frame();
        Assert.True(main.activeSelf);
        Assert.False(options.activeSelf);
        Assert.Same(play.gameObject, Selected);
    }

    [Fact]
    public void MenuManagerRestoresALostSelectionAndFallsBackToTheFirstActiveSelectable()
    {
        // The second button is the Options button from MakeMenus, named quit here and used only as
        // a second selectable in Main.
        var manager = MakeMenus(out var main, out var play, out var quit, out _, out _);
        manager.ShowMenu(main);
        quit.Select();
        Host.Frame();

        // Clearing the selection simulates losing it. One frame later the manager is expected to
        // put back the last selected object, Quit.
        events.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Same(quit.gameObject, Selected);

        // Once Quit is inactive it cannot be restored, so the selection falls back to Play, the
        // first active selectable in the menu.
        quit.gameObject.SetActive(false);
        Host.Frame();
        Assert.Same(play.gameObject, Selected);

        // Hiding the current menu deactivates it and leaves nothing selected, even after a frame.
        manager.HideCurrentMenu();
        Host.Frame();
        Assert.Null(Selected);
        Assert.False(main.activeSelf);
    }

    [Fact]
    public void MenuManagerShowingTheCurrentMenuAgainKeepsTheLastMenu()
    {
        var manager = MakeMenus(out var main, out _, out _, out var options, out var back);
        // ShowLastMenu right after the first ShowMenu keeps Main shown, since there is no earlier
        // menu to return to.
        manager.ShowMenu(main);
        manager.ShowLastMenu();
        Assert.True(main.activeSelf);
        // Showing Options twice must not record Options as its own last menu. If it did, the
        // ShowLastMenu below would stay on Options instead of returning to Main. The selection is
        // checked with no frame in between.
        manager.ShowMenu(options);
        manager.ShowMenu(options);
        Assert.Same(back.gameObject, Selected);

        manager.ShowLastMenu();
        Assert.True(main.activeSelf);
        Assert.False(options.activeSelf);
    }

    [Fact]
    public void TargetsShownWhileTheirSelectableIsSelected()
    {
        var sword = MakeButton("Sword", canvas);
        var shield = MakeButton("Shield", canvas);
        var tooltip = Make("Tooltip", canvas.transform);
        // The watcher keeps the tooltip's active state in step with whether Sword is the current
        // selection. The test advances a frame before each check.
        var watcher = Make("Watcher", canvas.transform, typeof(EnableDependingOnSelectedState)).GetComponent<EnableDependingOnSelectedState>();
        watcher.selectable = sword;
        watcher.targets = new[] { tooltip };

        // With nothing selected, the first frame is expected to switch the tooltip off even though
        // it starts active.
        Host.Frame();
        Assert.False(tooltip.activeSelf);
        sword.Select();
        Host.Frame();
        Assert.True(tooltip.activeSelf);
        // Selecting a different button means Sword is no longer selected, so the tooltip hides
        // again.
        shield.Select();
        Host.Frame();
        Assert.False(tooltip.activeSelf);
    }

    [Fact]
    public void PointerEntrySelectsDeselectionExitsAndMouseMotionReselects()
    {
        var item = MakeButton("Item", canvas);
        var other = MakeButton("Other", canvas);
        // The component sits on the item itself. The frame below lets it start before any pointer
        // event arrives.
        item.gameObject.AddComponent<SelectHighlightElementUI>();
        Host.Frame();

        // An entry with non-zero motion selects the item at once, without waiting for a frame.
        Enter(item, new Vector2(3f, 0f));
        Assert.Same(item.gameObject, Selected);

        // Selecting another object must also take the item out of any highlighted state, leaving
        // it Normal.
        other.Select();
        Assert.Equal(Selectable.SelectionState.Normal, item.currentSelectionState);

        // No exit event has been sent, so mouse motion on the next frame is expected to select the
        // item again.
        Input.SetAxis("Mouse X", 0.5f);
        Host.Frame();
        Assert.Same(item.gameObject, Selected);
    }

    [Fact]
    public void SelectHighlightElementNeedsMotionAndInteractivityAndCanSelectAnother()
    {
        // A CanvasGroup with interactable false makes its child buttons non-interactable, and the
        // highlight component has to respect that.
        var locked = Make("Locked", canvas.transform, typeof(CanvasGroup));
        locked.GetComponent<CanvasGroup>().interactable = false;
        var lockedItem = MakeButton("LockedItem", locked);
        lockedItem.gameObject.AddComponent<SelectHighlightElementUI>();
        var label = MakeButton("Label", canvas);
        var field = MakeButton("Field", canvas);
        // selectOtherSelectable redirects the selection, so hovering Label is meant to select
        // Field instead.
        label.gameObject.AddComponent<SelectHighlightElementUI>().selectOtherSelectable = field;
        Host.Frame();

        // Neither entry selects anything: the locked item is not interactable, and the label's
        // entry carried zero motion.
        Enter(lockedItem, Vector2.one);
        Enter(label, Vector2.zero);
        Assert.Null(Selected);

        // Motion on the next frame completes the label's hover, so Field becomes selected.
        Input.SetAxis("Mouse Y", 1f);
        Host.Frame();
        Assert.Same(field.gameObject, Selected);

        // The exit ends the hover, so clearing the selection is not undone on the next frame.
        ExecuteEvents.Execute(label.gameObject, new PointerEventData(events), ExecuteEvents.pointerExitHandler);
        events.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Null(Selected);
    }

    [Fact]
    public void TheLastSelectionComesBackWhenTheSelectionEmpties()
    {
        var first = MakeButton("First", canvas);
        var second = MakeButton("Second", canvas);
        // PreventDeselectUI sits on its own object and still restores a selection belonging to
        // other objects.
        Make("Keeper", canvas.transform, typeof(PreventDeselectUI));

        first.Select();
        Host.Frame();
        // Each clear is followed by a frame. The keeper restores the most recent selection: first
        // First, then Second.
        events.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Same(first.gameObject, Selected);

        second.Select();
        Host.Frame();
        events.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Same(second.gameObject, Selected);
    }

    [Fact]
    public void PreventDeselectForgetsTheSelectionWhenDisabled()
    {
        var first = MakeButton("First", canvas);
        var keeper = Make("Keeper", canvas.transform, typeof(PreventDeselectUI)).GetComponent<PreventDeselectUI>();
        first.Select();
        Host.Frame();

        // Turning the component off and on drops the remembered selection, so a later clear is
        // left alone.
        keeper.enabled = false;
        keeper.enabled = true;
        events.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Null(Selected);
    }

    [Fact]
    public void TheFirstInteractableButtonIsSelectedWhenNothingIs()
    {
        canvas.AddComponent<AlwaysButtonSelected>();
        // Only Play and Quit can be chosen. The other buttons sit under a group that blocks no
        // raycasts, under a non-interactable group, or are not interactable themselves.
        var hidden = Make("Hidden", canvas.transform, typeof(CanvasGroup));
        hidden.GetComponent<CanvasGroup>().blocksRaycasts = false;
        MakeButton("HiddenButton", hidden);
        var locked = Make("Locked", canvas.transform, typeof(CanvasGroup));
        locked.GetComponent<CanvasGroup>().interactable = false;
        MakeButton("LockedButton", locked);
        MakeButton("Disabled", canvas).interactable = false;
        var play = MakeButton("Play", canvas);
        var quit = MakeButton("Quit", canvas);

        Host.Frame();
        Assert.Same(play.gameObject, Selected);

        // Deactivating the selected button empties the selection, and the next frame picks Quit,
        // the remaining eligible button.
        play.gameObject.SetActive(false);
        Host.Frame();
        Assert.Same(quit.gameObject, Selected);
    }

    [Fact]
    public void CounterShowsTheCountWithItsSuffix()
    {
        var go = Make("Kills", canvas.transform, typeof(Text));
        // The object starts inactive so that text and Suffix are set before the counter is
        // enabled. Activating it then shows 0 with the suffix, with no frame needed.
        go.SetActive(false);
        var counter = go.AddComponent<CounterUI>();
        counter.text = go.GetComponent<Text>();
        counter.Suffix = " kills";
        go.SetActive(true);
        Assert.Equal("0 kills", counter.text.text);

        counter.Increment();
        counter.Increment();
        Assert.Equal("2 kills", counter.text.text);
        // RefreshCount sets the value rather than adding to it, and Reset goes back to 0.
        counter.RefreshCount(40);
        Assert.Equal("40 kills", counter.text.text);
        counter.Reset();
        Assert.Equal("0 kills", counter.text.text);
    }

    [Fact]
    public void AButtonFlipsTheToggleThroughToggleEvent()
    {
        var toggle = Make("Sound", canvas.transform, typeof(Toggle)).GetComponent<Toggle>();
        var flipper = Make("Flip", canvas.transform, typeof(Button), typeof(ToggleEvent));
        var toggleEvent = flipper.GetComponent<ToggleEvent>();
        toggleEvent.toggle = toggle;
        // The button's click calls ToggleEvent.Toggle, which flips the referenced Toggle. The list
        // records each value the Toggle reports.
        flipper.GetComponent<Button>().onClick.AddListener(toggleEvent.Toggle);
        var seen = new List<bool>();
        toggle.onValueChanged.AddListener(seen.Add);

        // Starting from the Toggle's default off state, two clicks report true and then false.
        Click(flipper.transform);
        Host.Frame();
        Click(flipper.transform);
        Host.Frame();
        Assert.Equal(new[] { true, false }, seen);
    }

    [Fact]
    public void UIOptimizerStripsEverythingBelowItInactiveIncludedAndNothingElse()
    {
        // Hud is a nested canvas carrying the optimizer and Hidden is an inactive child of it.
        // Outside is a sibling of Hud that the optimizer must not reach.
        var hud = Make("Hud", canvas.transform, typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(UIOptimizer));
        var hidden = Make("Hidden", hud.transform, typeof(Canvas), typeof(GraphicRaycaster), typeof(Image));
        hidden.SetActive(false);
        var outside = Make("Outside", canvas.transform, typeof(Image)).GetComponent<Image>();
        // Turns on the settings the optimizer is expected to clear, so each assertion below shows
        // a real change.
        foreach (var go in new[] { hud, hidden })
        {
            go.GetComponent<Canvas>().pixelPerfect = true;
            go.GetComponent<Image>().useSpriteMesh = true;
        }
        outside.useSpriteMesh = true;

        // One frame lets the optimizer run. It reaches the inactive Hidden object too, turning off
        // pixel perfect, the raycaster, sprite meshes and raycast targets.
        Host.Frame();
        foreach (var go in new[] { hud, hidden })
        {
            Assert.False(go.GetComponent<Canvas>().pixelPerfect);
            Assert.False(go.GetComponent<GraphicRaycaster>().enabled);
            Assert.False(go.GetComponent<Image>().useSpriteMesh);
            Assert.False(go.GetComponent<Image>().raycastTarget);
        }
        Assert.True(outside.useSpriteMesh && outside.raycastTarget);
        Assert.True(canvas.GetComponent<GraphicRaycaster>().enabled);

        // An Image added after the first frame keeps its raycast target, so the next frame does
        // not strip later children.
        var later = Make("Later", hud.transform, typeof(Image)).GetComponent<Image>();
        Host.Frame();
        Assert.True(later.raycastTarget);
    }

    [Fact]
    public void CutoutMaskRendersWithANotEqualStencilCopy()
    {
        var mask = Make("Cutout", canvas.transform, typeof(CutoutMaskUI)).GetComponent<CutoutMaskUI>();
        Host.Frame();

        // The rendered material is a separate copy, leaving the shared default untouched. Its
        // stencil comparison is NotEqual, so it passes only where the buffer differs from the
        // reference.
        var rendered = mask.materialForRendering;
        Assert.NotSame(Graphic.defaultGraphicMaterial, rendered);
        Assert.Equal((int)CompareFunction.NotEqual, rendered.GetInt("_StencilComp"));
        Assert.NotEqual((int)CompareFunction.NotEqual, Graphic.defaultGraphicMaterial.GetInt("_StencilComp"));
    }

    [Fact]
    public void CutoutMaskRebuildsItsCopyOnlyWhenTheBaseMaterialChanges()
    {
        var mask = Make("Cutout", canvas.transform, typeof(CutoutMaskUI)).GetComponent<CutoutMaskUI>();
        // Repeated reads with the same base material return the same copy, so no new material is
        // built on each call.
        var first = mask.materialForRendering;
        Assert.Same(first, mask.materialForRendering);

        // Changing the base material forces a new copy. The copy keeps the base's other stencil
        // values, such as _Stencil 4, while still overriding the comparison.
        var custom = new Material(Shader.Find("UI/Custom"));
        custom.SetInt("_Stencil", 4);
        mask.material = custom;
        var second = mask.materialForRendering;
        Assert.NotSame(first, second);
        Assert.Same(second, mask.materialForRendering);
        Assert.Equal(4, second.GetInt("_Stencil"));
        Assert.Equal((int)CompareFunction.NotEqual, second.GetInt("_StencilComp"));
    }
}
