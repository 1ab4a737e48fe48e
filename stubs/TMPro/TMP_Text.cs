// Stand-in for the TextMesh Pro text components (TMPro): graphics that hold their text, colour and inline sprite asset; no rendering.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>An asset of inline sprites that rich text refers to with &lt;sprite name="..."&gt;.</summary>
    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public TMP_SpriteAsset spriteAsset;

        /// <summary>The text, rich-text tags included as written.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    /// <summary>A text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
