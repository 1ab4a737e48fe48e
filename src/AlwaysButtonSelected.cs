/*
 * Each frame it checks whether the EventSystem has nothing selected, or has a selection that is
 * inactive in the hierarchy. If so, it selects the first interactable Button under this object's
 * root whose nearest CanvasGroup lets raycasts through. This keeps keyboard or gamepad navigation
 * always anchored on some button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlwaysButtonSelected : MonoBehaviour
{
    EventSystem evtS;
    List<Button> buffer = new List<Button> ();

    // Use this for initialization
    void Start()
    {
        // Captured once at Start, so a later change of EventSystem.current is not followed.
        evtS = EventSystem.current.GetComponent<EventSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        if (evtS.currentSelectedGameObject == null || !evtS.currentSelectedGameObject.activeInHierarchy)
        {
            // Filling the reused buffer avoids a new array each frame.
            transform.root.GetComponentsInChildren<Button>(buffer);

            if (buffer.Count > 0)
            {
                for (int i=0; i<buffer.Count; i++)
                {
                    CanvasGroup group = buffer[i].GetComponentInParent<CanvasGroup>();

                    if (group == null || group.blocksRaycasts)
                    {
                        // interactable is the button's own flag, while IsInteractable also honours
                        // parent CanvasGroups.
                        if (buffer[i].interactable && buffer[i].IsInteractable())
                        {
                            evtS.SetSelectedGameObject(buffer[i].gameObject);
                            break;
                        }
                    }
                }
            }
        }
    }
}
