/*
 * Base for input fields that hold a typed value of T alongside their text. Subclasses supply
 * per-character validation, text normalization and a begin-edit action. Awake hooks these into
 * onValidateInput, onBeginEdit and onEndEdit, and OnDestroy unhooks them. Setting Value writes the
 * value's normalized text into the field.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BreakFast
{
    public abstract class StrictInputField<T> : InputField, IPointerClickHandler
    {
        [SerializeField] private Image boundImage;
        [SerializeField] private Sprite normalBoundSprite;
        [SerializeField] private Sprite activeBoundSprite;
        public UnityEvent onBeginEdit;
        public Action<T> OnParsedValueChanged;
        protected T _value;

        /// <summary>
        /// Called for each typed character. The returned character is what gets inserted, and
        /// returning '\0' drops it.
        /// </summary>
        protected abstract char onValidateInputText(string text, int charIndec,
            char added);

        protected abstract string parseToContentText(string text);

        protected abstract void onBeginEditText();

        /// <summary>
        ///   <para>Value of InputField.</para>
        /// </summary>
        public virtual T Value
        {
            get => _value;
            set
            {
                _value = value;
                // Assigning text goes through the InputField text setter, so it can raise
                // onValueChanged.
                text = parseValueToContentText(_value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // 親クラスの処理
            base.OnPointerClick(eventData);

            // フォーカスを取得
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                // onBeginEdit fires only when the click left this field selected, so a click that
                // does not take focus does not start an edit.
                onBeginEdit?.Invoke();
            }
        }

        protected virtual string parseValueToContentText(T value)
        {
            // Throws NullReferenceException for a null value when T is a reference type.
            return parseToContentText(value.ToString());
        }

        protected virtual void onEndEditText(string text)
        {
            this.text = parseToContentText(text);
        }

        protected override void Awake()
        {
            base.Awake();

            onValidateInput += onValidateInputText;
            onBeginEdit.AddListener(onBeginEditText);
            onEndEdit.AddListener(onEndEditText);
        }

        protected virtual void Update()
        {
            if (boundImage != null)
            {
                // Refreshed every frame from isFocused, swapping between the two sprites.
                boundImage.sprite = isFocused ? activeBoundSprite : normalBoundSprite;
            }
        }

        protected virtual void OnDestroy()
        {
            base.OnDestroy();
            onValidateInput -= onValidateInputText;
            onBeginEdit.RemoveListener(onBeginEditText);
            onEndEdit.RemoveListener(onEndEditText);
        }
    }
}
