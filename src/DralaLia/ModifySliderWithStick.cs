/*
 * Lets a Rewired axis drive a Unity Slider while the slider's object is the EventSystem's current
 * selection, shifting its value each frame by the axis reading times moveSpeed.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace DralaLia
{
    [RequireComponent(typeof(Slider))]
    public class ModifySliderWithStick : MonoBehaviour
    {
        public int moveAction;

        public float moveSpeed = 0.1f;

        private Player RewiredPlayer { get; set; }

        private Slider mySlider { get; set; }

        
        private void Awake()
        {
            RewiredPlayer = ReInput.players.GetPlayer(0);
            mySlider = GetComponent<Slider>();
           
        }

        private void Update()
        {
            if (!mySlider)
            {
                return;
            }

            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                float axisValue = RewiredPlayer.GetAxis(moveAction);

                // The result is clamped to the slider's own range, and the step is per frame, so
                // speed depends on frame rate: value 0.5, axis 1 and moveSpeed 0.1 give 0.6 after
                // one frame.
                mySlider.value = Mathf.Clamp(mySlider.value + axisValue * moveSpeed, mySlider.minValue, mySlider.maxValue);
            }
        }
    }
}
