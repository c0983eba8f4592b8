// Stand-in for Unity's UnityEngine.ColorUtility (the Unity engine can't be had here).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static partial class ColorUtility
    {
        static readonly Dictionary<string, string> named = new Dictionary<string, string>
        {
            { "red", "FF0000" }, { "cyan", "00FFFF" }, { "aqua", "00FFFF" }, { "blue", "0000FF" },
            { "darkblue", "0000A0" }, { "lightblue", "ADD8E6" }, { "purple", "800080" }, { "yellow", "FFFF00" },
            { "lime", "00FF00" }, { "fuchsia", "FF00FF" }, { "magenta", "FF00FF" }, { "white", "FFFFFF" },
            { "silver", "C0C0C0" }, { "grey", "808080" }, { "gray", "808080" }, { "black", "000000" },
            { "orange", "FFA500" }, { "brown", "A52A2A" }, { "maroon", "800000" }, { "green", "008000" },
            { "olive", "808000" }, { "navy", "000080" }, { "teal", "008080" },
        };

        /// <summary>#RGB, #RGBA, #RRGGBB, #RRGGBBAA or a colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string h;
            if (htmlString[0] == '#') h = htmlString.Substring(1);
            else if (!named.TryGetValue(htmlString.ToLowerInvariant(), out h)) return false;
            if (h.Length == 3 || h.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in h) sb.Append(c).Append(c);
                h = sb.ToString();
            }
            if (h.Length == 6) h += "FF";
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
            return true;
        }

        static string Hex(float f) => Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255).ToString("X2");

        public static string ToHtmlStringRGB(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b);
        public static string ToHtmlStringRGBA(Color color) => ToHtmlStringRGB(color) + Hex(color.a);
    }
}
