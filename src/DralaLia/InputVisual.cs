/*
 * Turns Rewired input actions into on-screen prompts. Each GetGlyph overload picks the controller
 * to show, finds the action's binding, and fills a GlyphInfo with a sprite and, for keyboard keys
 * and extra mouse buttons, a text label. Gamepad sprites come from ControllerEntry tables, which
 * pair a name-matched HardwareJoystickMap with GlyphEntry rows keyed by element id; keyboard and
 * mouse prompts use sprites and text held on this singleton. The ChangeImage and ChangeSprite
 * helpers then push a GlyphInfo into UI Image/Text or world SpriteRenderer/TextMesh components and
 * size them by label length. GetLastActiveController and GetLastActiveControllerType record the
 * queried player, and Update polls that player each frame to raise OnChangeControllerType when the
 * active device kind changes.
 */
using System.Linq;

using System;
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

using Rewired.Data.Mapping;
using Rewired;

using System.Collections.Generic;

using TMPro;

using FMODUnity;

using Magic.Helpers;

using Sirenix.OdinInspector;

namespace DralaLia {
    /// <summary>
    /// The static helpers below read their sprites, prefab and display mode through
    /// InputVisual.singleton, so the scene instance must exist before any of them is called.
    /// </summary>
    public class InputVisual: SingletonMagic<InputVisual> {
        /// <summary>
        /// Global prompt mode. DisableInputVisual blanks the result of both GetGlyph overloads;
        /// ForceKeyboard is honoured only by the Player-based overload and the InputAction form
        /// that calls it.
        /// </summary>
        public enum InputVisualDisplay {
            Normal,
            ForceKeyboard,
            DisableInputVisual,
        }

        /// <summary>
        /// Keycap background drawn behind keyboard key names and behind mouse buttons that have no
        /// dedicated sprite; the label text is laid over it.
        /// </summary>
        public Sprite generickeyboardSprite;
        /// <summary>
        /// Horizontal padding in UI units removed from each side of the label rect, so the text
        /// width becomes the image width minus twice this value.
        /// </summary>
        public float keyboardTextwidthOffset;
        /// <summary>
        /// Returned when prompts are disabled, when a gamepad lookup finds no mapping, binding or
        /// glyph, or when the controller type is neither joystick, keyboard nor mouse.
        /// </summary>
        public Sprite missingSprite;
        /// <summary>
        /// Label used only together with missingSprite, for controller types other than joystick,
        /// keyboard and mouse.
        /// </summary>
        public string missingText = "Missing";
        [Tooltip("Default sprite asset for inline sprite in TextMestPro component.")]
        public TMP_SpriteAsset defaultSpriteAsset;
        /// <summary>
        /// Mouse element ids 2 to 5 each select one of these sprites in the GetGlyph switch; any
        /// other mouse id gets the keycap sprite with a text label instead.
        /// </summary>
        public MouseInfo mouseSpriteInfo;

        /// <summary>
        /// Prefab instantiated under a holder by InitInputGlyph; it needs a SpriteRenderer and a
        /// TextMesh below it for the reuse check there to keep it.
        /// </summary>
        public GameObject UIButtonControl;
        public GameObject inputText;
        public GameObject inputTextUI;

        /// <summary>
        /// As an auto-property it is not serialized by Unity, so it starts at Normal unless code
        /// sets it.
        /// </summary>
        public InputVisualDisplay DisplayType { get; set; }

        [Serializable]
        public struct MouseInfo {
            public Sprite LeftMouse;
            public Sprite RightMouse;
            public Sprite MiddleMouse;
            public Sprite DefaultMouse;
        }

        /// <summary>
        /// Result holder filled in place by GetGlyph. img may be null when no binding exists, and
        /// txt is empty for gamepad prompts and for mouse buttons with their own sprite.
        /// </summary>
        public class GlyphInfo {
            public Sprite img;
            public string txt;
        }

        #region static

        /// <summary>
        /// Player last passed to GetLastActiveController or GetLastActiveControllerType. Update
        /// polls it; while it is null, Update sees Joystick and raises no change event.
        /// </summary>
        [NonSerialized]
        Player currentPlayer;

        /// <summary>
        /// Invoked from Update with the new type whenever the polled player's last active
        /// controller type differs from the value seen on the previous frame.
        /// </summary>
        public Action<ControllerType> OnChangeControllerType;
        public Action OnChangeControllerAssignation;
        /// <summary>
        /// Starts as Joystick, so the first OnChangeControllerType fires only once a keyboard,
        /// mouse or other type becomes active.
        /// </summary>
        [NonSerialized]
        ControllerType currentControllerType = ControllerType.Joystick;
        [NonSerialized]
        ControllerType tmpControllerType = ControllerType.Joystick;
        /// <summary>
        /// Child name that InitInputGlyph gives its instance and later searches for, so the glyph
        /// object is reused rather than duplicated.
        /// </summary>
        const string INPUT_GLYPH_NAME = "InputText";

        /// <summary>
        /// Resolves the prompt for an action id on a player and writes it into toChange. The device
        /// comes from the last active controller unless overridden; ForceKeyboard acts as an
        /// override to Keyboard, and overrideController only applies on the joystick path.
        /// </summary>
        public static void GetGlyph(GlyphInfo toChange, Player player, int elementIdentifierId, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal, bool overridelastActiveController = false, ControllerType overrideControllerType = ControllerType.Joystick, Pole overrideControllerAxisContribution = Pole.Positive, int categoryIndex = -1, bool justText = false, Controller overrideController = null) {
            // DisableInputVisual wins over every other argument: the sprite becomes missingSprite
            // and the label is cleared.
            if (InputVisual.singleton.DisplayType == InputVisualDisplay.DisableInputVisual) { toChange.img = InputVisual.singleton.missingSprite; toChange.txt = ""; return; }
            // ForceButton is turned into a plain, non-axis Normal lookup here, so no later branch
            // sees ForceButton.
            if (glyphType == GlyphEntry.GlyphType.ForceButton) { isAxis = false; glyphType = GlyphEntry.GlyphType.Normal; }
            if (InputVisual.singleton.DisplayType == InputVisualDisplay.ForceKeyboard) { overridelastActiveController = true; overrideControllerType = ControllerType.Keyboard; }
            Controller lastActiveController = GetLastActiveController(player);
            // The joystick path runs when not overriding and the last active device is a joystick
            // or null (GetLastActiveController gives null when the player or its controllers are
            // null), or when the override asks for Joystick.
            if (!overridelastActiveController && (lastActiveController == null || lastActiveController.type == ControllerType.Joystick) || (overridelastActiveController && overrideControllerType == ControllerType.Joystick)) {
                // An explicit controller beats the first joystick, which beats the last active
                // controller. When overriding with no joysticks, the last active controller is
                // passed on as it is, even if it is a keyboard.
                if (overrideController != null) {
                    lastActiveController = overrideController;
                } else if(overridelastActiveController && player.controllers.joystickCount > 0) {
                    lastActiveController = player.controllers.Joysticks[0];
                }
                // Gamepad prompts are sprite only, so the label is always cleared on this path.
                toChange.img = UIParams.Instance.currentInputVisualControllers.GetGlyph(lastActiveController, player, elementIdentifierId, isAxis, glyphType, ControllerType.Joystick, categoryIndex, overrideControllerAxisContribution);
                toChange.txt = "";
                return;
            } else if ((!overridelastActiveController && (lastActiveController.type == ControllerType.Keyboard || lastActiveController.type == ControllerType.Mouse))
                || (overridelastActiveController && (overrideControllerType == ControllerType.Keyboard || overrideControllerType == ControllerType.Mouse))) {
                // Keyboard and mouse path; any other controller type skips to the missing sprite
                // and text at the end. The second variable is filled only by the text-only axis
                // search, to build a two-key label.
                ActionElementMap actionElementMapButton = null;
                ActionElementMap actionElementMapButtonPositive = null;
                // When the keyboard was really last used, search in detail below. When overriding,
                // or when the mouse was last used, take the simpler search further down, which
                // still looks at keyboard bindings first and reaches the mouse only through the
                // fallback after it.
                if (!overridelastActiveController && lastActiveController.type != ControllerType.Mouse) {//keyboard get first
                    // For a half-axis prompt, take the first keyboard binding whose pole matches:
                    // a Positive glyph needs Pole.Positive and a Negative glyph needs
                    // Pole.Negative.
                    if (isAxis && (glyphType == GlyphEntry.GlyphType.Positive || glyphType == GlyphEntry.GlyphType.Negative)) {
                        foreach (ActionElementMap ae in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if ((ae.axisContribution == Pole.Positive && glyphType == GlyphEntry.GlyphType.Positive) || (ae.axisContribution == Pole.Negative && glyphType == GlyphEntry.GlyphType.Negative)) {
                                actionElementMapButton = ae;
                                break;
                            }
                        }
                    } else if (isAxis && justText) {
                        // Text-only axis prompt: the first binding found is kept and each later
                        // one overwrites the second slot. With bindings A and D the label is "A /
                        // D"; with three bindings the middle one is dropped.
                        if (categoryIndex != -1) {
                            foreach (ControllerMap controllerMap in player.controllers.maps.GetAllMapsInCategory(categoryIndex, ControllerType.Keyboard)) {
                                foreach (ActionElementMap e in controllerMap.GetElementMapsWithAction(elementIdentifierId)) {
                                    if (actionElementMapButton == null) {
                                        actionElementMapButton = e;
                                    } else {
                                        actionElementMapButtonPositive = e;
                                    }
                                }
                            }
                        } else {
                            foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                                if (actionElementMapButton == null) {
                                    actionElementMapButton = e;
                                } else {
                                    actionElementMapButtonPositive = e;
                                }
                            }
                        }
                    } else {
                        // With a category, take the first binding with a non-zero element id
                        // across that category's keyboard maps in order; the outer break stops at
                        // the first map that supplied one.
                        if (categoryIndex != -1) {
                            foreach (ControllerMap controllerMap in player.controllers.maps.GetAllMapsInCategory(categoryIndex, ControllerType.Keyboard)) {
                                foreach (ActionElementMap e in controllerMap.GetElementMapsWithAction(elementIdentifierId)) {
                                    if (e.elementIdentifierId != 0) {
                                        actionElementMapButton = e;
                                        break;
                                    }
                                }
                                if (actionElementMapButton != null) {
                                    break;
                                }
                            }
                        } else {
                            // Without a category, take the first binding on the active keyboard
                            // itself. This may come back with element id 0, and then the mouse
                            // fallback below replaces it.
                            actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController, elementIdentifierId, false);
                        }
                    }
                } else {
                    // Button lookups skip bindings on element id 0; axis lookups take the first
                    // keyboard binding whose pole equals overrideControllerAxisContribution.
                    if (!isAxis) {
                        foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if (e.elementIdentifierId != 0) {
                                actionElementMapButton = e;
                                break;
                            }
                        }
                    } else {
                        foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if (e.axisContribution == overrideControllerAxisContribution) {
                                actionElementMapButton = e;
                                break;
                            }
                        }
                    }
                }

                // No keyboard binding, or one on element id 0, falls back to the first mouse
                // binding for the action.
                if ((actionElementMapButton == null || actionElementMapButton.elementIdentifierId == 0)) {
                    actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, elementIdentifierId, false);
                }

                // Nothing bound on keyboard or mouse yields a null sprite with an empty label,
                // which ChangeImageSpriteAndSize turns into a disabled image.
                if (actionElementMapButton == null) { toChange.img = null; toChange.txt = ""; return; }

                if (actionElementMapButton.controllerMap.controllerType == ControllerType.Mouse) {
                    // Mouse element ids 2 to 5 get their own sprite and no label. Any other id
                    // uses the keycap with text from GetMouseText; for example, id 7 gives "Mouse
                    // Button 5".
                    switch (actionElementMapButton.elementIdentifierId) {
                        case 5: toChange.img = InputVisual.singleton.mouseSpriteInfo.MiddleMouse; toChange.txt = ""; return;
                        case 3: toChange.img = InputVisual.singleton.mouseSpriteInfo.LeftMouse; toChange.txt = ""; return;
                        case 4: toChange.img = InputVisual.singleton.mouseSpriteInfo.RightMouse; toChange.txt = ""; return;
                        case 2: toChange.img = InputVisual.singleton.mouseSpriteInfo.DefaultMouse; toChange.txt = ""; return;
                        default: toChange.img = InputVisual.singleton.generickeyboardSprite; toChange.txt = InputVisual.singleton.GetMouseText(actionElementMapButton.elementIdentifierId); return;
                    }
                } else {
                    toChange.img = InputVisual.singleton.generickeyboardSprite;
                    // The key label is the KeyCode enum name of the binding. In the text-only axis
                    // case the second binding's name is appended after " / ".
                    toChange.txt = actionElementMapButton.keyboardKeyCode.ToString();
                    if (actionElementMapButtonPositive != null) {
                        toChange.txt += " / " + actionElementMapButtonPositive.keyboardKeyCode.ToString();
                    }
                }
            } else {
                // Controller types other than joystick, keyboard and mouse get the explicit
                // missing sprite and label.
                toChange.img = InputVisual.singleton.missingSprite;
                toChange.txt = InputVisual.singleton.missingText;
            }
        }

        /// <summary>
        /// Same resolution as the Player overload, but for a given controller. ForceKeyboard and
        /// overrideController do not apply, and the controller's own type picks the branch. Its
        /// keyboard and mouse search is written line for line like the Player overload's.
        /// </summary>
        public static void GetGlyph(GlyphInfo toChange, Controller controller, int elementIdentifierId, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal, Pole overrideControllerAxisContribution = Pole.Positive, int categoryIndex = -1, bool justText = false) {
            if(InputVisual.singleton.DisplayType == InputVisualDisplay.DisableInputVisual) { toChange.img = InputVisual.singleton.missingSprite; toChange.txt = ""; return; }
            Player player = null;
            // Bindings are read from the first player in the list, or from the system player when
            // the list is empty, whichever player actually owns the controller.
            if (ReInput.players.Players.Count > 0) {
                player = ReInput.players.Players[0];
            } else {
                player = ReInput.players.SystemPlayer;
            }
            if (glyphType == GlyphEntry.GlyphType.ForceButton) { isAxis = false; glyphType = GlyphEntry.GlyphType.Normal; }

            // A joystick is handed straight to the controller-entry lookup, and the label is
            // cleared because gamepad prompts are sprite only.
            if (controller.type == ControllerType.Joystick) {
                toChange.img = UIParams.Instance.currentInputVisualControllers.GetGlyph(controller, player, elementIdentifierId, isAxis, glyphType, ControllerType.Joystick, categoryIndex, overrideControllerAxisContribution);
                toChange.txt = "";
                return;
            } else if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse) {
                ActionElementMap actionElementMapButton = null;
                ActionElementMap actionElementMapButtonPositive = null;
                if (controller.type != ControllerType.Mouse) {//keyboard get first
                    if (isAxis && (glyphType == GlyphEntry.GlyphType.Positive || glyphType == GlyphEntry.GlyphType.Negative)) {
                        foreach (ActionElementMap ae in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if ((ae.axisContribution == Pole.Positive && glyphType == GlyphEntry.GlyphType.Positive) || (ae.axisContribution == Pole.Negative && glyphType == GlyphEntry.GlyphType.Negative)) {
                                actionElementMapButton = ae;
                                break;
                            }
                        }
                    } else if (isAxis && justText) {
                        if (categoryIndex != -1) {
                            foreach (ControllerMap controllerMap in player.controllers.maps.GetAllMapsInCategory(categoryIndex, ControllerType.Keyboard)) {
                                foreach (ActionElementMap e in controllerMap.GetElementMapsWithAction(elementIdentifierId)) {
                                    if (actionElementMapButton == null) {
                                        actionElementMapButton = e;
                                    } else {
                                        actionElementMapButtonPositive = e;
                                    }
                                }
                            }
                        } else {
                            foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                                if (actionElementMapButton == null) {
                                    actionElementMapButton = e;
                                } else {
                                    actionElementMapButtonPositive = e;
                                }
                            }
                        }
                    } else {
                        if (categoryIndex != -1) {
                            foreach (ControllerMap controllerMap in player.controllers.maps.GetAllMapsInCategory(categoryIndex, ControllerType.Keyboard)) {
                                foreach (ActionElementMap e in controllerMap.GetElementMapsWithAction(elementIdentifierId)) {
                                    if (e.elementIdentifierId != 0) {
                                        actionElementMapButton = e;
                                        break;
                                    }
                                }
                                if (actionElementMapButton != null) {
                                    break;
                                }
                            }
                        } else {
                            // Without a category, the first binding on the given keyboard is used;
                            // it may have element id 0 and then take the mouse fallback below.
                            actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(controller, elementIdentifierId, false);
                        }
                    }
                } else {
                    if (!isAxis) {
                        foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if (e.elementIdentifierId != 0) {
                                actionElementMapButton = e;
                                break;
                            }
                        }
                    } else {
                        foreach (ActionElementMap e in player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, elementIdentifierId, false)) {
                            if (e.axisContribution == overrideControllerAxisContribution) {
                                actionElementMapButton = e;
                                break;
                            }
                        }
                    }
                }

                // The mouse fallback and the result formatting from here on match the Player
                // overload exactly.
                if ((actionElementMapButton == null || actionElementMapButton.elementIdentifierId == 0)) {
                    actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, elementIdentifierId, false);
                }

                if (actionElementMapButton == null) { toChange.img = null; toChange.txt = ""; return; }

                if (actionElementMapButton.controllerMap.controllerType == ControllerType.Mouse) {
                    switch (actionElementMapButton.elementIdentifierId) {
                        case 5: toChange.img = InputVisual.singleton.mouseSpriteInfo.MiddleMouse; toChange.txt = ""; return;
                        case 3: toChange.img = InputVisual.singleton.mouseSpriteInfo.LeftMouse; toChange.txt = ""; return;
                        case 4: toChange.img = InputVisual.singleton.mouseSpriteInfo.RightMouse; toChange.txt = ""; return;
                        case 2: toChange.img = InputVisual.singleton.mouseSpriteInfo.DefaultMouse; toChange.txt = ""; return;
                        default: toChange.img = InputVisual.singleton.generickeyboardSprite; toChange.txt = InputVisual.singleton.GetMouseText(actionElementMapButton.elementIdentifierId); return;
                    }
                } else {
                    toChange.img = InputVisual.singleton.generickeyboardSprite;
                    toChange.txt = actionElementMapButton.keyboardKeyCode.ToString();
                    if (actionElementMapButtonPositive != null) {
                        toChange.txt += " / " + actionElementMapButtonPositive.keyboardKeyCode.ToString();
                    }
                }
            } else {
                toChange.img = InputVisual.singleton.missingSprite;
                toChange.txt = InputVisual.singleton.missingText;
            }
        }

        /// <summary>
        /// Convenience form for an InputAction, with no device override, no category and no
        /// explicit controller. It therefore follows the last active controller and DisplayType
        /// like the id overload with defaults.
        /// </summary>
        public static void GetGlyph(GlyphInfo toChange, Player player, InputAction inputAction, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal) {
            GetGlyph(toChange, player, inputAction.id, isAxis, glyphType, false, ControllerType.Joystick, Pole.Positive, - 1, false, null);
        }

        /// <summary>
        /// Label for mouse buttons without a dedicated sprite. Ids above 5 are shown as the id
        /// minus 2 (id 6 gives "Mouse Button 4"), and ids up to 5 give an empty label.
        /// </summary>
        string GetMouseText(int elementIdentifierID) {
            if (elementIdentifierID > 5) {
                return "Mouse Button " + (elementIdentifierID - 2).ToString();
            }
            return "";
        }

        /// <summary>
        /// Returns the bound element's name from the chosen HardwareJoystickMap for a gamepad, or
        /// the KeyCode name for a keyboard. Mouse, other types, or a missing mapping or binding
        /// give an empty string.
        /// </summary>
        public static string GetMappingName(Player player, int actionID) {
            Controller lastActiveController = GetLastActiveController(player);
            // A null last active controller also takes the gamepad branch, where GetDesiredMapping
            // falls back to the default map.
            if (lastActiveController == null || lastActiveController.type == ControllerType.Joystick) {
                var theMapping = UIParams.Instance.currentInputVisualControllers.GetDesiredMapping(lastActiveController);
                if (theMapping == null) return "";
                // The binding is searched by the last active controller type and passes true for
                // the flag where the glyph lookups pass false.
                ActionElementMap actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(GetLastActiveControllerType(player), actionID, true);
                if (actionElementMapButton == null) return "";
                // The element id from the player's binding is looked up in the hardware map to get
                // that element's name.
                return theMapping.mapping.GetElementIdentifier(actionElementMapButton.elementIdentifierId).name;
            } else if (lastActiveController.type == ControllerType.Keyboard) {
                ActionElementMap actionElementMapButton = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController, actionID, true);
                if (actionElementMapButton == null) return "";
                return actionElementMapButton.keyboardKeyCode.ToString();
            }
            return "";
        }

        /// <summary>
        /// Gives the TMP sprite asset of the gamepad mapping chosen for the last active controller,
        /// for inline sprites in TextMesh Pro. Keyboard, mouse or a missing mapping give null.
        /// </summary>
        public static TMP_SpriteAsset GetMappingSpriteAsset(Player player) {
            Controller lastActiveController = GetLastActiveController(player);
            if (lastActiveController == null || lastActiveController.type == ControllerType.Joystick) {
                var theMapping = UIParams.Instance.currentInputVisualControllers.GetDesiredMapping(lastActiveController);
                if (theMapping == null) return null;
                return theMapping.spriteAsset;
            } else if (lastActiveController.type == ControllerType.Keyboard) {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Inspector-configured glyph set for one device family. It holds hardware maps with
        /// per-element sprites, a default map index, and an action-to-element fallback table.
        /// </summary>
        [Serializable]
        public class ControllerEntry {
            /// <summary>
            /// Editor fold state, kept out of serialization.
            /// </summary>
            [NonSerialized]
            public bool fold = false;
            public string name = "";
            public ControllerType controllerType;
            public RuntimePlatform platform;
            /// <summary>
            /// Index into allMapping, used when the controller is not a joystick or when no
            /// mapping's ControllerName equals the joystick name. An out-of-range value is caught
            /// in GetDesiredMapping and yields null.
            /// </summary>
            public int defaultMapIndex;

            public bool controllerMapFold { get; set; } = false;

            /// <summary>
            /// One hardware layout: mapping is matched by ControllerName, glyphs are looked up by
            /// element id, and spriteAsset serves inline text sprites.
            /// </summary>
            [Serializable]
            public class ControllerMapAndGlyphs {
                public bool fold { get; set; } = false;
                public TMP_SpriteAsset spriteAsset;
                public HardwareJoystickMap mapping;
                public GlyphEntry[] glyphs;
            }

            /// <summary>
            /// Element id to assume for an action when GetGlyph has no controller to search.
            /// </summary>
            [Serializable]
            public class ControllerActionElementFallback {
                public bool fold { get; set; } = false;
                public int actionId = 0;
                public int elementIdentifierId = 0;
            }

            /// <summary>
            /// Consulted only when ControllerEntry.GetGlyph receives a null controller.
            /// </summary>
            public ControllerActionElementFallback[] ControllerMapFallback;

            /// <summary>
            /// When this is empty, GetGlyph returns missingSprite and GetDesiredMapping returns
            /// null.
            /// </summary>
            public ControllerMapAndGlyphs[] allMapping;

            /// <summary>
            /// Picks the first mapping, in array order, whose ControllerName equals the joystick's
            /// name. Null, keyboard and mouse controllers, or a joystick with no match, get
            /// allMapping[defaultMapIndex].
            /// </summary>
            public ControllerMapAndGlyphs GetDesiredMapping(Controller controller) {
                if(allMapping.Length == 0) { return null; }
                try {
                    Joystick joystick = controller as Joystick;
                    if (joystick != null) {
                        for (int i = 0; i < allMapping.Length; i++) {
                            if (allMapping[i] != null && allMapping[i].mapping) {
                                if (allMapping[i].mapping.ControllerName == joystick.name) {
                                    return allMapping[i];
                                }
                            }
                        }
                    }
                    return allMapping[defaultMapIndex];
                } catch (Exception e) {
                    // Any exception here, such as a bad defaultMapIndex, is logged and reported as
                    // no mapping.
                    MagicDebug.DebugLogException(e);
                    return null;
                }
            }

            /// <summary>
            /// Linear search returning the first fallback element id listed for the action, or -1
            /// when the action has no entry.
            /// </summary>
            private int GetFallBackElementIdentifierId(int actionId) {
                foreach (ControllerActionElementFallback element in ControllerMapFallback) {
                    if (element.actionId == actionId) {
                        return element.elementIdentifierId;
                    }
                }
                return -1;
            }
            
            /// <summary>
            /// Gamepad sprite lookup in three steps: choose the hardware mapping for c, find an
            /// element id bound to the action, then return the sprite for glyphType from the first
            /// glyph row with that id. Each failure returns missingSprite rather than null.
            /// </summary>
            public Sprite GetGlyph(Controller c, Player p, int actionId, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal, ControllerType controllerType = ControllerType.Joystick, int inputCategory = -1, Pole overrideControllerAxisContribution = Pole.Positive) {
                if (allMapping == null || allMapping.Length == 0) { return InputVisual.singleton.missingSprite; }

                int elementId = -1;
                var desiredMapping = GetDesiredMapping(c);

                if (desiredMapping != null) {

                    List<ActionElementMap> actionElementMapButton = new List<ActionElementMap>();

                    // With no controller, the fallback table is tried first. Only when it has no
                    // entry are the player's maps searched: axes by controllerType, and buttons
                    // with the overload that takes no controller type.
                    if (c == null) {
                        elementId = GetFallBackElementIdentifierId(actionId);
                        if (elementId == -1) {
                            if (isAxis) {
                                p.controllers.maps.GetAxisMapsWithAction(controllerType, actionId, false, actionElementMapButton);
                            } else {
                                actionElementMapButton.Add(p.controllers.maps.GetFirstElementMapWithAction(actionId, false));
                            }
                        }
                    } else {
                        // With a controller and a category, every binding of the action in that
                        // category's maps of controllerType is gathered. Without a category, axes
                        // collect all axis bindings and buttons only the first one.
                        if (inputCategory == -1) {
                            if (isAxis) {
                                p.controllers.maps.GetAxisMapsWithAction(controllerType, actionId, false, actionElementMapButton);
                            } else {
                                actionElementMapButton.Add(p.controllers.maps.GetFirstElementMapWithAction(controllerType, actionId, false));
                            }
                        } else {
                            foreach (ControllerMap controllerMap in p.controllers.maps.GetAllMapsInCategory(inputCategory, controllerType)) {
                                actionElementMapButton.AddRange(controllerMap.GetElementMapsWithAction(actionId, false));
                            }
                        }
                    }

                    actionElementMapButton = actionElementMapButton.RemoveNull();

                    if (actionElementMapButton.Count > 0) {
                        try {
                            // Prefer the binding whose pole matches
                            // overrideControllerAxisContribution (Positive by default), else the
                            // first. For example, bindings [Negative on element 1, Positive on
                            // element 2] give element 2.
                            var foundEle = actionElementMapButton.FirstOrDefault(a => a.axisContribution == overrideControllerAxisContribution) ?? actionElementMapButton.FirstOrDefault();
                            if (foundEle != null) {
                                elementId = foundEle.elementIdentifierId;
                            }
                        } catch { }
                    }

                    // A fallback element id also arrives here, so fallback entries show a sprite
                    // only if the glyphs array has a row with that element id.
                    if (elementId != -1) {
                        // The first row whose elementId matches ends the search, even when its
                        // sprite for glyphType is empty.
                        for (int i = 0; i < desiredMapping.glyphs.Length; i++) {
                            if (desiredMapping.glyphs[i].elementId == elementId) {
                                var theSprite = desiredMapping.glyphs[i].GetGlyph(glyphType);
                                if (theSprite != null) { return theSprite; } else { return InputVisual.singleton.missingSprite; }
                            }
                        }
                    }
                }
                return InputVisual.singleton.missingSprite;
            }
        }

        [Serializable]
        public class GlyphEntry {
            /// <summary>
            /// Normal and ForceButton both read glyph; Positive and Negative read the half-axis
            /// sprites. The InputVisual GetGlyph overloads rewrite ForceButton to Normal before
            /// calling down.
            /// </summary>
            public enum GlyphType {
                Normal,
                Positive,
                Negative,
                ForceButton
            }
            /// <summary>
            /// Compared with the element id of the action's binding, as found by
            /// ControllerEntry.GetGlyph.
            /// </summary>
            public int elementId;
            public Sprite glyph;
            public Sprite positiveGlyph;
            public Sprite negativeGlyph;

            /// <summary>
            /// Returns the sprite stored for the type, which may be null; ControllerEntry.GetGlyph
            /// replaces a null with missingSprite.
            /// </summary>
            public Sprite GetGlyph(GlyphType type = GlyphType.Normal) {
                Sprite tempSprite = InputVisual.singleton.missingSprite;
                switch (type) {
                    case GlyphType.Positive:
                        tempSprite = positiveGlyph;
                        break;
                    case GlyphType.Negative:
                        tempSprite = negativeGlyph;
                        break;
                    default:
                        tempSprite = glyph;
                        break;
                }
                return tempSprite;
            }
        }

        /// <summary>
        /// Picks the controller to show prompts for: Rewired's last active controller, else the
        /// first joystick, else the keyboard. Returns null at once when p or its controllers are
        /// null; otherwise the player is recorded for Update.
        /// </summary>
        public static Controller GetLastActiveController(Player p) {
            if (p == null || p.controllers == null) return null;
            Controller lastActiveController = p.controllers.GetLastActiveController();

            if (lastActiveController == null) {
                if (p.controllers.joystickCount > 0) {
                    lastActiveController = p.controllers.Joysticks[0];
                } else {
                    lastActiveController = p.controllers.Keyboard;
                }
            }

            // Recording the player is what lets Update start polling, and a call with a different
            // player switches the polled player.
            InputVisual.singleton.currentPlayer = p;
            return lastActiveController;
        }

        /// <summary>
        /// Same resolution as GetLastActiveController but returns only the type, defaulting to
        /// Joystick when no player or controller is available.
        /// </summary>
        public static ControllerType GetLastActiveControllerType(Player p) {
            if (p == null || p.controllers == null) return ControllerType.Joystick;
            Controller lastActiveController = p.controllers.GetLastActiveController();

            if (lastActiveController == null) {
                if (p.controllers.joystickCount > 0) {
                    lastActiveController = p.controllers.Joysticks[0];
                } else {
                    lastActiveController = p.controllers.Keyboard;
                }
            }

            InputVisual.singleton.currentPlayer = p;

            if (lastActiveController == null) return ControllerType.Joystick;
            return lastActiveController.type;
        }

        /// <summary>
        /// Applies a GlyphInfo to a UI Image and Text. Height follows initialHeight (or the current
        /// image height when 0), and width grows by 20% of the sprite width per label character.
        /// For example, height 50, a 100x100 sprite and label "A" give scale 0.5 and a 60x50 rect;
        /// with no label the rect is 50x50.
        /// </summary>
        public static void ChangeImageSpriteAndSize(GlyphInfo glyphInfo, Image img, Text text, float initialHeight = 0, bool changeSize = true) {
            if (glyphInfo != null) {
                if (img) {
                    if (glyphInfo.img) {
                        img.enabled = true;
                        if (initialHeight == 0) {
                            initialHeight = img.rectTransform.sizeDelta.y;
                        }
                        // The sprite goes into overrideSprite, which leaves the Image's assigned
                        // sprite field untouched.
                        img.overrideSprite = glyphInfo.img;

                        if (changeSize) {
                            // Scale from sprite pixels to UI units, so a sprite of its own height
                            // maps onto initialHeight.
                            float sizeRatioTo100Base = initialHeight / (img.overrideSprite != null ? img.overrideSprite.rect.size.y : 100f);
                            float spriteRatio = img.overrideSprite.rect.size.y / img.overrideSprite.rect.size.x;
                            float finalSpriteWidthSize = img.overrideSprite.rect.size.x * (1f + 0.2f * glyphInfo.txt.Length);
                            // With a label, the height is the sprite width times the scale, which
                            // equals initialHeight only for square sprites. Without a label, the
                            // sprite's aspect ratio is kept.
                            img.rectTransform.sizeDelta = new Vector2(finalSpriteWidthSize * sizeRatioTo100Base, glyphInfo.txt.Length > 0 ? img.overrideSprite.rect.size.x * sizeRatioTo100Base : finalSpriteWidthSize * spriteRatio * sizeRatioTo100Base);
                        }
                        // Reset to Simple here; the image becomes Sliced below only when a label
                        // is shown over it.
                        img.type = Image.Type.Simple;
                    } else {
                        img.enabled = false;
                    }
                }
                if (text) {
                    text.text = glyphInfo.txt;
                    text.transform.localScale = Vector3.one;
                    // Label over an image: the text is centred and sized to the image minus
                    // padding, and the image switches to 9-slice so the keycap border keeps its
                    // thickness while stretched.
                    if (img && !string.IsNullOrEmpty(text.text)) {
                        text.rectTransform.pivot = new Vector2(.5f, .5f);
                        text.rectTransform.anchoredPosition = Vector3.zero;
                        text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, img.rectTransform.sizeDelta.x - InputVisual.singleton.keyboardTextwidthOffset * 2f);
                        text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, img.rectTransform.sizeDelta.y);
                        img.type = Image.Type.Sliced;
                        if (img.overrideSprite || img.sprite) {
                            // The multiplier is sprite height over rect height, for example 100 /
                            // 50 = 2, which scales the slice borders to the new rect height.
                            img.pixelsPerUnitMultiplier = (img.overrideSprite ? img.overrideSprite : img.sprite).rect.height / img.rectTransform.sizeDelta.y;
                        }
                    }

                    // Position is zeroed again after a delay of two frame times, and the callback
                    // does nothing if the text has been destroyed in the meantime.
                    MagicUtility.RunAfter(() => {
                        if (!text) return;
                        text.rectTransform.anchoredPosition = Vector3.zero;
                    }, Time.deltaTime * 2);
                }
            }
        }

        /// <summary>
        /// Stops the coroutine passed in before starting a new fade, so a caller that keeps the
        /// returned handle runs one fade at a time. Returns null when either component is missing.
        /// </summary>
        public static Coroutine ChangeImageSpriteAndTextAlpha(Coroutine run, SpriteRenderer img, TextMesh text, float speed, float desiredAlpha, bool clearAfter = false) {
            if(!img || !text) { return null; }
            if(run != null) { InputVisual.singleton.StopCoroutine(run); }
            run = InputVisual.singleton.StartCoroutine(ChangeSpriteAndTextAlphaRun(img, text, speed, desiredAlpha, clearAfter));
            return run;
        }

        /// <summary>
        /// Moves both alphas toward desiredAlpha by deltaTime*0.33*speed each frame. For example,
        /// speed 3 at 0.02 s per frame steps about 0.0198, so fading from 1 to 0 takes about 51
        /// frames. RGB is captured once at the start.
        /// </summary>
        static System.Collections.IEnumerator ChangeSpriteAndTextAlphaRun(SpriteRenderer img, TextMesh text, float speed, float desiredAlpha, bool clearAfter = false) {
            if (!img || !text) { yield break; }
            Color imgCol = img.color;
            Color textCol = text.color;

            // Ends when the image reaches the target alpha or is destroyed. Only the image's alpha
            // is tested, so the text reaches the target only if it started no further from it.
            while (img != null && img.color.a != desiredAlpha) {
                imgCol.a = Mathf.MoveTowards(img.color.a, desiredAlpha, Time.deltaTime * 0.33f * speed);
                img.color = imgCol;
                textCol.a = Mathf.MoveTowards(text.color.a, desiredAlpha, Time.deltaTime * 0.33f * speed);
                text.color = textCol;
                yield return null;
            }

            // Clearing happens after the fade completes, or at once if the image was destroyed
            // during it.
            if (clearAfter) {
                ClearGlyph(img, text);
            }
        }

        /// <summary>
        /// Hides a UI prompt: disables the image without touching its sprite and blanks the text.
        /// </summary>
        public static void ChangeImageSpriteAndSizeToHiden(Image img, Text text) {
            if (img) {
                img.enabled = false;
            }
            if (text) {
                text.text = "";
                text.transform.localScale = Vector3.one;
            }
        }
        /// <summary>
        /// World-space counterpart of ChangeImageSpriteAndSize, in SpriteRenderer size units. Width
        /// is 1 plus 0.3 per label character; height is 1 with a label, else width times the
        /// sprite's height/width ratio. For example, "Tab" gives 1.9 x 1, and a 64x32 sprite with
        /// no label gives 1 x 0.5.
        /// </summary>
        public static void ChangeSpriteAndSize(GlyphInfo glyphInfo, SpriteRenderer img, TextMesh text, bool changeSize = true) {
            if (glyphInfo != null) {
                if (img) {
                    if (glyphInfo.txt != "") {
                        img.drawMode = SpriteDrawMode.Sliced;
                    } else {
                        img.drawMode = SpriteDrawMode.Simple;
                    }
                    // The renderer is enabled even when glyphInfo.img is null; sizing is then
                    // skipped.
                    img.enabled = true;
                    img.sprite = glyphInfo.img;
                    if (changeSize && img.sprite) {
                        float spriteRatio = img.sprite.rect.size.y / img.sprite.rect.size.x;
                        float finalSpriteWidthSize = 1f * (1f + 0.3f * glyphInfo.txt.Length);
                        img.size = new Vector2(finalSpriteWidthSize, glyphInfo.txt.Length > 0 ? 1 : finalSpriteWidthSize*spriteRatio);
                    }
                }
                if (text) {
                    text.text = glyphInfo.txt;
                }
            }
        }

        /// <summary>
        /// Uses the first SpriteRenderer and TextMesh found on the holder or its children, such as
        /// the object from InitInputGlyph, with sizing on.
        /// </summary>
        public static void ChangeSpriteAndSize(GlyphInfo glyphInfo, GameObject buttonHolder) {
            SpriteRenderer img = buttonHolder.GetComponentInChildren<SpriteRenderer>();
            TextMesh text = buttonHolder.GetComponentInChildren<TextMesh>();
            ChangeSpriteAndSize(glyphInfo, img, text);
        }

        /// <summary>
        /// Clears sprite and text but leaves the renderer enabled, after which IsGlyphActive
        /// reports false.
        /// </summary>
        public static void ClearGlyph(GameObject buttonHolder) {
            if (buttonHolder == null) { return; }

            SpriteRenderer img = buttonHolder.GetComponentInChildren<SpriteRenderer>();
            if (img != null) { img.sprite = null; }

            TextMesh text = buttonHolder.GetComponentInChildren<TextMesh>();
            if (text != null) { text.text = string.Empty; }
        }
        public static void ClearGlyph(SpriteRenderer img, TextMesh text) {
            if (img != null) { img.sprite = null; }
            if (text != null) { text.text = string.Empty; }
        }

        /// <summary>
        /// A glyph counts as active when the first SpriteRenderer under the holder has a sprite or
        /// the first TextMesh has text.
        /// </summary>
        public static bool IsGlyphActive(GameObject buttonHolder) {
            if (buttonHolder == null) { return false; }

            SpriteRenderer img = buttonHolder.GetComponentInChildren<SpriteRenderer>();
            if (img != null && img.sprite != null) { return true; }

            TextMesh text = buttonHolder.GetComponentInChildren<TextMesh>();
            if (text != null && !string.IsNullOrEmpty(text.text)) { return true; }

            return false;
        }

        /// <summary>
        /// Returns a reusable glyph object under the holder. A direct child with the glyph name is
        /// kept if it has both a SpriteRenderer and a TextMesh, otherwise it is destroyed and
        /// replaced by a new instance of UIButtonControl. Returns null when the holder or the
        /// prefab is missing.
        /// </summary>
        public static GameObject InitInputGlyph(GameObject buttonHolder) {
            if (buttonHolder == null || InputVisual.singleton.UIButtonControl == null) { return null; }

            Transform glyph = buttonHolder.transform.Find(INPUT_GLYPH_NAME);
            if (glyph != null) {
                SpriteRenderer img = glyph.GetComponentInChildren<SpriteRenderer>();
                TextMesh text = glyph.GetComponentInChildren<TextMesh>();
                if (img != null && text != null) {
                    return glyph.gameObject;
                } else {
                    MagicGameObject.Destroy(glyph.gameObject, false);
                }
            }

            // The new instance is parented to the holder, renamed so the next call finds it, and
            // placed at the holder's origin at unit scale.
            GameObject instance = Instantiate(InputVisual.singleton.UIButtonControl, buttonHolder.transform);
            instance.name = INPUT_GLYPH_NAME;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;

            return instance;
        }

        #endregion

        /// <summary>
        /// Recomputed in each Update: true when any assigned joystick has a hardware name other
        /// than the two strings listed there.
        /// </summary>
        public bool AsValidControllerConnected { get; set; }

        public void Update() {
            if (!ReInput.isReady) { return; }
            AsValidControllerConnected = false;
            // Reset every frame and then set by scanning all joysticks, so a disconnect clears it
            // on the next frame.
            for (int i = 0; i < ReInput.controllers.joystickCount; i++) {
                if (ReInput.controllers.IsJoystickAssigned(ReInput.controllers.Joysticks[i])) {
                    if (ReInput.controllers.Joysticks[i].hardwareName != "Virtual" && ReInput.controllers.Joysticks[i].hardwareName != "uinput-fpc") {
                        AsValidControllerConnected = true;
                    }
                }
            }
            // currentPlayer changes only through GetLastActiveController and
            // GetLastActiveControllerType; this call records the same player again.
            tmpControllerType = GetLastActiveControllerType(currentPlayer);
            // The event fires once per change, with the new type; tmpControllerType only holds the
            // value for this comparison.
            if (currentControllerType != tmpControllerType) {
                currentControllerType = tmpControllerType;
                if (OnChangeControllerType != null) {
                    OnChangeControllerType.Invoke(currentControllerType);
                }
            }
        }

        /// <summary>
        /// Cycles Normal to ForceKeyboard to DisableInputVisual and back to Normal, always acting
        /// on the singleton even if called on another instance.
        /// </summary>
        public void SwitchBetweenDisplayMode() {
            switch (InputVisual.singleton.DisplayType) {
                case InputVisualDisplay.Normal: InputVisual.singleton.DisplayType = InputVisualDisplay.ForceKeyboard; break;
                case InputVisualDisplay.ForceKeyboard: InputVisual.singleton.DisplayType = InputVisualDisplay.DisableInputVisual; break;
                case InputVisualDisplay.DisableInputVisual: InputVisual.singleton.DisplayType = InputVisualDisplay.Normal; break;
            }
        }

        /// <summary>
        /// True only when the given platform and the running platform are both Windows player or
        /// Windows editor, so a Windows entry matches in either of those contexts.
        /// </summary>
        public bool WindowsException(RuntimePlatform platform) { if ((platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor) && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)) { return true; } return false; }
    }
}
