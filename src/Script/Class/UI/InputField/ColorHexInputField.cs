/*
 * Restricts a text field to a hexadecimal colour code. Typed characters are converted to
 * half-width upper case and filtered to 0-9 and A-F. Committed text is stored as the parsed value,
 * and a change event is raised.
 */
using System;
using System.Linq;
using BreakFast;
using UIWidgets;
using UnityEngine;

public class ColorHexInputField : StrictInputField<string>
{
    protected override void onBeginEditText()
    {
        try
        {
            caretPosition = text.Length;
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// 正常な色コード文字列かどうかを検知する
    /// </summary>
    protected override char onValidateInputText(string text, int charIndec, char added)
    {
        added = CharConvert.TryParseToSingleByte(added);

        // 大文字アルファベットの値へ統一
        added = CharConvert.TryParseToUpper(added);

        // 引数を記号なしの16進数にする
        if (text.Length > 5)
        {
            // With six characters already present, the new one is replaced by CharConvert.NULL,
            // which caps the code at six hex digits.
            added = CharConvert.NULL;
        }
        else if (!CharConvert.SingleNumerics.Contains(added)
            && !CharConvert.SingleUpperAlphabetics.Contains(added))
        {
            added = CharConvert.NULL;
        }
        return added;
    }

    protected override string parseToContentText(string text)
    {
        var nowValue = this._value;
        try
        {
            this._value = text;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            this._value = "000000";
        }
        // The event fires only when the stored text differs from the previous value.
        if (nowValue != this._value)
        {
            OnParsedValueChanged?.Invoke(this._value);
        }
        return text;
    }
}
