using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// IMGUIのテキストエリアを隠している間（ダイアログ表示中など）に、代わりにテキストを表示するラベル
/// </summary>
[RequireComponent(typeof(Text))]
public class AlternativeText : MonoBehaviour
{
    /// <summary>
    /// 表示に使うテキスト
    /// </summary>
    public Text TextComponent
    {
        get { return GetComponent<Text>(); }
    }

    /// <summary>
    /// テキスト
    /// </summary>
    public string Text
    {
        get { return TextComponent.text; }
        set { TextComponent.text = value; }
    }

    /// <summary>
    /// テキストエリアと同じ見た目にする
    /// </summary>
    public void SetFromGUISkinProperties(GUISkin skin)
    {
        GUIStyle textArea = skin.textArea;

        TextComponent.font = textArea.font;
        TextComponent.fontSize = textArea.fontSize;
        TextComponent.fontStyle = textArea.fontStyle;
        TextComponent.color = textArea.normal.textColor;
    }
}
