/*
 * Asset holding the fonts and color sets of one theme type. The getters pick a ThemeFont, or one
 * color out of a ThemeColor, by enum value. ToDictionary exports everything as nested dictionaries
 * of plain values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BreakFast
{
    [CreateAssetMenu(menuName = "Theme/ThemeBook")]
    public class ThemeBook : ScriptableObject
    {
        [SerializeField] private ThemeType themeType;

        [Header("Font")]
        [SerializeField] private ThemeFont auto;
        [SerializeField] private ThemeFont primal;
        [SerializeField] private ThemeFont sub;

        [Header("Color")]
        [SerializeField] private ThemeColor elementColor;
        [SerializeField] private ThemeColor textColor;
        [SerializeField] private ThemeColor textColorInvert;
        [SerializeField] private ThemeColor elementIconColor;

        public ThemeType GetThemeType()
        {
            return themeType;
        }

        public ThemeFont GetFont(ElementFontType fontType)
        {
            switch (fontType)
            {
                case ElementFontType.Auto: return auto;
                case ElementFontType.Primal: return primal;
                case ElementFontType.Sub: return sub;
                // Any enum value other than Auto, Primal or Sub throws instead of returning a
                // fallback font.
                default: throw new Exception("[ThemeBook] Undefined ThemeFontType.");
            }
        }

        /// <summary>
        /// Shared by the four public color getters, each passing its own ThemeColor field. Any
        /// ElementColorType value other than the four handled throws.
        /// </summary>
        private Color GetColor(ElementColorType colorType, ref ThemeColor themeColor)
        {
            switch (colorType)
            {
                case ElementColorType.Plain: return themeColor.Plain;
                case ElementColorType.Sub: return themeColor.Sub;
                case ElementColorType.Primal: return themeColor.Primal;
                case ElementColorType.None: return themeColor.None;
                default: throw new Exception("[ThemeBook] Undefined ElementColorType.");
            }
        }

        public Color GetElementColor(ElementColorType colorType)
        {
            return GetColor(colorType, ref elementColor);
        }

        public Color GetTextColor(ElementColorType colorType)
        {
            return GetColor(colorType, ref textColor);
        }

        public Color GetTextColorInvert(ElementColorType colorType)
        {
            return GetColor(colorType, ref textColorInvert);
        }

        public Color GetElementIconColor(ElementColorType colorType)
        {
            return GetColor(colorType, ref elementIconColor);
        }

        public Dictionary<string, object> ToDictionary()
        {
            // Export keys differ from the field names: primal is written as "sanSerif", sub as
            // "serif", and themeType as its integer value.
            return new Dictionary<string, object> {
                { "themeType", (int)themeType },
                { "font", new Dictionary<string, object> {
                    { "auto", auto.ToDictionary() },
                    { "sanSerif", primal.ToDictionary() },
                    { "serif", sub.ToDictionary() },
                }},
                { "color", new Dictionary<string, object> {
                    { "element", elementColor.ToDictionary() },
                    { "text", textColor.ToDictionary() },
                    { "textInvert", textColorInvert.ToDictionary() },
                    { "elementIcon", elementIconColor.ToDictionary() },
                }},
            };
        }
    }
}
