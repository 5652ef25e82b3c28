// Stand-in for the legacy UnityEngine.UI.InputField: text (its setter validates each character and
// raises onValueChanged), focus by click/select/submit (activated on the next LateUpdate, selecting
// all), typing from Input.inputString while focused (each character through onValidateInput or the
// content type's validation, then the character limit), Backspace/Delete/arrows/Home/End/Ctrl+A/C/V/X,
// and Return (single line) or Escape ending the edit with onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keyboard editing of a string. A select, click or submit queues activation for the next
    /// LateUpdate. OnUpdateSelected then applies this frame's keys and typed characters through
    /// Append and Insert, which raise onValueChanged. Finishing or deselecting deactivates the
    /// field and sends onEndEdit. The anchor and caret index into m_Text and are clamped to its
    /// length.
    /// </summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2
        }

        public enum CharacterValidation
        {
            None = 0,
            Integer = 1,
            Decimal = 2,
            Alphanumeric = 3,
            Name = 4,
            EmailAddress = 5
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        protected enum EditState
        {
            Continue = 0,
            Finish = 1
        }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] OnValidateInput m_OnValidateInput;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_ShouldActivateOnSelect = true;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;
        protected bool m_AllowInput;
        protected bool m_ShouldActivateNextUpdate;
        bool m_WasCanceled;
        string m_OriginalText = string.Empty;
        bool m_OnFocusSelectAll = true;

        protected InputField()
        {
        }

        public bool shouldActivateOnSelect
        {
            get => m_ShouldActivateOnSelect;
            set => m_ShouldActivateOnSelect = value;
        }

        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public bool isFocused => m_AllowInput;

        public Text textComponent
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
            set => m_Placeholder = value;
        }

        public EndEditEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                    SetText(m_Text.Substring(0, m_CharacterLimit));
            }
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public LineType lineType
        {
            get => m_LineType;
            set
            {
                m_LineType = value;
                if (m_LineType != LineType.SingleLine && m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected)
                    m_ContentType = ContentType.Custom;
            }
        }

        public InputType inputType { get => m_InputType; set { m_InputType = value; m_ContentType = ContentType.Custom; } }

        public CharacterValidation characterValidation { get => m_CharacterValidation; set { m_CharacterValidation = value; m_ContentType = ContentType.Custom; } }

        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        public bool multiLine => m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit;

        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }

        public int caretPosition
        {
            get => m_CaretSelectPosition;
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public int selectionFocusPosition
        {
            get => m_CaretSelectPosition;
            set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        bool hasSelectionRange => m_CaretPosition != m_CaretSelectPosition;

        void EnforceContentType()
        {
            // Unlike Unity, the input type is left as it is. Unity sets it to Password for the
            // Password and Pin content types, so here those types neither mask the label nor keep
            // text from the clipboard unless inputType is set too.
            switch (m_ContentType)
            {
                case ContentType.Standard:
                case ContentType.Autocorrected:
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                case ContentType.Pin:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Alphanumeric:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.Alphanumeric;
                    break;
                case ContentType.Name:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.Name;
                    break;
                case ContentType.EmailAddress:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.EmailAddress;
                    break;
                case ContentType.Password:
                    m_LineType = LineType.SingleLine;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
            }
        }

        // Sets the text as Unity does: newlines dropped on a single line, each character through the
        // validator, the character limit applied.
        protected void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            if (value == null) value = string.Empty;
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine)
                value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                m_Text = string.Empty;
                OnValidateInput validator = onValidateInput ?? Validate;
                m_CaretPosition = m_CaretSelectPosition = value.Length;
                int count = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = validator(m_Text, m_Text.Length, value[i]);
                    if (c != 0) m_Text += c;
                }
            }
            else
            {
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            }
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition, 0, m_Text.Length);
            if (sendCallback) SendOnValueChanged();
            UpdateLabel();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnforceContentType();
            m_CaretPosition = m_CaretSelectPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                if (!isFocused)
                {
                    ActivateInputFieldInternal();
                    m_ShouldActivateNextUpdate = false;
                    return;
                }
                m_ShouldActivateNextUpdate = false;
            }
        }

        public void ActivateInputField()
        {
            // A missing text component does not block activation here; Unity returns when the text
            // component or its font is null.
            if (!IsActive() || !IsInteractable()) return;
            if (isFocused) return;
            m_ShouldActivateNextUpdate = true;
        }

        void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null) return;
            if (EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            if (m_OnFocusSelectAll) SelectAll();
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            // Unity also requires a text component before restoring a cancelled edit and sending
            // onEndEdit; here only interactability is checked.
            if (IsInteractable())
            {
                if (m_WasCanceled) text = m_OriginalText;
                m_CaretPosition = m_CaretSelectPosition = 0;
                SendOnEndEdit();
            }
            UpdateLabel();
        }

        protected void SelectAll()
        {
            m_CaretPosition = 0;
            m_CaretSelectPosition = m_Text.Length;
        }

        void MoveTextEnd(bool shift)
        {
            m_CaretSelectPosition = m_Text.Length;
            if (!shift) m_CaretPosition = m_CaretSelectPosition;
        }

        void MoveTextStart(bool shift)
        {
            m_CaretSelectPosition = 0;
            if (!shift) m_CaretPosition = m_CaretSelectPosition;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            // The caret is not moved under the pointer; Unity does that when the field already had
            // focus before the press.
            EventSystem.current?.SetSelectedGameObject(gameObject, eventData);
            base.OnPointerDown(eventData);
            eventData.Use();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) m_ShouldActivateNextUpdate = true;
        }

        bool MayDrag(PointerEventData eventData) =>
            IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        /// <summary>
        /// Dragging does nothing here; Unity extends the selection to the pointer while dragging.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        // This frame's keys, then its typed characters.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused) return;
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool backspaceKey = false;
            bool returnKey = false;
            // Keys are read from Input.KeysDownThisFrame and characters from Input.inputString;
            // Unity reads both from one queue of keyboard events.
            foreach (var key in Input.KeysDownThisFrame.ToArray())
            {
                if (key == KeyCode.Backspace) backspaceKey = true;
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter) returnKey = true;
                if (KeyPressed(key, ctrl, shift) == EditState.Finish)
                {
                    FinishEdit(key != KeyCode.Escape);
                    eventData.Use();
                    return;
                }
            }
            foreach (char c in Input.inputString)
            {
                // Backspace and Return can arrive both as a key and as a character. The character
                // is dropped when its key was already seen this frame, so one press acts once.
                if (c == '\b')
                {
                    if (!backspaceKey) Backspace();
                    continue;
                }
                if (c == '\n' || c == '\r')
                {
                    if (returnKey) continue;
                    if (m_LineType != LineType.MultiLineNewline)
                    {
                        FinishEdit(true);
                        eventData.Use();
                        return;
                    }
                }
                if (!multiLine && (c == '\t' || c == '\r' || c == '\n')) continue;
                if (ctrl && c < ' ') continue;
                Append(c == '\r' ? '\n' : c);
            }
            UpdateLabel();
            eventData.Use();
        }

        void FinishEdit(bool submit)
        {
            if (submit && !m_WasCanceled) SendOnSubmit();
            DeactivateInputField();
        }

        protected EditState KeyPressed(KeyCode key, bool ctrl, bool shift)
        {
            switch (key)
            {
                case KeyCode.Backspace:
                    Backspace();
                    return EditState.Continue;
                case KeyCode.Delete:
                    ForwardSpace();
                    return EditState.Continue;
                case KeyCode.Home:
                    MoveTextStart(shift);
                    return EditState.Continue;
                case KeyCode.End:
                    MoveTextEnd(shift);
                    return EditState.Continue;
                // Only single-character steps are made; Unity also moves by word with Ctrl and
                // handles the Up and Down arrows, which do nothing here.
                case KeyCode.LeftArrow:
                    MoveCaret(-1, shift);
                    return EditState.Continue;
                case KeyCode.RightArrow:
                    MoveCaret(1, shift);
                    return EditState.Continue;
                // These shortcuts fire with Ctrl or Command whether or not Shift is held; Unity
                // accepts them only with no Shift or Alt.
                case KeyCode.A when ctrl:
                    SelectAll();
                    return EditState.Continue;
                case KeyCode.C when ctrl:
                    // For a password the clipboard keeps its old contents here, on copy and on
                    // cut; Unity empties it.
                    if (m_InputType != InputType.Password) GUIUtility.systemCopyBuffer = SelectedString();
                    return EditState.Continue;
                case KeyCode.V when ctrl:
                    foreach (char c in GUIUtility.systemCopyBuffer ?? string.Empty)
                    {
                        if (!multiLine && (c == '\n' || c == '\r' || c == '\t')) continue;
                        Append(c);
                    }
                    return EditState.Continue;
                case KeyCode.X when ctrl:
                    if (m_InputType != InputType.Password) GUIUtility.systemCopyBuffer = SelectedString();
                    Delete();
                    SendOnValueChanged();
                    return EditState.Continue;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (m_LineType != LineType.MultiLineNewline) return EditState.Finish;
                    Append('\n');
                    return EditState.Continue;
                case KeyCode.Escape:
                    m_WasCanceled = true;
                    return EditState.Finish;
            }
            return EditState.Continue;
        }

        string SelectedString()
        {
            if (!hasSelectionRange) return string.Empty;
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            return m_Text.Substring(start, end - start);
        }

        void MoveCaret(int step, bool shift)
        {
            if (hasSelectionRange && !shift)
            {
                int edge = step < 0 ? Math.Min(m_CaretPosition, m_CaretSelectPosition) : Math.Max(m_CaretPosition, m_CaretSelectPosition);
                m_CaretPosition = m_CaretSelectPosition = edge;
                return;
            }
            selectionFocusPosition = m_CaretSelectPosition + step;
            if (!shift) m_CaretPosition = m_CaretSelectPosition;
        }

        void Delete()
        {
            if (m_ReadOnly || !hasSelectionRange) return;
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            m_Text = m_Text.Remove(start, end - start);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        void Backspace()
        {
            if (m_ReadOnly) return;
            if (hasSelectionRange)
            {
                Delete();
            }
            else if (m_CaretSelectPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretSelectPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretSelectPosition - 1;
            }
            else
            {
                return;
            }
            SendOnValueChanged();
            UpdateLabel();
        }

        void ForwardSpace()
        {
            if (m_ReadOnly) return;
            if (hasSelectionRange)
            {
                Delete();
            }
            else if (m_CaretSelectPosition < m_Text.Length)
            {
                m_Text = m_Text.Remove(m_CaretSelectPosition, 1);
            }
            else
            {
                return;
            }
            SendOnValueChanged();
            UpdateLabel();
        }

        // A typed character: validated, then inserted over the selection within the character limit.
        protected virtual void Append(char input)
        {
            if (char.IsSurrogate(input) || m_ReadOnly) return;
            int insertionPoint = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            if (onValidateInput != null)
                input = onValidateInput(text, insertionPoint, input);
            else if (characterValidation != CharacterValidation.None)
                input = Validate(text, insertionPoint, input);
            if (input == 0) return;
            Insert(input);
        }

        void Insert(char c)
        {
            if (m_ReadOnly) return;
            Delete();
            if (characterLimit > 0 && m_Text.Length >= characterLimit) return;
            m_Text = m_Text.Insert(m_CaretSelectPosition, c.ToString());
            m_CaretPosition = m_CaretSelectPosition = m_CaretSelectPosition + 1;
            SendOnValueChanged();
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.None:
                    return ch;
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    if ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                // Name and EmailAddress let every character through here; Unity applies its own
                // capitalisation and allowed-character rules for them.
                default:
                    return ch;
            }
        }

        protected void SendOnValueChanged() => m_OnValueChanged?.Invoke(text);

        protected void SendOnEndEdit() => m_OnEndEdit?.Invoke(m_Text);

        protected void SendOnSubmit() => m_OnSubmit?.Invoke(m_Text);

        // The label shows the text (masked for passwords); the placeholder shows when it is empty.
        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent == null) return;
            m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => m_TextComponent == null ? 0 : m_TextComponent.preferredWidth;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => m_TextComponent == null ? 0 : m_TextComponent.preferredHeight;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 1;

        Transform ICanvasElement.transform => transform;

        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }
}
