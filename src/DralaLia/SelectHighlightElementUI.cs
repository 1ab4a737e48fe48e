/*
 * Makes pointer hover select a Selectable through the EventSystem, either this object or a
 * configured substitute, and clears the highlight when that selection is lost. Entering selects at
 * once only if the pointer is already moving. Otherwise isEnter is set, and Update selects on a
 * later frame in which the mouse moves while still inside. OnDeselect sends a pointer-exit with
 * null data to the target selectable to drop its hover highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaLia
{
    [RequireComponent(typeof(Selectable))]
    public class SelectHighlightElementUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler
    {
        private Selectable mySelectable;
        public Selectable selectOtherSelectable;


        public void Awake()
        {
            mySelectable = GetComponent<Selectable>();

        }

        private bool isEnter;


        public void OnPointerEnter(PointerEventData eventData)
        {
            // alreadySelecting prevents starting a selection change while another one is running.
            // Non-interactable selectables are ignored completely, and isEnter stays false for
            // them.
            if (!EventSystem.current.alreadySelecting && mySelectable.IsInteractable())
            {
                if (eventData.IsPointerMoving())
                {
                    if(selectOtherSelectable == null)
                        EventSystem.current.SetSelectedGameObject(gameObject);
                    else
                        EventSystem.current.SetSelectedGameObject(selectOtherSelectable.gameObject);
                }

                isEnter = true;
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (selectOtherSelectable == null)
            {
                    mySelectable.OnPointerExit(null);
            }
            else
            {
                selectOtherSelectable.OnPointerExit(null);
            }
        }


        public void Update()
        {
            if (isEnter) 
            {
                if (!EventSystem.current.alreadySelecting && mySelectable.IsInteractable())
                {
                    // Reads the legacy Input manager's Mouse X and Mouse Y axes, so any nonzero
                    // mouse delta counts as movement.
                    if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                    {
                        if (selectOtherSelectable == null)
                            EventSystem.current.SetSelectedGameObject(gameObject);
                        else
                            EventSystem.current.SetSelectedGameObject(selectOtherSelectable.gameObject);


                    }
                }
            }
        }

      

        public void OnPointerExit(PointerEventData eventData)
        {
            if (isEnter)
                isEnter = false;
        }
    }
}
