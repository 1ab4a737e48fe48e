/*
 * Lets a controller stick step an IValueChooser while a given Selectable is the current selection.
 * Each frame it checks every Rewired player's horizontal axis, steps back or forward on a hard
 * push, then waits for a cooldown before reading again.
 */
using DralaLia;

using Rewired;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModifyValueChooserWithStick : MonoBehaviour
{
    [Header("Links")]
    public GameObject toModifyHandler;
    public Selectable selectableToCheck;

    /// <summary>
    /// A Rewired action id, read with Player.GetAxis.
    /// </summary>
    public int horizontalMoveAction;
    /// <summary>
    /// Seconds between steps while the stick is held; 0.15 allows roughly six or seven steps a
    /// second.
    /// </summary>
    public float coolDown = 0.15f;

    public delegate void NoParamDelegate();
    public NoParamDelegate OnValueChange;

    private float currentCD;
    private IValueChooser toModify;

    private void OnEnable()
    {
        // Resolved on every enable; if the handler has no IValueChooser, Update does nothing.
        toModify = toModifyHandler.GetComponent<IValueChooser>();
    }

    public void Update()
    {
        if (currentCD <= 0) {
            // Reacts only while the chosen Selectable has focus, so other menus are not affected.
            if (toModify != null && selectableToCheck && EventSystem.current.currentSelectedGameObject == selectableToCheck.gameObject) {
                var players = ReInput.players.AllPlayers;

                foreach (Player player in players) {
                    float value = player.GetAxis(horizontalMoveAction);

                    if (value != 0) {
                        // Only pushes beyond 0.85 either way count, so small drift or light tilts
                        // are ignored.
                        if (value < -0.85f) {
                            toModify.SetPreviousValue();
                            currentCD = coolDown;

                            if (OnValueChange != null) OnValueChange.Invoke();

                            // The first player that gives a step wins, so two sticks cannot step
                            // twice in one frame.
                            break;
                        }
                        else if (value > 0.85f) {
                            toModify.SetNextValue();
                            currentCD = coolDown;

                            if (OnValueChange != null) OnValueChange.Invoke();

                            break;
                        }
                    }
                }
            }
        }
        else {
            // Counts down in unscaled time, so stepping still works when Time.timeScale is 0.
            currentCD -= Time.unscaledDeltaTime;
        }
    }
}
