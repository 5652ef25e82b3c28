/*
 * Builds, once, a set of every text element found in the assigned text assets plus line breaks and
 * spaces. It then reports which elements of a given string fall outside that set. Both steps split
 * strings into StringInfo text elements, so a base character with combining marks, or a surrogate
 * pair, is checked as one unit.
 */
using BreakFast;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// 未実装の文字コードがTextAssetに含まれているかを検出するためのクラス。
/// 同一の文字コードがテキストアセット中に2つ以上存在してはならない。
/// 異なった環境で読み込めなくなることを避ける。
/// </summary>
public class UndefinedTextDetector : MonoBehaviour
{
    public List<TextAsset> Texts = new List<TextAsset>();

    /// <summary>
    /// Stays null until InitializeDetector runs, and that null check makes later calls return at
    /// once. Assets added to Texts after the first call are therefore not picked up.
    /// </summary>
    HashSet<string> _supportedChars;

    public void InitializeDetector()
    {
        if (_supportedChars != null)
            return;
        // 対応する文字列集合
        _supportedChars = new HashSet<string>();

        _supportedChars.Add("\n");
        // All three line-break forms are added, so a break matches whether segmentation yields
        // "\r\n" as one element or splits it.
        _supportedChars.Add("\r\n");
        _supportedChars.Add("\r");
        _supportedChars.Add(" ");
        _supportedChars.Add("　");

        // 対応しているテキストの文字列(半角空白や全角空白といった表示せず、文字数に加算される文字は通常含めない。)
        foreach (var text in Texts)
        {
            var textStr = text.text;
            if (string.IsNullOrEmpty(textStr))
                continue;

            var enumerator = StringInfo.GetTextElementEnumerator(textStr);

            while (enumerator.MoveNext())
            {
                var character = enumerator.GetTextElement();
                _supportedChars.Add(character);
            }
        }
    }

    /// <summary>
    /// Every unsupported element is added to the caller's set, not just the first, and the set is
    /// never cleared here. Null or empty text returns false without touching it.
    /// </summary>
    public bool ContainsUndefinedChars(string text, HashSet<string> undefinedChars)
    {
        InitializeDetector();

        if (string.IsNullOrEmpty(text))
            return false;

        var detected = false;
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
        {
            var character = enumerator.GetTextElement();
            // 利用できない文字が含まれていないか
            if (!_supportedChars.Contains(character))
            {
                undefinedChars.Add(character);
                detected = true;
            }
        }

        return detected;
    }
}
