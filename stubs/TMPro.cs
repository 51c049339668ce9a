// Stand-in for TextMeshPro (TMPro), not TextMeshPro: text components hold their text and settings; nothing
// is drawn. An input field's text shows in its text component, and its placeholder hides while it has text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center, MidlineLeft, MidlineRight }

    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public bool enableAutoSizing, enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public TMP_FontAsset fontAsset;
        public float pointSize;
        public int characterLimit;
        private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                if (textComponent)
                    textComponent.text = m_Text;
                if (placeholder)
                    placeholder.enabled = m_Text.Length == 0;
            }
        }

        /// <summary>There is no keyboard focus in this host; the host types through text.</summary>
        public void ActivateInputField() { }
    }
}
