// Stand-in for TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_LineInfo and TMP_LinkInfo: the result of
// laying out a text with the plain metric (see TMP_Text), in the local space of its RectTransform.
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        // Index of the character in the source text (tags included).
        public int index;
        public int lineNumber;
        public float pointSize;
        public bool isVisible;
        public Vector3 topLeft;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float lineHeight;
        public float ascender;
        public float descender;
        public float width;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string m_LinkId;

        public string GetLinkID() => m_LinkId ?? string.Empty;

        public string GetLinkText()
        {
            if (textComponent == null) return string.Empty;
            var info = textComponent.textInfo;
            var chars = new System.Text.StringBuilder();
            for (int i = linkTextfirstCharacterIndex; i < linkTextfirstCharacterIndex + linkTextLength && i < info.characterCount; i++)
                chars.Append(info.characterInfo[i].character);
            return chars.ToString();
        }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int lineCount;
        public int linkCount;
        /// <summary>
        /// The arrays start empty in this stub, while TextMesh Pro's TMP_TextInfo starts
        /// characterInfo and lineInfo with a small capacity, so reading element 0 before any layout
        /// throws here instead of giving a default entry.
        /// </summary>
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }
    }
}
