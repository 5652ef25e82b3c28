// Stand-in for TMPro.TMP_Dropdown: a list of options and the chosen index; the caption shows the
// chosen option's text. No popup list is shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Keeps the options and the chosen index, and writes the chosen option's text to the caption.
    /// With no options, a set index is stored as given and raises onValueChanged, whereas
    /// TMP_Dropdown leaves its value unchanged while playing when it has no options.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }

            public Sprite image
            {
                get => m_Image;
                set => m_Image = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText
        {
            get => m_CaptionText;
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        // The chosen index (kept within the options when there are any); a change raises onValueChanged.
        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        public void AddOptions(List<string> options)
        {
            foreach (var o in options)
                m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? string.Empty : string.Empty;
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        void SetValue(int input, bool notify)
        {
            if (m_Options.Count > 0)
                input = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (input == m_Value) return;
            m_Value = input;
            RefreshShownValue();
            if (notify)
                m_OnValueChanged.Invoke(m_Value);
        }
    }
}
