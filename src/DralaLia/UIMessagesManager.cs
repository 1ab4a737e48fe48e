/*
 * Singleton that shows one message at a time. StartShowingMessage optionally translates the text
 * as a term under i2CatName, applies position, scale and icon presets, fades the canvas group in
 * and returns a new message index. The timed overload also starts WaitAndHide, which fades out
 * only if that index is still the current one, so an older timer cannot hide a newer message.
 * StopAllRoutines cancels the pending hide and fade before every show or hide. HideMessageInstant
 * deactivates the handler without fading.
 */
using System.Collections;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

namespace DralaLia
{
    public class UIMessagesManager : SingletonNoEdit<UIMessagesManager>
    {
        [Header("Translate")]
        public string i2CatName = "UIMessages";

        [Serializable]
        public class InfoIcon
        {
            public InfoIconType iconType;
            public Sprite iconSprite;
            public Sprite iconSpritePS4;
            public Sprite iconSpriteXboxOne;
            public Sprite iconSpriteSwitch;

        }

        public enum InfoIconType
        {
            None,
            Warning,
            Error,
            Good,
            PadGood,
            PadError,
        }

        public enum PositionPreset
        {
            center,
            bottom,
            top,
        }

        public enum SizePreset
        {
            Big,
            Medium,
            Small
        }

        [Header("Links")]
        //UI
        public GameObject uiMessageHandler;
        public Image background;
        public Text text;
        public Image infoIcon;
        /// <summary>
        /// Searched by type; with duplicates the first entry wins.
        /// </summary>
        public InfoIcon[] infoIconLink;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Receives the position and scale presets.
        /// </summary>
        public RectTransform toScaleMoveWithPreset;

        //Params
        private int messageIndex;

        //Routines
        private Coroutine showBackground;
        private Coroutine showText;
        /// <summary>
        /// Current fade coroutine, whether fading in or out.
        /// </summary>
        private Coroutine showMessage;
        /// <summary>
        /// Pending timed hide started by the timed overload.
        /// </summary>
        private Coroutine waitBeforeHiding;


        public static int StartShowingMessage(string message, float duration, bool translateBefore = true, InfoIconType iconType = InfoIconType.None, PositionPreset positionPreset = PositionPreset.center, SizePreset size = SizePreset.Medium)
        {
            // The untimed overload runs first, stopping earlier routines, so the new timer is
            // bound to the fresh index.
            var messageIndex = StartShowingMessage(message, translateBefore, iconType, positionPreset, size);
            singleton.waitBeforeHiding = singleton.StartCoroutine(WaitAndHide(duration, messageIndex));
            return messageIndex;
        }

        public static int StartShowingMessage(string message, bool translateBefore = true, InfoIconType iconType = InfoIconType.None, PositionPreset positionPreset = PositionPreset.center, SizePreset size = SizePreset.Medium)
        {
            // Stops an earlier fade or timer so it cannot fight the fade-in below.
            StopAllRoutines();
            if (translateBefore)
            {
                message = I2.Loc.LocalizationManager.GetTermTranslation(singleton.i2CatName + "/" + message);
            }

            //message
            if (singleton.text)
            {
                singleton.text.text = message;
            }

            //Preset position and scale
            if (singleton.toScaleMoveWithPreset)
            {
                switch (positionPreset)
                {
                    case PositionPreset.center:
                    // Unknown presets fall back to center.
                    default:
                        singleton.toScaleMoveWithPreset.localPosition = new Vector3(0, 0, 0);
                        break;
                    case PositionPreset.bottom:
                        // Bottom and top are 300 local units below or above center.
                        singleton.toScaleMoveWithPreset.localPosition = new Vector3(0, -300, 0);
                        break;
                    case PositionPreset.top:
                        singleton.toScaleMoveWithPreset.localPosition = new Vector3(0, 300, 0);
                        break;
                }

                switch (size)
                {
                    case SizePreset.Big:
                        // Big is 1.25 times, Small 0.75 times the normal size.
                        singleton.toScaleMoveWithPreset.localScale = Vector3.one * 1.25f;
                        break;
                    case SizePreset.Medium:
                    default:
                        singleton.toScaleMoveWithPreset.localScale = Vector3.one * 1;
                        break;
                    case SizePreset.Small:
                        singleton.toScaleMoveWithPreset.localScale = Vector3.one * 0.75f;
                        break;
                }
            }

            //Set icon
            if (singleton.infoIcon)
            {
                if (iconType == InfoIconType.None)
                {
                    singleton.infoIcon.gameObject.SetActive(false);
                }
                else
                {
                    // Returns null when no entry matches; an entry without a default sprite also
                    // hides the icon, even if console sprites are set.
                    var icon = singleton.infoIconLink.FirstOrDefault(t => t.iconType == iconType);
                    if (icon != null && icon.iconSprite != null)
                    {
                        singleton.infoIcon.gameObject.SetActive(true);
                        singleton.infoIcon.sprite = GetApplicationCorrectSprite(icon);
                    }
                    else
                    {
                        singleton.infoIcon.gameObject.SetActive(false);
                    }
                }

            }

            //Show
            if (singleton.canvasGroup)
            {
                // Reset to transparent so each message fades from 0 to 1 over 0.5 s.
                singleton.canvasGroup.alpha = 0;
                singleton.showMessage = MagicAnimation.CrossFadeAlphaCanvasGroup(singleton, singleton.canvasGroup, 1, 0.5f);
            }

            //Display
            if (singleton.uiMessageHandler)
            {
                singleton.uiMessageHandler.SetActive(true);
            }

            // Incremented after setup, so the first message returns 1.
            singleton.messageIndex++;
            return singleton.messageIndex;
        }

        private static Sprite GetApplicationCorrectSprite(InfoIcon info)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.XboxOne:
                    // Console sprites fall back to the default sprite when unassigned.
                    return info.iconSpriteXboxOne != null ? info.iconSpriteXboxOne : info.iconSprite;
                case RuntimePlatform.PS4:
                    return info.iconSpritePS4 != null ? info.iconSpritePS4 : info.iconSprite;
                case RuntimePlatform.Switch:
                    return info.iconSpriteSwitch != null ? info.iconSpriteSwitch : info.iconSprite;
                default:
                    return info.iconSprite;
            }
        }

        public override void Awake()
        {
            base.Awake();
            if (uiMessageHandler)
            {
                // Replaces any assigned canvas group with the handler's own component.
                canvasGroup = uiMessageHandler.GetComponent<CanvasGroup>();
            }
        }

        private static void StopAllRoutines()
        {
            if (singleton.waitBeforeHiding != null)
            {
                singleton.StopCoroutine(singleton.waitBeforeHiding);
            }
            if (singleton.showMessage != null)
            {
                singleton.StopCoroutine(singleton.showMessage);
            }
        }

        public static IEnumerator WaitAndHide(float time, int index)
        {
            // Realtime wait, so paused time does not delay the hide.
            yield return new WaitForSecondsRealtime(time);
            HideMessage(index);
        }

        public static void HideMessage(int messageIndex)
        {
            // Stale indices are ignored: if message 3 replaced message 2, a WaitAndHide for 2 does
            // nothing.
            if (singleton.messageIndex == messageIndex)
            {
                StopAllRoutines();

                if (singleton.canvasGroup)
                {
                    // Fades alpha to 0 over 0.5 s; the handler stays active.
                    singleton.showMessage = MagicAnimation.CrossFadeAlphaCanvasGroup(singleton, singleton.canvasGroup, 0, 0.5f);
                }
            }
        }

        public static void HideMessageInstant()
        {
            // Alpha is left where the stopped fade left it; only the handler is turned off.
            StopAllRoutines();

            if (singleton.uiMessageHandler != null)
            {
                singleton.uiMessageHandler.SetActive(false);
            }
        }
    }
}
