namespace DralaLia {
    using I2.Loc;
    using Magic.Helpers;
    using Rewired;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Class that parse text to catch the inputs tag and convert them to the right glyph
    /// </summary>
    public abstract class ChangeImgInTextDependingOnDevice : MonoBehaviour {

        /// <summary>
        /// Regex to parse and catch the input tags :
        /// > Match 1 = Complete capture
        /// > Match 2 = Action to fetch in the input manager
        /// > Match 4 = Catch the group to get
        /// > Match 6 = Glyph type (pos for positive, neg for negative)
        /// </summary>
        static Regex inputRegex = new Regex(@"(<input=([\w]+)\s*(category=(\d+))?\s*(axis=([\w]+))?>)");

        /// <summary>
        /// Type to define where to get the original text to parse :
        /// > Localize : use [Localize] component reference
        /// > Use Term : use [term] to get the translation of
        /// > Manual Text : use the text already in the TMP
        /// </summary>
        public SettingsType type = SettingsType.UseTerm;

        /// <summary>
        /// Term to translate if use [Use Term]
        /// </summary>
        [I2Term]
        public string textTerm;

        /// <summary>
        /// [Localize] reference if use [Use Localize]
        /// </summary>
        public Localize localize;

        /// <summary>
        /// Use or not the default player (like SystemPlayer, UIPlayer, ...)
        /// </summary>
        public bool useDefaultPlayer = true;

        /// <summary>
        /// Target text to display the tranlsation with the replaced glyphs
        /// </summary>
        public TextMeshProUGUI text;

        /// <summary>
        /// The player you want to use
        /// </summary>
        public int playerId;

        private string lastOriginalText = String.Empty;

        private string lastReplacedText = String.Empty;

        private string lastTerm = String.Empty;

        private string lastLanguage = String.Empty;

        private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

        private ControllerType lastControllerType = ControllerType.Custom;

        /// <summary>
        /// Get the player Input
        /// </summary>
        public Player InputPlayer { get; private set; }

        private bool forceNextUpdate;

        /// <summary>
        /// Return the correspondant action script (it will be use with reflection)
        /// </summary>
        public abstract Type InputActionType { get; }

        public void OnEnable() {
            Refresh(true);
            LocalizationManager.OnLocalizeEvent += OnLocalizationChange;
            if(localize) {
                localize.LocalizeEvent.AddListener(OnLocalizationChange);
            }
        }

        public void OnDisable() {
            LocalizationManager.OnLocalizeEvent -= OnLocalizationChange;
            if(localize) {
                localize.LocalizeEvent.RemoveListener(OnLocalizationChange);
            }
        }

        public void LateUpdate() {
            Refresh(forceNextUpdate);
            if(forceNextUpdate) {
                forceNextUpdate = false;
            }
        }

        /// <summary>
        /// Update the glyph in the text (if it's needed)
        /// </summary>
        /// <param name="force">True to force the text to refresh</param>
        public void Refresh(bool force = false) {

            //fetch the last used [Controller Type]
            ControllerType currentControllerType = InputVisual.GetLastActiveControllerType(InputPlayer);
            //check if the last used [Controller Type] need to be refreshed
            bool textChange = OriginalTextChange();
            bool needReplace = textChange || (currentControllerType != lastControllerType);

            //Update the [Controller Type] if need to
            if(currentControllerType != lastControllerType) {
                lastControllerType = currentControllerType;
            }

            //Replace the glyph if need to
            if(force || needReplace) {
                GetInputPlayer();
                text.text = lastReplacedText = ReplaceInput(lastOriginalText, InputActionType, InputPlayer);
            }
        }

        /// <summary>
        /// Search all the inputs tag, fetch all glyphs and replace them in the text
        /// </summary>
        /// <param name="toConvert">The original text to compare</param>
        /// <param name="inputActionClassType">The [Type] representing the type of the inputs</param>
        /// <param name="player">The player you want to use to get the inputs from</param>
        /// <returns>The original text modified with the glyph</returns>
        public virtual string ReplaceInput(string toConvert, Type inputActionClassType, Player player) {
            if(string.IsNullOrEmpty(toConvert)) {
                return text.text;
            }

            var regExpCache = inputRegex.Matches(toConvert);

            string result = toConvert;

            //We're gonna cache all the input actions name to be sure to not fetch twice the same input actions
            Dictionary<string, Tuple<string, string, string>> cacheAll = new Dictionary<string, Tuple<string, string, string>>();

            //Fetch the raw cached input actions
            for(int i = 0; i < regExpCache.Count; i++) {
                if(!cacheAll.ContainsKey(regExpCache[i].Groups[1].Value)) {
                    cacheAll.Add(regExpCache[i].Groups[1].Value, new Tuple<string, string, string>(regExpCache[i].Groups[2].Value
                        , regExpCache[i].Groups[4].Value, regExpCache[i].Groups[6].Value));
                }
            }

            //Fetch all the tag we need and replace them in the text
            foreach(var inputActionInfo in cacheAll) {
                FieldInfo getInputActionField = inputActionClassType.GetField(inputActionInfo.Value.Item1);

                if(getInputActionField != null) {
                    int inputActionNeeded = (int)getInputActionField.GetValue(null);

                    Sprite spriteToChange = null;
                    string textToChange = string.Empty;
                    int actionCategory = -1;
                    if(!string.IsNullOrEmpty(inputActionInfo.Value.Item2))
                        int.TryParse(inputActionInfo.Value.Item2, out actionCategory);
                    InputVisual.GlyphEntry.GlyphType glyphType = InputVisual.GlyphEntry.GlyphType.Normal;
                    if(!string.IsNullOrEmpty(inputActionInfo.Value.Item3))
                    {
                        if (inputActionInfo.Value.Item3 == "pos")
                        {
                            glyphType = InputVisual.GlyphEntry.GlyphType.Positive;
                        } else if (inputActionInfo.Value.Item3 == "neg")
                        {
                            glyphType = InputVisual.GlyphEntry.GlyphType.Negative;
                        }
                    }

                    GetDisplayGlyphInfoForAction(player, inputActionNeeded, ref spriteToChange, ref textToChange, actionCategory, glyphType);

                    string finalValue = string.Empty;
                    if (spriteToChange == InputVisual.singleton.generickeyboardSprite)
                    {
                        finalValue = "<b>["+textToChange +"]</b>";
                    }
                    else if (spriteToChange != null)
                    {
                        string finalSpriteName = spriteToChange.name;
                        finalValue = "<sprite name=\"" + finalSpriteName +"\">";
                    } else
                    {
                        finalValue = "<b>" + inputActionInfo.Value.Item1 + "</b>";
                    }

                    result = result.Replace(inputActionInfo.Key, finalValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Check if the text to compare has changed
        /// </summary>
        /// <returns>True if te text has changed</returns>
        private bool OriginalTextChange() {
            string getTextData = string.Empty;
            switch(type) {
                case SettingsType.Localize:
                    if(lastTerm == localize.Term && lastLanguage == LocalizationManager.CurrentLanguage) {
                        return false;
                    }

                    lastTerm = localize.Term;
                    getTextData = LocalizationManager.GetTermTranslation(localize.Term);
                    lastLanguage = LocalizationManager.CurrentLanguage;
                    break;
                case SettingsType.UseTerm:
                    if(lastTerm == textTerm && lastLanguage == LocalizationManager.CurrentLanguage) {
                        return false;
                    }

                    lastTerm = textTerm;
                    getTextData = LocalizationManager.GetTermTranslation(textTerm);
                    lastLanguage = LocalizationManager.CurrentLanguage;
                    break;
                case SettingsType.SimpleText:
                    //the text written with its glyphs is not a new original text
                    if(text.text == lastReplacedText) {
                        return false;
                    }

                    getTextData = text.text;
                    break;
            }

            if(lastOriginalText != getTextData) {
                lastOriginalText = getTextData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set the player we need to use inputs from
        /// </summary>
        private void GetInputPlayer() {
            Player desiredPlayer = GetDesiredPlayer();
            if(desiredPlayer != null) {
                InputPlayer = desiredPlayer;
            }

            if(InputPlayer == null) {
                InputPlayer = ReInput.players.Players.FirstOrDefault();
            }
        }

        /// <summary>
        /// Try to get the player we del to get inputs from
        /// </summary>
        /// <returns>The player we should use (not null if he's found)</returns>
        protected virtual Player GetDesiredPlayer() {
            if(useDefaultPlayer) {
                return null;
            }

            for(int i = 0; i < ReInput.players.Players.Count; i++) {
                if(ReInput.players.Players[i].id == playerId)
                    return ReInput.players.Players[i];
            }

            return null;
        }

        /// <summary>
        /// Fetch the glyph of the action (by it's id)
        /// </summary>
        /// <param name="player">The player you fetch the inputs from</param>
        /// <param name="actionNeeded">The action id (based on Rewired)</param>
        /// <param name="inputSprite">Output : the glyph for the sprite</param>
        /// <param name="inputText">Output : the glyph for the text</param>
        private void GetDisplayGlyphInfoForAction(Player player, int actionNeeded, ref Sprite inputSprite, ref string inputText, int category, InputVisual.GlyphEntry.GlyphType glyphType) {
            try {
                //Get the [InputAction] from Rewired ActionID
                InputAction inputActionNeeded = ReInput.mapping.GetAction(actionNeeded);

                //Fetch the right glyph
                InputVisual.GetGlyph(glyph, player, actionNeeded, inputActionNeeded.type == Rewired.InputActionType.Axis, glyphType, false, ControllerType.Joystick, Pole.Positive, category, true);

                if(glyph != null) {
                    if(glyph.img == InputVisual.singleton.missingSprite && glyph.txt == InputVisual.singleton.missingText) {
                        //Don't display anything if it's missing
                        inputSprite = null;
                        inputText = string.Empty;
                    } else {
                        inputSprite = glyph.img;
                        inputText = glyph.txt;
                    }
                } else {
                    MagicDebug.DebugLogError($"Cannot find glyph in GetDisplayGlyphInfoForAction : action {actionNeeded} cat : {category} glyphType {glyphType}");
                }

            } catch(Exception ex) {
                MagicDebug.DebugLogException(ex);
            }
        }

        /// <summary>
        /// Define the settings type to get the original text
        /// </summary>
        public enum SettingsType {
            Localize,
            UseTerm,
            SimpleText
        }

        public void OnLocalizationChange() {
            forceNextUpdate = true;
        }
    }
}
