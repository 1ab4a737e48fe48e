namespace DralaLia {
    using Rewired;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Class that handle the controller glyph for each device
    /// </summary>
    public class ChangeImgDependingOnDevice : MonoBehaviour {
        /// <summary>
        /// Action ID (based on Rewired) for the action you want the glyph of
        /// </summary>
        public int actionNeeded = -1;
        /// <summary>
        /// Chose the action category
        /// </summary>
        public int actionCategory = -1;
        /// <summary>
        /// The player you want to use the inputs from
        /// </summary>
        public int playerId;
        /// <summary>
        /// True to display only once
        /// </summary>
        public bool OnlyOnce = false;
        /// <summary>
        /// Should the script force us to use the [Controller Type] instead of the LastUsed one ?
        /// </summary>
        [Space]
        public bool forceUseControllerType;
        /// <summary>
        /// The [Controller Type] to display
        /// </summary>
        public ControllerType controllerType;
        /// <summary>
        /// To know if we need to update the size of the display
        /// </summary>
        [Space] public bool changeImageSize = true;

        /// <summary>
        /// Define the keys to show (joystick, keyboard or both)
        /// </summary>
        [Space] public DisplayType controllerDisplayType = DisplayType.Both;

        /// <summary>
        /// Define the type of input display (for Icones : base, pos, neg ; for Letter : base, base_upper)
        /// </summary>
        [Space] public InputVisual.GlyphEntry.GlyphType glyphType = InputVisual.GlyphEntry.GlyphType.Normal;

        /// <summary>
        /// True if you want to display a glyph for an axis
        /// </summary>
        public bool isAxis = false;

        /// <summary>
        /// Only for axis, origin to display in display
        /// </summary>
        public Pole axisContribution = Pole.Positive;

        /// <summary>
        /// True to hide the missing glyph
        /// </summary>
        [Space] public bool hideMissingSprite = false;

        /// <summary>
        /// Target image (axis to display)
        /// </summary>
        public Image image;

        /// <summary>
        /// Target text (to display below the image)
        /// </summary>
        public Text text;

        /// <summary>
        /// Target Sprite Renderer (axis to display) | Use either Image or SpriteRenderer, but not both
        /// </summary>
        [Space]
        public SpriteRenderer spriteRenderer;

        /// <summary>
        /// Target TextMesh (to display below the image)
        /// </summary>
        public TextMesh textMesh;

        private int currentPlayerID = -1;
        private ControllerType lastControllerType = ControllerType.Custom;
        private int currentDisplayHardwareID = -1;

        /// <summary>
        /// To known if we did display at least once
        /// </summary>
        private bool done = false;


        /// <summary>
        /// Same as [actionNeeded], but the code will automaticly refresh when it change
        /// </summary>
        public virtual int ActionNeeded {
            get {
                return actionNeeded;
            }

            set {
                actionNeeded = value;
                isForceUpdate = true;
            }
        }

        /// <summary>
        /// Get the right Input player
        /// </summary>
        public Player InputPlayer { get; set; }

        private Rewired.Controller lastController;

        private float initialImageHeight = 0f;  //для Image, размер подстраивается под текст


        /// <summary>
        /// Indicate if we need to display the old input when the player need to use a controller he's not binding to
        /// </summary>
        /// <returns>True to display old inputs</returns>
        protected virtual bool ShouldShowOldInput() {
            return true;
        }

        public void OnEnable() {
            if (InputVisual.singleton) {
                InputVisual.singleton.OnChangeControllerAssignation += ForceUpdateOnAssignChange;
            }
        }

        public void OnDisable() {
            isForceUpdate = true;
            if (InputVisual.singleton) {
                InputVisual.singleton.OnChangeControllerAssignation -= ForceUpdateOnAssignChange;
            }
        }

        private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
        public void Start() {

            if (text == null && image) {
                if (InputVisual.singleton.inputTextUI) {
                    GameObject instantiateGO = GameObject.Instantiate(InputVisual.singleton.inputTextUI, image.transform);
                    instantiateGO.transform.localPosition = Vector3.zero;
                    text = instantiateGO.GetComponent<Text>();
                    Magic.Helpers.MagicUtility.RunAfter(() => {
                        text.transform.localPosition = Vector3.zero;
                    }, Time.deltaTime * 2f);
                }
                initialImageHeight = image.rectTransform.sizeDelta.y;
            }

            if (textMesh == null && spriteRenderer && InputVisual.singleton.inputText) {
                GameObject instantiateGO = GameObject.Instantiate(InputVisual.singleton.inputText, spriteRenderer.transform);
                instantiateGO.transform.localPosition = Vector3.zero;
                textMesh = instantiateGO.GetComponent<TextMesh>();
            }

            GetInputPlayer();

            //display glyph at start
            DisplayGlyphForPlayer(InputPlayer);
        }

        /// <summary>
        /// Set the player we need to use inputs from
        /// </summary>
        private void GetInputPlayer() {
            Player desiredPlayer = GetDesiredPlayer();
            if (desiredPlayer != null) {
                InputPlayer = desiredPlayer;
            }

            if (InputPlayer == null) {
                InputPlayer = ReInput.players.Players.FirstOrDefault();
            }
        }

        /// <summary>
        /// Try to get the player we del to get inputs from
        /// </summary>
        /// <returns>The player we should use (not null if he's found)</returns>
        protected virtual Player GetDesiredPlayer() {
            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++) {
                if (ReInput.players.AllPlayers[i].id == playerId)
                    return ReInput.players.AllPlayers[i];
            }
            return null;
        }

        /// <summary>
        /// Indicate if we need to display the glyph based on [Controller Type]
        /// </summary>
        /// <param name="p">The player we need to get inputs from</param>
        /// <returns>True if we need to display glyph</returns>
        protected virtual bool NeedToDisplayGlyph(Player p) {
            switch (controllerDisplayType) {
                case DisplayType.Both:
                    return true;
                case DisplayType.Joystick:
                    return InputVisual.GetLastActiveControllerType(p) == ControllerType.Joystick;
                case DisplayType.Keyboard:
                    ControllerType type = InputVisual.GetLastActiveControllerType(p);
                    return type == ControllerType.Keyboard || type == ControllerType.Mouse;

            }
            return true;
        }


        void LateUpdate() {
            //do nothing if we did display at least once and need it only once
            if (done && OnlyOnce)
                return;

            Refresh();
        }

        protected bool isForceUpdate = false;

        /// <summary>
        /// Update the visual
        /// </summary>
        /// <param name="forceUpdate">True to force to update the display</param>
        public void Refresh(bool forceUpdate = false, bool anyPlayerController=false) {
            if (!spriteRenderer && !image)
                return;

            if (!ReInput.isReady || ReInput.players == null) return; // not init yet

            currentPlayerID = playerId;
            currentDisplayHardwareID = 0;
            

            GetInputPlayer();  //CUSTOM!!!! достать Input Player каждый фрейм!!!


            if (NeedToDisplayGlyph(InputPlayer)) {
                Controller lastController = InputVisual.GetLastActiveController(InputPlayer);
                //What's the last used controller
                ControllerType lastUsedControllerType = !forceUseControllerType ? InputVisual.GetLastActiveControllerType(InputPlayer) : controllerType;

                bool update = (lastUsedControllerType != lastControllerType || isForceUpdate) || forceUpdate ||
                              lastController != null && this.lastController != lastController;

                //enable the display where it is redrawn
                if (update && spriteRenderer) {
                    spriteRenderer.enabled = true;
                }

                if (update && image) {
                    image.enabled = true;
                }

                if (update) {
                    if (anyPlayerController) {
                        DisplayGlyphForAnyPlayer();
                    }
                    else {
                        DisplayGlyphForPlayer(InputPlayer);
                    }
                }

                if (isForceUpdate)
                    isForceUpdate = false;

                //define the last [Controller Type] used
                lastControllerType = lastUsedControllerType;
                this.lastController = lastController;
            }
            else {
                //else hide visual, and redraw it when it is shown again
                isForceUpdate = true;
                if (spriteRenderer) {
                    spriteRenderer.enabled = false;
                }

                if (image) {
                    image.enabled = false;
                }

                if (text) {
                    text.text = "";
                }

                if (textMesh) {
                    textMesh.text = "";
                }
            }
        }

        /// <summary>
        /// Display the glyph of the action based on the player and the [Controller Type]
        /// </summary>
        /// <param name="p">The player you want to display the glyph about</param>
        protected void DisplayGlyphForPlayer(Player p) {
            if (p == null)
                return;


            if (forceUseControllerType) {
                InputVisual.GetGlyph(glyph, p, ActionNeeded, isAxis, glyphType, true, controllerType, axisContribution, actionCategory);
            }
            else {
                InputVisual.GetGlyph(glyph, p, ActionNeeded, isAxis, glyphType, false, ControllerType.Joystick,
                    axisContribution, actionCategory);
            }

            //if the glyph is missing to display the right one
            if (glyph.img == InputVisual.singleton.missingSprite) {
                //check if we need to defined the last used [Controller Type]
                if (TryToGetNextPlayerGlyph())
                    return;
                if (hideMissingSprite) {
                    if (spriteRenderer)
                    {
                        spriteRenderer.enabled = false;
                    }

                    if (image)
                    {
                        image.enabled = false;
                    }
                }
                else {
                    if (spriteRenderer) {
                        if (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img || isForceUpdate) {
                            InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh, changeImageSize);
                            done = true;
                        }
                    }
                    if (image) {
                        if (!image.enabled || image.sprite != glyph.img ||
                            (text && text.text != glyph.txt || isForceUpdate)) {
                            InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight, changeImageSize);
                            done = true;
                        }
                    }
                }
            }
            else {
                if (spriteRenderer) {
                    if (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img || isForceUpdate) {
                        InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh, changeImageSize);
                        done = true;
                    }
                }
                if (image) {
                    if (!image.enabled || image.sprite != glyph.img ||
                        (text && text.text != glyph.txt || isForceUpdate)) {
                        InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight, changeImageSize);
                        done = true;
                    }
                }
            }

            if (!NeedToDisplayGlyph(p)) {
                if (spriteRenderer) {
                    spriteRenderer.enabled = false;
                }

                if (image) {
                    image.enabled = false;
                }
            }
        }

        protected void DisplayGlyphForAnyPlayer() {
            Sprite lastSprite = spriteRenderer ? spriteRenderer.sprite : image ? image.overrideSprite : null;
            bool found = false;
            for (int i = 0; i < ReInput.players.AllPlayers.Count && !found; i++) {
                Player p = ReInput.players.AllPlayers[i];
                foreach (var controller in p.controllers.Controllers)
                {
                    InputVisual.GetGlyph(glyph, p, ActionNeeded, isAxis, glyphType, false, ControllerType.Joystick,
                    axisContribution, actionCategory, false, controller);
                    if (lastSprite != glyph.img)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (glyph.img == InputVisual.singleton.missingSprite)
            {
                if (hideMissingSprite)
                {
                    if (spriteRenderer)
                    {
                        spriteRenderer.enabled = false;
                    }

                    if (image)
                    {
                        image.enabled = false;
                    }
                }
                else
                {
                    if (spriteRenderer)
                    {
                        if (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img || isForceUpdate)
                        {
                            InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh, changeImageSize);
                            done = true;
                        }
                    }
                    if (image)
                    {
                        if (!image.enabled || image.sprite != glyph.img ||
                                                                    (text && text.text != glyph.txt || isForceUpdate))
                        {
                            InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight, changeImageSize);
                            done = true;
                        }
                    }
                }
            }
            else
            {
                if (spriteRenderer)
                {
                    if (!spriteRenderer.enabled || spriteRenderer.sprite != glyph.img || isForceUpdate)
                    {
                        InputVisual.ChangeSpriteAndSize(glyph, spriteRenderer, textMesh, changeImageSize);
                        done = true;
                    }
                }
                if (image)
                {
                    if (!image.enabled || image.sprite != glyph.img ||
                                                                    (text && text.text != glyph.txt || isForceUpdate))
                    {
                        InputVisual.ChangeImageSpriteAndSize(glyph, image, text, initialImageHeight, changeImageSize);
                        done = true;
                    }
                }
            }
        }

        /// <summary>
        /// To set [lastUsedController] to next [Controller Type] if we catch a null glyph
        /// </summary>
        /// <returns>True if we detect that the player is using other device</returns>
        protected virtual bool TryToGetNextPlayerGlyph()
        {
            return false;
        }

        private void ForceUpdateOnAssignChange() {
            Refresh(true);
        }

        /// <summary>
        /// Define the device we can display glyph for
        /// </summary>
        public enum DisplayType {
            Both,
            Keyboard,
            Joystick,
        }
    }
}
