// The text components (confirm window, messages, value chooser, input and keyword texts, and the rules they rest on):
// terms translated through the localization replacement into the real components' texts, with input glyphs and
// keywords.
using System;
using DralaLia;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The constructor loads the term table; tests that need input glyphs also call MakeInputScene.
/// </summary>
public class TextTests : InputScene
{
    /// <summary>
    /// A CSV table: key, English, French; an empty cell leaves that language untranslated. The tags
    /// {[DAYS]}, &lt;input=&gt;, &lt;magicinput=&gt; and &lt;kw=&gt; are filled in by the
    /// components under test.
    /// </summary>
    const string Source =
        "Key,English,French\n" +
        "Confirm/Title,Quit the game?,Quitter le jeu ?\n" +
        "Confirm/Unlock,Unlocks in {[DAYS]} days at dawn,Ouvert dans {[DAYS]} jours à l'aube\n" +
        "Common/Yes,Yes,Oui\n" +
        "Common/No,No,Non\n" +
        "Common/Back,Back,Retour\n" +
        "UIMessages/Saved,Game saved,Partie sauvegardée\n" +
        "Options/Low,Low,Bas\n" +
        "Options/High,High,Haut\n" +
        "Tips/UseFire,Press <input=MenuValidate> to use <kw=Fire>,Appuyez sur <input=MenuValidate> pour <kw=Fire>\n" +
        "Tips/Keywords,<kw=FIRE> or <kw=Ice>,<kw=FIRE> ou <kw=Ice>\n" +
        "Tips/JumpByCategory,Jump <input=Jump category=0> or <input=Jump category=1>,\n" +
        "Tips/Validate,Press <magicinput=MenuValidate> to go,Appuyez sur <magicinput=MenuValidate>\n" +
        "Tips/JumpTwice,Tap <magicinput=Jump>; tap <magicinput=Jump> again,\n" +
        "Keywords/Fire,Fire,Feu\n" +
        "Keywords/FireDesc,Burns foes,Brûle\n" +
        "Only/English,Hello,\n";

    /// <summary>
    /// The expected markup for the Fire keyword made by MakeKeywords: red colour (#FF0000), bold,
    /// the "fire" icon, and nobr around it all.
    /// </summary>
    const string FireGlyph = "<nobr><color=#FF0000><b>Fire</b></color> <sprite name=\"fire\" ></nobr>";

    public TextTests()
    {
        // xUnit builds a new instance for every test, so each test starts with this same table
        // loaded.
        LocalizationManager.LoadCsv(Source);
    }

    /// <summary>A part of a prefab: an asset object parented under the prefab object.</summary>
    static GameObject Part(string name, GameObject parent, params Type[] components)
    {
        // RectTransform is put first, then the object is parented under the prefab so it becomes
        // part of that prefab's tree.
        var go = Host.CreatePrefab(name, Prepend(typeof(RectTransform), components));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Type[] Prepend(Type first, Type[] rest)
    {
        // For example, Prepend(RectTransform, [A, B]) gives [RectTransform, A, B].
        var all = new Type[rest.Length + 1];
        all[0] = first;
        rest.CopyTo(all, 1);
        return all;
    }

    static TextMeshProUGUI Label(string name, GameObject parent, string term = null)
    {
        // The LocalizationParamsManager is there so a parameter such as DAYS can be filled in; a
        // null term leaves the label untranslated until SetText gives it one.
        var label = Part(name, parent, typeof(TextMeshProUGUI), typeof(Localize), typeof(LocalizationParamsManager));
        label.GetComponent<Localize>().Term = term;
        return label.GetComponent<TextMeshProUGUI>();
    }

    [Fact]
    public void ConfirmWindowSetTextTranslatesTermsSetsBackdropAlphaAndFillsADescriptionParameter()
    {
        var prefab = Host.CreatePrefab("ConfirmWindow", typeof(RectTransform), typeof(ConfirmWindow));
        var template = prefab.GetComponent<ConfirmWindow>();
        template.background = Part("Backdrop", prefab, typeof(Image)).GetComponent<Image>();
        // The backdrop starts at alpha 1; SetText's 51 later gives alpha 51 / 255 = 0.2, with RGB
        // kept.
        template.background.color = new Color(0.1f, 0.2f, 0.3f, 1f);
        template.titleText = Label("Title", prefab);
        template.descriptionText = Label("Description", prefab);
        template.confirmButton = Part("Confirm", prefab);
        template.confirmButtonText = Label("Label", template.confirmButton, "Common/Yes");
        template.cancelButton = Part("Cancel", prefab);
        template.cancelButtonText = Label("Label", template.cancelButton, "Common/No");
        var canvas = Make("Canvas", null, typeof(Canvas));

        var window = ConfirmWindow.InstantiateConfirmWindow(prefab, canvas.transform);
        Host.Frame();
        // The null confirm term keeps the label's own "Common/Yes"; "Common/Back" replaces the
        // cancel label's "Common/No".
        window.SetText("Confirm/Title", "Confirm/Unlock", null, "Common/Back", 51);
        // Filling DAYS with "3" completes the {[DAYS]} placeholder in the description.
        window.SetDescriptionLockParameterValue("DAYS", "3");

        Assert.Equal("Quit the game?", window.titleText.text);
        Assert.Equal("Unlocks in 3 days at dawn", window.descriptionText.text);
        Assert.Equal("Yes", window.confirmButtonText.text);
        Assert.Equal("Back", window.cancelButtonText.text);
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.2f), window.background.color);

        // An empty description term empties the text and disables its Localize, so the language
        // change below leaves it empty.
        window.SetText("Confirm/Title", "");
        Assert.Equal("", window.descriptionText.text);
        Assert.False(window.descriptionText.GetComponent<Localize>().enabled);

        LocalizationManager.CurrentLanguage = "French";
        Assert.Equal("Quitter le jeu ?", window.titleText.text);
        Assert.Equal("Retour", window.cancelButtonText.text);
        Assert.Equal("", window.descriptionText.text);

        // Setting the term again re-enables it, and the earlier DAYS value of 3 is kept in the
        // French text.
        window.SetText("Confirm/Title", "Confirm/Unlock");
        Assert.Equal("Ouvert dans 3 jours à l'aube", window.descriptionText.text);
    }

    [Fact]
    public void UIMessagesManagerShowsTheMessageTranslatedUnderItsCategory()
    {
        Text text = null;
        Build<UIMessagesManager>("UIMessages", null, m =>
        {
            m.uiMessageHandler = Make("Handler", m.transform, typeof(CanvasGroup));
            text = Make("Text", m.uiMessageHandler.transform, typeof(Text)).GetComponent<Text>();
            m.text = text;
        });

        // The key "Saved" is looked up under the UIMessages category, as "UIMessages/Saved".
        UIMessagesManager.StartShowingMessage("Saved", 1f);
        Assert.Equal("Game saved", text.text);

        LocalizationManager.CurrentLanguage = "French";
        UIMessagesManager.StartShowingMessage("Saved", 1f);
        Assert.Equal("Partie sauvegardée", text.text);
        // With false, the key itself is shown without translation.
        UIMessagesManager.StartShowingMessage("Saved", 1f, false);
        Assert.Equal("Saved", text.text);
    }

    [Fact]
    public void StringValueChooserShowsItsValuesAsTermsThroughItsLocalize()
    {
        Asset<AudioEvtList>();
        var label = Make("Label", null, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<TextMeshProUGUI>();
        var chooser = Build<StringValueChooser>("Quality", null, c =>
        {
            // With useTerm on, each value is a term, translated through the label's Localize.
            c.useTerm = true;
            c.allPossibleValues = new[] { "Options/Low", "Options/High" };
            c.textHandlerTMP = label;
        });
        Host.Frame();
        Assert.Equal("Low", label.text);

        // Moves from the first value, "Options/Low", to "Options/High".
        chooser.SetNextValue();
        Assert.Equal("High", label.text);

        LocalizationManager.CurrentLanguage = "French";
        Assert.Equal("Haut", label.text);
    }

    KeywordsList.KeywordInfo MakeKeywords()
    {
        var fire = new KeywordsList.KeywordInfo
        {
            keywordName = "Fire",
            keywordTitleTerm = "Keywords/Fire",
            keywordDescTerm = "Keywords/FireDesc",
            hasTooltip = true,
            useSpecialTextColor = true,
            textColor = Color.red,
            useBold = true,
            useIcon = true,
            iconName = "fire"
        };
        // Registered through Asset, so KeywordsList.Instance finds this list (see
        // ATextWithMoreTooltipKeywordsThanPanelsIsStillShown).
        Asset<KeywordsList>().keywordsList = new System.Collections.Generic.List<KeywordsList.KeywordInfo> { fire };
        return fire;
    }

    /// <summary>
    /// Builds a tooltip manager with exactly one panel (a title and one description) and a text
    /// showing term, linked to it; the panel is returned through the out parameter.
    /// </summary>
    ChangeInputAndKeywordInText MakeKeywordText(string term, out KeywordsPanelUI panel)
    {
        var tooltips = Build<KeywordsManagerUI>("Tooltips", null, k =>
        {
            var panelObject = Make("Panel", k.transform, typeof(KeywordsPanelUI));
            var p = panelObject.GetComponent<KeywordsPanelUI>();
            p.titleText = Make("Title", panelObject.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>();
            p.descriptionText = new[] { Make("Desc", panelObject.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>() };
            k.allPanels = new[] { p };
        });
        panel = tooltips.allPanels[0];
        return Build<ChangeInputAndKeywordInText>("Tip", null, c =>
        {
            c.textTerm = term;
            c.checkKeyword = true;
            c.keywordsUI = tooltips;
            c.text = c.gameObject.AddComponent<TextMeshProUGUI>();
        });
    }

    [Fact]
    public void ChangeInputAndKeywordInTextShowsTheKeyGlyphAndTheStyledKeywordWithItsTooltip()
    {
        MakeInputScene();
        MakeKeywords();
        var tip = MakeKeywordText("Tips/UseFire", out var panel);
        Host.Frame();

        // The input tag becomes the bold key name and the keyword becomes FireGlyph; the Fire
        // tooltip fills the panel's title and description.
        Assert.Equal("Press <b>[Return]</b> to use " + FireGlyph, tip.text.text);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("Fire", panel.titleText.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Burns foes", panel.descriptionText[0].GetComponent<TextMeshProUGUI>().text);

        LocalizationManager.CurrentLanguage = "French";
        Host.Frame();
        // After the language change and a frame, both the text and the tooltip show the French
        // terms.
        Assert.Equal("Appuyez sur <b>[Return]</b> pour <nobr><color=#FF0000><b>Feu</b></color> <sprite name=\"fire\" ></nobr>", tip.text.text);
        Assert.Equal("Brûle", panel.descriptionText[0].GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void ChangeInputAndKeywordInTextFindsKeywordsWhateverTheirCaseAndMarksUnknownOnes()
    {
        MakeInputScene();
        MakeKeywords();
        var tip = MakeKeywordText("Tips/Keywords", out _);
        Host.Frame();

        // "FIRE" matches the keyword "Fire" whatever its case, and "Ice", which is not in the
        // list, is marked invalid.
        Assert.Equal(FireGlyph + " or <INVALID KEYWORD : Ice>", tip.text.text);
    }

    [Fact]
    public void ATextWithMoreTooltipKeywordsThanPanelsIsStillShown()
    {
        MakeInputScene();
        MakeKeywords();
        // Ice uses Fire's title term with no styling and no no-break space, so it shows as plain
        // "Fire"; with one panel for two tooltip keywords, the text is still filled.
        KeywordsList.Instance.keywordsList.Add(new KeywordsList.KeywordInfo { keywordName = "Ice", keywordTitleTerm = "Keywords/Fire", hasTooltip = true, useNoBreakSpace = false });
        var tip = MakeKeywordText("Tips/Keywords", out var panel);
        Host.Frame();

        Assert.Equal(FireGlyph + " or Fire", tip.text.text);
        Assert.Equal("Fire", panel.titleText.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void AnInputTagWithACategoryShowsOnlyTheKeyOfThatCategory()
    {
        MakeInputScene();
        MakeKeywords();
        var tip = MakeKeywordText("Tips/JumpByCategory", out _);
        Host.Frame();

        // With a keyboard, category 0 gives the key "[Space]", and category 1 gives the action
        // name "Jump" in bold.
        Assert.Equal("Jump <b>[Space]</b> or <b>Jump</b>", tip.text.text);
    }

    [Fact]
    public void ChangeInputAndKeywordInTextShowsThePadSpriteOnceAJoystickIsPlugged()
    {
        MakeInputScene();
        MakeKeywords();
        var tip = MakeKeywordText("Tips/UseFire", out _);
        var typed = Build<ChangeInputAndKeywordInText>("Typed", null, c =>
        {
            // SimpleText works on the text already in the component instead of a term.
            c.type = ChangeImgInTextDependingOnDevice.SettingsType.SimpleText;
            c.text = c.gameObject.AddComponent<TextMeshProUGUI>();
            c.text.text = "Press <input=MenuValidate>";
        });
        Host.Frame();
        Assert.Equal("Press <b>[Return]</b>", typed.text.text);

        // Plugging a pad and pressing one of its buttons switches both texts to the pad sprite
        // within two frames.
        ReInput.controllers.PlugJoystick("Pad").SetButton(6, true);
        Host.Frames(2);
        Assert.StartsWith("Press <sprite name=\"pad_a\"> to use ", tip.text.text);
        Assert.Equal("Press <sprite name=\"pad_a\">", typed.text.text);
    }

    [Fact]
    public void LocalizeWithInputSpriteShowsTheKeyForAKeyboardPlayerAndASpriteForAJoystick()
    {
        MakeInputScene();
        var keyboardText = Build<LocalizeWithInputSprite>("KeyboardHint", null, l => l.term = "Tips/Validate", typeof(TextMeshProUGUI));
        Host.Frame();
        // For a keyboard player the key name is written with no sprite asset.
        Assert.Equal("Press [Return] to go", keyboardText.GetComponent<TextMeshProUGUI>().text);
        Assert.Null(keyboardText.GetComponent<TextMeshProUGUI>().spriteAsset);

        // The pad is plugged before this text is built, so it starts with the pad sprite and the
        // base's padSprites asset.
        ReInput.controllers.PlugJoystick("Pad");
        var padText = Build<LocalizeWithInputSprite>("PadHint", null, l => l.term = "Tips/Validate", typeof(TextMeshProUGUI));
        Host.Frame();
        Assert.Equal("Press <sprite name=\"pad_a\"> to go", padText.GetComponent<TextMeshProUGUI>().text);
        Assert.Same(padSprites, padText.GetComponent<TextMeshProUGUI>().spriteAsset);
    }

    [Fact]
    public void LocalizeWithInputSpriteShowsTheKeyAtEveryPlaceOfARepeatedTag()
    {
        MakeInputScene();
        var hint = Build<LocalizeWithInputSprite>("JumpHint", null, l => l.term = "Tips/JumpTwice", typeof(TextMeshProUGUI));
        Host.Frame();

        // A tag used twice is replaced at both places, and no exception is logged.
        Assert.Equal("Tap [Space]; tap [Space] again", hint.GetComponent<TextMeshProUGUI>().text);
        Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("Exception"));
    }

    [Fact]
    public void ChangeInputAndKeywordInTextKeepsItsTextForATermWithoutTranslation()
    {
        MakeInputScene();
        MakeKeywords();
        var tip = Build<ChangeInputAndKeywordInText>("Tip", null, c =>
        {
            // "Tips/Missing" is not in the table, so the text set beforehand stays.
            c.textTerm = "Tips/Missing";
            c.text = c.gameObject.AddComponent<TextMeshProUGUI>();
            c.text.text = "Loading";
        });
        Host.Frame();

        Assert.Equal("Loading", tip.text.text);
    }
}
