/*
 * Flips a UI Toggle, for example from a button or event hook.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleEvent : MonoBehaviour
{
    public Toggle toggle;

    public void Toggle()
    {
        // Assigning isOn raises the toggle's onValueChanged when the value actually changes.
        toggle.isOn = !toggle.isOn;
    }
}
