// Stand-in for UnityEngine.GUIStyle, GUIStyleState, GUIContent and the IMGUI enums: style data with a
// plain text metric (a character is fontSize * 0.5 wide, a line fontSize * 1.2 high).
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3
    }

    public enum FocusType
    {
        Keyboard = 1,
        Passive = 2
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    [Serializable]
    public class GUIStyleState
    {
        [SerializeField] Texture2D m_Background;
        [SerializeField] Color m_TextColor = Color.black;

        public Texture2D background
        {
            get => m_Background;
            set => m_Background = value;
        }

        public Color textColor
        {
            get => m_TextColor;
            set => m_TextColor = value;
        }

        internal GUIStyleState Copy() => new GUIStyleState { m_Background = m_Background, m_TextColor = m_TextColor };
    }

    [Serializable]
    public class GUIContent
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Texture m_Image;
        [SerializeField] string m_Tooltip = string.Empty;

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image)
        {
            m_Image = image;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            m_Image = image;
        }

        public GUIContent(GUIContent src)
        {
            m_Text = src.m_Text;
            m_Image = src.m_Image;
            m_Tooltip = src.m_Tooltip;
        }

        /// <summary>
        /// A new GUIContent on every read here, unlike Unity, where GUIContent.none is one shared
        /// instance.
        /// </summary>
        public static GUIContent none => new GUIContent(string.Empty);

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public Texture image
        {
            get => m_Image;
            set => m_Image = value;
        }

        public string tooltip
        {
            get => m_Tooltip;
            set => m_Tooltip = value ?? string.Empty;
        }
    }

    [Serializable]
    public class GUIStyle
    {
        // The size used when a style leaves fontSize at 0 (the font's own size).
        internal const int DefaultFontSize = 12;

        [SerializeField] string m_Name = string.Empty;
        [SerializeField] GUIStyleState m_Normal = new GUIStyleState();
        [SerializeField] GUIStyleState m_Hover = new GUIStyleState();
        [SerializeField] GUIStyleState m_Active = new GUIStyleState();
        [SerializeField] GUIStyleState m_Focused = new GUIStyleState();
        [SerializeField] GUIStyleState m_OnNormal = new GUIStyleState();
        [SerializeField] GUIStyleState m_OnHover = new GUIStyleState();
        [SerializeField] GUIStyleState m_OnActive = new GUIStyleState();
        [SerializeField] GUIStyleState m_OnFocused = new GUIStyleState();
        [SerializeField] RectOffset m_Border = new RectOffset();
        [SerializeField] RectOffset m_Margin = new RectOffset();
        [SerializeField] RectOffset m_Padding = new RectOffset();
        [SerializeField] RectOffset m_Overflow = new RectOffset();
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] bool m_WordWrap;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextClipping m_Clipping;
        [SerializeField] ImagePosition m_ImagePosition;
        [SerializeField] Vector2 m_ContentOffset;
        [SerializeField] float m_FixedWidth;
        [SerializeField] float m_FixedHeight;
        [SerializeField] bool m_StretchWidth = true;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            m_Name = other.m_Name;
            m_Normal = other.m_Normal.Copy();
            m_Hover = other.m_Hover.Copy();
            m_Active = other.m_Active.Copy();
            m_Focused = other.m_Focused.Copy();
            m_OnNormal = other.m_OnNormal.Copy();
            m_OnHover = other.m_OnHover.Copy();
            m_OnActive = other.m_OnActive.Copy();
            m_OnFocused = other.m_OnFocused.Copy();
            m_Border = CopyOffset(other.m_Border);
            m_Margin = CopyOffset(other.m_Margin);
            m_Padding = CopyOffset(other.m_Padding);
            m_Overflow = CopyOffset(other.m_Overflow);
            m_Font = other.m_Font;
            m_FontSize = other.m_FontSize;
            m_FontStyle = other.m_FontStyle;
            m_Alignment = other.m_Alignment;
            m_WordWrap = other.m_WordWrap;
            m_RichText = other.m_RichText;
            m_Clipping = other.m_Clipping;
            m_ImagePosition = other.m_ImagePosition;
            m_ContentOffset = other.m_ContentOffset;
            m_FixedWidth = other.m_FixedWidth;
            m_FixedHeight = other.m_FixedHeight;
            m_StretchWidth = other.m_StretchWidth;
        }

        public static GUIStyle none => new GUIStyle { m_Name = "none" };

        public string name
        {
            get => m_Name;
            set => m_Name = value ?? string.Empty;
        }

        public GUIStyleState normal { get => m_Normal; set => m_Normal = value; }

        public GUIStyleState hover { get => m_Hover; set => m_Hover = value; }

        public GUIStyleState active { get => m_Active; set => m_Active = value; }

        public GUIStyleState focused { get => m_Focused; set => m_Focused = value; }

        public GUIStyleState onNormal { get => m_OnNormal; set => m_OnNormal = value; }

        public GUIStyleState onHover { get => m_OnHover; set => m_OnHover = value; }

        public GUIStyleState onActive { get => m_OnActive; set => m_OnActive = value; }

        public GUIStyleState onFocused { get => m_OnFocused; set => m_OnFocused = value; }

        public RectOffset border { get => m_Border; set => m_Border = value; }

        public RectOffset margin { get => m_Margin; set => m_Margin = value; }

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        public RectOffset overflow { get => m_Overflow; set => m_Overflow = value; }

        public Font font { get => m_Font; set => m_Font = value; }

        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }

        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }

        public bool wordWrap { get => m_WordWrap; set => m_WordWrap = value; }

        public bool richText { get => m_RichText; set => m_RichText = value; }

        public TextClipping clipping { get => m_Clipping; set => m_Clipping = value; }

        public ImagePosition imagePosition { get => m_ImagePosition; set => m_ImagePosition = value; }

        public Vector2 contentOffset { get => m_ContentOffset; set => m_ContentOffset = value; }

        public float fixedWidth { get => m_FixedWidth; set => m_FixedWidth = value; }

        public float fixedHeight { get => m_FixedHeight; set => m_FixedHeight = value; }

        public bool stretchWidth { get => m_StretchWidth; set => m_StretchWidth = value; }

        public float lineHeight => EffectiveFontSize * 1.2f;

        internal float CharWidth => EffectiveFontSize * 0.5f;

        int EffectiveFontSize => m_FontSize > 0 ? m_FontSize : DefaultFontSize;

        // The height of the content laid out in a width: its lines (wrapped when wordWrap) plus padding.
        public float CalcHeight(GUIContent content, float width)
        {
            if (m_FixedHeight > 0f) return m_FixedHeight;
            var lines = LayOut(content?.text, width);
            return lines.Count * lineHeight + m_Padding.vertical;
        }

        // The size of the content on one line per '\n', plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            // content.image adds nothing to the size here. Unity's CalcSize also makes room for
            // the image, placed as imagePosition sets.
            var lines = PlainTextLayout.BreakLines(content?.text, 0);
            float w = m_FixedWidth > 0f ? m_FixedWidth : PlainTextLayout.LongestLine(lines) * CharWidth + m_Padding.horizontal;
            float h = m_FixedHeight > 0f ? m_FixedHeight : lines.Count * lineHeight + m_Padding.vertical;
            return new Vector2(w, h);
        }

        // The lines of a text inside a control of the given width.
        internal System.Collections.Generic.List<PlainTextLayout.Line> LayOut(string text, float width)
        {
            int perLine = PlainTextLayout.CharsPerLine(width - m_Padding.horizontal, CharWidth, m_WordWrap);
            return PlainTextLayout.BreakLines(text, perLine);
        }

        public override string ToString() => "GUIStyle '" + m_Name + "'";

        static RectOffset CopyOffset(RectOffset o) => o == null ? new RectOffset() : new RectOffset(o.left, o.right, o.top, o.bottom);
    }
}
