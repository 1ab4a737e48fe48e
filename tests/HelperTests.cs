// The components that rest on the maker's helper layer (modules, fades, progress bar, messages, loading screen, save
// indicator, value chooser, dialog list, asset list), through their components in a scene run frame by frame.
using System;
using System.Collections.Generic;
using DralaLia;
using FMODUnity;
using I2.Loc;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests run on Host's time steps. The constructor gives every test a canvas, UIParams with known
/// fade values, and a UIModuleManager with no pre-instantiated modules.
/// </summary>
public class HelperTests : TestScene
{
    /// <summary>
    /// Time step in seconds for Host.Frame, Frames and RunFor. At 0.05, a 0.2 second fade spans
    /// four steps.
    /// </summary>
    const float Dt = 0.05f;
    readonly GameObject canvas;
    readonly UIParams uiParams;

    public HelperTests()
    {
        canvas = Make("Canvas", null, typeof(Canvas));
        // The fade manager tests rely on these values: a 0.2 second default fade and red as the
        // overlay colour.
        uiParams = Asset<UIParams>();
        uiParams.defaultFadeDurationTransition = 0.2f;
        uiParams.defaultFadeColorTransition = Color.red;
        // An empty module list means no module exists until a test builds one.
        Build<UIModuleManager>("UIModuleManager", null, m => m.preInstantiateModuleList = new UIModuleManager.UIModuleInfo[0]);
    }

    /// <summary>
    /// registerModule lets the UIModuleManager find the module under moduleName. The unscaled flag
    /// decides whether its fades run on unscaled time, which the pause test depends on.
    /// </summary>
    UIModule MakeModule(string name, float fade = 0.3f, bool unscaled = false) => Build<UIModule>(name, canvas.transform, m =>
    {
        m.moduleName = name;
        m.registerModule = true;
        m.displayFadeDuration = fade;
        m.useUnscaleTime = unscaled;
    });

    [Fact]
    public void UIModuleManagerDisplaysAndHidesModulesByNameInstantlyAndWithAFade()
    {
        var manager = UIModuleManager.singleton;
        var module = MakeModule("Pause");
        // After one frame the module is registered and has no parent while it is not displayed.
        Host.Frame(Dt);
        Assert.Same(module, manager.GetModule("Pause"));
        Assert.Null(module.transform.parent);

        // Passing true shows the module instantly: alpha is 1 at once, the module is back under
        // the canvas and its Canvas is enabled.
        manager.DisplayModule("Pause", true);
        Assert.Equal(1f, module.CanvasGroup.alpha);
        Assert.Same(canvas.transform, module.transform.parent);
        Assert.True(module.GetComponent<Canvas>().enabled);

        manager.HideModule("Pause", true);
        Assert.Equal(0f, module.CanvasGroup.alpha);
        Assert.False(module.gameObject.activeSelf);

        // Without instant, the module activates at once but fades in. Two 0.05 steps into a 0.3
        // fade leave alpha part way, and 0.3 more seconds finish it.
        manager.DisplayModule("Pause", false);
        Assert.True(module.gameObject.activeSelf);
        Host.Frames(2, Dt);
        Assert.InRange(module.CanvasGroup.alpha, 0.1f, 0.9f);
        Host.RunFor(0.3f, Dt);
        Assert.Equal(1f, module.CanvasGroup.alpha);

        // A fading hide keeps the object active until the fade ends. Only then is it deactivated
        // and IsDisplay set to false.
        manager.HideModule("Pause", false);
        Host.Frames(2, Dt);
        Assert.InRange(module.CanvasGroup.alpha, 0.1f, 0.9f);
        Assert.True(module.gameObject.activeSelf);
        Host.RunFor(0.35f, Dt);
        Assert.Equal(0f, module.CanvasGroup.alpha);
        Assert.False(module.gameObject.activeSelf);
        Assert.False(module.IsDisplay);
    }

    /// <summary>
    /// Builds an inactive, transparent default overlay and a prefab for one custom transition named
    /// Wipe. Wipe plays through an Animator and carries a fade-out sound with a fresh Guid.
    /// defaultOverlay and prefab are locals because a lambda cannot capture out parameters.
    /// </summary>
    FadeTransitionManager MakeFades(out GameObject overlay, out GameObject wipePrefab)
    {
        var defaultOverlay = overlay = Make("Overlay", canvas.transform, typeof(CanvasGroup), typeof(Image));
        overlay.GetComponent<CanvasGroup>().alpha = 0f;
        overlay.SetActive(false);
        var prefab = wipePrefab = Host.CreatePrefab("Wipe", typeof(RectTransform), typeof(Animator), typeof(CustomFadeTransition));
        var transition = prefab.GetComponent<CustomFadeTransition>();
        transition.useAnimator = true;
        transition.animator = prefab.GetComponent<Animator>();
        transition.fadeOutEventRef = new EventReference { Guid = Guid.NewGuid() };
        return Build<FadeTransitionManager>("Fades", canvas.transform, m =>
        {
            m.defaultFadeTransition = defaultOverlay;
            m.canvasFadeTransitionfolder = canvas.transform;
            m.customFadeTransitionInfo = new[] { new FadeTransitionManager.FadeTransitionInfo { name = "Wipe", customFadePrefab = prefab } };
        });
    }

    [Fact]
    public void FadeTransitionManagerFadesOutAndInWithUIParamsDurationAndColour()
    {
        var fades = MakeFades(out var overlay, out _);
        var group = overlay.GetComponent<CanvasGroup>();
        // The overlay's Image already shows the UIParams colour, red, as soon as the manager is
        // built.
        Assert.Equal(Color.red, overlay.GetComponent<Image>().color);
        int outDone = 0, inDone = 0;

        // Index -1 selects the default overlay. The callback runs only once the fade completes.
        fades.DoFadeOut(-1, () => outDone++);
        Assert.True(overlay.activeSelf);
        Host.Frames(2, Dt);
        Assert.InRange(group.alpha, 0.2f, 0.8f);
        Assert.Equal(0, outDone);
        // Another 0.2 seconds covers the UIParams default duration, so the overlay is opaque and
        // the callback has run exactly once.
        Host.RunFor(0.2f, Dt);
        Assert.Equal(1f, group.alpha);
        Assert.Equal(1, outDone);

        // Fading in leaves the overlay transparent and inactive and calls only the fade-in
        // callback.
        fades.DoFadeIn(-1, () => inDone++);
        Host.RunFor(0.3f, Dt);
        Assert.Equal(0f, group.alpha);
        Assert.False(overlay.activeSelf);
        Assert.Equal(1, inDone);
        Assert.Equal(1, outDone);
    }

    [Fact]
    public void FadeOutThenInHoldsTheOverlayUntilTheFadeInThatEndsTheDuration()
    {
        var fades = MakeFades(out var overlay, out _);
        var group = overlay.GetComponent<CanvasGroup>();

        // With a 1 second total, the overlay is still opaque at 0.75 seconds and transparent and
        // inactive by 1.1.
        fades.DoFadeOutThenIn(1f);
        Host.RunFor(0.75f, Dt);
        Assert.Equal(1f, group.alpha);
        Assert.True(overlay.activeSelf);
        Host.RunFor(0.35f, Dt);
        Assert.Equal(0f, group.alpha);
        Assert.False(overlay.activeSelf);
    }

    [Fact]
    public void CustomTransitionByIndexPlaysItsStateAndSoundAndCallsBackAfterItsClip()
    {
        var fades = MakeFades(out _, out var prefab);
        // The manager instantiates the Wipe prefab, inactive until used. FadeTransition is that
        // instance, not the prefab.
        var transition = fades.customFadeTransitionInfo[0].FadeTransition;
        Assert.NotSame(prefab, transition.gameObject);
        Assert.False(transition.gameObject.activeSelf);
        // The FadeOut state is set to last 0.4 seconds, so the callback has not run after 0.3
        // seconds but has by 0.6.
        transition.animator.SetClipLength("FadeOut", 0.4f);
        int done = 0;

        fades.DoFadeOut(0, () => done++);
        Assert.True(transition.gameObject.activeSelf);
        Assert.Equal("FadeOut", transition.animator.GetCurrentStateName());
        // The sound played last is the transition's fade-out event, attached to the transition
        // instance.
        var played = RuntimeManager.Played[RuntimeManager.Played.Count - 1];
        Assert.Equal(transition.fadeOutEventRef.Guid, played.Guid);
        Assert.Same(transition.gameObject, played.Attached);
        Host.RunFor(0.3f, Dt);
        Assert.Equal(0, done);
        Host.RunFor(0.3f, Dt);
        Assert.Equal(1, done);

        // With the animator off, fading in calls back within one frame instead of waiting for a
        // clip.
        transition.useAnimator = false;
        fades.DoFadeIn(0, () => done++);
        Host.Frame(Dt);
        Assert.Equal(2, done);
    }

    [Fact]
    public void ProgressBarEasesALossOverTransitionDurationAndSnapsAnInstantChange()
    {
        var main = Make("Main", canvas.transform).GetComponent<RectTransform>();
        var trail = Make("Trail", canvas.transform).GetComponent<RectTransform>();
        main.sizeDelta = trail.sizeDelta = new Vector2(200f, 20f);
        var bar = Build<ProgressBarUI>("Bar", canvas.transform, b =>
        {
            b.progressBarRectTransform = main;
            b.transitionFillBarRectTransform = trail;
            b.transitionDuration = 0.25f;
        });

        // A drop to 0.6 sets the main bar at once to 0.6 of 200, which is 120. The trail starts
        // from the old 200 and eases down to 120 within 0.25 seconds.
        bar.ApplyNewProgressRatio(0.6f);
        Assert.Equal(120f, main.sizeDelta.x, 3);
        Host.Frames(2, Dt);
        Assert.InRange(trail.sizeDelta.x, 125f, 195f);
        Host.RunFor(0.3f, Dt);
        Assert.Equal(120f, trail.sizeDelta.x, 3);

        // The third argument set to true makes the change instant, so both bars snap to 0.3 of
        // 200, which is 60.
        bar.ApplyNewProgressRatio(0.3f, false, true);
        Assert.Equal(60f, main.sizeDelta.x, 3);
        Assert.Equal(60f, trail.sizeDelta.x, 3);
    }

    [Fact]
    public void ProgressBarInFillModeSetsBothBarsOnAnInstantGain()
    {
        var main = Make("Main", canvas.transform, typeof(Image));
        var trail = Make("Trail", canvas.transform, typeof(Image));
        ((RectTransform)main.transform).sizeDelta = new Vector2(200f, 20f);
        var bar = Build<ProgressBarUI>("Bar", canvas.transform, b =>
        {
            // In Fill mode the bars use Image.fillAmount instead of width. An instant gain from
            // 0.2 to 0.9 sets both bars to 0.9.
            b.fillType = ProgressBarUI.FillType.Fill;
            b.progressBarRectTransform = (RectTransform)main.transform;
            b.progressBar = main.GetComponent<Image>();
            b.transitionFillBar = trail.GetComponent<Image>();
        });

        bar.ApplyNewProgressRatio(0.2f, false, true);
        bar.ApplyNewProgressRatio(0.9f, false, true);
        Assert.Equal(0.9f, bar.progressBar.fillAmount, 3);
        Assert.Equal(0.9f, bar.transitionFillBar.fillAmount, 3);
    }

    [Fact]
    public void UIMessagesManagerShowsATranslatedMessageAndHidesItAfterItsDuration()
    {
        // The table maps UIMessages/Saved to Game saved, and showing Saved yields that text, so
        // keys are looked up under the UIMessages/ prefix.
        LocalizationManager.LoadCsv("Key,English\nUIMessages/Saved,Game saved\n");
        var handler = Make("Messages", canvas.transform, typeof(CanvasGroup));
        var text = Make("Text", handler.transform, typeof(Text)).GetComponent<Text>();
        handler.SetActive(false);
        Build<UIMessagesManager>("UIMessagesManager", canvas.transform, m => { m.uiMessageHandler = handler; m.text = text; });
        var group = handler.GetComponent<CanvasGroup>();

        // For a 1 second message the handler activates and fades in. It is fully shown by 0.9
        // seconds and faded out by 1.7.
        UIMessagesManager.StartShowingMessage("Saved", 1f);
        Assert.Equal("Game saved", text.text);
        Assert.True(handler.activeSelf);
        Host.Frames(2, Dt);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Host.RunFor(0.8f, Dt);
        Assert.Equal(1f, group.alpha);
        Host.RunFor(0.8f, Dt);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void LoadingScreenShowsItsPrefabAndHidesAfterLoadingShowTheMinimumTimeAndFadeOutTime()
    {
        var prefab = Host.CreatePrefab("Loading", typeof(RectTransform), typeof(UIModule));
        prefab.GetComponent<UIModule>().displayFadeDuration = 0.2f;
        var screen = Build<LoadingScreen>("LoadingScreen", canvas.transform, s =>
        {
            s.doTransitionFade = false;
            s.fadeOutTime = 0.5f;
            // Each entry pairs the prefab to show with its minimum display time, here 1 second.
            s.loadingScreenParam = new[] { new LoadingScreen.LoadingScreenParam { objectToInstantiate = prefab, minimunDisplayDuration = 1f } };
        });
        int hidden = 0;
        // Counts HideLoadingScreen events, expected once the screen has finished hiding.
        EventManager.AddListener(EventKeyUI.HideLoadingScreen, _ => hidden++);

        screen.Show();
        var shown = UnityEngine.Object.FindObjectOfType<UIModule>();
        Assert.NotNull(shown);
        Assert.True(shown.IsDisplay);
        // Even after LoadingShow is sent, the screen stays displayed through the 1 second minimum
        // plus the 0.5 fade-out time. It is still shown at 1.3 seconds and hidden by 1.7.
        EventManager.SendMessage(EventKeyUI.LoadingShow, null);
        Host.RunFor(1.3f, Dt);
        Assert.True(shown.IsDisplay);
        Assert.True(shown.gameObject.activeSelf);
        Host.RunFor(0.4f, Dt);
        Assert.False(shown.IsDisplay);
        Assert.False(shown.gameObject.activeSelf);
        // By 2.5 seconds the hide event has fired once and the instance is destroyed. Unity's
        // overloaded == reports a destroyed object as null.
        Host.RunFor(0.8f, Dt);
        Assert.Equal(1, hidden);
        Assert.True(shown == null);
    }

    [Fact]
    public void SaveIndicatorStaysForItsMinimumDuration()
    {
        var saves = Make("SaveManager", null, typeof(SaveManager)).GetComponent<SaveManager>();
        var indicator = Build<SaveIndicatorUI>("SaveIndicator", canvas.transform, s => { s.minDisplayDuration = 1f; s.displayFadeDuration = 0.1f; });
        // One frame lets the indicator start before Save is called.
        Host.Frame(Dt);

        // Saving displays the indicator. With a 1 second minimum it is still shown at 0.8 seconds,
        // and hidden and inactive by 1.3.
        saves.Save();
        Assert.True(indicator.IsDisplay);
        Host.RunFor(0.8f, Dt);
        Assert.True(indicator.IsDisplay);
        Assert.True(indicator.gameObject.activeSelf);
        Host.RunFor(0.5f, Dt);
        Assert.False(indicator.IsDisplay);
        Assert.False(indicator.gameObject.activeSelf);

        // A save after the indicator is destroyed leaves IsDisplay false.
        UnityEngine.Object.Destroy(indicator.gameObject);
        Host.Frame(Dt);
        saves.Save();
        Assert.False(indicator.IsDisplay);
    }

    [Fact]
    public void StringValueChooserCyclesAndPlaysItsSound()
    {
        var sounds = Asset<AudioEvtList>();
        // A fresh Guid makes this sound countable in RuntimeManager.Played.
        sounds.menu_switchOptionSoundEvent = new EventReference { Guid = Guid.NewGuid() };
        var text = Make("Text", canvas.transform, typeof(Text)).GetComponent<Text>();
        var chooser = Build<StringValueChooser>("Quality", canvas.transform, c => { c.allPossibleValues = new[] { "Low", "High" }; c.textHandler = text; });
        Host.Frame(Dt);
        Assert.Equal("Low", text.text);

        // Values wrap both ways: next from High returns to Low, and previous from Low goes to
        // High. Each of the three changes plays the switch sound once.
        chooser.SetNextValue();
        Assert.Equal("High", text.text);
        chooser.SetNextValue();
        Assert.Equal("Low", text.text);
        chooser.SetPreviousValue();
        Assert.Equal("High", chooser.GetCurrentValue());
        Assert.Equal(3, RuntimeManager.Played.FindAll(p => p.Guid == sounds.menu_switchOptionSoundEvent.Guid).Count);
    }

    [Fact]
    public void DialogListFindsDialogsAndGroupsByNameRenamesDuplicatesAndFiltersByEveryWord()
    {
        // Three directories each hold a dialog named Intro and a group named Intro_Forest_01, so
        // the names collide.
        var list = Asset<DialogList>();
        var intro = new DialogDataOLD { Name = "Intro" };
        var introAgain = new DialogDataOLD { Name = "Intro" };
        var group = new DialogGroupData { GroupName = "Intro_Forest_01" };
        var groupAgain = new DialogGroupData { GroupName = "Intro_Forest_01" };
        var introThird = new DialogDataOLD { Name = "Intro" };
        var groupThird = new DialogGroupData { GroupName = "Intro_Forest_01" };
        list.AllDialogData = new[]
        {
            new DialogDataDirectory { Name = "Chapter One", dialogLines = new[] { intro }, dialogGroups = new[] { group } },
            new DialogDataDirectory { Name = "Chapter Two", dialogLines = new[] { introAgain }, dialogGroups = new[] { groupAgain } },
            new DialogDataDirectory { Name = "Chapter Three", dialogLines = new[] { introThird }, dialogGroups = new[] { groupThird } },
        };
        list.DialogDictionary = null;

        // The first of each name keeps it, and each later duplicate gets one more _copy, so the
        // third Intro becomes Intro_copy_copy. The renaming is applied to the data objects
        // themselves, as the IsMatch checks below show.
        Assert.Same(intro, DialogList.Instance.GetDialog("Intro"));
        Assert.Same(introAgain, list.GetDialog("Intro_copy"));
        Assert.Same(group, list.GetDialogGroup("Intro_Forest_01"));
        Assert.Same(groupAgain, list.GetDialogGroup("Intro_Forest_01_copy"));
        Assert.Same(introThird, list.GetDialog("Intro_copy_copy"));
        Assert.Same(groupThird, list.GetDialogGroup("Intro_Forest_01_copy_copy"));
        Assert.Null(list.GetDialog("Outro"));

        // Every query word must appear in the name, ignoring case and order. So COPY intro matches
        // the renamed Intro_copy, two chapter matches Chapter Two, and forest cave fails on cave.
        Assert.True(group.IsMatch("forest intro"));
        Assert.False(group.IsMatch("forest cave"));
        Assert.True(introAgain.IsMatch("COPY intro"));
        Assert.False(introAgain.IsMatch("intro outro"));
        Assert.True(list.AllDialogData[1].IsMatch("two chapter"));
        Assert.False(list.AllDialogData[1].IsMatch("chapter one"));
    }

    [Fact]
    public void GenericUIObjectsListGivesAnAssetByName()
    {
        // Assets are stored by name, and an unknown name gives null.
        var pickable = new MagicAsset("pickable-guid");
        Asset<GenericUIObjectsList>().assets["Pickable"] = pickable;

        Assert.Same(pickable, GenericUIObjectsList.GetAsset("Pickable"));
        Assert.Null(GenericUIObjectsList.GetAsset("Missing"));
    }

    [Fact]
    public void APausedGameStillHidesAnUnscaledModuleWhileAScaledOneWaits()
    {
        var unscaled = MakeModule("Unscaled", 0.2f, true);
        var scaled = MakeModule("Scaled", 0.2f);
        unscaled.DisplayUI();
        scaled.DisplayUI();
        // With time scale 0, only the unscaled module's hide fade advances. The scaled one stays
        // opaque and active until time resumes.
        Time.timeScale = 0f;

        unscaled.HideUI(false);
        scaled.HideUI(false);
        Host.RunFor(0.4f, Dt);
        Assert.Equal(0f, unscaled.CanvasGroup.alpha);
        Assert.False(unscaled.gameObject.activeSelf);
        Assert.Equal(1f, scaled.CanvasGroup.alpha);
        Assert.True(scaled.gameObject.activeSelf);

        Time.timeScale = 1f;
        // Restoring the time scale lets the scaled 0.2 second fade finish within 0.3 seconds.
        Host.RunFor(0.3f, Dt);
        Assert.False(scaled.gameObject.activeSelf);
    }

    [Fact]
    public void DisplayingAModuleCancelsItsPendingAfterHide()
    {
        var module = Build<UIModule>("Animated", canvas.transform, m =>
        {
            m.fadeType = UIModule.FadeType.Animation;
            // destroyDisableAfterTime sets the delay before the step that runs after an animated
            // hide.
            m.destroyDisableAfterTime = 0.2f;
        }, typeof(Animator));
        module.fadeAnimator = module.GetComponent<Animator>();
        module.DisplayUI();

        module.HideUI(false);
        Assert.Equal("Hide", module.fadeAnimator.GetCurrentStateName());
        Host.Frame(Dt);
        // Displaying again one frame into the hide must cancel that pending step. After 0.4
        // seconds the module is still active, its Canvas enabled and under the canvas.
        module.DisplayUI();
        Host.RunFor(0.4f, Dt);
        Assert.True(module.gameObject.activeSelf);
        Assert.True(module.GetComponent<Canvas>().enabled);
        Assert.Same(canvas.transform, module.transform.parent);
    }

    [Fact]
    public void AModuleDisplayedAgainDuringItsHideFadeStaysShown()
    {
        var module = MakeModule("Inventory", 0.3f);
        module.DisplayUI();

        module.HideUI(false);
        Host.Frames(2, Dt);
        // Calling DisplayUI(false) two frames into a 0.3 second hide fade wins over the hide: the
        // module ends active and opaque.
        module.DisplayUI(false);
        Host.RunFor(0.5f, Dt);
        Assert.True(module.gameObject.activeSelf);
        Assert.Equal(1f, module.CanvasGroup.alpha);
    }

    [Fact]
    public void AStoppedFadeLeavesTheOverlayHiddenAndNeverCallsBack()
    {
        var fades = MakeFades(out var overlay, out _);
        int done = 0;

        fades.DoFadeOut(-1, () => done++);
        Host.Frames(2, Dt);
        // ForceHide mid-fade leaves the overlay transparent and inactive, and the pending callback
        // never runs.
        fades.ForceHide();
        Host.RunFor(0.4f, Dt);
        Assert.Equal(0f, overlay.GetComponent<CanvasGroup>().alpha);
        Assert.False(overlay.activeSelf);
        Assert.Equal(0, done);
    }
}
