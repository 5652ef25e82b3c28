/*
 * Shows a set of icon glyphs as TextMeshPro text and reports which glyph was clicked. The chosen
 * style picks both a font asset and a codepoints text asset from parallel arrays indexed by the
 * enum value. Setting the style swaps the font and rebuilds the glyph list, and Awake then puts
 * that list on screen. Clicks and position lookups both index the parsed text, so they depend on
 * it matching the rendered characters.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace BreakFast
{
    public class IconFont : TextMeshProUGUI, IPointerClickHandler
    {
        /// <summary>
        /// Entries line up with FontStyle by index, so the array order must match the enum order.
        /// </summary>
        [Header("Icon Font Settings")]
        [SerializeField]
        private TMPro.TMP_FontAsset[] fontStyleAssets = new TMP_FontAsset[5];

        /// <summary>
        /// Parallel to fontStyleAssets: entry N holds the codepoints for style N.
        /// </summary>
        [SerializeField]
        private TextAsset[] codepointsAssets = new TextAsset[5];
        /// <summary>
        /// Raised with the glyph under the pointer on a click that is not part of a drag.
        /// </summary>
        public event Action<char> OnClickIcon;

        public enum FontStyle
        {
            Regular,
            OutlinedRegular,
            RoundRegular,
            SharpRegular,
            TwoToneRegular,
        }

        [SerializeField]
        private FontStyle iconFontStyle;

        public FontStyle CurrentFontStyle
        {
            get => iconFontStyle;
            // Font and glyph list are replaced together so the characters always come from the
            // file that matches the font.
            set
            {
                iconFontStyle = value;
                base.font = GetFontStyleAsset(iconFontStyle);
                rawText = ParseCodepointsToRawText(value);
            }
        }

        /// <summary>
        /// Every distinct glyph from the current style's codepoints file, in file order.
        /// </summary>
        private char[] rawText = new char[] { };
        public char[] RawTextCharArray => rawText;

        public TMPro.TMP_FontAsset GetFontStyleAsset(FontStyle fontStyle)
        {
            // An out-of-range style index or a missing array entry is logged, and null is
            // returned.
            try
            {
                var index = (int)fontStyle;
                return fontStyleAssets[index];
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return null;
            }
        }

        public string GetCodepointsTextAsset(FontStyle fontStyle)
        {
            // A null TextAsset or a bad index is logged and yields an empty string, which parses
            // to no glyphs.
            try
            {
                var index = (int)fontStyle;
                return codepointsAssets[index].text;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return string.Empty;
            }
        }

        public char[] ParseCodepointsToRawText(FontStyle fontStyle)
        {
            // Splitting on '\n' alone is enough because Trim below strips a trailing '\r'.
            var codepointLines = GetCodepointsTextAsset(fontStyle).Split(new[] { '\n' }, System.StringSplitOptions.None);
            var texts = new System.Collections.Generic.List<char>();
            foreach (var line in codepointLines)
            {
                var elements = line.Trim().Split(' ');
                // Only lines shaped like "name hex" count; blank or malformed lines are skipped
                // without a message.
                if (elements.Length == 2)
                {
                    var codepointHex = elements[1];
                    try
                    {
                        var icon = CharConvert.Hex2BytesCharArrayToNumeric(codepointHex.Trim().ToArray());
                        // Duplicate codepoints are kept once, at their first position.
                        if (texts.Contains(icon) == false)
                        {
                            texts.Add(icon);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A hex value that fails to convert is logged and skipped, and parsing
                        // goes on.
                        Debug.LogException(ex);
                        Debug.LogError("Invalid Unicode: " + codepointHex);
                    }
                }
            }
            return texts.ToArray();
        }

        public override string GetParsedText()
        {
            var originText = base.GetParsedText();
            // Before the text has been parsed, the base result can be empty, so the raw text is
            // returned as a fallback.
            if (string.IsNullOrEmpty(originText))
            {
                return text;
            }

            return originText;
        }

        /// <summary>
        /// Exposes the protected parse so callers can refresh parsed text and textInfo at once.
        /// </summary>
        public void ParseInputTextImmediately()
        {
            base.ParseInputText();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.dragging)
            {
                return;
            }

            // The null camera suits a screen-space overlay canvas, and the returned index is a
            // position in the parsed text.
            var index = TMPro.TMP_TextUtilities.FindIntersectingCharacter(this, Input.mousePosition, null, true);
            if (index > -1)
            {
                var character = GetParsedText()[index];
                OnClickIcon?.Invoke(character);
            }
        }

        public bool TryGetCharLocalPosition(char character, out Vector2 position)
        {
            // Only the first occurrence is found, and characterInfo must already be filled for the
            // index to be valid.
            var targetChars = base.GetParsedText().ToCharArray();

            var found_index = -1;
            for (int i = 0; i < targetChars.Length; i++)
            {
                if (targetChars[i] == character)
                {
                    found_index = i;
                    break;
                }
            }

            if (found_index > -1)
            {
                // topLeft is in the text's local space.
                position = this.textInfo.characterInfo[found_index].topLeft;
                return true;
            }

            position = Vector2.zero;
            return false;
        }

        protected override void Awake()
        {
            base.Awake();

            // Runs the setter on the serialized style so the font and rawText are set before they
            // are displayed.
            CurrentFontStyle = iconFontStyle;

            SetCharArray(rawText);
        }
    }
}
