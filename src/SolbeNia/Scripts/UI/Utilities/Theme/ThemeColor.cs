/*
 * Four colors for the None, Plain, Sub and Primal roles of one element kind, editable in the
 * Inspector and exposed read-only. Two preset factories build default palettes, and ToDictionary
 * writes each color as a hex string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BreakFast
{
    [System.Serializable]
    public class ThemeColor
    {
        [SerializeField] private Color none = Color.black;
        [SerializeField] private Color plain = Color.black;
        [SerializeField] private Color sub = Color.black;
        [SerializeField] private Color primal = Color.black;

        public Color None => none;
        public Color Plain => plain;
        public Color Sub => sub;
        public Color Primal => primal;

        /// <summary>
        /// Element palette. invert swaps white and black for None, Plain and Primal while Sub stays
        /// gray; for example, Plain is white normally and black when inverted.
        /// </summary>
        public static ThemeColor Default(bool invert = false)
        {
            if (invert)
            {
                return new ThemeColor
                {
                    none = Color.white,
                    plain = Color.black,
                    sub = Color.gray,
                    primal = Color.white,
                };
            }
            else
            {
                return new ThemeColor
                {
                    none = Color.black,
                    plain = Color.white,
                    sub = Color.gray,
                    primal = Color.black,
                };
            }
        }

        /// <summary>
        /// Text palette. None, Plain and Sub share one color and Primal takes the opposite: black
        /// text with a white Primal normally, and the reverse when inverted.
        /// </summary>
        public static ThemeColor DefaultText(bool invert = false)
        {
            if (invert)
            {
                return new ThemeColor
                {
                    none = Color.white,
                    plain = Color.white,
                    sub = Color.white,
                    primal = Color.black,
                };
            }
            else
            {
                return new ThemeColor
                {
                    none = Color.black,
                    plain = Color.black,
                    sub = Color.black,
                    primal = Color.white,
                };
            }
        }

        public Dictionary<string, object> ToDictionary()
        {
            // ColorUtility returns RRGGBBAA without a hash, so opaque white becomes "#FFFFFFFF".
            return new Dictionary<string, object> {
                { "none", "#" + ColorUtility.ToHtmlStringRGBA(none) },
                { "plain", "#" + ColorUtility.ToHtmlStringRGBA(plain) },
                { "sub", "#" + ColorUtility.ToHtmlStringRGBA(sub) },
                { "primal", "#" + ColorUtility.ToHtmlStringRGBA(primal) },
            };
        }
    }
}
