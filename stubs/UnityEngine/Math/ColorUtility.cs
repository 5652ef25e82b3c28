// Stand-in for UnityEngine.ColorUtility: HTML colour strings ("#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA", colour names) to and from Color.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class ColorUtility
    {
        static readonly Dictionary<string, uint> s_Names = new Dictionary<string, uint>
        {
            { "red", 0xFF0000FF },
            { "cyan", 0x00FFFFFF },
            { "blue", 0x0000FFFF },
            { "darkblue", 0x0000A0FF },
            { "lightblue", 0xADD8E6FF },
            { "purple", 0x800080FF },
            { "yellow", 0xFFFF00FF },
            { "lime", 0x00FF00FF },
            { "fuchsia", 0xFF00FFFF },
            { "white", 0xFFFFFFFF },
            { "silver", 0xC0C0C0FF },
            { "grey", 0x808080FF },
            { "gray", 0x808080FF },
            { "black", 0x000000FF },
            { "orange", 0xFFA500FF },
            { "brown", 0xA52A2AFF },
            { "maroon", 0x800000FF },
            { "green", 0x008000FF },
            { "olive", 0x808000FF },
            { "navy", 0x000080FF },
            { "teal", 0x008080FF },
            { "aqua", 0x00FFFFFF },
            { "magenta", 0xFF00FFFF },
        };

        // On failure the colour is left as default (0, 0, 0, 0).
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }

            uint rgba;
            if (htmlString[0] == '#')
            {
                if (!TryParseHex(htmlString.Substring(1), out rgba))
                {
                    return false;
                }
            }
            else if (!s_Names.TryGetValue(htmlString.ToLowerInvariant(), out rgba))
            {
                return false;
            }

            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }

        static bool TryParseHex(string hex, out uint rgba)
        {
            rgba = 0;
            int n = hex.Length;
            if (n != 3 && n != 4 && n != 6 && n != 8)
            {
                return false;
            }

            uint value = 0;
            foreach (char ch in hex)
            {
                int d = HexDigit(ch);
                if (d < 0)
                {
                    return false;
                }
                value = (value << 4) | (uint)d;
            }

            switch (n)
            {
                case 3:
                    rgba = (Nibble(value, 2) << 24) | (Nibble(value, 1) << 16) | (Nibble(value, 0) << 8) | 0xFFu;
                    break;
                case 4:
                    rgba = (Nibble(value, 3) << 24) | (Nibble(value, 2) << 16) | (Nibble(value, 1) << 8) | Nibble(value, 0);
                    break;
                case 6:
                    rgba = (value << 8) | 0xFFu;
                    break;
                default:
                    rgba = value;
                    break;
            }
            return true;
        }

        // A single hex digit stands for the byte with that digit twice (F -> FF).
        static uint Nibble(uint value, int index) => ((value >> (index * 4)) & 0xFu) * 17u;

        static int HexDigit(char ch)
        {
            if (ch >= '0' && ch <= '9') return ch - '0';
            if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
            if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
            return -1;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }
}
