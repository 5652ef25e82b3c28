// Stand-in for TMPro.TMP_InputField: an editable text. While it is the selected object it takes the
// frame's typed characters (Input.inputString; '\b' deletes), Return ends the edit and submits;
// its text component shows the text and the placeholder shows while the text is empty.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Edits its text from the frame's typed characters while focused, and raises onValueChanged,
    /// onSubmit and onEndEdit from LateUpdate and the selection events. Keys are read through
    /// Input, unlike TMP_InputField, which reads IMGUI key events, and there is no text selection,
    /// clipboard, content type or validation.
    /// </summary>
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_MultiLine;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();

        [NonSerialized] bool m_Focused;
        [NonSerialized] int m_Caret;

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public bool readOnly
        {
            get => m_ReadOnly;
            set => m_ReadOnly = value;
        }

        public bool isFocused => m_Focused;

        public int caretPosition
        {
            get => m_Caret;
            set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public SubmitEvent onSubmit
        {
            get => m_OnSubmit;
            set => m_OnSubmit = value;
        }

        public SelectionEvent onSelect
        {
            get => m_OnSelect;
            set => m_OnSelect = value;
        }

        public SelectionEvent onDeselect
        {
            get => m_OnDeselect;
            set => m_OnDeselect = value;
        }

        /// <summary>
        /// Takes focus at once and puts the caret after the last character, unlike TMP_InputField,
        /// which activates on its next LateUpdate and, with onFocusSelectAll on, selects the whole
        /// text.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_Focused = true;
            m_Caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            m_OnDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) ActivateInputField();
        }

        protected override void Start()
        {
            base.Start();
            UpdateLabel();
        }

        // Types the frame's characters in while focused.
        protected virtual void LateUpdate()
        {
            if (!m_Focused) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                DeactivateInputField();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (!m_MultiLine)
                {
                    m_OnSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }
            }
            if (m_ReadOnly) return;
            string typed = Input.inputString ?? string.Empty;
            if (typed.Length == 0 && !Input.GetKeyDown(KeyCode.Backspace)) return;
            string value = m_Text;
            int caret = Mathf.Clamp(m_Caret, 0, value.Length);
            if (typed.Length == 0 && caret > 0)
            {
                value = value.Remove(caret - 1, 1);
                caret--;
            }
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (caret > 0)
                    {
                        value = value.Remove(caret - 1, 1);
                        caret--;
                    }
                    continue;
                }
                char added = c == '\r' ? '\n' : c;
                if (added == '\n' ? !m_MultiLine : added < ' ') continue;
                if (m_CharacterLimit > 0 && value.Length >= m_CharacterLimit) continue;
                value = value.Insert(caret, added.ToString());
                caret++;
            }
            m_Caret = caret;
            SetText(value, true);
        }

        void SetText(string value, bool notify)
        {
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Mathf.Clamp(m_Caret, 0, m_Text.Length);
            UpdateLabel();
            if (notify)
                m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
