/*
 * Shows or hides a group of GameObjects every frame, depending on whether InputVisual reports a
 * valid controller connected. Awake hides every target, then each Update sets all of them active
 * or inactive from the NeedToDisable result.
 */
namespace DralaLia
{
    using UnityEngine;

    public class DisableDependingOnController : MonoBehaviour
    {
        public GameObject[] targets;
        public DisableCondition disableCondition = DisableCondition.NoController;

        /// <summary>
        /// Targets start hidden, so they stay off until the first Update decides.
        /// </summary>
        void Awake()
        {
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i].SetActive(false);
            }
        }

        void Update()
        {
            if (NeedToDisable())
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i].SetActive(false);
                }
            } else
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i].SetActive(true);
                }
            }
        }

        bool NeedToDisable()
        {
            switch (disableCondition)
            {
                case DisableCondition.NoController:
                    // NoController hides targets while no valid controller is connected;
                    // AtLeastOneController does the opposite.
                    return !InputVisual.singleton.AsValidControllerConnected;
                case DisableCondition.AtLeastOneController:
                    return InputVisual.singleton.AsValidControllerConnected;
            }
            // Any other condition value leaves the targets shown.
            return false;
        }

        public enum DisableCondition
        {
            NoController,
            AtLeastOneController
        }
    }
}
