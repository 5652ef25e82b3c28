// Stand-in for TMPro.TMP_Text: a text component as data with a plain text metric. A character is
// fontSize * 0.55 wide and a line fontSize * 1.2 high; lines break at '\n' and, with word wrapping, at
// spaces within the rect's width. Rich-text tags (<b>, <size=..>, <space=..>, <indent=..>, <link=..>,
// ...) are not characters; <br> is a line break; <link="id"> spans become linkInfo entries. The layout
// (textInfo, preferred and rendered sizes, truncation) is worked out when asked for after a change.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Keeps text and style settings as data and lays the text out with a fixed per-character
    /// metric. Reading textInfo, isTextTruncated, renderedWidth, renderedHeight or an auto-sized
    /// fontSize recomputes them after a setter, ForceMeshUpdate or a rect size change has marked
    /// them stale. TMP_Text fills these only when its mesh is generated, so they can be stale there
    /// until ForceMeshUpdate or the canvas update.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        const float CharWidthFactor = 0.55f;
        const float LineHeightFactor = 1.2f;

        static readonly HashSet<string> s_TagNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "color", "size", "font", "font-weight", "link", "space", "indent", "line-indent", "align",
            "alpha", "br", "cspace", "mspace", "margin", "margin-left", "margin-right", "mark", "nobr", "noparse",
            "pos", "rotate", "sprite", "style", "sub", "sup", "voffset", "width", "lowercase", "uppercase",
            "allcaps", "smallcaps", "line-height", "material", "gradient", "strikethrough", "underline"
        };

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_firstVisibleCharacter;

        [NonSerialized] protected bool m_havePropertiesChanged = true;
        [NonSerialized] Material m_fontMaterial;
        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_Parsed;
        [NonSerialized] string m_ParsedText = string.Empty;
        [NonSerialized] int[] m_SourceIndex = new int[0];
        [NonSerialized] List<(string id, int first, int length, int idStart)> m_Links = new List<(string, int, int, int)>();
        [NonSerialized] Rect m_LaidOutRect;
        [NonSerialized] float m_UsedFontSize;
        [NonSerialized] bool m_IsTextTruncated;
        [NonSerialized] float m_RenderedWidth;
        [NonSerialized] float m_RenderedHeight;

        // ---- Text ----

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value) return;
                m_text = value;
                MarkTextChanged();
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void SetCharArray(char[] sourceText)
        {
            text = sourceText == null ? string.Empty : new string(sourceText);
        }

        // The text without its rich-text tags.
        public virtual string GetParsedText()
        {
            ParseInputText();
            return m_ParsedText;
        }

        // Works the rich-text tags out of the text (done again only after the text changes).
        protected void ParseInputText()
        {
            if (m_Parsed) return;
            Parse(m_text ?? string.Empty, m_isRichText, out m_ParsedText, out m_SourceIndex, m_Links);
            m_Parsed = true;
        }

        // ---- Font and style ----

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                if (m_fontAsset == value) return;
                m_fontAsset = value;
                m_fontMaterial = null;
                MarkLayoutChanged();
            }
        }

        // The font's shared material.
        public virtual Material fontSharedMaterial
        {
            // Reads and writes the font asset's material, so setting it changes every text using
            // that font. TMP_Text keeps its own shared material per component and leaves the font
            // asset's material alone.
            get => m_fontAsset != null ? m_fontAsset.material : defaultMaterial;
            set
            {
                if (m_fontAsset != null) m_fontAsset.material = value;
                SetMaterialDirty();
            }
        }

        // This component's own copy of the font material, made on first use.
        public virtual Material fontMaterial
        {
            get => m_fontMaterial ??= new Material(fontSharedMaterial) { name = fontSharedMaterial.name + " (Instance)" };
            set
            {
                m_fontMaterial = value;
                SetMaterialDirty();
            }
        }

        public void UpdateFontAsset()
        {
            m_fontMaterial = null;
            MarkLayoutChanged();
        }

        // The size in use: with auto sizing, the largest size between fontSizeMin and fontSizeMax that fits.
        public float fontSize
        {
            get
            {
                if (!m_enableAutoSizing) return m_fontSize;
                EnsureLayout();
                return m_UsedFontSize;
            }
            set
            {
                if (m_fontSize == value) return;
                m_fontSize = value;
                MarkLayoutChanged();
            }
        }

        public float fontSizeMin
        {
            get => m_fontSizeMin;
            set { m_fontSizeMin = value; MarkLayoutChanged(); }
        }

        public float fontSizeMax
        {
            get => m_fontSizeMax;
            set { m_fontSizeMax = value; MarkLayoutChanged(); }
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set { m_enableAutoSizing = value; MarkLayoutChanged(); }
        }

        /// <summary>
        /// Stored only, since layout ignores it: Bold widens nothing, and UpperCase or LowerCase
        /// leave textInfo's characters as written, unlike TMP_Text.
        /// </summary>
        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set
            {
                if (m_fontStyle == value) return;
                m_fontStyle = value;
                MarkLayoutChanged();
            }
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set
            {
                if (m_textAlignment == value) return;
                m_textAlignment = value;
                MarkLayoutChanged();
            }
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set { m_enableWordWrapping = value; MarkLayoutChanged(); }
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set { m_overflowMode = value; MarkLayoutChanged(); }
        }

        public bool richText
        {
            get => m_isRichText;
            set
            {
                if (m_isRichText == value) return;
                m_isRichText = value;
                MarkTextChanged();
            }
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set { m_maxVisibleCharacters = value; MarkLayoutChanged(); }
        }

        public int maxVisibleLines
        {
            get => m_maxVisibleLines;
            set { m_maxVisibleLines = value; MarkLayoutChanged(); }
        }

        public int firstVisibleCharacter
        {
            get => m_firstVisibleCharacter;
            set { m_firstVisibleCharacter = value; MarkLayoutChanged(); }
        }

        public bool havePropertiesChanged
        {
            get => m_havePropertiesChanged;
            set
            {
                // Setting false is ignored and the flag stays as it was, while TMP_Text stores
                // whatever is assigned.
                if (!value) return;
                MarkLayoutChanged();
            }
        }

        // ---- Layout results ----

        public TMP_TextInfo textInfo
        {
            get
            {
                EnsureLayout();
                return m_textInfo;
            }
        }

        public bool isTextTruncated
        {
            get
            {
                EnsureLayout();
                return m_IsTextTruncated;
            }
        }

        public float renderedWidth
        {
            get
            {
                EnsureLayout();
                return m_RenderedWidth;
            }
        }

        public float renderedHeight
        {
            get
            {
                EnsureLayout();
                return m_RenderedHeight;
            }
        }

        // The width of the text on unwrapped lines.
        public virtual float preferredWidth => GetPreferredValues().x;

        // The height of the text wrapped within the rect's width.
        public virtual float preferredHeight => GetPreferredValues().y;

        public Vector2 GetPreferredValues() => PreferredValues(GetParsedText(), rectTransform.rect.width);

        public Vector2 GetPreferredValues(float width, float height) => PreferredValues(GetParsedText(), width);

        public Vector2 GetPreferredValues(string text) => PreferredValues(ParsedOf(text), rectTransform.rect.width);

        public Vector2 GetPreferredValues(string text, float width, float height) => PreferredValues(ParsedOf(text), width);

        // Lays the text out now.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Lays out even on an inactive object, and ignoreActiveState is unused. TMP_Text skips
            // an inactive object unless ignoreActiveState is true.
            if (forceTextReparsing) m_Parsed = false;
            m_havePropertiesChanged = true;
            EnsureLayout();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Leaves the mesh empty, so nothing is drawn, while TMP_Text fills it with the text's
            // glyph geometry.
            vh.Clear();
            EnsureLayout();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            m_havePropertiesChanged = true;
            base.OnRectTransformDimensionsChange();
        }

        // ---- Internals ----

        void MarkTextChanged()
        {
            m_Parsed = false;
            MarkLayoutChanged();
        }

        void MarkLayoutChanged()
        {
            m_havePropertiesChanged = true;
            SetVerticesDirty();
            SetLayoutDirty();
        }

        string ParsedOf(string source)
        {
            Parse(source ?? string.Empty, m_isRichText, out var parsed, out _, null);
            return parsed;
        }

        float BaseSize => m_enableAutoSizing ? m_fontSizeMax : m_fontSize;

        Vector2 PreferredValues(string parsed, float width)
        {
            float size = BaseSize;
            if (parsed.Length == 0) return Vector2.zero;
            float charWidth = size * CharWidthFactor;
            var unwrapped = PlainTextLayout.BreakLines(parsed, 0);
            var wrapped = PlainTextLayout.BreakLines(parsed, PlainTextLayout.CharsPerLine(width, charWidth, m_enableWordWrapping));
            return new Vector2(PlainTextLayout.LongestLine(unwrapped) * charWidth, wrapped.Count * size * LineHeightFactor);
        }

        void EnsureLayout()
        {
            var rect = rectTransform != null ? rectTransform.rect : new Rect();
            if (!m_havePropertiesChanged && m_textInfo != null && rect == m_LaidOutRect) return;
            ParseInputText();
            m_LaidOutRect = rect;
            m_havePropertiesChanged = false;

            float size = m_fontSize;
            if (m_enableAutoSizing)
            {
                size = m_fontSizeMax;
                // Steps down in whole points from fontSizeMax until the text fits or fontSizeMin
                // is reached. TMP_Text searches more finely and can settle on a fractional size.
                while (size > m_fontSizeMin && !Fits(size, rect))
                    size = Mathf.Max(m_fontSizeMin, size - 1f);
            }
            m_UsedFontSize = size;
            LayOut(size, rect);
        }

        bool Fits(float size, Rect rect)
        {
            float charWidth = size * CharWidthFactor;
            var lines = PlainTextLayout.BreakLines(m_ParsedText, PlainTextLayout.CharsPerLine(rect.width, charWidth, m_enableWordWrapping));
            if (lines.Count * size * LineHeightFactor > rect.height + 0.01f) return false;
            return PlainTextLayout.LongestLine(lines) * charWidth <= rect.width + 0.01f;
        }

        void LayOut(float size, Rect rect)
        {
            float charWidth = size * CharWidthFactor;
            float lineHeight = size * LineHeightFactor;
            string parsed = m_ParsedText;
            var lines = PlainTextLayout.BreakLines(parsed, PlainTextLayout.CharsPerLine(rect.width, charWidth, m_enableWordWrapping));
            if (parsed.Length == 0) lines.Clear();

            // Lines past maxVisibleLines, or past the rect's height when the overflow mode cuts, are hidden.
            int visibleLines = Mathf.Min(lines.Count, Mathf.Max(0, m_maxVisibleLines));
            bool truncated = visibleLines < lines.Count;
            // Ellipsis cuts like Truncate but adds no ellipsis character, and Masking, ScrollRect,
            // Page and Linked lay out as Overflow. TMP_Text ends an Ellipsis cut with '…' and in
            // Page mode shows only the current page.
            bool cuts = m_overflowMode == TextOverflowModes.Truncate || m_overflowMode == TextOverflowModes.Ellipsis;
            if (cuts)
            {
                int fit = Mathf.Max(1, Mathf.FloorToInt(rect.height / lineHeight + 0.001f));
                if (fit < visibleLines)
                {
                    visibleLines = fit;
                    truncated = true;
                }
            }
            int maxColumns = int.MaxValue;
            if (cuts && !m_enableWordWrapping)
            {
                maxColumns = Mathf.Max(0, Mathf.FloorToInt(rect.width / charWidth + 0.0001f));
                for (int l = 0; l < visibleLines; l++)
                {
                    if (lines[l].Length > maxColumns) truncated = true;
                }
            }

            // Justified lines are placed as left-aligned lines, while TMP_Text stretches them to
            // the rect's width.
            int h = (int)m_textAlignment & 0xFF;
            int v = (int)m_textAlignment & ~0xFF;
            float blockHeight = visibleLines * lineHeight;
            float top = rect.yMax;
            if (v == 512 || v == 4096) top = rect.yMax - (rect.height - blockHeight) / 2f;
            else if (v == 1024 || v == 2048) top = rect.yMin + blockHeight;

            // These arrays are exactly characterCount and lineCount long, while TMP_Text's
            // textInfo arrays can be longer than the counts.
            var info = new TMP_TextInfo(this)
            {
                characterCount = parsed.Length,
                lineCount = lines.Count,
                characterInfo = new TMP_CharacterInfo[parsed.Length],
                lineInfo = new TMP_LineInfo[lines.Count]
            };
            float renderedWidth = 0f;
            for (int l = 0; l < lines.Count; l++)
            {
                var ln = lines[l];
                // The characters of this line, and the break character that ends it.
                int end = l + 1 < lines.Count ? lines[l + 1].Start : parsed.Length;
                float lineWidth = Mathf.Min(ln.Length, maxColumns) * charWidth;
                float left = rect.xMin;
                if (h == 2) left = rect.xMin + (rect.width - lineWidth) / 2f;
                else if (h == 4) left = rect.xMax - lineWidth;
                float lineTop = top - l * lineHeight;
                int visibleCount = 0;
                for (int i = ln.Start; i < end; i++)
                {
                    int column = Mathf.Min(i - ln.Start, ln.Length);
                    char c = parsed[i];
                    bool visible = l < visibleLines && column < maxColumns && !char.IsWhiteSpace(c)
                        && i >= m_firstVisibleCharacter && i < m_maxVisibleCharacters;
                    if (visible) visibleCount++;
                    float x0 = left + column * charWidth;
                    info.characterInfo[i] = new TMP_CharacterInfo
                    {
                        character = c,
                        index = m_SourceIndex[i],
                        lineNumber = l,
                        pointSize = size,
                        isVisible = visible,
                        topLeft = new Vector3(x0, lineTop, 0f),
                        topRight = new Vector3(x0 + charWidth, lineTop, 0f),
                        bottomLeft = new Vector3(x0, lineTop - lineHeight, 0f),
                        bottomRight = new Vector3(x0 + charWidth, lineTop - lineHeight, 0f)
                    };
                }
                info.lineInfo[l] = new TMP_LineInfo
                {
                    firstCharacterIndex = ln.Start,
                    lastCharacterIndex = Mathf.Max(ln.Start, end - 1),
                    characterCount = end - ln.Start,
                    visibleCharacterCount = visibleCount,
                    lineHeight = lineHeight,
                    ascender = lineTop,
                    descender = lineTop - lineHeight,
                    width = lineWidth
                };
                if (l < visibleLines) renderedWidth = Mathf.Max(renderedWidth, lineWidth);
            }

            info.linkCount = m_Links.Count;
            info.linkInfo = new TMP_LinkInfo[m_Links.Count];
            for (int k = 0; k < m_Links.Count; k++)
            {
                var link = m_Links[k];
                // hashCode here is string.GetHashCode of the id, which need not match the hash
                // TMP_Text stores for the same link id.
                info.linkInfo[k] = new TMP_LinkInfo
                {
                    textComponent = this,
                    hashCode = link.id.GetHashCode(),
                    linkIdFirstCharacterIndex = link.idStart,
                    linkIdLength = link.id.Length,
                    linkTextfirstCharacterIndex = link.first,
                    linkTextLength = link.length,
                    m_LinkId = link.id
                };
            }

            m_textInfo = info;
            m_IsTextTruncated = truncated;
            m_RenderedWidth = renderedWidth;
            m_RenderedHeight = visibleLines * lineHeight;
        }

        // Takes the rich-text tags out of a text: the characters left, each one's index in the source, and
        // the <link> spans (id, first character, character count, index of the id in the source).
        static void Parse(string source, bool richText, out string parsed, out int[] sourceIndex, List<(string id, int first, int length, int idStart)> links)
        {
            links?.Clear();
            var chars = new StringBuilder(source.Length);
            var indices = new List<int>(source.Length);
            var open = new Stack<(string id, int first, int idStart)>();
            int i = 0;
            while (i < source.Length)
            {
                if (richText && source[i] == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1)
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        bool closing = tag.StartsWith("/");
                        string body = closing ? tag.Substring(1) : tag;
                        int cut = body.IndexOfAny(new[] { '=', ' ' });
                        string name = (cut < 0 ? body : body.Substring(0, cut)).Trim();
                        // A recognised tag is dropped without any effect on layout, so <size>,
                        // <space> and <indent> change no width and <sprite> adds no character.
                        // TMP_Text applies these tags.
                        if (s_TagNames.Contains(name) || (!closing && name.StartsWith("#")) || (closing && name.Length == 0))
                        {
                            if (string.Equals(name, "noparse", StringComparison.OrdinalIgnoreCase) && !closing)
                            {
                                int end = source.IndexOf("</noparse>", close + 1, StringComparison.OrdinalIgnoreCase);
                                int stop = end < 0 ? source.Length : end;
                                for (int j = close + 1; j < stop; j++)
                                {
                                    chars.Append(source[j]);
                                    indices.Add(j);
                                }
                                i = end < 0 ? source.Length : end + "</noparse>".Length;
                                continue;
                            }
                            if (string.Equals(name, "br", StringComparison.OrdinalIgnoreCase))
                            {
                                chars.Append('\n');
                                indices.Add(i);
                            }
                            else if (string.Equals(name, "link", StringComparison.OrdinalIgnoreCase) && links != null)
                            {
                                if (closing)
                                {
                                    if (open.Count > 0)
                                    {
                                        var o = open.Pop();
                                        links.Add((o.id, o.first, chars.Length - o.first, o.idStart));
                                    }
                                }
                                else
                                {
                                    string id = cut < 0 ? string.Empty : body.Substring(cut + 1).Trim();
                                    int idStart = i + 1 + (cut < 0 ? body.Length : cut + 1);
                                    if (id.Length >= 2 && (id[0] == '"' || id[0] == '\'') && id[id.Length - 1] == id[0])
                                    {
                                        id = id.Substring(1, id.Length - 2);
                                        idStart++;
                                    }
                                    open.Push((id, chars.Length, idStart));
                                }
                            }
                            i = close + 1;
                            continue;
                        }
                    }
                }
                chars.Append(source[i]);
                indices.Add(i);
                i++;
            }
            parsed = chars.ToString();
            sourceIndex = indices.ToArray();
        }
    }
}
