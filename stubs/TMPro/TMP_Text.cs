// Stand-in for TextMesh Pro's TMPro.TMP_Text and TextMeshProUGUI, written for this project from its
// callers in src/. Nothing is drawn: text, colour and maxVisibleCharacters are recorded, GetParsedText
// drops rich-text tags, and textInfo comes from an estimated layout (see TMP_TextInfo.cs).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private int _maxVisibleCharacters = 99999;
        private TMP_TextInfo _textInfo;

        public virtual string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value ?? "";
                _textInfo = null;
            }
        }

        /// <summary>Point size; the estimated layout scales with it.</summary>
        public float fontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                _textInfo = null;
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public int maxVisibleCharacters
        {
            get => _maxVisibleCharacters;
            set => _maxVisibleCharacters = value;
        }

        /// <summary>The layout of the last mesh update; made on first use after the text changed.</summary>
        public TMP_TextInfo textInfo => _textInfo ??= TMP_TextInfo.Generate(_text, _fontSize, ((RectTransform)transform).rect);

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
            => _textInfo = TMP_TextInfo.Generate(_text, _fontSize, ((RectTransform)transform).rect);

        /// <summary>The text as displayed: rich-text tags removed, &lt;br&gt; as a line feed.</summary>
        public string GetParsedText() => TMP_TextInfo.Parse(_text, _fontSize).Parsed;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
