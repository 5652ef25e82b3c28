/*
 * A dropdown for choosing an icon font style. Its menu is built once, either on Start or on the
 * first ApplySelection. Opening moves the menu under the scene's EditorCanvas and to the end of
 * its siblings, and closing returns it to its holder. Each frame, a mouse press outside both the
 * button and the menu closes it, and the bound image follows the open state. Item labels come from
 * LanguageHelper, and the widths depend on the language setting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BreakFast;
using FontStyle = BreakFast.IconFont.FontStyle;

public class IconFontStyleList : DropdownList<FontStyle>
{
    [SerializeField] Button dropdownButton;
    [SerializeField] RectTransform menuHoldTransform;
    [SerializeField] TextMeshProUGUI labelText;
    [SerializeField] RectTransform menuTransform;

    [SerializeField] Image boundImage;
    [SerializeField] Sprite normalBoundSprite;
    [SerializeField] Sprite activeBoundSprite;

    bool isOpen;
    public bool IsOpen { get { return isOpen; } }
    bool isMenuCreated;

    public void ApplySelection(FontStyle style)
    {
        // Building the menu here lets a selection be applied before Start has run.
        if (!isMenuCreated) createMenu();

        foreach (var (item, dropdownItem) in items) {
            // Every item is recoloured, and the label shows the text of the item equal to style;
            // if nothing matches, the label keeps its old text.
            dropdownItem.SetColor(item == style ? selected : normal);
            if (item == style) labelText.text = dropdownItem.Label;
        }
    }

    public void Show()
    {
        if (isOpen) return;

        // Reparenting to the canvas and moving to the last sibling draws the menu above the other
        // editor UI.
        menuTransform.gameObject.SetActive(true);
        var canvasTransform = getEditorCanvasTransform();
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
        if (isOpen) Hide();
        else Show();
    }

    void onClickItem(FontStyle item)
    {
        // In this class, choosing an item only closes the menu.
        Hide();
    }

    RectTransform getEditorCanvasTransform()
    {
        return GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
    }

    void createMenu()
    {
        // This guard keeps the button listener and the item handler from being added twice.
        if (isMenuCreated) return;

        var items = new List<(string, FontStyle)>{
            (LanguageHelper.GetString(LanguageEnum.SectionType.PictogramWidgetInspector, "StyleOutlined"), FontStyle.OutlinedRegular),
            (LanguageHelper.GetString(LanguageEnum.SectionType.PictogramWidgetInspector, "StyleFilled"), FontStyle.Regular),
            (LanguageHelper.GetString(LanguageEnum.SectionType.PictogramWidgetInspector, "StyleRounded"), FontStyle.RoundRegular),
            (LanguageHelper.GetString(LanguageEnum.SectionType.PictogramWidgetInspector, "StyleSharp"), FontStyle.SharpRegular),
            (LanguageHelper.GetString(LanguageEnum.SectionType.PictogramWidgetInspector, "StyleTwoTone"), FontStyle.TwoToneRegular),
        };
        dropdownButton.onClick.AddListener(onClickDropdown);
        OnClickItem += onClickItem;
        SetItems(items);
        
        var layoutElement = GetComponent<LayoutElement>();
        float returnWidth = 95f;
        float menuWidth = 93f;

        // Japanese gets the wider sizes, 95 and 93, while English and every other language get 75
        // and 73.
        switch(SettingsManager.Instance.Language)
        {
            case LanguageEnum.LanguageType.Japanese:
                returnWidth = 95f;
                menuWidth = 93f;
                break;
            case LanguageEnum.LanguageType.English:
                returnWidth = 75f;
                menuWidth = 73f;
                break;
            default:
                returnWidth = 75f;
                menuWidth = 73f;
                break;
        }

        layoutElement.preferredWidth = returnWidth;
        menuTransform.sizeDelta = new Vector2(menuWidth, menuTransform.sizeDelta.y);
        // Rebuilding at once makes the new width apply in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

        isMenuCreated = true;
        
    }

    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        createMenu();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
            // A press whose raycast hits this object or the menu itself leaves the menu as it is.
            foreach (var result in Algorithm.GetRaycastResults<MonoBehaviour>()) {
                if (result.gameObject == gameObject || result.gameObject == menuTransform.gameObject) {
                    return;
                }
            }
            Hide();
        }

        boundImage.sprite = IsOpen ? activeBoundSprite : normalBoundSprite;
    }
}
