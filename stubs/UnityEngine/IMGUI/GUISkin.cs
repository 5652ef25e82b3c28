// Stand-in for UnityEngine.GUISkin and GUISettings: the styles IMGUI controls use, as a data asset.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's skin also has toggle, window and scroll bar styles and GetStyle and FindStyle; only
    /// five styles are here.
    /// </summary>
    public sealed class GUISkin : ScriptableObject
    {
        /// <summary>
        /// Unity's settings also hold doubleClickSelectsWord, tripleClickSelectsLine and
        /// cursorFlashSpeed; only the two colours are here.
        /// </summary>
        [Serializable]
        public sealed class GUISettings
        {
            [SerializeField] Color m_CursorColor = Color.black;
            [SerializeField] Color m_SelectionColor = new Color(0.5f, 0.5f, 1f);

            public Color cursorColor
            {
                get => m_CursorColor;
                set => m_CursorColor = value;
            }

            public Color selectionColor
            {
                get => m_SelectionColor;
                set => m_SelectionColor = value;
            }
        }

        [SerializeField] Font m_Font;
        [SerializeField] GUIStyle m_box = NewStyle("box", false);
        [SerializeField] GUIStyle m_button = NewStyle("button", false);
        [SerializeField] GUIStyle m_label = NewStyle("label", true);
        [SerializeField] GUIStyle m_textField = NewStyle("textfield", false);
        [SerializeField] GUIStyle m_textArea = NewStyle("textarea", true);
        [SerializeField] GUISettings m_Settings = new GUISettings();

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public GUIStyle box
        {
            get => m_box;
            set => m_box = value;
        }

        public GUIStyle button
        {
            get => m_button;
            set => m_button = value;
        }

        public GUIStyle label
        {
            get => m_label;
            set => m_label = value;
        }

        public GUIStyle textField
        {
            get => m_textField;
            set => m_textField = value;
        }

        public GUIStyle textArea
        {
            get => m_textArea;
            set => m_textArea = value;
        }

        public GUISettings settings => m_Settings;

        static GUIStyle NewStyle(string name, bool wordWrap) => new GUIStyle { name = name, wordWrap = wordWrap };
    }
}
