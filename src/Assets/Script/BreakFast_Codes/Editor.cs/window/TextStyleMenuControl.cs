/*
 * Turns the dropdown menu into a text bullet-style picker. Start appends three entries (none,
 * filled circle, numbered) with localized labels, each invoking OnSelectedTextBullet with its
 * mode. Select swaps the dropdown button's sprite to match a mode. The static IsShowing flag is
 * set when a click opens the menu and cleared in Close.
 */
using UnityEngine;
using UnityEngine.UI;
using BreakFast;

public class TextStyleMenuControl : DropdownMenuControl
{
    [Header("Inspector References")]
    [SerializeField] TextInspectorController textInspectorRef;
    [SerializeField] Transform inspectorRoot;

    [Header("Item Sprites")]
    [SerializeField] Sprite noneItemSprite;
    [SerializeField] Sprite filledCircleItemSprite;
    [SerializeField] Sprite numberItemSprite;
    [Header("DropdownButton Reference")]
    [SerializeField] Button dropdownButtonRef;

    [Header("Expand Button Sprites")]
    [SerializeField] Sprite noneButtonSprite;
    [SerializeField] Sprite filledCircleButtonSprite;
    [SerializeField] Sprite numberButtonSprite;

    public delegate void OnSelectedTextBulletDelegate(TextBulletMode mode);

    /// <summary>
    /// Must be assigned before an item is clicked, since the entries invoke it without a null
    /// check.
    /// </summary>
    public OnSelectedTextBulletDelegate OnSelectedTextBullet;

    public static bool IsShowing { get; private set; } = false;

    void Start()
    {
        // Entries are appended in Start, and Open reads items, so the menu shows them only after
        // Start has run.
        items.Add(new DropdownMenuElement(LanguageHelper.GetString(LanguageEnum.SectionType.TextElementInspector, "TextList-None"), noneItemSprite,
            () => OnSelectedTextBullet.Invoke(TextBulletMode.None)));
        items.Add(new DropdownMenuElement(LanguageHelper.GetString(LanguageEnum.SectionType.TextElementInspector, "TextList-Bullet"), filledCircleItemSprite,
            () => OnSelectedTextBullet.Invoke(TextBulletMode.FilledCircle)));
        items.Add(new DropdownMenuElement(LanguageHelper.GetString(LanguageEnum.SectionType.TextElementInspector, "TextList-Numbered"), numberItemSprite,
            () => OnSelectedTextBullet.Invoke(TextBulletMode.Number)));
    }

    private TextBulletMode dropdownButtonSprite
    {
        set
        {
            // Any mode other than these three leaves the button sprite unchanged.
            switch (value)
            {
                case TextBulletMode.None:
                    dropdownButtonRef.image.sprite = noneButtonSprite;
                    break;

                case TextBulletMode.FilledCircle:
                    dropdownButtonRef.image.sprite = filledCircleButtonSprite;
                    break;

                case TextBulletMode.Number:
                    dropdownButtonRef.image.sprite = numberButtonSprite;
                    break;
            }
        }
    }

    /// <summary>
    /// Changes only the button image; it does not raise OnSelectedTextBullet.
    /// </summary>
    public void Select(TextBulletMode mode)
    {
        dropdownButtonSprite = mode;
    }

    public enum TextBulletTarget
    {
        MainText,
        Caption,
    }

    /// <summary>
    /// Unlike the base, this neither marks the menu as click-opened nor sets ignoreMouseOver, and
    /// it opens under EditorCanvas looked up by name.
    /// </summary>
    public override void OnButtonClick()
    {
        if (currentOpenedDropdownMenu == null)
        {
            IsShowing = true;
            Vector2 relativePosition = this.gameObject.GetComponent<RectTransform>().position;
            Open(relativePosition, GameObject.Find("EditorCanvas").transform);
        }
        else
        {
            Close();
        }
    }

    public override void Close()
    {
        base.Close();
        // Every close path in the base calls Close virtually, so outside clicks and item clicks
        // also clear IsShowing.
        IsShowing = false;
    }
}
