/*
 * Each frame, activates every target object while the selectable is the event system's current
 * selection and deactivates them otherwise; nothing changes while no selectable is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaLia
{
    public class EnableDependingOnSelectedState : MonoBehaviour
    {
        public Selectable selectable = null;
        public GameObject[] targets = null;

        private void Update()
        {
            if (selectable == null)
            {
                return;
            }

            for (int i = 0; i < targets.Length; i++)
            {
                targets[i].SetActive(EventSystem.current.currentSelectedGameObject == selectable.gameObject);
            }
        }
    }
}
