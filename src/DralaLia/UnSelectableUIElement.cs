using UnityEngine;
using UnityEngine.EventSystems;

namespace DralaLia
{
    public class UnSelectableUIElement : MonoBehaviour, ISelectHandler
    {
        private bool suspectedSelected;

        public void OnSelect(BaseEventData eventData)
        {
            // do not unselect it immediatly because parent class uis will have problem with blank ui selection
            suspectedSelected = true;
        }

        void Update()
        {
            if(suspectedSelected == false)
                return;

            // make sure it's selected just before unselecting it
            if (EventSystem.current.currentSelectedGameObject == gameObject )
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            suspectedSelected = false;
        }
    }
}
