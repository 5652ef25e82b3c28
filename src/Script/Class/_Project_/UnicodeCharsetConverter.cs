/*
 * Converts single characters between Unicode ranges by fixed code-point offsets, without relying
 * on an input method. It handles full-width to half-width, hiragana to katakana, lower to upper
 * case, and hex digits to numbers. It also exposes lookup arrays for ASCII, the digits 0-9 and the
 * letters A-F, which input fields use to filter typed characters.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// IME依存のないUnicodeの文字列比較を行うためのクラス
/// </summary>
public static class CharConvert
{
    /// <summary> Uniocde制御文字 : null </summary>
    public static readonly char NULL = (char)0x00;
    /// <summary> Uniocde制御文字 : 改行 </summary>
    public static readonly char RETURN = Convert.ToChar(0x0a);
    /// <summary> Unicode非長音記号文字:SPACE </summary>
    public static readonly char SPACE = Convert.ToChar(0x20);
    /// <summary>
    /// US-ASCIIと同じ並びの半角英数と記号文字
    /// </summary>
    public static readonly char[] ASCII = Enumerable.Range(0, 0x80).Select(n => Convert.ToChar(n)).ToArray();

    /// <summary> 数字単数系のUnicode並び </summary>
    public static readonly char[] SingleNumerics = Enumerable.Range(0x30, 10).Select(n => Convert.ToChar(n)).ToArray();

    /// <summary> アルファベット単数系のUnicode並び : 大文字のA～Fのみ </summary>
    public static readonly char[] SingleUpperAlphabetics = Enumerable.Range(0x41, 6).Select(n => Convert.ToChar(n)).ToArray();


    /// <summary>
    /// 全角数字かどうか
    /// </summary>
    public static bool IsDoubleByteNumber(char c)
    {
        if (c >= 0xff10 && c <= 0xff19)
            return true;
        else
            return false;
    }

    /// <summary>
    /// 全角英数字かどうか
    /// </summary>
    public static bool IsDoubleByteAlphanumeric(char c)
    {
        if (0xFF01 <= c && c <= 0xFF5e)
            return true;
        else
            return false;
    }

    /// <summary>
    /// 全角文字かどうか
    /// </summary>
    public static bool IsDoubleByte(char c)
    {
        // Any code point above 0x7F counts, so this is broader than the full-width forms.
        if (0x0000 <= c && c <= 0x007F)
            return false;
        else
            return true;
    }

    public static char TryParseToSingleByte(char c)
    {
        try
        {
            // Full-width U+FF01 to U+FF5E sit 0xFEE0 above ASCII 0x21 to 0x7E; for example, U+FF21
            // becomes 0x41, 'A'.
            if (IsDoubleByteAlphanumeric(c))
                return Convert.ToChar(c - 0xFEE0);
            else
                return c;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return c;
        }   
    }

    public static char TryParseToKatakana(char c)
    {
        // Hiragana U+3041 to U+3093 map to katakana by adding 0x60, the gap between the two
        // blocks.
        if (0x3041 <= c && c <= 0x3093)
            return (char)(c + (0x30a1 - 0x3041));
        else
            return c;
    }

    /// <summary>
    /// アルファベット小文字を大文字に変換する
    /// </summary>
    public static char TryParseToUpper(char c)
    {
        if ('a' <= c && c <= 'z')
            return (char)(c - 0x20);
        else
            return c;
    }

    /// <summary>
    /// 16進数文字列のUnicode並びを10進数に変換する
    /// </summary>
    public static char HexCharToDecimal(char c)
    {
        // Upper-case A-F are first shifted by 0x20 to a-f, so one formula covers both cases.
        if ('A' <= c && c <= 'F')
            c = (char)(c + 0x20);
        
        if (('0' <= c && c <= '9') || ('a' <= c && c <= 'f'))
        {
            // c / '0' is 1 for '0' to '9' (48 to 57) and 2 for 'a' to 'f' (97 to 102), so d is 0
            // or 1. Then c % 48 + 9 * d gives the value: '7' is 55 % 48 = 7, and 'c' is 99 % 48 =
            // 3, plus 9, which is 12.
            var d = (char)((c / '0') - 1);
            return (char)(c % '0' + 9 * d);
        }
        else
        {
            throw new Exception("[CharConvert] Invalid hex char.");
        }
    }

    /// <summary>
    /// 16進数16ビットUnicode文字配列を数値順に並び替えて、数値順にcharを返す
    /// </summary>
    /// <param name="chars">16進数16ビット文字配列</param>
    /// <exception cref="Exception">引数charの配列の長さが4以外の場合</exception>
    public static char Hex2BytesCharArrayToNumeric(char[] chars)
    {
        if (chars.Length == 4)
        {
            char n = NULL;
            for (int i = 0; i < chars.Length; i++)
            {
                // Digits are read most significant first and shifted by 12, 8, 4 and 0 bits;
                // {'0','0','4','1'} gives 0x0041, 'A'.
                n = (char)(n | HexCharToDecimal(chars[i]) << (12 - (4 * i)));
            }
            return n;
        }
        else
        {
            throw new Exception($"[CharConvert] chars must be 4 digits but {chars.Length}");
        }
    }
}
