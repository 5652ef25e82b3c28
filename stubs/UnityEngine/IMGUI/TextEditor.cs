// Stand-in for UnityEngine.TextEditor: the editing state of an IMGUI text control (text, caret,
// selection), kept per control id by GUIUtility.GetStateObject; copy and paste go through
// GUIUtility.systemCopyBuffer.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's editor also moves by word and line, extends selections from the keyboard and handles
    /// key events through HandleKeyEvent. This stub has only single-character moves and edits, and
    /// its ReplaceSelection, Backspace, Delete, MoveLeft and MoveRight are internal here but public
    /// in Unity.
    /// </summary>
    public class TextEditor
    {
        string m_Text = string.Empty;
        int m_CursorIndex;
        int m_SelectIndex;

        public Rect position;

        public GUIStyle style = GUIStyle.none;

        public bool multiline;

        public bool isPasswordField;

        public Vector2 scrollOffset;

        // The caret's position inside the control (from its top-left corner), from the plain metric.
        public Vector2 graphicalCursorPos;

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? string.Empty;
                m_CursorIndex = Mathf.Clamp(m_CursorIndex, 0, m_Text.Length);
                m_SelectIndex = Mathf.Clamp(m_SelectIndex, 0, m_Text.Length);
            }
        }

        public int cursorIndex
        {
            get => m_CursorIndex;
            set => m_CursorIndex = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public int selectIndex
        {
            get => m_SelectIndex;
            set => m_SelectIndex = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public bool hasSelection => m_CursorIndex != m_SelectIndex;

        public string SelectedText => hasSelection ? m_Text.Substring(SelectionStart, SelectionEnd - SelectionStart) : string.Empty;

        int SelectionStart => Math.Min(m_CursorIndex, m_SelectIndex);

        int SelectionEnd => Math.Max(m_CursorIndex, m_SelectIndex);

        // Called when the control gets keyboard focus: a single line is selected whole, a text area
        // starts with the caret at the beginning.
        public void OnFocus()
        {
            if (multiline)
                m_CursorIndex = m_SelectIndex = 0;
            else
                SelectAll();
        }

        public void SelectAll()
        {
            m_SelectIndex = 0;
            m_CursorIndex = m_Text.Length;
        }

        public void SelectNone()
        {
            m_SelectIndex = m_CursorIndex;
        }

        public void MoveTextEnd()
        {
            m_CursorIndex = m_SelectIndex = m_Text.Length;
        }

        public void MoveTextStart()
        {
            m_CursorIndex = m_SelectIndex = 0;
        }

        public void Copy()
        {
            if (hasSelection && !isPasswordField)
                GUIUtility.systemCopyBuffer = SelectedText;
        }

        public bool Paste()
        {
            var pasted = GUIUtility.systemCopyBuffer ?? string.Empty;
            if (pasted.Length == 0) return false;
            if (!multiline)
                pasted = pasted.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            ReplaceSelection(pasted);
            return true;
        }

        public bool Cut()
        {
            if (!hasSelection || isPasswordField) return false;
            Copy();
            ReplaceSelection(string.Empty);
            return true;
        }

        internal void ReplaceSelection(string replacement)
        {
            int start = SelectionStart;
            m_Text = m_Text.Remove(start, SelectionEnd - start).Insert(start, replacement);
            m_CursorIndex = m_SelectIndex = start + replacement.Length;
        }

        internal bool Backspace()
        {
            if (hasSelection)
            {
                ReplaceSelection(string.Empty);
                return true;
            }
            if (m_CursorIndex == 0) return false;
            m_Text = m_Text.Remove(m_CursorIndex - 1, 1);
            m_CursorIndex = m_SelectIndex = m_CursorIndex - 1;
            return true;
        }

        internal bool Delete()
        {
            if (hasSelection)
            {
                ReplaceSelection(string.Empty);
                return true;
            }
            if (m_CursorIndex >= m_Text.Length) return false;
            m_Text = m_Text.Remove(m_CursorIndex, 1);
            return true;
        }

        internal void MoveLeft()
        {
            m_CursorIndex = m_SelectIndex = hasSelection ? SelectionStart : Math.Max(0, m_CursorIndex - 1);
        }

        internal void MoveRight()
        {
            m_CursorIndex = m_SelectIndex = hasSelection ? SelectionEnd : Math.Min(m_Text.Length, m_CursorIndex + 1);
        }
    }
}
