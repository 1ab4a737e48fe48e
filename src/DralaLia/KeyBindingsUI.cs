/*
 * Builds a Unity menu where each Rewired player picks a control source and rebinds actions. The
 * sources are keyboard plus mouse, a joystick, or none. Start creates one row per modifiable
 * action, wires the buttons, then forces player 0. ChangeCurrentPlayer picks a source from what
 * the player already owns, and ChangeControlType moves keyboard, mouse and joystick ownership
 * between players and rebuilds the joystick dropdown. ReinitKeyBindingImage then pushes the player
 * id and controller type into every row. Rebinding runs two InputMapper listeners at once, one for
 * the joystick or keyboard map and one for the mouse. Their events stop both listeners, drop the
 * duplicate binding, copy the edited map to every player, and hide the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Magic;
using Magic.Helpers;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
    public class KeyBindingsUI : MonoBehaviour
    {
        /// <summary>
        /// Parent of all binding rows. It is switched off whenever the selected player has no
        /// usable controller.
        /// </summary>
        public GameObject keyBindingHolder;

        /// <summary>
        /// Row prefab. It must carry a KeyBindingElement on its root, because
        /// InitKeyBindingsElements reads it with GetComponent and uses the result at once.
        /// </summary>
        public GameObject keybindingsElementPrefab;

        /// <summary>
        /// Only groups flagged isUserModifiable get rows. Each created row is stored back into its
        /// info entry's Element.
        /// </summary>
        public KeyBindingsInfosData keyBindingsInfos;

        /// <summary>
        /// Index i in this array is treated as player id i when tabs are highlighted in
        /// ChangeCurrentPlayer.
        /// </summary>
        public KeyBindingButtonElement[] playersButton;
        public KeyBindingButtonElement joypadButton;
        public KeyBindingButtonElement keyboardButton;
        public KeyBindingButtonElement noControllerButton;
        public GameObject joypadNameGameObject;
        /// <summary>
        /// Either dropdown may be set. If both are, only this legacy one receives options, and
        /// JoystickValueChanged reads it first.
        /// </summary>
        public Dropdown joypadCombo;
        public TMP_Dropdown joypadTMPCombo;
        public GameObject noControllerAssignedPanel;
        public GameObject chooseKeyDialog;
        public Localize chooseKeyDialogText;

        /// <summary>
        /// Dialog text for a first listening attempt; chooseKeyRetryTerm is used when
        /// DisplayChooseKeyDialog is called with conflict true.
        /// </summary>
        [I2Term]
        public string chooseKeyTerm;
        [I2Term]
        public string chooseKeyRetryTerm;

        /// <summary>
        /// Label of the extra last dropdown entry, added only when no joystick could be given to
        /// the player.
        /// </summary>
        [I2Term]
        public string noControllerTerm;

        /// <summary>
        /// When false, selections only change what is shown; AddController and RemoveController are
        /// never called from this class.
        /// </summary>
        public bool changeAssignController = true;

        /// <summary>
        /// Set by the "no controller" choice. While true, ChangeControlType does not skip a request
        /// for the type already stored in controllerType.
        /// </summary>
        private bool noControllerAssignement = false;
        /// <summary>
        /// Keyboard or Joystick while mapping is shown; Custom marks the "no controller" state.
        /// </summary>
        private ControllerType controllerType;

        /// <summary>
        /// Filled in Start from every KeyBindingElement under the holder, so rows placed there by
        /// hand are handled like instantiated ones.
        /// </summary>
        protected List<KeyBindingElement> keyBindingList = new List<KeyBindingElement>();


        /// <summary>
        /// Listener for the joystick or keyboard map. lastContext keeps the context it was started
        /// with, so the event handlers know which binding was being replaced.
        /// </summary>
        private InputMapper inputMapper = null;
        private InputMapper.Context lastContext = null;

        /// <summary>
        /// Second listener, started only on keyboard so a mouse button can also be bound.
        /// mouseLastContext is null whenever it was not started.
        /// </summary>
        private InputMapper mouseInputMapper = null;
        private InputMapper.Context mouseLastContext = null;

        /// <summary>
        /// All connected joysticks, in the same order as the dropdown options, whether or not they
        /// are assigned.
        /// </summary>
        private List<Joystick> avalaibleJoysticks = new List<Joystick>();

        private CanvasGroup canvasGroup;
        /// <summary>
        /// Pending hide coroutine started by the error, cancel and stop handlers. Only
        /// DisplayChooseKeyDialog resets it, so each dialog showing allows one such hide.
        /// </summary>
        private Coroutine hideDialog;

        /// <summary>
        /// Rewired player id whose bindings are shown.
        /// </summary>
        public int CurrentPlayer { get; set; }

        /// <summary>
        /// Joystick shown as selected in the dropdown; null when the player has none.
        /// </summary>
        private Joystick currentJoystick = null;


        /// <summary>
        /// Cached Player for CurrentPlayer, looked up again by AutoAssignJoypad when missing or
        /// holding another id.
        /// </summary>
        private Player CurrentPlayerComp { get; set; }

        /// <summary>
        /// Raised while the code itself sets dropdown values, so JoystickValueChanged returns early
        /// instead of reassigning controllers.
        /// </summary>
        private bool disableJoystickValueChange = false;

        private void Awake()
        {
        }

        // Use this for initialization
        public void Start()
        {
            // Needed by DisplayChooseKeyDialog and HideChooseKeyDialog, which toggle menu
            // interaction through it.
            canvasGroup = GetComponent<CanvasGroup>();

            CurrentPlayer = 0;

            controllerType = ControllerType.Keyboard;
            joypadNameGameObject.SetActive(false);

            // Both listeners must exist before any row can call ChangeInput.
            InitInputMapper();

            // Rows must be instantiated before the next line collects them from the holder.
            InitKeyBindingsElements();

            keyBindingList.AddRange(keyBindingHolder.GetComponentsInChildren<KeyBindingElement>());

            InitButtonElements();


            // Gives each row a reference back to this manager.
            foreach (var item in keyBindingList)
            {
                item.KeyBindingsManager = this;
            }


            // Forced because CurrentPlayer is already 0 here; an unforced call would return
            // without refreshing anything.
            ChangeCurrentPlayer(0, true);
        }

        /// <summary>
        /// Builds one row per entry of each user-modifiable group. It copies the label term, action
        /// id, category and axis settings into the row's image component. Each row's glyph type is
        /// chosen from isAxis and axisContribution.
        /// </summary>
        protected virtual void InitKeyBindingsElements()
        {
            for (int i = 0; i < keyBindingsInfos.keyBindingsGroup.Count; i++)
            {
                if (keyBindingsInfos.keyBindingsGroup[i].isUserModifiable == false)
                {
                    continue;
                }

                for (int j = 0; j < keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo.Count; j++)
                {
                    // Each row is parented to the holder, so its order follows the group and entry
                    // order of the data.
                    var instance = Instantiate(keybindingsElementPrefab, keyBindingHolder.transform);
                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element = instance.GetComponent<KeyBindingElement>();

                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.actionText.Term = keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].actionTextTerm;

                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.ActionNeeded = keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].ActionID;
                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.actionCategory = keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].actionCategory;

                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.isAxis = keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].isAxis;
                    keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.axisContribution = keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].axisContribution;

                    // A Positive axis entry gets the Positive glyph and a Negative one the
                    // Negative glyph. A non-axis entry gets Normal. Any other pole leaves the
                    // prefab's glyph type as it was.
                    if (keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].isAxis)
                    {
                        switch (keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].axisContribution)
                        {
                            case Pole.Positive:
                                keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.glyphType = InputVisual.GlyphEntry.GlyphType.Positive;
                                break;
                            case Pole.Negative:
                                keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.glyphType = InputVisual.GlyphEntry.GlyphType.Negative;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        keyBindingsInfos.keyBindingsGroup[i].keyBindingsElementsInfo[j].Element.changeImgCmp.glyphType = InputVisual.GlyphEntry.GlyphType.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each player tab and each source button a reference back to this manager.
        /// </summary>
        protected virtual void InitButtonElements()
        {
            for (int i = 0; i < playersButton.Length; ++i)
            {
                playersButton[i].KeyBindings = this;
            }

            joypadButton.KeyBindings = this;
            keyboardButton.KeyBindings = this;
            noControllerButton.KeyBindings = this;
        }


        /// <summary>
        /// Runs on every enable, so the screen always reopens on player 0. On first enable Unity
        /// calls it before Start, which then repeats the forced call once the rows exist.
        /// </summary>
        public void OnEnable()
        {
            ChangeCurrentPlayer(0, true);
        }

        public void Update()
        {
            // Polled every frame so a joystick button press is caught while the screen is open.
            AutoAssignJoypad();
        }

        /// <summary>
        /// When there is multiple joystick plugged, at screen display, we don't know wich joystick as been pressed
        /// So we assume that a button has been pressed by player 1 and as no controller assigned.
        /// </summary>
        public void AutoAssignJoypad()
        {
            // Refreshes the cached Player only when needed, avoiding a LINQ lookup every frame.
            if (CurrentPlayerComp == null || CurrentPlayerComp.id != CurrentPlayer)
            {
                CurrentPlayerComp = ReInput.players.Players.Where(pl => pl.id == CurrentPlayer).FirstOrDefault();
            }


            for (int i = 0; i < ReInput.controllers.joystickCount; i++)
            {

                // Only a joystick that no player owns and that had a button pressed this frame is
                // considered.
                if (ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[i]) == false && ReInput.controllers.Joysticks[i].GetAnyButtonDown())
                {
                    // Prefers another player with neither keyboard nor joystick, then the current
                    // player if it has neither; null when every player has a source.
                    Player player = GetNoAssignmentPlayer(CurrentPlayerComp);

                    if (player == null)
                    {
                        // No free player, so scanning stops for this frame.
                        break;
                    }

                    if (changeAssignController)
                    {
                        // The second argument removes the joystick from any other player first.
                        player.controllers.AddController(ReInput.controllers.Joysticks[i], true);
                    }

                    // Example: player 0 uses the keyboard, player 1 has nothing, and the view is
                    // on player 0. An unassigned pad is pressed, it goes to player 1, and the view
                    // stays unchanged.
                    if (player != CurrentPlayerComp)
                    {
                        break;
                    }

                    // The pad went to the player on screen, so the view switches to joystick
                    // mapping and the method ends.
                    ChangeControlType(1, true);

                    return;
                }
            }
        }

        /// <summary>
        /// Update all button dependeing on settings or current player / control type
        /// </summary>
        private void ReinitKeyBindingImage()
        {
            // Every row must know the player and the controller type before Refresh redraws its
            // glyph.
            foreach (KeyBindingElement item in keyBindingList)
            {
                item.changeImgCmp.playerId = CurrentPlayer;
                item.changeImgCmp.controllerType = controllerType;
            }


            RefreshKeyBindingImage();
        }

        private void RefreshKeyBindingImage()
        {
            foreach (KeyBindingElement item in keyBindingList)
            {
                item.Refresh();
            }
        }

        /// <summary>
        /// Points Down navigation from every player tab at the given selectable, so it never lands
        /// on the hidden "no controller" button.
        /// </summary>
        private void ChangePlayerChooseNavigation(Selectable newSelectOnDown)
        {
            for (int i = 0; i < playersButton.Length; ++i)
            {
                Navigation nav = playersButton[i].button.navigation;
                nav.selectOnDown = newSelectOnDown;
                playersButton[i].button.navigation = nav;
            }
        }

        public void ChangeCurrentPlayer(int newPlayer)
        {
            ChangeCurrentPlayer(newPlayer, false);
        }

        public void ChangeCurrentPlayer(int newPlayer, bool force = false)
        {
            // A repeated choice is ignored unless forced; Start and OnEnable force it.
            if (force == false && CurrentPlayer == newPlayer)
            {
                return;
            }

            Player player = ReInput.players.Players.Where(pl => pl.id == newPlayer).FirstOrDefault();

            // An unknown id leaves everything untouched, including CurrentPlayer.
            if (player == null)
            {
                return;
            }

            CurrentPlayer = newPlayer;

            // Player 0 cannot choose "no controller", so that button is hidden. The joypad
            // button's Up target is taken from the hidden button so Up skips over it.
            if (CurrentPlayer == 0)
            {
                noControllerButton.gameObject.SetActive(false);

                Navigation newNav = joypadButton.button.navigation;
                newNav.selectOnUp = noControllerButton.button.navigation.selectOnUp;
                joypadButton.button.navigation = newNav;

                ChangePlayerChooseNavigation(joypadButton.button);
            }
            else
            {
                // Other players get the "no controller" button back, placed between the tabs and
                // the joypad button in navigation.
                noControllerButton.gameObject.SetActive(true);

                Navigation newNav = joypadButton.button.navigation;
                newNav.selectOnUp = noControllerButton.button;
                joypadButton.button.navigation = newNav;

                ChangePlayerChooseNavigation(noControllerButton.button);
            }


            // Highlights the tab whose index equals the new player id.
            for (int i = 0; i < playersButton.Length; ++i)
            {
                if (i == newPlayer)
                {
                    playersButton[i].Select();
                }
                else
                {
                    playersButton[i].UnSelect();
                }

            }

            // The view is chosen in this order: an owned joystick, then the keyboard. Failing
            // both, the first joystick the player owns or nobody owns is used, and otherwise the
            // "no controller" state.
            if (player.controllers.joystickCount > 0)
            {
                //Joypad attach to current player => display joypad mapping
                ChangeControlType(1, true);
            }
            else if (player.controllers.hasKeyboard)
            {
                //Joypad not attach to current player & keyboard avalaible => display keyboard mapping
                ChangeControlType((int)ControllerType.Keyboard, true);
            }
            else
            {
                Joystick joystick = null;
                for (int i = 0; i < ReInput.controllers.joystickCount; i++)
                {
                    if (player.controllers.ContainsController(ReInput.controllers.Joysticks[i]) || ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[i]) == false)
                    {
                        joystick = ReInput.controllers.Joysticks[i];
                        break;
                    }
                }

                if (joystick != null)
                {
                    if (changeAssignController)
                    {
                        // Assigned only when allowed, but the joystick view is shown either way.
                        player.controllers.AddController(joystick, true);
                    }

                    ChangeControlType(1, true);
                }
                else
                {
                    //No controller avalaible => display no controller menu window
                    ChangeControlType(-1, true);
                }
            }

            ReinitKeyBindingImage();
        }

        /// <summary>
        /// Entry point taking an int code: -1 for no controller, 1 for joystick, or the Keyboard
        /// enum value. Any other code runs only the shared keyboard check and refresh at the end.
        /// </summary>
        public void ChangeControlType(int type)
        {
            ChangeControlType(type, false);
        }

        public void ChangeControlType(int type, bool force = false)
        {
            if (force == false)
            {
                // Skips a repeated type unless forced or coming back from the "no controller"
                // state.
                if (noControllerAssignement == false && type == (int)controllerType)
                {
                    return;
                }
            }

            switch (type)
            {
                case -1:
                    noControllerAssignement = true;
                    // Custom serves only as a marker for the no-controller state.
                    controllerType = ControllerType.Custom;

                    //Change UI
                    noControllerButton.Select();
                    keyboardButton.UnSelect();
                    joypadButton.UnSelect();

                    //Change active player input
                    Player controllerPlayer = ReInput.players.Players.Where(pl => pl.id == CurrentPlayer).FirstOrDefault();

                    // The player loses keyboard, mouse and all controllers. Bindings are hidden
                    // and the empty-state panel is shown.
                    controllerPlayer.controllers.hasKeyboard = false;
                    controllerPlayer.controllers.hasMouse = false;
                    controllerPlayer.controllers.ClearAllControllers();

                    joypadNameGameObject.SetActive(false);
                    keyBindingHolder.SetActive(false);
                    noControllerAssignedPanel.SetActive(true);
                    break;
                case 1:
                    {
                        Player playerJoystick = ReInput.players.Players.Where(pl => pl.id == CurrentPlayer).FirstOrDefault();
                        // Raised before any dropdown value is set below and lowered at the end of
                        // this case.
                        disableJoystickValueChange = true;

                        // Picks the player's own joystick, or a free one if the player has none.
                        // Failing that, it takes the last joystick of another non-zero player who
                        // also has the keyboard.
                        Controller avaibleJoy = GetAssignableJoystick(playerJoystick);

                        if (avaibleJoy != null)
                        {
                            if (changeAssignController)
                            {
                                // Removes the joystick from its previous owner as it is added
                                // here.
                                playerJoystick.controllers.AddController(avaibleJoy, true);
                            }

                            controllerType = ControllerType.Joystick;
                            noControllerAssignement = false;

                            noControllerButton.UnSelect();
                            keyboardButton.UnSelect();
                            joypadButton.Select();

                            // Only one player should keep the keyboard, so a joystick player gives
                            // it up when someone else holds it.
                            if (OtherPlayerHaveKeyboardAssigned(playerJoystick))
                            {
                                playerJoystick.controllers.hasKeyboard = false;
                                playerJoystick.controllers.hasMouse = false;
                            }

                            FillAvalaibleJoystickList(playerJoystick);


                            // Reached with no joystick only when assignment is disabled; the first
                            // option is shown and currentJoystick is cleared.
                            if (playerJoystick.controllers.joystickCount == 0)
                            {
                                if (joypadCombo)
                                {
                                    joypadCombo.value = 0;
                                }

                                if (joypadTMPCombo)
                                {
                                    joypadTMPCombo.value = 0;
                                }

                                currentJoystick = null;
                            }
                            else
                            {
                                // The dropdown shows the player's first joystick; its index in the
                                // rebuilt list matches its option index.
                                currentJoystick = playerJoystick.controllers.Joysticks[0];
                                int index = avalaibleJoysticks.IndexOf(playerJoystick.controllers.Joysticks[0]);

                                if (joypadCombo)
                                {
                                    joypadCombo.value = index;
                                }

                                if (joypadTMPCombo)
                                {
                                    joypadTMPCombo.value = index;
                                }
                            }

                            joypadNameGameObject.SetActive(true);
                            keyBindingHolder.SetActive(true);
                            noControllerAssignedPanel.SetActive(false);
                        }
                        else
                        {
                            controllerType = ControllerType.Joystick;
                            noControllerAssignement = false;
                            noControllerButton.UnSelect();
                            keyboardButton.UnSelect();
                            joypadButton.Select();
                            if (OtherPlayerHaveKeyboardAssigned(playerJoystick))
                            {
                                playerJoystick.controllers.hasKeyboard = false;
                                playerJoystick.controllers.hasMouse = false;
                            }

                            // No joystick could be found, so the list gets the extra no-controller
                            // entry at the end.
                            FillAvalaibleJoystickList(playerJoystick, true);


                            if (playerJoystick.controllers.joystickCount == 0)
                            {
                                if (joypadCombo)
                                {
                                    // Example: with two connected pads the options are pad 0, pad
                                    // 1 and the no-controller label, so value 2 selects that
                                    // label.
                                    joypadCombo.value = avalaibleJoysticks.Count;
                                }

                                if (joypadTMPCombo)
                                {
                                    joypadTMPCombo.value = avalaibleJoysticks.Count;
                                }

                                currentJoystick = null;
                            }
                            else
                            {
                                currentJoystick = playerJoystick.controllers.Joysticks[0];
                                int index = avalaibleJoysticks.IndexOf(playerJoystick.controllers.Joysticks[0]);

                                if (joypadCombo)
                                {
                                    joypadCombo.value = index;
                                }

                                if (joypadTMPCombo)
                                {
                                    joypadTMPCombo.value = index;
                                }
                            }

                            joypadNameGameObject.SetActive(true);
                            // Mapping rows are hidden while the panel invites the player to pick a
                            // joystick from the dropdown.
                            keyBindingHolder.SetActive(false);
                            noControllerAssignedPanel.SetActive(true);
                        }
                        disableJoystickValueChange = false;
                    }
                    break;
                case (int)ControllerType.Keyboard:
                    {
                        // The keyboard can only be taken from another player through the check
                        // below.
                        Player playerKeyboard = ReInput.players.Players.Where(pl => pl.id == CurrentPlayer).FirstOrDefault();

                        Player otherKeyboardPlayer = GetOtherPlayerWitchKeyboard(playerKeyboard);

                        // The switch is refused only when the other holder is player 0 and player
                        // 0 has no joystick. This keeps player 0 from losing its only controller.
                        // Example: player 1 asks while player 0 uses the keyboard alone, and
                        // nothing changes.
                        if (playerKeyboard.controllers.hasKeyboard
                        || otherKeyboardPlayer == null
                        || (otherKeyboardPlayer != null && (otherKeyboardPlayer.id != 0 || otherKeyboardPlayer.controllers.joystickCount != 0)))
                        {
                            controllerType = ControllerType.Keyboard;
                            noControllerAssignement = false;
                            noControllerButton.UnSelect();
                            keyboardButton.Select();
                            joypadButton.UnSelect();

                            playerKeyboard.controllers.hasKeyboard = true;
                            playerKeyboard.controllers.hasMouse = true;

                            // Only the first other holder found loses the keyboard.
                            if (otherKeyboardPlayer != null)
                            {
                                otherKeyboardPlayer.controllers.hasKeyboard = false;
                                otherKeyboardPlayer.controllers.hasMouse = false;
                            }

                            joypadNameGameObject.SetActive(false);
                            keyBindingHolder.SetActive(true);
                            noControllerAssignedPanel.SetActive(false);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Runs after every change. If no player holds the keyboard, player 0 gets keyboard and
            // mouse back.
            if (OtherPlayerHaveKeyboardAssigned(null) == false)
            {
                Player controllerPlayer = ReInput.players.Players.Where(pl => pl.id == 0).FirstOrDefault();

                controllerPlayer.controllers.hasKeyboard = true;
                controllerPlayer.controllers.hasMouse = true;
            }

            ReinitKeyBindingImage();
        }


        /// <summary>
        /// Returns the first player other than the given one that has the keyboard, or null.
        /// </summary>
        private Player GetOtherPlayerWitchKeyboard(Player currentPlayer)
        {
            foreach (Player player in ReInput.players.Players)
            {
                if (player == currentPlayer)
                {
                    continue;
                }

                if (player.controllers.hasKeyboard)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetOtherPlayerWitchKeyboard reduced to a bool. Passing null makes it check
        /// every player.
        /// </summary>
        private bool OtherPlayerHaveKeyboardAssigned(Player currentPlayer)
        {
            foreach (Player player in ReInput.players.Players)
            {
                if (player == currentPlayer)
                {
                    continue;
                }

                if (player.controllers.hasKeyboard)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans players in Rewired's order and skips the given player, anyone with the keyboard
        /// and anyone with a joystick.
        /// </summary>
        private Player GetNoAssignmentPlayer(Player currentPlayer)
        {
            foreach (Player player in ReInput.players.Players)
            {
                if (player == currentPlayer || player.controllers.hasKeyboard || player.controllers.joystickCount > 0)
                {
                    continue;
                }

                return player;
            }

            // Falls back to the given player itself when it has neither source.
            if (currentPlayer.controllers.hasKeyboard == false && currentPlayer.controllers.joystickCount == 0)
            {
                return currentPlayer;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// First pass: a joystick the player owns, or, only if it owns none, the first unowned
        /// joystick.
        /// </summary>
        private Controller GetAssignableJoystick(Player currentPlayer)
        {
            for (int i = 0; i < ReInput.controllers.joystickCount; i++)
            {
                if (currentPlayer.controllers.ContainsController(ReInput.controllers.Joysticks[i]) || (currentPlayer.controllers.joystickCount == 0 && ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, ReInput.controllers.Joysticks[i]) == false))
                {
                    return ReInput.controllers.Joysticks[i];
                }
            }

            foreach (Player player in ReInput.players.Players)
            {
                if (currentPlayer == player)
                {
                    continue;
                }

                // Second pass takes a joystick away from a non-zero player who also has the
                // keyboard, so that player still has a source left.
                if (player.controllers.hasKeyboard && player.controllers.joystickCount >= 1 && player.id != 0)
                {
                    return player.controllers.Joysticks[player.controllers.joystickCount - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the joystick list and dropdown options from all connected joysticks. When
        /// asked, it adds a no-controller entry as the last option.
        /// </summary>
        private void FillAvalaibleJoystickList(Player player, bool addNoAssignItem = false)
        {
            avalaibleJoysticks.Clear();

            if (joypadCombo)
            {
                joypadCombo.ClearOptions();
            }

            if (joypadTMPCombo)
            {
                joypadTMPCombo.ClearOptions();
            }


            avalaibleJoysticks = new List<Joystick>();
            List<string> options = new List<string>();

            int assigned;
            string entry;

            for (int i = 0; i < ReInput.controllers.joystickCount; i++)
            {
                avalaibleJoysticks.Add(ReInput.controllers.Joysticks[i]);
            }

            foreach (Joystick j in avalaibleJoysticks)
            {
                assigned = GetJoystickAssignedPlayer(j);
                if (assigned != -1)
                {
                    // The suffix is 1-based. A joystick owned by player id 1 shows as "name (P2)".
                    entry = j.name + " (P" + (assigned + 1) + ")";
                }
                else
                {
                    entry = j.name;
                }

                options.Add(entry);
            }

            if (addNoAssignItem)
            {
                string noControllertxt = "";
                LocalizationManager.TryGetTranslation(noControllerTerm, out noControllertxt);
                options.Add(noControllertxt);
            }

            // Returns here, so when both dropdowns are set the TMP one stays cleared and empty.
            if (joypadCombo)
            {
                joypadCombo.AddOptions(options);
                joypadCombo.RefreshShownValue();
                return;
            }

            if (joypadTMPCombo)
            {
                joypadTMPCombo.AddOptions(options);
                joypadTMPCombo.RefreshShownValue();
            }
        }

        /// <summary>
        /// Checks player ids 0 to 3 in order and returns the first owner. A joystick owned only by
        /// higher ids, or by nobody, gives -1 and gets no suffix.
        /// </summary>
        private int GetJoystickAssignedPlayer(Joystick joystick)
        {
            if (ReInput.controllers.IsControllerAssignedToPlayer(ControllerType.Joystick, joystick.id, 0))
            {
                return 0;
            }

            if (ReInput.controllers.IsControllerAssignedToPlayer(ControllerType.Joystick, joystick.id, 1))
            {
                return 1;
            }

            if (ReInput.controllers.IsControllerAssignedToPlayer(ControllerType.Joystick, joystick.id, 2))
            {
                return 2;
            }

            if (ReInput.controllers.IsControllerAssignedToPlayer(ControllerType.Joystick, joystick.id, 3))
            {
                return 3;
            }

            return -1;
        }

        /// <summary>
        /// Dropdown handler that moves the player to the chosen joystick and rebuilds the list so
        /// the owner suffixes stay correct.
        /// </summary>
        public void JoystickValueChanged(int newValue)
        {
            if (disableJoystickValueChange)
            {
                return;
            }

            Player currentPlayer = ReInput.players.Players.Where(pl => pl.id == CurrentPlayer).FirstOrDefault();

            // The trailing no-controller entry, or any index past the list, changes nothing.
            if (newValue >= avalaibleJoysticks.Count)
            {
                return;
            }

            // Recorded before the swap: when the player had no joystick, a full refresh below
            // switches the panel to mapping rows.
            bool firstControlerChanged = currentJoystick == null;

            Joystick newJoystick = null;

            if (joypadCombo)
            {
                // The index is read from the dropdown itself, not from newValue.
                newJoystick = avalaibleJoysticks[joypadCombo.value];
            }
            else if (joypadTMPCombo)
            {
                newJoystick = avalaibleJoysticks[joypadTMPCombo.value];
            }


            if (newJoystick != null)
            {
                if (changeAssignController)
                {
                    // The old joystick is released before the new one is added. The new one is
                    // also removed from its previous owner.
                    currentPlayer.controllers.RemoveController(currentJoystick);
                    currentPlayer.controllers.AddController(newJoystick, true);
                }
                currentJoystick = newJoystick;
                Player firstPlayer = ReInput.players.Players.Where(pl => pl.id == 0).FirstOrDefault();

                // Example: player 1 holds the keyboard and picks player 0's pad. Player 0 is left
                // with neither source, so the keyboard and mouse move back to player 0.
                if (firstPlayer != null && firstPlayer.controllers.joystickCount == 0 && firstPlayer.controllers.hasKeyboard == false)
                {
                    Player otherKeyboardPlayer = GetOtherPlayerWitchKeyboard(firstPlayer);
                    if (otherKeyboardPlayer != null)
                    {
                        otherKeyboardPlayer.controllers.hasKeyboard = false;
                        otherKeyboardPlayer.controllers.hasMouse = false;
                        firstPlayer.controllers.hasKeyboard = true;
                        firstPlayer.controllers.hasMouse = true;
                    }
                }


                if (firstControlerChanged)
                {
                    ChangeControlType(1, true);
                    return;
                }

                // Rebuilt because the owner suffixes changed. The guard keeps the value set below
                // from re-entering this handler.
                FillAvalaibleJoystickList(currentPlayer);
                disableJoystickValueChange = true;

                if (currentPlayer.controllers.Joysticks.Count == 0)
                {
                    if (joypadCombo)
                    {
                        joypadCombo.value = 0;
                    }

                    if (joypadTMPCombo)
                    {
                        joypadTMPCombo.value = 0;
                    }

                    currentJoystick = null;
                }
                else
                {
                    currentJoystick = currentPlayer.controllers.Joysticks[0];

                    int index = avalaibleJoysticks.IndexOf(currentPlayer.controllers.Joysticks[0]);

                    if (joypadCombo)
                    {
                        joypadCombo.value = index;
                    }

                    if (joypadTMPCombo)
                    {
                        joypadTMPCombo.value = index;
                    }
                }

                disableJoystickValueChange = false;
            }
        }

        /// <summary>
        /// Starts listening for a new binding for the row's action. actionToChange is the binding
        /// being replaced, or null to add a new one. On keyboard the mouse listener also starts, so
        /// a key or a mouse button can answer.
        /// </summary>
        public void ChangeInput(ChangeImgDependingOnDevice changeComp, ActionElementMap actionToChange, ControllerMap myJoystickControllerMap, ControllerMap myKeyboardControllerMap, ControllerMap myMouseControllerMap)
        {
            // An axis row with a Negative pole binds the negative half, any other axis row the
            // positive half, and a button row the full range.
            AxisRange actionRange = changeComp.isAxis ? changeComp.axisContribution == Pole.Negative ? AxisRange.Negative : AxisRange.Positive : AxisRange.Full;

            bool mouse = false;

            if (actionToChange == null)
            {
                lastContext = new InputMapper.Context
                {
                    actionId = changeComp.ActionNeeded,
                    controllerMap = controllerType == ControllerType.Joystick ? myJoystickControllerMap : myKeyboardControllerMap,
                    actionRange = actionRange,
                    actionElementMapToReplace = null
                };
                // On keyboard the mouse map is listened to in parallel; the first input on either
                // side wins.
                if (controllerType == ControllerType.Keyboard)
                {

                    mouse = true;
                    mouseLastContext = new InputMapper.Context
                    {
                        actionId = changeComp.ActionNeeded,
                        controllerMap = myMouseControllerMap,
                        actionRange = actionRange,
                        actionElementMapToReplace = null
                    };
                }
                else
                {
                    mouseLastContext = null;
                }
            }
            else
            {
                lastContext = new InputMapper.Context
                {
                    actionId = changeComp.ActionNeeded,
                    controllerMap = controllerType == ControllerType.Joystick ? myJoystickControllerMap : myKeyboardControllerMap,
                    actionRange = actionRange,
                    actionElementMapToReplace = actionToChange.controllerMap.controllerType == controllerType ? actionToChange : null
                };
                if (controllerType == ControllerType.Keyboard)
                {
                    mouse = true;
                    mouseLastContext = new InputMapper.Context
                    {
                        actionId = changeComp.ActionNeeded,
                        controllerMap = myMouseControllerMap,
                        actionRange = actionRange,
                        actionElementMapToReplace = (actionToChange.controllerMap.controllerType == ControllerType.Mouse) ? actionToChange : null
                    };
                }
                else
                {
                    mouseLastContext = null;
                }
            }

            inputMapper.Start(lastContext);

            if (mouse)
            {
                mouseInputMapper.Start(mouseLastContext);
            }

            // Shows the dialog after both listeners are running.
            DisplayChooseKeyDialog();
        }

        /// <summary>
        /// Loads default maps of the shown controller type for every player, and mouse defaults too
        /// on keyboard. It then plays the validation sound and redraws the rows.
        /// </summary>
        public void ResetButtonDown()
        {
            foreach (Player player in ReInput.players.AllPlayers)
            {
                player.controllers.maps.LoadDefaultMaps(controllerType);
                if (controllerType == ControllerType.Keyboard)
                {
                    player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                }
            }

            OnValidation();
            RefreshKeyBindingImage();
        }


        //Keyboard / Joypad Input
        private void InputMapper_InputMappedEvent(InputMapper.InputMappedEventData obj)
        {
            // Both listeners are stopped so the other one cannot also bind the same press.
            inputMapper.Stop();

            if (mouseLastContext != null)
            {
                mouseInputMapper.Stop();
            }

            // Delete the conflicting mouse action
            if (lastContext.actionElementMapToReplace == null && mouseLastContext != null && mouseLastContext.actionElementMapToReplace != null)
            {
                mouseLastContext.controllerMap.DeleteElementMap(mouseLastContext.actionElementMapToReplace.id);
            }


            // The edited map is copied as XML onto every controller of every player, so all
            // players share the new layout.
            foreach (Player player in ReInput.players.AllPlayers)
            {
                try
                {
                    foreach (Controller controller in player.controllers.Controllers)
                    {
                        player.controllers.maps.AddMapFromXml(controller.type, controller.id, obj.actionElementMap.controllerMap.ToXmlString());
                    }
                }
                catch (Exception e)
                {
                    // An exception skips the remaining controllers of that player only; other
                    // players are still updated.
                    MagicDebug.DebugLogException(e);
                }
            }

            // Save and Refresh
            OnValidation();
            RefreshKeyBindingImage();
            StartCoroutine(HideChooseKeyDialog());
        }

        //Mouse Input
        private void InputMapperMouse_InputMappedEvent(InputMapper.InputMappedEventData obj)
        {
            inputMapper.Stop();
            mouseInputMapper.Stop();

            // Delete the conflicting keyboard action
            if (lastContext.actionElementMapToReplace != null && mouseLastContext.actionElementMapToReplace == null)
            {
                lastContext.controllerMap.DeleteElementMap(lastContext.actionElementMapToReplace.id);
            }

            // Save and Refresh
            RefreshKeyBindingImage();
            StartCoroutine(HideChooseKeyDialog());
            OnValidation();
        }

        /// <summary>
        /// Escape cancels the listening, so it can never be bound. Any other conflicting input
        /// replaces the existing binding. Both listeners are stopped either way.
        /// </summary>
        private void InputMapper_ConflictFoundEvent(InputMapper.ConflictFoundEventData obj)
        {
            if (obj.assignment.keyCode == KeyCode.Escape)
            {
                if (mouseLastContext != null)
                {
                    mouseInputMapper.Stop();
                }
                obj.responseCallback(InputMapper.ConflictResponse.Cancel);
                inputMapper.Stop();
                return;
            }

            if (mouseLastContext != null)
            {
                mouseInputMapper.Stop();
            }

            obj.responseCallback(InputMapper.ConflictResponse.Replace);
            inputMapper.Stop();
        }

        /// <summary>
        /// Same rule for input caught by the mouse listener: Escape cancels, anything else
        /// replaces, and both listeners stop.
        /// </summary>
        private void InputMapperMouse_ConflictFoundEvent(InputMapper.ConflictFoundEventData obj)
        {
            if (obj.assignment.keyCode == KeyCode.Escape)
            {
                inputMapper.Stop();
                mouseInputMapper.Stop();
                obj.responseCallback(InputMapper.ConflictResponse.Cancel);
                return;
            }
            inputMapper.Stop();
            mouseInputMapper.Stop();
            obj.responseCallback(InputMapper.ConflictResponse.Replace);
        }

        /// <summary>
        /// Only one hide is started per dialog showing; see hideDialog.
        /// </summary>
        private void InputMapper_ErrorEvent(InputMapper.ErrorEventData obj)
        {
            if (hideDialog == null)
            {
                hideDialog = StartCoroutine(HideChooseKeyDialog());
            }
        }

        private void InputMapper_CanceledEvent(InputMapper.CanceledEventData obj)
        {
            if (hideDialog == null)
            {
                hideDialog = StartCoroutine(HideChooseKeyDialog());
            }
        }

        private void InputMapper_StoppedEvent(InputMapper.StoppedEventData obj)
        {
            if (hideDialog == null)
            {
                hideDialog = StartCoroutine(HideChooseKeyDialog());
            }
        }

        /// <summary>
        /// Mouse listener error, cancel and stop events do nothing; the dialog is driven by the
        /// keyboard listener's handlers.
        /// </summary>
        private void InputMapperMouse_ErrorEvent(InputMapper.ErrorEventData obj)
        { }
        private void InputMapperMouse_CanceledEvent(InputMapper.CanceledEventData obj)
        { }
        private void InputMapperMouse_StoppedEvent(InputMapper.StoppedEventData obj)
        { }

        /// <summary>
        /// With conflict true it restarts the main listener with the saved context and shows the
        /// retry text. Any pending hide is cancelled, and the menu stops taking input while the
        /// dialog is open.
        /// </summary>
        public virtual void DisplayChooseKeyDialog(bool conflict = false)
        {
            if (conflict)
            {
                inputMapper.Start(lastContext);
            }

            if (hideDialog != null)
            {
                StopCoroutine(hideDialog);
                hideDialog = null;
            }

            canvasGroup.interactable = false;
            chooseKeyDialogText.Term = conflict ? chooseKeyRetryTerm : chooseKeyTerm;

            chooseKeyDialog.SetActive(true);

            OnValidation();
        }

        /// <summary>
        /// Waits 0.1 s in real time, which ignores Time.timeScale, so it also ends while the game
        /// is paused. The menu stays non-interactive for that short time after input is caught.
        /// </summary>
        public virtual IEnumerator HideChooseKeyDialog()
        {
            yield return new WaitForSecondsRealtime(0.1f);

            chooseKeyDialog.SetActive(false);
            canvasGroup.interactable = true;
            yield break;
        }

        #region INPUT_FUNCTION
        /// <summary>
        /// Creates both listeners with the same options and hooks their events. Mouse X and Y
        /// movement is ignored so moving the mouse binds nothing, keys with modifiers are refused,
        /// and listening ends after 3 seconds.
        /// </summary>
        private void InitInputMapper()
        {
            inputMapper = new InputMapper();

            //keyboard event
            inputMapper.InputMappedEvent += InputMapper_InputMappedEvent;
            inputMapper.ConflictFoundEvent += InputMapper_ConflictFoundEvent;
            inputMapper.ErrorEvent += InputMapper_ErrorEvent;
            inputMapper.CanceledEvent += InputMapper_CanceledEvent;
            inputMapper.StoppedEvent += InputMapper_StoppedEvent;

            // Conflicts are checked neither against other players nor against the edited map
            // itself.
            inputMapper.options.checkForConflictsWithAllPlayers = false;
            inputMapper.options.ignoreMouseXAxis = true;
            inputMapper.options.ignoreMouseYAxis = true;
            inputMapper.options.allowKeyboardKeysWithModifiers = false;
            inputMapper.options.timeout = 3f;
            inputMapper.options.checkForConflictsWithSelf = false;

            //Mouse event
            mouseInputMapper = new InputMapper();

            mouseInputMapper.InputMappedEvent += InputMapperMouse_InputMappedEvent;
            mouseInputMapper.ConflictFoundEvent += InputMapperMouse_ConflictFoundEvent;
            mouseInputMapper.ErrorEvent += InputMapperMouse_ErrorEvent;
            mouseInputMapper.CanceledEvent += InputMapperMouse_CanceledEvent;
            mouseInputMapper.StoppedEvent += InputMapperMouse_StoppedEvent;

            mouseInputMapper.options.checkForConflictsWithAllPlayers = false;
            mouseInputMapper.options.ignoreMouseXAxis = true;
            mouseInputMapper.options.ignoreMouseYAxis = true;
            mouseInputMapper.options.allowKeyboardKeysWithModifiers = false;
            mouseInputMapper.options.timeout = 3f;
            mouseInputMapper.options.checkForConflictsWithSelf = false;
        }
        #endregion

        /// <summary>
        /// Virtual sound hook, called after each change to a binding and on opening the dialog.
        /// </summary>
        public virtual void OnValidation()
        {
            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_validateLightSoundEvent);
        }

        /// <summary>
        /// Virtual sound hook for backing out; not called from this class.
        /// </summary>
        public virtual void OnCancel()
        {
            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_cancelLightSoundEvent);
        }

        /// <summary>
        /// Empty virtual hooks left for subclasses to fill.
        /// </summary>
        public virtual void ApplyModification()
        { }

        public virtual void ReinitModification()
        { }

        public void OnDisable()
        {
            // Raises the shared event when the screen closes, so other input glyph displays pick
            // up the new controller assignments.
            InputVisual.singleton.OnChangeControllerAssignation.Invoke();
        }
    }
}
