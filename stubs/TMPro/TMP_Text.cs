// Stand-in for TextMeshPro's TMPro text components (they keep their text; nothing draws) (TextMeshPro can't be had here).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public float fontSize = 36f;
        public float lineSpacing;
        public float characterSpacing;
        public bool enableWordWrapping = true;

        public virtual string text { get => m_text; set => m_text = value; }

        // Estimates (nothing is laid out): see TextMetrics.
        public float preferredWidth => TextMetrics.Width(m_text, fontSize);
        public float preferredHeight => TextMetrics.Height(m_text, fontSize, 1f + lineSpacing / 100f);
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TextMeshPro : TMP_Text
    {
    }

    public static partial class TMP_TextUtilities
    {
        // No glyphs are laid out, so no word is ever under the point.
        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
