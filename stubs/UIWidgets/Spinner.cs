// Stand-in for UIWidgets.Spinner: an integer input field kept within Min..Max, with plus and minus
// buttons that step the value and raise onPlusClick / onMinusClick.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
    public class Spinner : InputField
    {
        [SerializeField] int _min = -100;

        [SerializeField] int _max = 100;

        [SerializeField] int _step = 1;

        [SerializeField] int _value;

        [SerializeField] UnityEngine.UI.Button plusButton;

        [SerializeField] UnityEngine.UI.Button minusButton;

        public UnityEvent onPlusClick = new UnityEvent();

        public UnityEvent onMinusClick = new UnityEvent();

        // The value, clamped to Min..Max; setting it rewrites the text.
        public int Value
        {
            get => _value;
            set
            {
                _value = Mathf.Clamp(value, _min, _max);
                text = _value.ToString();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(ValueChange);
            onEndEdit.AddListener(ValueEndEdit);
            if (plusButton != null)
            {
                plusButton.onClick.AddListener(OnPlusClick);
            }
            if (minusButton != null)
            {
                minusButton.onClick.AddListener(OnMinusClick);
            }
            Value = _value;
        }

        void OnPlusClick()
        {
            Value += _step;
            onPlusClick.Invoke();
        }

        void OnMinusClick()
        {
            Value -= _step;
            onMinusClick.Invoke();
        }

        // While typing, a number in the text becomes the value (the text is left as typed).
        void ValueChange(string input)
        {
            if (int.TryParse(input, out int parsed))
            {
                _value = Mathf.Clamp(parsed, _min, _max);
            }
        }

        // When editing ends, the text shows the value: the typed number clamped, or the old value.
        void ValueEndEdit(string input)
        {
            Value = int.TryParse(input, out int parsed) ? parsed : _value;
        }
    }
}
