/*
 * Keeps a UI element selected by remembering the last selection and restoring it whenever the
 * EventSystem's selection becomes null, for example after a click on empty space.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Que no se deseeleccione un elemento de UI cuando el mouse está fuera de la UI.
/// </summary>
public class PreventDeselectUI : MonoBehaviour
{
    private GameObject sel;

    public void OnDisable()
    {
        // Clears the memory so that re-enabling does not restore a stale element.
        sel = null;
    }

    private void Update()
    {
        if (EventSystem.current == null) {
            return;
        }

        // unity5 code
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != sel) {
            // Tracks each new non-null selection.
            sel = EventSystem.current.currentSelectedGameObject;
        }
        else if (sel != null && EventSystem.current.currentSelectedGameObject == null) {
            // Restores only when nothing is selected, so a move to another element is still
            // allowed.
            EventSystem.current.SetSelectedGameObject(sel);
        }
    }
}
