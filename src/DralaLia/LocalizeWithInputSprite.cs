using System.Text;
using I2.Loc;
using Magic.Helpers;
using Rewired;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#if MagicInput
using MagicInput;
#endif

#if MagicLib  
using MagicLib;
#endif


public interface IUiElement
{
    void DisplayUI(bool instant = true);
    void HideUI(bool instant = true);
    bool IsDisplay { get; }
}


namespace DralaLia
{
    /// <summary>
    /// The aim of this class is to change sprite in tmp based on "controller type" and control inputs. You can rebind inputs within the game and the
    /// sprite will update.
    /// 
    /// FIELDS:
    /// 
    /// term:            the key to the term in I2 localization system (used for translation); should be set to the following form:
    /// 
    ///                      "atAString <magicinput=ActionName> endOfString"
    ///                          >> The replace tag is put right after the "<magicinput=" tag and before the ">" tag. 
    ///                             It's indeed a string that reference the name of an input action, in the mapping of rewired.
    /// 
    ///                      "language 1 Text: <magicinput=UIConfirm> >> value <magicinput=Jump>"
    ///                          >> You can use the tag multiple time in the same "term" to include several glyph that change with the input mapping.
    /// 
    /// playerId:        the rewired player id
    /// </summary>
    public class LocalizeWithInputSprite : MonoBehaviour
    {
        [Magic.Helpers.I2Term]
        public string term;
            
        public int playerId;

        [Space]
        public bool forceUseControllerType;
        public ControllerType controllerType;
        

        TextMeshProUGUI textMesh;
        private float timeSinceLastRefresh;

        private string lastTerm;
        private string translatedText;
        private string modifiedText;

        public bool onlyOnce = true;
        public float refreshRate = 0.5f;
            
        System.Text.RegularExpressions.Regex findInputRegex = new System.Text.RegularExpressions.Regex(@"<magicinput=([a-zA-Z0-9\s_-]*)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Get the Rewired Player id for this player.
        /// </summary>
        public Player InputPlayer {get; private set; }

        private string lastlanguage = string.Empty;

        InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
            
        InputAction inputAction;

        StringBuilder builder = new StringBuilder(50);

        Dictionary<string,GlyphInputInfo> inputActionDictionary = new Dictionary<string, GlyphInputInfo>();


        private void Awake()
        {
            textMesh = GetComponent<TextMeshProUGUI>();
        }

        private void OnEnable()
        {                
            Refresh();
        }

        private void Update()
        {
            if (onlyOnce)
            {
                return;
            }

            if (timeSinceLastRefresh < 0f)
            {
                Refresh();

                timeSinceLastRefresh = refreshRate;
            }
            else
            {
                timeSinceLastRefresh -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Check button prompt source and controller assignment to determine sprite asset to use.
        /// Also changes button prompt text based on button prompt source & controller assignment.
        /// </summary>
        public void Refresh()
        {
            if (!ReInput.isReady || ReInput.players == null)
            {
                return;
            }

            
            if (InputPlayer == null)
            {
                InputPlayer = GetDesiredPlayer();
            }

            if (InputPlayer == null)
            {
                InputPlayer = ReInput.players.Players.FirstOrDefault();
            }

            ChangePlatformSpriteAsset();

            FindAndReplaceInput();
        }

        private void ChangePlatformSpriteAsset()
        {
            if (InputPlayer == null)
            {
                return;
            }

            TMP_SpriteAsset spriteAsset = InputVisual.GetMappingSpriteAsset(InputPlayer);
            if (spriteAsset != null && spriteAsset != textMesh.spriteAsset)
            {
                textMesh.spriteAsset = spriteAsset;
            }
        }


        public class GlyphInputInfo
        {
            public string actionName;
            public string newTag;
            public InputVisual.GlyphInfo glyphInfo;
        }

        void FindAndReplaceInput()
        {
            bool newTranslation = false;

            // GET THE TRANSLATION

            // first read
            if (lastTerm == string.Empty || lastTerm != term)
            {
                lastTerm = term;
                translatedText = LocalizationManager.GetTermTranslation(term); // fet the term translation from i2 base on current language
                lastlanguage = LocalizationManager.CurrentLanguage;
                textMesh.SetText(translatedText);
                newTranslation = true;
            }
            else
            {
                // language change
                if (lastlanguage == string.Empty || lastlanguage != LocalizationManager.CurrentLanguage)
                {
                    // update the translation for the current language
                    translatedText = LocalizationManager.GetTermTranslation(term);
                    lastlanguage = LocalizationManager.CurrentLanguage;
                    textMesh.SetText(translatedText);
                    newTranslation = true;
                }
            }

            if (string.IsNullOrEmpty(translatedText))
            {
                return;
            }


            bool hasMadeAChange = false;

            // CHECK FOR CHANGES
            if (newTranslation)
            {
                inputActionDictionary.Clear();

                Match m = findInputRegex.Match(translatedText);
                while (m.Success)
                {
                    
                    GlyphInputInfo newInputInfo = new GlyphInputInfo();
                    newInputInfo.actionName = m.Groups[1].Value;
                    newInputInfo.glyphInfo = GetGlyphInfo(m.Groups[1].Value);

                    var newTag = GetGlyphName(newInputInfo, true);
                    if (!string.IsNullOrEmpty(newTag))
                    {
                        newInputInfo.newTag = newTag;
                    }
                    
                    hasMadeAChange = true;
                    inputActionDictionary[m.Groups[0].Value] = newInputInfo;

                    m = m.NextMatch();
                }
            }
            else
            {
                foreach (var item in inputActionDictionary)
                {
                    
                    var newTag = GetGlyphName(item.Value);
                    if (!string.IsNullOrEmpty(newTag))
                    {
                        if (item.Value.newTag != newTag)
                        {
                            item.Value.newTag = newTag;
                            hasMadeAChange = true;
                        }
                    }
                }
            }

            // IF HAS CHANGES IN TAGS, APPLY TO THE TEXT
            if (hasMadeAChange)
            {
                modifiedText = translatedText;

                foreach (var item in inputActionDictionary)
                {
                    modifiedText = modifiedText.Replace(item.Key, item.Value.newTag);
                }

                textMesh.SetText(modifiedText);
            }

        }

        InputVisual.GlyphInfo GetGlyphInfo(string actionName)
        {
            InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
            inputAction = ReInput.mapping.GetAction(actionName);

            if (inputAction == null)
            {
                return null;
            }

            if (forceUseControllerType)
            {
                InputVisual.GetGlyph(glyph, InputPlayer, inputAction.id, inputAction.type == InputActionType.Axis, InputVisual.GlyphEntry.GlyphType.Normal, true, controllerType, Pole.Positive, -1, false, null);
            }
            else
            {
                InputVisual.GetGlyph(glyph, InputPlayer, inputAction.id, inputAction.type == InputActionType.Axis, InputVisual.GlyphEntry.GlyphType.Normal);
            }

            return glyph;

        }


        private string GetGlyphName(GlyphInputInfo inputInfo, bool force = false)
        {

            inputAction = ReInput.mapping.GetAction(inputInfo.actionName);

            if (inputAction == null)
            {
                return string.Empty;
            }
            

            if (forceUseControllerType)
            {
                InputVisual.GetGlyph(glyph, InputPlayer, inputAction.id, inputAction.type == InputActionType.Axis, InputVisual.GlyphEntry.GlyphType.Normal, true, controllerType, Pole.Positive, -1, false, null);            
            }
            else
            {
                InputVisual.GetGlyph(glyph, InputPlayer, inputAction.id, inputAction.type == InputActionType.Axis, InputVisual.GlyphEntry.GlyphType.Normal);
            }

            // if there's no match found, don't do anything
            if (glyph.img == InputVisual.singleton.missingSprite)
            {
                return string.Empty ;
            }


            if (glyph.txt != string.Empty )
            {
                // there's a new string to apply and it's different from the previous one.
                if( force || glyph.txt != inputInfo.glyphInfo.txt )
                {            
                    inputInfo.glyphInfo.txt = glyph.txt;
                    inputInfo.glyphInfo.img = null;

                    builder.Clear();
                    builder.AppendFormat("[{0}]", glyph.txt);
                    return builder.ToString();
                }
            }
            
            if (glyph.txt == string.Empty && glyph.img != null)
            {
                // there's a new sprite to apply and it's different from the previous one.
                if (force || glyph.img != inputInfo.glyphInfo.img)
                {
                    inputInfo.glyphInfo.img = glyph.img;
                    inputInfo.glyphInfo.txt = string.Empty;

                    builder.Clear();
                    builder.AppendFormat("<sprite name=\"{0}\">", glyph.img.name);
                    return builder.ToString();
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Gets the desired player for this canvas, i.e. using the correct starting control to match character.
        /// </summary>
        /// <returns></returns>
        protected virtual Player GetDesiredPlayer()
        {
            for (int i = 0; i < ReInput.players.Players.Count; i++)
            {
                if (ReInput.players.Players[i].id == playerId)
                {
                    return ReInput.players.Players[i];
                }
            }
            return null;
        }

    }
}
