// Stand-in for UnityEngine.UI.Text (and the wrap-mode enums): a text graphic as data, with a plain
// metric for its layout sizes: a character is fontSize * 0.5 wide, a line fontSize * 1.2 high (times
// lineSpacing), wrapping within the rect's width when horizontalOverflow is Wrap.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex s_Tags = new Regex("<[^<>]*>", RegexOptions.Compiled);

        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        [SerializeField] protected string m_Text = string.Empty;

        protected Text()
        {
        }

        public Font font
        {
            get => m_Font;
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                SetAllDirty();
            }
        }

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = string.Empty;
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetAllDirty(); } }

        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetAllDirty(); } }

        public int resizeTextMinSize { get => m_MinSize; set { m_MinSize = value; SetAllDirty(); } }

        public int resizeTextMaxSize { get => m_MaxSize; set { m_MaxSize = value; SetAllDirty(); } }

        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetAllDirty(); } }

        public bool alignByGeometry { get => m_AlignByGeometry; set { m_AlignByGeometry = value; SetAllDirty(); } }

        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetAllDirty(); } }

        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetAllDirty(); } }

        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetAllDirty(); } }

        public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetAllDirty(); } }

        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetAllDirty(); } }

        /// <summary>
        /// Always the white texture in this stub; Unity's Text returns the font material's texture
        /// when there is one.
        /// </summary>
        public override Texture mainTexture => s_WhiteTextureCache;

        float CharWidth => m_FontSize * 0.5f;

        float LineHeight => m_FontSize * 1.2f * m_LineSpacing;

        string PlainText => m_RichText ? s_Tags.Replace(m_Text ?? string.Empty, string.Empty) : m_Text ?? string.Empty;

        // The lines of the text, wrapped at spaces (or anywhere in a long word) to fit maxWidth.
        List<string> Lines(float maxWidth)
        {
            var lines = new List<string>();
            foreach (var raw in PlainText.Replace("\r\n", "\n").Split('\n'))
            {
                if (maxWidth <= 0 || raw.Length * CharWidth <= maxWidth)
                {
                    lines.Add(raw);
                    continue;
                }
                int perLine = Math.Max(1, (int)(maxWidth / CharWidth));
                string rest = raw;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines;
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        /// <summary>
        /// Unity measures the font's own glyphs through its text generator, so font and style
        /// change the size there; this stub needs no font and ignores the style.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                float width = 0;
                foreach (var line in Lines(0))
                    width = Mathf.Max(width, line.Length * CharWidth);
                return width;
            }
        }

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight
        {
            get
            {
                float maxWidth = m_HorizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0;
                return Lines(maxWidth).Count * LineHeight;
            }
        }

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;

        public override string ToString() => m_Text;
    }
}
