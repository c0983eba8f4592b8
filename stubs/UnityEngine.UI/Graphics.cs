// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Image, RawImage, Text, Shadow, Outline); nothing draws (the Unity engine can't be had here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        public bool raycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        // Like Unity: the default UI material when none is set.
        public virtual Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultMaterial;
            }
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public int fontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        /// <summary>
        /// Unity measures this with the font's glyph metrics, while this uses the rough TextMetrics
        /// estimate: "Hello" at size 14 gives 5 × 14 × 0.5 = 35.
        /// </summary>
        public virtual float preferredWidth => TextMetrics.Width(m_Text, fontSize);
        public virtual float preferredHeight => TextMetrics.Height(m_Text, fontSize, 1f);
    }

    // Rough text size: half the font size per character, lines 1.2 font sizes high; tags skipped.
    internal static class TextMetrics
    {
        private static string[] Lines(string s) =>
            System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", "").Split('\n');

        public static float Width(string s, float size)
        {
            int longest = 0;
            foreach (var l in Lines(s)) longest = Mathf.Max(longest, l.Length);
            return longest * size * 0.5f;
        }

        public static float Height(string s, float size, float spacing) =>
            string.IsNullOrEmpty(s) ? 0f : Lines(s).Length * size * 1.2f * spacing;
    }

    public partial class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public partial class Outline : Shadow
    {
    }
}
