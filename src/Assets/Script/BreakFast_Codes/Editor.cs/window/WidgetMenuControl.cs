/*
 * In Start, fills the inherited items list with one entry per addable widget, each with its sprite
 * and localized name; choosing an entry asks the editor to add it. WebVideo sits fourth but is an
 * image type, so it adds a default WebVideo image element.
 */
using UnityEngine;
using BreakFast;

/// <summary>
/// エディタのウィジェット追加メニュー
/// </summary>
public class WidgetMenuControl : DropdownMenuControl
{
    [Header("Editor Reference")]
    [SerializeField] BreakFastEditor editorRef;

    [Header("Item Sprites")]
    [SerializeField] Sprite timerItemSprite;
    [SerializeField] Sprite diceItemSprite;
    [SerializeField] Sprite webCameraItemSprite;
    [SerializeField] Sprite universeItemSprite;
    [SerializeField] Sprite webVideoItemSprite;
    [SerializeField] Sprite chartItemSprite;
    [SerializeField] Sprite pictogramItemSprite;

    void Start()
    {
        addWidgetItem(WidgetType.Timer, timerItemSprite);
        addWidgetItem(WidgetType.Dice, diceItemSprite);
        addWidgetItem(WidgetType.WebCamera, webCameraItemSprite);
        addWidgetItem(WidgetType.Universe, universeItemSprite);
        items.Add(new DropdownMenuElement(LanguageHelper.GetWidgetName("WebVideo"), webVideoItemSprite,
            () => editorRef.AddNewElement(ElementImage.Default(ImageType.WebVideo, false), true)));
        addWidgetItem(WidgetType.Chart, chartItemSprite);
        addWidgetItem(WidgetType.Pictogram, pictogramItemSprite);
    }

    /// <summary>
    /// The label is looked up by the enum name: WidgetType.Chart asks GetWidgetName("Chart").
    /// </summary>
    private void addWidgetItem(WidgetType widgetType, Sprite sprite)
    {
        items.Add(new DropdownMenuElement(LanguageHelper.GetWidgetName(widgetType.ToString()), sprite,
            () => editorRef.AddWidget(widgetType)));
    }
}
