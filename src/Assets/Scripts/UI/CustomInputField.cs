/*
 * An integer input field limited to 0–100 that displays a trailing percent sign. Editing removes
 * the sign, typed characters are filtered to digits and percent, and parsing clamps the value and
 * falls back to 100 on failure. OnParsedValueChanged fires only when the parsed value actually
 * changes, and ending an edit puts the sign back.
 */
using UnityEngine;
using BreakFast;
using System.Linq;
using System;

public class PercentageInputField : StrictInputField<int>
{
    private string appendPercentChar(string text)
    {
        if (!text.EndsWith("%"))
        {
            return text + "%";
        }
        return text;
    }

    private string trimPercentChar(string text)
    {
        if (text.EndsWith("%"))
        {
            return text.TrimEnd('%');
        }
        return text;
    }

    private int clampValue(int value)
    {
        return Mathf.Clamp(value, 0, 100);
    }

    protected override void onBeginEditText()
    {
        base.text = trimPercentChar(base.text);
    }

    protected override void onEndEditText(string text)
    {
        base.onEndEditText(text);
        base.text = appendPercentChar(_value.ToString());
    }

    /// <summary>
    /// After single-byte conversion, a full-width percent becomes '%' and any other non-digit
    /// becomes CharConvert.NULL.
    /// </summary>
    protected override char onValidateInputText(string text, int charIndec, char added)
    {
        added = added.TryParseToSingleByte();

        if (!CharConvert.SingleNumerics.Contains(added) && added != '%')
        {
            if (added == '％')
            {
                added = '%';
            }
            else
            {
                added = CharConvert.NULL;
            }
        }

        return added;
    }

    protected override string parseToContentText(string text)
    {
        int preValue = _value;
        try
        {
            // "150%" parses to 150 and is clamped to 100; "abc" throws, which is logged, and the
            // value becomes 100.
            _value = int.Parse(trimPercentChar(text));
            _value = clampValue(_value);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            _value = 100;
        }

        if (_value != preValue)
        {
            OnParsedValueChanged?.Invoke(_value);
        }

        return appendPercentChar(_value.ToString());
    }

    protected override void Awake()
    {
        base.Awake();
        // Starts at 100 and shows "100%" before any edit.
        _value = 100;
        base.text = appendPercentChar(_value.ToString());
    }
}
