/*
 * Steps through a fixed list of strings for an options chooser and shows the current string
 * through a legacy Text, a TextMeshPro text, or an I2 Localize term. SetNextValue and
 * SetPreviousValue move the index, wrapping or stopping at the ends. Each then refreshes the
 * display, plays a one-shot menu sound, animates its arrow and invokes onValueChanged.
 * SetClosestValueIndex jumps to a value without any sound, animation or callback.
 */
using System;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


namespace DralaLia
{
    public interface IValueChooser
    {
        void SetPreviousValue();
        void SetNextValue();
    }


    public class StringValueChooser : MonoBehaviour, IValueChooser
    {

        public bool useTerm;
        public string[] allPossibleValues;
        public bool cyclingArray = true;


        public int currentIndex;
        public string currentValue;

        public Text textHandler;
        public TextMeshProUGUI textHandlerTMP;
        public Localize localizeTextHandler;

        [Space]
        public Animator leftArrow;
        public Animator rightArrow;

        public Action onValueChanged;

        

        /// <summary>
        /// If no Localize component is assigned, it falls back to one on whichever text target is
        /// set, checking the legacy Text first.
        /// </summary>
        public void Awake()
        {
            if (localizeTextHandler == null && textHandler != null)
            {
                localizeTextHandler = textHandler.GetComponent<Localize>();
            }

            if (localizeTextHandler == null && textHandlerTMP != null)
            {
                localizeTextHandler = textHandlerTMP.GetComponent<Localize>();
            }
        }

        public void Start()
        {
            // OnEnable runs before Start, and ArraySizeCheck has normally put one entry in the
            // array by then, so this guard seldom returns.
            if (allPossibleValues.Length == 0)
            {
                return;
            }
            currentValue = allPossibleValues[currentIndex];
            UpdateDisplay();
        }

        public void OnEnable()
        {
            ArraySizeCheck();
        }

        void ArraySizeCheck()
        {
            // A single empty string keeps every index operation valid, because modulo and Clamp
            // never see a length of zero.
            if (allPossibleValues == null || allPossibleValues.Length == 0)
            {
                allPossibleValues = new string[] { "" };
            }
        }

        public void SetNextValue()
        {
            ArraySizeCheck();

            if (cyclingArray)
            {
                // With 3 values, index 2 becomes 3 % 3 = 0.
                currentIndex = (currentIndex + 1) % allPossibleValues.Length;
            }
            else
            {
                // At the last index the same value is applied again, and the sound, arrow
                // animation and callback still fire.
                currentIndex = Mathf.Clamp(currentIndex + 1, 0, allPossibleValues.Length - 1);
            }
            currentValue = allPossibleValues[currentIndex];
            UpdateDisplay();

            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_switchOptionSoundEvent);
            if (rightArrow)
            {
                rightArrow.Play("Move");
            }

            if (onValueChanged != null)
            {
                onValueChanged();
            }
        }

        public void SetPreviousValue()
        {
            ArraySizeCheck();

            if (cyclingArray)
            {
                // Wraps by hand because C# % keeps the sign: with 3 values, index 0 goes to -1 and
                // is reset to 2.
                currentIndex--;
                if (currentIndex < 0)
                {
                    currentIndex = allPossibleValues.Length - 1;
                }
            }
            else
            {
                currentIndex = Mathf.Clamp(currentIndex- 1, 0, allPossibleValues.Length - 1);
            }

            currentValue = allPossibleValues[currentIndex];

            UpdateDisplay();
            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_switchOptionSoundEvent);

            if (leftArrow)
            {
                leftArrow.Play("Move");
            }
            if (onValueChanged != null)
            {
                onValueChanged();
            }
            
        }

        /// <summary>
        /// Sets the index of the current value closest to <value/>
        /// 
        /// useful to set the index base on a value.
        /// </summary>
        /// <param name="value"></param>
        public void SetClosestValueIndex(string value)
        {
            ArraySizeCheck ();

            // The default is the last index, so a value that is not in the list selects the final
            // entry.
            int newIndex = allPossibleValues.Length - 1;
            for (int i = 0; i < allPossibleValues.Length; i++)
            {
                if (value == allPossibleValues[i])
                {
                    newIndex = i;
                    break;
                }
            }
            currentIndex = newIndex;
            currentValue = allPossibleValues[newIndex];
            UpdateDisplay();
        }

        public string GetCurrentValue()
        {
            return currentValue;
        }

        public void UpdateDisplay()
        {
            // With useTerm, the value becomes an I2 term key and the Localize component sets the
            // text, so the direct text assignments are skipped.
            if (useTerm && localizeTextHandler)
            {
                localizeTextHandler.Term = GetCurrentValue();
                return;
            }

            if (textHandler)
            {
                textHandler.text = GetCurrentValue();
            }
            if(textHandlerTMP)
            {
                textHandlerTMP.text = GetCurrentValue();
            }
        }
    }
}
