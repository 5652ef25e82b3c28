/*
 * String and element helpers for search. They turn input into keywords, bring text to one
 * normalized form, test elements against a regex, format elements for logs and sort hits.
 * NormalizeText is used on both keywords and searched text, so matching depends on both sides
 * going through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using BreakFast;
using UnityEngine;

public static class SearchExtention
{
  public static string[] NormalizeToKeywords(this string keyword)
  {
    // Normalize
    string[] keyWords = keyword.Split(new string[] { " ", "\u3000" }, System.StringSplitOptions.RemoveEmptyEntries);
    for (int i = 0; i < keyWords.Length; i++)
    {
      keyWords[i] = keyWords[i].NormalizeText();
    }
    return keyWords;
  }
  /// <summary>
  /// Lowercases the text first, then sends each character through TryParseToSingleByte and then
  /// TryParseToKatakana. The second call gets the first call's output.
  /// </summary>
  public static string NormalizeText(this string Text)
  {
    Text = Text.ToLower();
    var characterArray = Text.ToCharArray();
    for (var i = 0; i < characterArray.Length; i++)
    {
      characterArray[i] = CharConvert.TryParseToSingleByte(characterArray[i]);
      characterArray[i] = CharConvert.TryParseToKatakana(characterArray[i]);
    }
    return new string(characterArray);
  }
  /// <summary>
  /// Returns the same string if it has no '\r'. Otherwise every '\r' is removed, so "a\r\nb"
  /// becomes "a\nb".
  /// </summary>
  public static string RemoveCarriageReturn(this string s)
  {
    const char CR_CODE = '\r';
    var charList = new List<char>();
    charList.AddRange(s.ToCharArray());

    if (!charList.Contains(CR_CODE))
      return s;

    charList.RemoveAll(c => c == CR_CODE);
    return new string(charList.ToArray());
  }
  /// <summary>
  /// Text elements match on content and caption joined. Images match on caption only, and widgets
  /// on title plus caption. Separators and any other type never match.
  /// </summary>
  public static bool IsMatchElement(this Regex regex, Element element)
  {
    switch (element.GetElementType())
    {
      case ElementType.Separator:
        {
          return false;
        }
      case ElementType.Text:
        {
          var textContent = element as ElementText;
          var normalizedText = textContent.Content.ContentText.NormalizeText() + textContent.Content.Caption.NormalizeText();
          if (regex.IsMatch(normalizedText))
          {
            return true;
          }
          break;
        }
      case ElementType.Image:
        {
          var imageContent = element as ElementImage;
          if (regex.IsMatch(imageContent.Content.Caption.NormalizeText()))
          {
            return true;
          }
          break;
        }
      case ElementType.Widget:
        {
          var widgetContent = element as ElementWidget;
          var normalizedText = widgetContent.Content.Title.NormalizeText() + widgetContent.Content.Caption.NormalizeText();
          if (regex.IsMatch(normalizedText))
          {
            return true;
          }
          break;
        }
    }
    return false;
  }
  /// <summary>
  /// Log summary with each '\n' turned into a space. A null element gives a red "Null" tag, and
  /// separators and unknown types give null.
  /// </summary>
  public static string GetStatusString(this Element element)
  {
    if (element == null)
    {
      return "<color=red>Null</color>";
    }
    switch (element.GetElementType())
    {
      case ElementType.Separator:
        {
          return null;
        }
      case ElementType.Text:
        {
          var textContent = element as ElementText;
          return textContent.Content.ContentText.Replace("\n", " ") + " " + textContent.Content.Caption.Replace("\n", " ");
        }
      case ElementType.Image:
        {
          var imageContent = element as ElementImage;
          return imageContent.Content.Caption.Replace("\n", " ");
        }
      case ElementType.Widget:
        {
          var widgetContent = element as ElementWidget;
          return widgetContent.Content.Title.Replace("\n", " ") + " " + widgetContent.Content.Caption.Replace("\n", " ");
        }
      default:
        {
          return null;
        }
    }
  }
  public enum LogColorType
  {
    Red,
    Green,
    Blue,
  }
  /// <summary>
  /// Wraps each occurrence of replaceStr in a rich-text colour tag. For a value outside the three
  /// enum members, it returns null.
  /// </summary>
  public static string DebugInsertColorTag(this string s, string replaceStr, LogColorType colorType)
  {
    string colorizedString = null;
    switch (colorType)
    {
      case LogColorType.Red:
        {
          colorizedString = s.Replace(replaceStr, "<color=red>" + replaceStr + "</color>");
          break;
        }
      case LogColorType.Green:
        {
          colorizedString = s.Replace(replaceStr, "<color=green>" + replaceStr + "</color>");
          break;
        }
      case LogColorType.Blue:
        {
          colorizedString = s.Replace(replaceStr, "<color=blue>" + replaceStr + "</color>");
          break;
        }
    }
    return colorizedString;
  }

  /// <summary>
  /// OrderBy is stable, so the hits are grouped by the numeric order of NodeTarget while each group
  /// keeps its incoming order.
  /// </summary>
  public static ReadOnlyCollection<DocumentNode> Sort(this ReadOnlyCollection<DocumentNode> nodes)
  {
    return nodes.OrderBy(x => x.Target.isTarget).ToList().AsReadOnly();
  }

}
