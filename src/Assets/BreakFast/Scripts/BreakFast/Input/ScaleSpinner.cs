/*
 * Holds an integer percentage that is edited as text with a trailing percent sign, and stepped by
 * plus and minus buttons. Out-of-range results are clamped to the limits, not wrapped. Typed
 * characters pass through onValidateInputText, and editing starts with the sign stripped.
 * parseToContentText parses the text, clamps it and raises OnParsedValueChanged only when the
 * value changes. Start shows the first value with the sign and wires the buttons.
 */
using System;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public class ScaleSpinner : StrictInputField<int>
{
    [SerializeField] private Button plusButton;
    [SerializeField] private Button minusButton;
    [SerializeField] private int maxScaleValue = 100;
    [SerializeField] private int minScaleValue;
    [SerializeField] private int step = 10;

    private void onClickPlus()
    {
        // With the defaults, 95 plus 10 gives 105, which clamps to 100; 5 minus 10 clamps to 0.
        var value = clampValue(Value + step);
        text = parseValueToContentText(value);
    }

    private void onClickMinus()
    {
        var value = clampValue(Value - step);
        text = parseValueToContentText(value);
    }

    private int clampValue(int value)
    {
        return Mathf.Clamp(value, minScaleValue, maxScaleValue);
    }

    private string appendScaleChar(string text)
    {
        if (!text.EndsWith("%"))
        {
            return text + "%";
        }
        return text;
    }

    private string trimScaleChar(string text)
    {
        return text.EndsWith("%") ? text.TrimEnd('%') : text;
    }

    protected override void onBeginEditText()
    {
        text = trimScaleChar(text);
    }
    
    protected override string parseToContentText(string text)
    {
        var prevValue = _value;
        var numberStr = trimScaleChar(text);
        try
        {
            // A parse failure such as empty text sets the value to 0; "250%" parses to 250 and
            // clamps to 100.
            this._value = int.Parse(numberStr);
            this._value = clampValue(Value);
        }
        catch (Exception e)
        {
            Debug.LogException(e); 
            _value = 0;
        }
        
        // 値に変更があったので時だけコールバック
        if (_value != prevValue)
            OnParsedValueChanged?.Invoke(_value);

        return appendScaleChar(_value.ToString());
    }

    protected override char onValidateInputText(string text, int charIndex, char added)
    {
        if (added == '%') // % が入力された場合、入力受け付け終わりなので、終了する
        {
            // 途中での入力は不可
            if (text.Length != charIndex)
            {
                added = '\0';
            }
        }
        else if (text.Length > 2) // 3文字以下に制限
        {
            // Three characters are enough for the default maximum of 100.
            added = '\0';
        }
        else if (CharConvert.IsDoubleByteNumber(added))
        {
            // A double-byte digit reported by CharConvert is replaced by its single-byte form
            // instead of being refused.
            added = CharConvert.TryParseToSingleByte(added);
        }
        else if (!Char.IsNumber(added)) // 数字以外の入力は受け付けない
        {
            added = '\0';
        }

        return added;
    }

    protected override void Start()
    {
        base.Start();
        text = appendScaleChar(Value.ToString());
        plusButton.onClick.AddListener(onClickPlus);
        minusButton.onClick.AddListener(onClickMinus);
    }
}
