/*
 * Runs a dropdown for choosing a font type. Its items are built once from the current theme's
 * fonts, leaving out Auto, and each item is drawn in its own font. ApplySelection updates the
 * label and highlights the chosen item. Show moves the menu onto the EditorCanvas as its last
 * sibling. Hide moves it back under menuHoldTransform. Each frame, Update closes the menu after a
 * mouse click that misses both the control and the menu, and swaps the border sprite. createMenu
 * is guarded by isMenuCreated, so ApplySelection works even before Start.
 */
using System;
using System.Collections.Generic;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// visualize Dropdown list that contains font style. update own UI that follows selected style's font asset   
/// </summary>
public class FontStyleDropdownList : DropdownList<ElementFontType>
{
    /// <summary>
    /// Captured in Awake and restored on every Show, so the menu always opens at its original spot.
    /// </summary>
    Vector3 previousMenuPosition = Vector3.zero;
    /// <summary>
    /// Item names and fonts come from this theme when createMenu runs. Changing it later does not
    /// rebuild the items.
    /// </summary>
    [HideInInspector]
    public ThemeType ThemeType; 

    [SerializeField] Button dropdownButton;
    [SerializeField] RectTransform menuHoldTransform;
    [SerializeField] TMPro.TextMeshProUGUI labelText;
    [SerializeField] RectTransform menuTransform;
    [SerializeField] Image boundImage;
    [SerializeField] Sprite normalBoundSprite;
    [SerializeField] Sprite activeBoundSprite;

    bool isOpen;
    bool isMenuCreated;
    public bool IsOpen
    {
        get
        {
            return isOpen;
        }
    }
    

    protected override DropdownItem instantiateItem((string text, ElementFontType type) item)
    {
        var instance = base.instantiateItem(item);

        // change font asset. to represent each item that view with own font itself.
        foreach (var texter in instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>())
        {
            // Every TextMeshPro text in the item gets the font of that item's type.
            texter.font = BreakFast.Theme.GetTheme(ThemeType).GetFont(item.type).Asset;
            texter.UpdateFontAsset();
        }

        return instance;
    }

    public void ApplySelection(ElementFontType selection)
    {
        if (isMenuCreated == false)
        {
            createMenu();
        }
        
        // Auto case
        if (selection == ElementFontType.Auto)
        {
            // Auto has no item, so the label shows the theme's Auto font and no item is
            // highlighted.
            ThemeFont themeFont = BreakFast.Theme.GetTheme(ThemeType).GetFont(ElementFontType.Auto);
            labelText.text = themeFont.Name;
            labelText.font = themeFont.Asset;
            items.ForEach((item) => item.Item2.SetColor(normal));
            return;
        }
        // Only the matching item is highlighted. If no item matches, the label keeps its previous
        // text.
        foreach (var (fontType, dropdownItem) in  items)
        {
            dropdownItem.SetColor(fontType == selection ? selected : normal);
            if (fontType == selection)
            {
                labelText.text = dropdownItem.Label;
                labelText.font = BreakFast.Theme.GetTheme(ThemeType).GetFont(fontType).Asset;
            }
        }
    }

    public void Show()
    {
        if (isOpen)
        {
            return;
        }

        menuTransform.anchoredPosition = previousMenuPosition;
        menuTransform.gameObject.SetActive(true);
        RectTransform canvasTransform = getEditorCanvasTransform();
        // Moving the menu to the canvas lets it draw outside the control's own hierarchy. Being
        // the last sibling puts it above its siblings.
        menuTransform.SetParent(canvasTransform);
        menuTransform.SetAsLastSibling();
        isOpen = true;
    }

    public void Hide()
    {
        menuTransform.gameObject.SetActive(false);
        menuTransform.SetParent(menuHoldTransform);
        isOpen = false;
    }


    void onClickDropdown()
    {
        if (isOpen)
        {
            Hide();
            return;
        }

        Show();
    }

    /// <summary>
    /// The menu closes before the label and highlight are updated.
    /// </summary>
    void onClickItem(ElementFontType item)
    {
        Hide();
        ApplySelection(item);
    }


    RectTransform getEditorCanvasTransform()
    {
        // Looks the canvas up by name on every Show. Without an object named EditorCanvas,
        // GetComponent throws.
        return GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
    }

    void createMenu()
    {
        if (isMenuCreated)
        {
            return;
        }

        var fontTypes = Enum.GetValues(typeof(ElementFontType));
        List<(string label, ElementFontType type)> list = new List<(string label, ElementFontType type)>();

        ThemeBook themeBook = BreakFast.Theme.GetTheme(ThemeType);
        foreach (ElementFontType fontType in fontTypes)
        {
            if (fontType == ElementFontType.Auto)
            {
                continue;
            }

            ThemeFont themeFont = themeBook.GetFont(fontType);
            list.Add((themeFont.Name, fontType));
        }

        // The listeners are added only once, because createMenu returns early after its first run.
        dropdownButton.onClick.AddListener(onClickDropdown);
        OnClickItem += onClickItem;
        
        SetItems(list);
        // The layout is rebuilt at once, so the new items have their sizes before the menu is
        // first shown.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        isMenuCreated = true;
    }

    void Awake()
    {
        previousMenuPosition = menuTransform.anchoredPosition;
    }

    void Start()
    {
        createMenu();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            // The menu stays open only when a hit's gameObject is this object or the menu root.
            var results = Algorithm.GetRaycastResults<MonoBehaviour>();
            foreach (var result in results)
            {
                if (result.gameObject == gameObject ||
                    result.gameObject == menuTransform.gameObject)
                {
                    return;
                }
            }

            Hide();
        }

        // The border sprite follows the open state on every frame.
        boundImage.sprite = (IsOpen) ? activeBoundSprite : normalBoundSprite;
    }
}
