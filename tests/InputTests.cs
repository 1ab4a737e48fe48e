// The input components (confirm window by action, glyphs, device images, keyboard layouts, controller detection,
// stick on a chooser or a slider) and key rebinding, on the input library's replacement: the real components in a
// scene with the input manager, keys and virtual joysticks pressed by the host.
using System;
using System.Linq;
using DralaLia;
using FMODUnity;
using I2.Loc;
using Rewired;
using Rewired.Data.Mapping;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Base class for the input tests. Its sprites are fixed instances, so assertions can compare a
/// glyph's sprite against them by reference.
/// </summary>
public abstract class InputScene : TestScene
{
    /// <summary>
    /// Each sprite is a fixed reference against which the tests compare what a glyph ends up
    /// showing.
    /// </summary>
    protected readonly Sprite key = new Sprite("key", 64, 64);
    protected readonly Sprite missing = new Sprite("missing", 64, 64);
    protected readonly Sprite padA = new Sprite("pad_a", 64, 64);
    protected readonly Sprite leftMouse = new Sprite("mouse_left", 64, 64);
    protected AudioEvtList sounds;
    protected TMP_SpriteAsset padSprites;
    protected InputVisual visual;

    /// <summary>
    /// Shorthand for the player with id 0, which the keyboard tests read and rebind.
    /// </summary>
    protected static Player P0 => ReInput.players.GetPlayer(0);

    /// <summary>The scene's input side: input manager, InputVisual with its sprites, a pad's glyph table, sounds.</summary>
    protected void MakeInputScene()
    {
        // The two menu sounds get paths so that tests can find them by path in
        // RuntimeManager.Played.
        sounds = Asset<AudioEvtList>();
        sounds.menu_validateMediumSoundEvent.Path = "ui/validate";
        sounds.menu_validateLightSoundEvent.Path = "ui/light";
        Make("EventSystem", null, typeof(EventSystem));
        Make("Coroutines", null, typeof(MagicLibCoroutineHandler));
        Make("Rewired Input Manager", null, typeof(InputManager));
        // InputVisual gets only a generic keyboard sprite, a missing sprite and a left-mouse
        // sprite. Any other mouse button therefore has no sprite of its own.
        visual = Build<InputVisual>("InputVisual", null, v =>
        {
            v.generickeyboardSprite = key;
            v.missingSprite = missing;
            v.mouseSpriteInfo = new InputVisual.MouseInfo { LeftMouse = leftMouse };
        });
        // A joystick map named "Pad" whose element 6 is "Button South", drawn with padA. Tests
        // plug a joystick by that name and press button 6 to make it the active device.
        var pad = ScriptableObject.CreateInstance<HardwareJoystickMap>();
        pad.ControllerName = "Pad";
        pad.elementIdentifiers.Add(new ElementIdentifier(6, "Button South"));
        Asset<UIParams>().currentInputVisualControllers = new InputVisual.ControllerEntry
        {
            controllerType = ControllerType.Joystick,
            ControllerMapFallback = new InputVisual.ControllerEntry.ControllerActionElementFallback[0],
            allMapping = new[]
            {
                new InputVisual.ControllerEntry.ControllerMapAndGlyphs
                {
                    mapping = pad,
                    spriteAsset = padSprites = ScriptableObject.CreateInstance<TMP_SpriteAsset>(),
                    glyphs = new[] { new InputVisual.GlyphEntry { elementId = 6, glyph = padA } }
                }
            }
        };
        // One frame lets the components just built initialise before the test starts pressing
        // keys.
        Host.Frame();
    }

    /// <summary>Presses the key for one frame, then releases it for one.</summary>
    protected static void Press(KeyCode keyCode)
    {
        Input.SetKey(keyCode, true);
        Host.Frame();
        Input.SetKey(keyCode, false);
        Host.Frame();
    }
}

public class InputTests : InputScene
{
    [Fact]
    public void ConfirmWindowAnswersMenuValidateAndMenuCancelOnlyAfterAFifteenthOfASecond()
    {
        MakeInputScene();
        // The UI module manager is built with an empty pre-instantiate list, so nothing is created
        // ahead of time.
        Build<UIModuleManager>("UI Modules", null, m => m.preInstantiateModuleList = new UIModuleManager.UIModuleInfo[0]);
        var prefab = Host.CreatePrefab("ConfirmWindow", typeof(RectTransform), typeof(ConfirmWindow));
        prefab.GetComponent<ConfirmWindow>().cancelButton = Host.CreatePrefab("Cancel");
        // The cancel button is parented under the prefab so it is cloned along with the window.
        prefab.GetComponent<ConfirmWindow>().cancelButton.transform.SetParent(prefab.transform, false);
        int confirmed = 0, cancelled = 0;

        ConfirmWindow.InstantiateConfirmWindow(prefab, null, ConfirmWindow.ConfirmWindowType.ConfirmAndCancel, () => confirmed++, () => cancelled++);
        Host.Frame();
        // Return is held from the first frame and kept down past 0.2 s, yet nothing is confirmed.
        // The confirm below comes only from the fresh press after the key is released.
        Input.SetKey(KeyCode.Return, true);
        Host.RunFor(0.2f);
        Assert.Equal(0, confirmed);
        Input.SetKey(KeyCode.Return, false);
        Host.Frame();
        Press(KeyCode.Return);
        Assert.Equal((1, 0), (confirmed, cancelled));
        // Confirming plays the validate sound, identified by the path set in MakeInputScene.
        Assert.Contains(RuntimeManager.Played, s => s.Path == "ui/validate");

        // Even an OnlyConfirm window calls the cancel callback on Escape. It then destroys itself,
        // which Unity's bool conversion reports as false.
        var window = ConfirmWindow.InstantiateConfirmWindow(prefab, null, ConfirmWindow.ConfirmWindowType.OnlyConfirm, () => confirmed++, () => cancelled++);
        Host.RunFor(0.2f);
        Press(KeyCode.Escape);
        Assert.Equal((1, 1), (confirmed, cancelled));
        Assert.False(window);
    }

    [Fact]
    public void AConfirmWindowTakenAgainFromThePoolShowsCancelForItsTypeAndWaitsBeforeReadingInput()
    {
        MakeInputScene();
        Build<UIModuleManager>("UI Modules", null, m => m.preInstantiateModuleList = new UIModuleManager.UIModuleInfo[0]);
        var prefab = Host.CreatePrefab("ConfirmWindow", typeof(RectTransform), typeof(ConfirmWindow));
        prefab.GetComponent<ConfirmWindow>().cancelButton = Make("Cancel", prefab.transform);
        // The prefab is registered under an address so the window can be loaded through MagicAsset
        // and then taken back from the pool.
        UnityEngine.AddressableAssets.Addressables.Register("confirm-window", prefab);
        var asset = new Magic.Packages.MagicLoading.Runtime.Loading.MagicAsset("confirm-window");
        int confirmed = 0, cancelled = 0;

        var window = ConfirmWindow.InstantiateConfirmWindow(asset, null, ConfirmWindow.ConfirmWindowType.OnlyConfirm, () => confirmed++);
        Host.RunFor(0.2f);
        Press(KeyCode.Return);
        Assert.Equal(1, confirmed);

        // The second request returns the same pooled instance. Because the request is for
        // ConfirmAndCancel, its cancel button is active again.
        var again = ConfirmWindow.InstantiateConfirmWindow(asset, null, ConfirmWindow.ConfirmWindowType.ConfirmAndCancel, null, () => cancelled++);
        Assert.Same(window, again);
        Assert.True(again.cancelButton.activeSelf);
        // An Escape right after reuse is ignored. Only after 0.2 s does the window read input and
        // cancel.
        Press(KeyCode.Escape);
        Assert.Equal(0, cancelled);
        Host.RunFor(0.2f);
        Press(KeyCode.Escape);
        Assert.Equal(1, cancelled);
    }

    [Fact]
    public void InputVisualGivesKeyNamesMouseSpritesTheLastActiveJoysticksGlyphAndFollowsTheDisplayMode()
    {
        MakeInputScene();
        var glyph = new InputVisual.GlyphInfo();
        // Pressing Return makes the keyboard the last active device, so the glyph lookups below
        // resolve to keyboard keys.
        Press(KeyCode.Return);

        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuValidate, false);
        Assert.Equal((key, "Return"), (glyph.img, glyph.txt));
        // For the axis, this call returns both keys joined as "A / D". The Negative glyph type on
        // the next call narrows the result to "A" alone.
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuHorizontal, true, InputVisual.GlyphEntry.GlyphType.Normal, false, ControllerType.Joystick, Pole.Positive, -1, true);
        Assert.Equal("A / D", glyph.txt);
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuHorizontal, true, InputVisual.GlyphEntry.GlyphType.Negative);
        Assert.Equal("A", glyph.txt);
        // Fire is on the left mouse button, which has its own sprite and so gets no text. Dash is
        // on mouse button 4, which has none, so it falls back to the keyboard sprite with the
        // button's name.
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.Fire, false);
        Assert.Equal((leftMouse, ""), (glyph.img, glyph.txt));
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.Dash, false);
        Assert.Equal((key, "Mouse Button 4"), (glyph.img, glyph.txt));
        Assert.Equal("Return", InputVisual.GetMappingName(P0, RewiredActionsBase.MenuValidate));
        Assert.Equal("", InputVisual.GetMappingName(P0, RewiredActionsBase.Fire));
        Host.Frame();

        // Custom is only a starting value, so the check below can tell that the callback actually
        // ran.
        ControllerType changedTo = ControllerType.Custom;
        visual.OnChangeControllerType = type => changedTo = type;
        // Pressing button 6 on "Pad" makes the joystick the last active device. The glyph switches
        // to padA with no text, and the controller-type callback receives Joystick.
        ReInput.controllers.PlugJoystick("Pad").SetButton(6, true);
        Host.Frame();
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuValidate, false);
        Assert.Equal((padA, ""), (glyph.img, glyph.txt));
        Assert.Equal("Button South", InputVisual.GetMappingName(P0, RewiredActionsBase.MenuValidate));
        Assert.Equal(ControllerType.Joystick, changedTo);

        // The first switch of display mode forces the keyboard glyph again. The second lands on a
        // mode in which MenuValidate resolves to the missing sprite with no text.
        visual.SwitchBetweenDisplayMode();
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuValidate, false);
        Assert.Equal((key, "Return"), (glyph.img, glyph.txt));
        visual.SwitchBetweenDisplayMode();
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuValidate, false);
        Assert.Equal((missing, ""), (glyph.img, glyph.txt));
    }

    [Fact]
    public void InputVisualMakesGlyphHoldersSizesSpritesAndFadesThem()
    {
        MakeInputScene();
        var glyphPrefab = Host.CreatePrefab("Glyph", typeof(SpriteRenderer), typeof(TextMesh));
        visual.UIButtonControl = glyphPrefab;
        var holder = Make("Door");

        // A second call returns the same glyph object as the first. The holder's glyph stays
        // inactive until a sprite is set on it.
        var glyphObject = InputVisual.InitInputGlyph(holder);
        Assert.Same(glyphObject, InputVisual.InitInputGlyph(holder));
        Assert.False(InputVisual.IsGlyphActive(holder));
        var wide = new Sprite("wide", 200, 100);
        // The 200x100 sprite is drawn 1 wide and 0.5 tall, which keeps its 2:1 ratio.
        InputVisual.ChangeSpriteAndSize(new InputVisual.GlyphInfo { img = wide, txt = "" }, holder);
        var renderer = glyphObject.GetComponent<SpriteRenderer>();
        Assert.Equal(new Vector2(1f, 0.5f), renderer.size);
        // A key sprite that carries text switches to sliced drawing and widens to 1.9 to make room
        // for "Tab".
        InputVisual.ChangeSpriteAndSize(new InputVisual.GlyphInfo { img = key, txt = "Tab" }, holder);
        Assert.Equal((SpriteDrawMode.Sliced, 1.9, "Tab"), (renderer.drawMode, Math.Round(renderer.size.x, 3), glyphObject.GetComponent<TextMesh>().text));
        Assert.True(InputVisual.IsGlyphActive(holder));

        // Alpha is about half after 0.5 s. By 1.1 s the fade has ended and the glyph is inactive.
        InputVisual.ChangeImageSpriteAndTextAlpha(null, renderer, glyphObject.GetComponent<TextMesh>(), 3f, 0f, true);
        Host.RunFor(0.5f, 0.1f);
        Assert.InRange(renderer.color.a, 0.4f, 0.6f);
        Host.RunFor(0.6f, 0.1f);
        Assert.False(InputVisual.IsGlyphActive(holder));
        // Setting a null sprite keeps the glyph inactive.
        InputVisual.ChangeSpriteAndSize(new InputVisual.GlyphInfo { img = null, txt = "" }, holder);
        Assert.False(InputVisual.IsGlyphActive(holder));

        var image = Make("Prompt", null, typeof(Image)).GetComponent<Image>();
        image.rectTransform.sizeDelta = new Vector2(10, 50);
        var label = Make("Label", image.transform, typeof(Text)).GetComponent<Text>();
        // The Image keeps its height of 50 and takes its width from the sprite's 2:1 ratio, giving
        // 100. A null sprite disables the Image.
        InputVisual.ChangeImageSpriteAndSize(new InputVisual.GlyphInfo { img = wide, txt = "" }, image, label);
        Assert.Equal(new Vector2(100, 50), image.rectTransform.sizeDelta);
        InputVisual.ChangeImageSpriteAndSize(new InputVisual.GlyphInfo { img = null, txt = "" }, image, label);
        Assert.False(image.enabled);
    }

    /// <summary>An input scene with a prompt showing the action's glyph on an Image with a Text below it.</summary>
    ChangeImgDependingOnDevice Prompt(int action, out Image image, out Text text, bool hideMissingSprite = false)
    {
        MakeInputScene();
        var glyph = image = Make("Glyph", null, typeof(Image)).GetComponent<Image>();
        var label = text = Make("Label", image.transform, typeof(Text)).GetComponent<Text>();
        return Build<ChangeImgDependingOnDevice>("Prompt", null, c =>
        {
            c.actionNeeded = action;
            c.hideMissingSprite = hideMissingSprite;
            c.image = glyph;
            c.text = label;
        });
    }

    [Fact]
    public void ChangeImgDependingOnDeviceSwitchesSpriteWithTheLastActiveDeviceAndItsDisplayFilter()
    {
        var prompt = Prompt(RewiredActionsBase.MenuValidate, out var image, out var text);
        var pad = ReInput.controllers.PlugJoystick("Pad");

        // Return shows the key sprite with "Return". Button 6 on the pad then switches the prompt
        // to padA, clears the text and keeps the Image enabled.
        Press(KeyCode.Return);
        Assert.Equal((key, "Return"), (image.overrideSprite, text.text));
        pad.SetButton(6, true);
        Host.Frame();
        Assert.Equal((padA, ""), (image.overrideSprite, text.text));
        Assert.True(image.enabled);

        // Filtered to Keyboard while the pad is the last active device, the Image hides. It shows
        // again once a key is pressed.
        prompt.controllerDisplayType = ChangeImgDependingOnDevice.DisplayType.Keyboard;
        Host.Frame();
        Assert.False(image.enabled);
        Press(KeyCode.Return);
        Assert.True(image.enabled);
        Assert.Equal("Return", text.text);
    }

    [Fact]
    public void ChangeImgDependingOnDeviceKeepsAMissingGlyphHiddenAndRedrawsWhenItsActionChanges()
    {
        var prompt = Prompt(RewiredActionsBase.MenuCancel, out var image, out var text, true);
        var pad = ReInput.controllers.PlugJoystick("Pad");

        Press(KeyCode.Escape);
        Assert.Equal((key, "Escape"), (image.overrideSprite, text.text));
        // The pad's button 7 has no glyph in the table. With hideMissingSprite set, the Image is
        // hidden after two frames.
        pad.SetButton(7, true);
        Host.Frames(2);
        Assert.False(image.enabled);

        // Setting ActionNeeded redraws the prompt at once from the current device, with no new
        // input, and MenuValidate on the pad has padA.
        prompt.ActionNeeded = RewiredActionsBase.MenuValidate;
        Host.Frame();
        Assert.True(image.enabled);
        Assert.Same(padA, image.overrideSprite);

        // Filtered to Joystick, a keyboard press hides the Image and a pad press brings padA back.
        prompt.controllerDisplayType = ChangeImgDependingOnDevice.DisplayType.Joystick;
        Press(KeyCode.Return);
        Assert.False(image.enabled);
        pad.SetButton(6, true);
        Host.Frame();
        Assert.True(image.enabled);
        Assert.Same(padA, image.overrideSprite);
    }

    [Fact]
    public void ChangeImgDependingOnDeviceForAnyPlayerMovesAnImageToAnotherPlayersGlyph()
    {
        var prompt = Prompt(RewiredActionsBase.MenuValidate, out var image, out _);
        var pad = ReInput.controllers.PlugJoystick("Pad");
        // The pad belongs to player 1, so its press leaves this prompt on the key sprite drawn
        // from the keyboard press.
        ReInput.players.GetPlayer(1).controllers.AddController(pad, true);
        Press(KeyCode.Return);
        pad.SetButton(6, true);
        Host.Frame();
        Assert.Same(key, image.overrideSprite);

        // Refresh with both flags set takes player 1's pad into account and shows padA.
        prompt.Refresh(true, true);
        Assert.Same(padA, image.overrideSprite);
    }

    [Fact]
    public void DisableDependingOnControllerFollowsARealJoystickBeingPluggedAndUnplugged()
    {
        MakeInputScene();
        var hint = Make("PadHint");
        Build<DisableDependingOnController>("Hints", null, d => d.targets = new[] { hint });
        Host.Frame();
        Assert.False(hint.activeSelf);

        // A virtual "Steam Pad" leaves the hint hidden. A plugged "Pad" shows it within two
        // frames, and unplugging that pad hides it again.
        ReInput.controllers.PlugJoystick("Steam Pad", "Virtual");
        Host.Frames(2);
        Assert.False(hint.activeSelf);
        var pad = ReInput.controllers.PlugJoystick("Pad");
        Host.Frames(2);
        Assert.True(hint.activeSelf);
        ReInput.controllers.Unplug(pad);
        Host.Frames(2);
        Assert.False(hint.activeSelf);
    }

    [Fact]
    public void TheStickStepsTheChooserPastEightyFivePercentThenWaitsForTheCooldown()
    {
        MakeInputScene();
        var select = Make("Quality", null, typeof(Button));
        var chooser = Build<StringValueChooser>("Chooser", null, c => c.allPossibleValues = new[] { "Low", "Mid", "High", "Ultra" });
        Build<ModifyValueChooserWithStick>("Stick", null, s =>
        {
            s.toModifyHandler = chooser.gameObject;
            s.selectableToCheck = select.GetComponent<Button>();
            s.horizontalMoveAction = RewiredActionsBase.MenuHorizontal;
        });
        // Full deflection while the chooser's selectable is not selected leaves the index
        // unchanged.
        var pad = ReInput.controllers.PlugJoystick("Pad");
        pad.SetAxis(0, 1f);
        Host.Frame(0.05f);
        Assert.Equal(0, chooser.currentIndex);

        EventSystem.current.SetSelectedGameObject(select);
        // At 0.8 the stick is under the 85% threshold, so three frames change nothing. At 0.9 the
        // chooser steps once within a single frame.
        pad.SetAxis(0, 0.8f);
        Host.Frames(3, 0.05f);
        Assert.Equal(0, chooser.currentIndex);
        pad.SetAxis(0, 0.9f);
        Host.Frame(0.05f);
        Assert.Equal(1, chooser.currentIndex);
        // Two more frames (0.1 s) give no second step. Three frames after that (0.25 s since the
        // step) give one, so the cooldown lies between the two.
        Host.Frames(2, 0.05f);
        Assert.Equal(1, chooser.currentIndex);
        Host.Frames(3, 0.05f);
        Assert.Equal(2, chooser.currentIndex);
        // Pushing the other way for 0.25 s steps back exactly once, from 2 to 1.
        pad.SetAxis(0, -0.9f);
        Host.Frames(5, 0.05f);
        Assert.Equal(1, chooser.currentIndex);
    }

    [Fact]
    public void ASliderMovesWithTheAxisOnlyWhileSelectedAndWithinItsBounds()
    {
        MakeInputScene();
        var music = Build<ModifySliderWithStick>("Music", null, m => m.moveAction = RewiredActionsBase.MenuHorizontal, typeof(Slider)).GetComponent<Slider>();
        music.value = 0.5f;

        // While the slider is not selected, D does nothing. Once it is selected, each frame adds
        // 0.1: 0.5 becomes 0.6.
        Input.SetKey(KeyCode.D, true);
        Host.Frame();
        Assert.Equal(0.5f, music.value);
        EventSystem.current.SetSelectedGameObject(music.gameObject);
        Host.Frame();
        Assert.Equal(0.6f, music.value, 3);
        // Eight more frames would reach 1.4, but the value stays at the slider's maximum of 1.
        // Three frames of A then bring it down to 0.7.
        Host.Frames(8);
        Assert.Equal(1f, music.value);
        Input.SetKey(KeyCode.D, false);
        Input.SetKey(KeyCode.A, true);
        Host.Frames(3);
        Assert.Equal(0.7f, music.value, 3);
    }

    [Fact]
    public void KeyboardLayoutManagerLogsTheMissingSystemCallAndChangeLayoutSwitchesTheKeys()
    {
        MakeInputScene();
        var layouts = Build<KeyboardLayoutManager>("Layouts", null, k =>
        {
            k.rewiredDefaultLayoutRulesName = "Default";
            k.layoutBindings = new KeyboardLayoutManager.LayoutInfo[0];
        });
        // The layout manager logs a DllNotFoundException when built here, and the test expects
        // that message.
        Assert.Contains(Debug.Messages, m => m.StartsWith("Exception: System.DllNotFoundException"));

        // Z does not drive MenuVertical under the default layout. After switching to "Azerty" it
        // gives +1, and the positive glyph reads "Z".
        Input.SetKey(KeyCode.Z, true);
        Host.Frame();
        Assert.Equal(0f, P0.GetAxis(RewiredActionsBase.MenuVertical));
        layouts.ChangeLayout("Azerty");
        Host.Frame();
        Assert.Equal(1f, P0.GetAxis(RewiredActionsBase.MenuVertical));
        InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
        InputVisual.GetGlyph(glyph, P0, RewiredActionsBase.MenuVertical, true, InputVisual.GlyphEntry.GlyphType.Positive);
        Assert.Equal("Z", glyph.txt);

        // Switching back to "Default" takes Z off MenuVertical again.
        layouts.ChangeLayout("Default");
        Host.Frame();
        Assert.Equal(0f, P0.GetAxis(RewiredActionsBase.MenuVertical));
    }
}

public class KeyBindingsTests : InputScene
{
    /// <summary>
    /// These three fields are set by MakeScreen: the screen, its first row (MenuValidate) and that
    /// row's key label.
    /// </summary>
    KeyBindingsUI ui;
    KeyBindingElement validate;
    Text validateLabel;

    static GameObject Part(string name, GameObject parent, params Type[] components)
    {
        // The children are made as prefab objects and parented under the row prefab, so they are
        // cloned with every row.
        var go = Host.CreatePrefab(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static KeyBindingButtonElement Tab(string name, Transform parent)
    {
        return Build<KeyBindingButtonElement>(name, parent, b =>
        {
            b.button = b.gameObject.AddComponent<Button>();
            // An empty array means a selected tab has nothing extra to enable.
            b.toEnableWhenSelected = new GameObject[0];
        });
    }

    /// <summary>The key bindings screen: a row per action of its data (MenuValidate, MenuHorizontal right, Jump), tabs, pad list, dialog.</summary>
    void MakeScreen()
    {
        MakeInputScene();
        var infos = ScriptableObject.CreateInstance<KeyBindingsInfosData>();
        var group = new KeyBindingsInfosData.KeyBindingElementsGroup { isUserModifiable = true };
        group.keyBindingsElementsInfo.Add(new ActionKeyBindingElementInfo { actionId = RewiredActionsBase.MenuValidate, actionTextTerm = "Validate", actionCategory = 1 });
        // The MenuHorizontal row is an axis row, labelled as its "Right" key. Validate and Right
        // are in category 1; Jump is in category 0.
        group.keyBindingsElementsInfo.Add(new ActionKeyBindingElementInfo { actionId = RewiredActionsBase.MenuHorizontal, actionTextTerm = "Right", actionCategory = 1, isAxis = true });
        group.keyBindingsElementsInfo.Add(new ActionKeyBindingElementInfo { actionId = RewiredActionsBase.Jump, actionTextTerm = "Jump", actionCategory = 0 });
        infos.keyBindingsGroup.Add(group);

        var row = Host.CreatePrefab("Row", typeof(RectTransform), typeof(KeyBindingElement));
        var element = row.GetComponent<KeyBindingElement>();
        var glyph = Part("Glyph", row, typeof(Image), typeof(ChangeImgDependingOnDevice));
        element.changeImgCmp = glyph.GetComponent<ChangeImgDependingOnDevice>();
        element.changeImgCmp.image = glyph.GetComponent<Image>();
        element.changeImgCmp.text = Part("Key", glyph, typeof(Text)).GetComponent<Text>();
        element.actionText = Part("Name", row, typeof(Text), typeof(Localize)).GetComponent<Localize>();

        ui = Build<KeyBindingsUI>("KeyBindings", null, k =>
        {
            k.keyBindingHolder = Make("Rows", k.transform);
            k.keybindingsElementPrefab = row;
            k.keyBindingsInfos = infos;
            k.playersButton = Enumerable.Range(0, 4).Select(i => Tab("P" + (i + 1), k.transform)).ToArray();
            k.joypadButton = Tab("Joypad", k.transform);
            k.keyboardButton = Tab("Keyboard", k.transform);
            k.noControllerButton = Tab("None", k.transform);
            k.joypadNameGameObject = Make("JoypadName", k.transform);
            k.joypadTMPCombo = Make("Joypads", k.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
            k.joypadTMPCombo.onValueChanged.AddListener(k.JoystickValueChanged);
            k.noControllerAssignedPanel = Make("NoController", k.transform);
            k.chooseKeyDialog = Make("ChooseKey", k.transform);
            k.chooseKeyDialogText = Make("ChooseKeyText", k.chooseKeyDialog.transform, typeof(Text), typeof(Localize)).GetComponent<Localize>();
            k.chooseKeyTerm = "Bindings/PressAKey";
            k.noControllerTerm = "Bindings/None";
        }, typeof(CanvasGroup));
        // The choose-key dialog starts hidden. Two frames let the screen build its rows, and the
        // first row found is MenuValidate's.
        ui.chooseKeyDialog.SetActive(false);
        Host.Frames(2);
        validate = ui.keyBindingHolder.GetComponentsInChildren<KeyBindingElement>()[0];
        validateLabel = validate.changeImgCmp.text;
    }

    KeyCode KeyOf(Player player, int actionId, Pole pole = Pole.Positive)
    {
        // Finds the keyboard element map for the action with the given axis contribution. If none
        // exists, the result is KeyCode.None.
        var map = player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, actionId).FirstOrDefault(e => e.axisContribution == pole);
        return map == null ? KeyCode.None : map.keyboardKeyCode;
    }

    /// <summary>Opens the choose-key dialog of the row (MenuValidate's by default) and presses the key.</summary>
    void Rebind(KeyCode keyCode, KeyBindingElement row = null)
    {
        (row ?? validate).ChangeInput();
        // One frame after opening the dialog, the key is pressed. The 0.2 s wait then lets the
        // screen read it and close the dialog.
        Host.Frame();
        Press(keyCode);
        Host.RunFor(0.2f);
    }

    [Fact]
    public void AKeyPressRebindsTheActionForEveryKeyboardPlayerTheGlyphShowsItAndResetRestores()
    {
        MakeScreen();
        Assert.Equal("Return", validateLabel.text);
        int played = RuntimeManager.Played.Count;

        validate.ChangeInput();
        Assert.True(ui.chooseKeyDialog.activeSelf);
        Assert.Equal("Bindings/PressAKey", ui.chooseKeyDialogText.Term);
        Host.Frame();
        Press(KeyCode.K);
        Host.RunFor(0.2f);
        Assert.False(ui.chooseKeyDialog.activeSelf);
        Assert.Equal("K", validateLabel.text);
        // The new key is written for player 0 and for the system player alike.
        Assert.Equal((KeyCode.K, KeyCode.K), (KeyOf(P0, RewiredActionsBase.MenuValidate), KeyOf(ReInput.players.SystemPlayer, RewiredActionsBase.MenuValidate)));
        Input.SetKey(KeyCode.K, true);
        Host.Frame();
        Assert.True(P0.GetButton("MenuValidate"));
        // Two "ui/light" sounds play between the snapshot of played sounds and this point.
        Assert.Equal(2, RuntimeManager.Played.Skip(played).Count(s => s.Path == "ui/light"));

        // Reset puts the default Return back, on the label and in the system player's map.
        ui.ResetButtonDown();
        Host.Frame();
        Assert.Equal("Return", validateLabel.text);
        Assert.Equal(KeyCode.Return, KeyOf(ReInput.players.SystemPlayer, RewiredActionsBase.MenuValidate));
    }

    [Fact]
    public void AConflictingKeyIsTakenFromTheOtherActionAndTheTimeoutHidesTheDialog()
    {
        MakeScreen();
        // D was MenuHorizontal's right key, so binding it to MenuValidate leaves MenuHorizontal
        // with no positive keyboard key.
        Rebind(KeyCode.D);
        Assert.Equal("D", validateLabel.text);
        Assert.Equal(KeyCode.None, KeyOf(P0, RewiredActionsBase.MenuHorizontal));

        validate.ChangeInput();
        // The dialog is still open at 2.9 s and gone by 3.4 s. J pressed after that does not
        // change MenuValidate's D.
        Host.RunFor(2.9f, 0.1f);
        Assert.True(ui.chooseKeyDialog.activeSelf);
        Host.RunFor(0.5f, 0.1f);
        Assert.False(ui.chooseKeyDialog.activeSelf);
        Press(KeyCode.J);
        Assert.Equal(KeyCode.D, KeyOf(P0, RewiredActionsBase.MenuValidate));
    }

    [Fact]
    public void TheJoystickTabShowsThePadOrTheNoControllerPanelAndAPressedFreePadGoesToAFreePlayer()
    {
        MakeScreen();
        // Type 1 with no pad plugged hides the rows and shows the no-controller panel.
        ui.ChangeControlType(1);
        Assert.Equal((false, true), (ui.keyBindingHolder.activeSelf, ui.noControllerAssignedPanel.activeSelf));

        var pad = ReInput.controllers.PlugJoystick("Pad");
        // With a pad plugged, the rows and the pad's name show, the list reads "Pad (P1)", and the
        // glyph becomes padA.
        ui.ChangeControlType(1, true);
        Host.Frame();
        Assert.Equal((true, false, true), (ui.keyBindingHolder.activeSelf, ui.noControllerAssignedPanel.activeSelf, ui.joypadNameGameObject.activeSelf));
        Assert.Equal("Pad (P1)", ui.joypadTMPCombo.options[0].text);
        Assert.Same(padA, validate.changeImgCmp.image.overrideSprite);
        ui.ChangeControlType((int)ControllerType.Keyboard);
        Assert.Equal("Return", validateLabel.text);

        // Player 1 has no pad of its own, so its tab shows the no-controller panel.
        ui.ChangeCurrentPlayer(1);
        Assert.Equal((false, true), (ui.keyBindingHolder.activeSelf, ui.noControllerAssignedPanel.activeSelf));

        ui.ChangeCurrentPlayer(0);
        // Once the pad is removed from player 0, pressing its button assigns it to the player with
        // id 1.
        P0.controllers.RemoveController(pad);
        pad.SetButton(6, true);
        Host.Frame();
        Assert.True(ReInput.controllers.IsControllerAssignedToPlayer(ControllerType.Joystick, pad.id, 1));
    }

    [Fact]
    public void EscapeCancelsOnARowOfEitherCategoryAndAMouseButtonReplacesTheKeyOfTheRow()
    {
        MakeScreen();
        var jump = ui.keyBindingHolder.GetComponentsInChildren<KeyBindingElement>()[2];
        // Escape closes the dialog on a category-1 row and on a category-0 row alike, and leaves
        // Return, Space and Escape where they were.
        foreach (var row in new[] { validate, jump })
        {
            Rebind(KeyCode.Escape, row);
            Assert.False(ui.chooseKeyDialog.activeSelf);
        }
        Assert.Equal((KeyCode.Return, KeyCode.Space, KeyCode.Escape), (KeyOf(P0, RewiredActionsBase.MenuValidate), KeyOf(P0, RewiredActionsBase.Jump), KeyOf(P0, RewiredActionsBase.MenuCancel)));

        // Mouse button 4 replaces Jump's keyboard key with mouse element 7.
        Rebind(KeyCode.Mouse4, jump);
        Assert.Equal(KeyCode.None, KeyOf(P0, RewiredActionsBase.Jump));
        Assert.Equal(7, P0.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, RewiredActionsBase.Jump).elementIdentifierId);
    }

    [Fact]
    public void ASecondPlayersTabListsItsOwnPadAndPickingAnotherPadMovesItThere()
    {
        MakeScreen();
        var pads = new[] { "Pad A", "Pad B", "Pad C" }.Select(name => ReInput.controllers.PlugJoystick(name)).ToArray();
        var second = ReInput.players.GetPlayer(1);
        ui.ChangeCurrentPlayer(1);
        // On player 1's tab the pad list starts at index 1. Choosing index 2 moves "Pad C" to
        // player 1 as its only joystick and labels it "(P2)".
        Assert.Equal(1, ui.joypadTMPCombo.value);

        ui.joypadTMPCombo.value = 2;
        Assert.Equal((2, "Pad C (P2)"), (ui.joypadTMPCombo.value, ui.joypadTMPCombo.options[2].text));
        Assert.Equal(new[] { pads[2] }, second.controllers.Joysticks);
    }

    [Fact]
    public void SwitchingTabsKeepsThePadButtonReboundForASecondPlayer()
    {
        MakeScreen();
        ReInput.controllers.PlugJoystick("Pad A");
        var pad = ReInput.controllers.PlugJoystick("Pad B");
        var second = ReInput.players.GetPlayer(1);
        ui.ChangeCurrentPlayer(1);
        // Button 9 on "Pad B" is pressed and released once before rebinding.
        pad.SetButton(9, true);
        Host.Frame();
        pad.SetButton(9, false);

        validate.ChangeInput();
        Host.Frame();
        // Button 8 pressed in the dialog becomes MenuValidate's joystick element for player 1.
        pad.SetButton(8, true);
        Host.RunFor(0.2f);
        pad.SetButton(8, false);
        Assert.Equal(8, second.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, RewiredActionsBase.MenuValidate).elementIdentifierId);

        // Switching to player 0's tab and back must leave element 8 in player 1's map.
        ui.ChangeCurrentPlayer(0);
        ui.ChangeCurrentPlayer(1);
        Assert.Equal(8, second.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, RewiredActionsBase.MenuValidate).elementIdentifierId);
    }
}
