// Stand-in for the I2 localization library's Localize component: writes its term's translation into the text on its object.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField]
        private string m_Term;

        /// <summary>Raised after each localization.</summary>
        public UnityEvent LocalizeEvent = new UnityEvent();

        public string Term
        {
            get { return m_Term; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            m_Term = primary;
            OnLocalize();
        }

        private void OnEnable()
        {
            LocalizationManager.Register(this);
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.Unregister(this);
        }

        /// <summary>
        /// Writes the translation (the term itself when it has none) with the parameters of the LocalizationParamsManager
        /// on this object substituted for their {[NAME]} placeholders. Does nothing while disabled.
        /// </summary>
        public void OnLocalize()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            string translation = string.IsNullOrEmpty(m_Term) ? string.Empty : LocalizationManager.GetTermTranslation(m_Term) ?? m_Term;
            foreach (LocalizationParamsManager paramsManager in GetComponents<LocalizationParamsManager>())
            {
                translation = paramsManager.ApplyParameters(translation);
            }

            TMP_Text tmpText = GetComponent<TMP_Text>();
            Text uiText = GetComponent<Text>();
            TextMesh textMesh = GetComponent<TextMesh>();
            if (tmpText)
            {
                tmpText.text = translation;
            }
            else if (uiText)
            {
                uiText.text = translation;
            }
            else if (textMesh)
            {
                textMesh.text = translation;
            }

            LocalizeEvent.Invoke();
        }
    }
}
