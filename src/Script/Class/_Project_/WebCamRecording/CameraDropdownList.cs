/*
 * Drives a camera picker built on DropdownList<string>. The first item is a localised automatic
 * choice, followed by one item per WebCamTexture device, with the device name as both key and
 * label. The menu is built once, lazily from Start or ApplySelection, which also hooks the button
 * and item-click handlers once. Opening moves the menu under the object named EditorCanvas;
 * closing moves it back under menuHoldTransform. Update closes the menu on any mouse press that
 * does not hit the dropdown or the menu.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using BreakFast;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class CameraDropdownList : DropdownList<string>
{
    [SerializeField] private Button dropdownButton;
    [SerializeField] private RectTransform menuHoldTransform;
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private RectTransform menuTransform;
    [SerializeField] private Image boundImage;
    [SerializeField] private Sprite normalBoundSprite;
    [SerializeField] private Sprite activeBoundSprite;

    private bool isOpen;
    private bool isMenuCreated;
    public bool IsOpen => isOpen;

    public void ApplySelection(string selection)
    {
        // May run before Start, so the menu is created here if needed to have items to colour.
        if (!isMenuCreated)
            createMenu();

        bool isSet = false;
        foreach (var (key, dropdownItem) in items)
        {
            dropdownItem.SetColor(key == selection ? selected : normal);
            if (key == selection)
            {
                labelText.text = dropdownItem.Label;
                isSet = true;
            }
        }

        string cameraAutoString = LanguageHelper.GetString(LanguageEnum.SectionType.WebCameraWidgetInspector, "CameraAuto");
        // An unknown selection shows the automatic label and highlights items[0], which createMenu
        // fills with the automatic entry.
        if (!isSet)
            labelText.text = cameraAutoString;
        items[0].Item2.SetColor(!isSet ? selected : normal);
    }

    public void Show()
    {
        if (isOpen)
            return;

        menuTransform.gameObject.SetActive(true);
        var rectTransform = getEditorCanvasTransform();
        menuTransform.SetParent(rectTransform);
        // As the last sibling under the canvas, the menu draws on top of the canvas's other
        // children.
        menuTransform.SetAsLastSibling();
        isOpen = true;
    }

    public void Hide()
    {
        menuTransform.gameObject.SetActive(false);
        menuTransform.SetParent(menuHoldTransform);
        isOpen = false;
    }

    private void onClickDropdown()
    {
        if (isOpen)
            Hide();
        else
            Show();
    }

    private void onClickItem(string item)
    {
        Hide();
    }

    private RectTransform getEditorCanvasTransform()
    {
        // GameObject.Find only finds active objects; with no match, GetComponent is called on null
        // and throws.
        return GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
    }

    private void createMenu()
    {
        if (isMenuCreated)
            return;

        var cameraNames = WebCamTexture.devices.Select(d => d.name).ToList();
        List<(string, string)> cameraItems = new List<(string, string)>();

        string cameraAutoString = LanguageHelper.GetString(LanguageEnum.SectionType.WebCameraWidgetInspector, "CameraAuto");
        cameraItems.Add((cameraAutoString, cameraAutoString));

        foreach (var cameraName in cameraNames)
        {
            cameraItems.Add((cameraName, cameraName));
        }

        dropdownButton.onClick.AddListener(onClickDropdown);
        this.OnClickItem += onClickItem;
        SetItems(cameraItems);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        isMenuCreated = true;
    }

    private void Awake()
    {
        
    }

    void Start()
    {
        createMenu();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            var results = Algorithm.GetRaycastResults<MonoBehaviour>();
            foreach (var result in results)
            {
                // A press on the dropdown or on the menu root keeps it open; this early return
                // also skips the sprite update for that frame.
                if (result.gameObject == gameObject || result.gameObject == menuTransform.gameObject)
                    return;
            }

            Hide();
        }

        // 選択肢メニューの状態でボタンを切り替える
        boundImage.sprite = IsOpen ? activeBoundSprite : normalBoundSprite;
    }
}
