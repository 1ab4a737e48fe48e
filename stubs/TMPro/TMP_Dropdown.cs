// Stand-in for the TextMesh Pro dropdown (TMPro.TMP_Dropdown): a list of options, the m_Value index and its caption; no popup list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        /// <summary>Shows the text of the m_Value option.</summary>
        public TMP_Text captionText;

        public List<OptionData> options = new List<OptionData>();

        public DropdownEvent onValueChanged = new DropdownEvent();

        [SerializeField]
        private int m_Value;

        /// <summary>The index of the m_Value option, kept within the options; a change updates the caption and raises onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                int newValue = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (newValue == m_Value)
                {
                    return;
                }
                m_Value = newValue;
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionTexts)
        {
            foreach (string optionText in optionTexts)
            {
                options.Add(new OptionData(optionText));
            }
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText)
            {
                captionText.text = m_Value < options.Count ? options[m_Value].text : string.Empty;
            }
        }
    }
}
