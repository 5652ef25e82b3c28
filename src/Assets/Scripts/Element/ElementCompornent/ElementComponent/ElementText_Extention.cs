/*
 * Turns each non-blank line of a string into TextMeshPro rich text with a bullet and a hanging
 * indent. The overload that takes a size mode returns the input unchanged for None, and otherwise
 * picks the main-text indent; the caption calls the indent overload directly with its fixed
 * indent.
 */
using TMPro;
using BreakFast;
using UnityEngine;

public static class ElementTextExtention
{
    /// <summary>
    /// A null str throws at Split; with a bullet mode not listed here, the lines come back
    /// unchanged.
    /// </summary>
    public static string ApplyTextBullet(this string str, BreakFast.TextBulletMode bulletMode, float indentSize)
    {
        var lines = str.Split('\n');
        int count = 1;
        for (int i = 0; i < lines.Length; i++)
        {
            // Blank or whitespace-only lines are left as they are and do not advance count, so
            // numbers run on across gaps: 1, 2, 3.
            if (lines[i] == null || lines[i].Length == 0 || lines[i].Trim() == "")
                continue;
            switch (bulletMode)
            {
                case BreakFast.TextBulletMode.FilledCircle:
                    // With indent 20: 20/3 truncates to 6, giving `<space=-6px>・ <indent=14px>`,
                    // so the dot moves 6px left and the text starts at 14px.
                    lines[i] = $"<space=-{(int)(indentSize / 3)}px>・ <indent={indentSize - (int)(indentSize / 3)}px>{lines[i]}</indent>";
                    break;
                case BreakFast.TextBulletMode.Number:
                    const float f = 0.5f;
                    const float numberWidthRatio = 0.5f;

                    // The indent grows with the number of digits. With indent 20, number 1 gives
                    // 20*(0.5+0.5*1)+4 = 24px, and number 10 gives 20*(0.5+0.5*2)+4 = 34px.
                    var indentSizeSecond = indentSize * (f + numberWidthRatio * count.ToString().Length) + 4;
                    lines[i] = $"{count}. <indent={indentSizeSecond}px>{lines[i]}</indent>";

                    count++;
                    break;
            }
        }
        return string.Join("\n", lines);
    }
    public static string ApplyTextBullet(this string str, BreakFast.TextSizeMode sizeMode, BreakFast.TextBulletMode bulletMode)
    {
        if (bulletMode == BreakFast.TextBulletMode.None)
            return str;
        switch (sizeMode)
        {
            case BreakFast.TextSizeMode.Small:
                return ApplyTextBullet(str, bulletMode, ElementTextCompornent.MainTextIndentSize.Small);
            case BreakFast.TextSizeMode.Regular:
                return ApplyTextBullet(str, bulletMode, ElementTextCompornent.MainTextIndentSize.Regular);
            case BreakFast.TextSizeMode.Large:
                return ApplyTextBullet(str, bulletMode, ElementTextCompornent.MainTextIndentSize.Large);
            default:
                return str;
        }
    }
}
