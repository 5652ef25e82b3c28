/*
 * Dropdown of preset categories. While open, its menu panel is reparented to the editor canvas so
 * it draws above other UI, and Hide moves it back under menuHoldTransform. SetValues rebinds the
 * button and item handlers and fills the list. Choosing an item only hides the menu, while
 * ApplySelection recolours the items and sets the label. Update hides the menu on a mouse click
 * that hits neither this object nor the panel, and swaps the border sprite to show the open state.
 */
using System.Collections.Generic;
using BreakFast;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PresetCategoryDropdownList : DropdownList<ElementPreset.PresetCategory>
{
    [SerializeField] private Button dropdownButton;
    [SerializeField] private RectTransform menuHoldTransform;
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private RectTransform menuTransform;
    [SerializeField] private Image boundImage;
    [SerializeField] private Sprite normalBoundSprite;
    [SerializeField] private Sprite activeBoundSprite;

    private bool isOpen, isMenuCreated;
    public bool IsOpen => isOpen;
    
    public void ApplySelection(ElementPreset.PresetCategory selection)
    {
        // items pairs each category with its item view; the label takes the text of the matching
        // entry and keeps its old text if none matches.
        foreach (var bin in items)
        {
            var item = bin.Item2;
            item.SetColor(bin.Item1 == selection ? selected : normal);
            if (bin.Item1 == selection) labelText.text = item.Label;
        }
    }

    public void Show()
    {
        // The guard stops a second Show from reparenting the panel again.
        if (isOpen) return;
        menuTransform.gameObject.SetActive(true);
        menuTransform.GetComponent<RectTransform>().SetStretchedOffsetHorizontal();
        
        var canvasTransform = getEditorCanvasTransform();
        menuTransform.SetParent(canvasTransform);
        // As the last sibling, the panel renders above the canvas's other children.
        menuTransform.SetAsLastSibling();

        isOpen = true;
    }

    public void Hide()
    {
        menuTransform.gameObject.SetActive(false);
        menuTransform.SetParent(menuHoldTransform);
        isOpen = false;
    }

    private void OnClickDropdown()
    {
        if (isOpen) Hide();
        else Show();
    }

    private void _OnClickItem(ElementPreset.PresetCategory item)
    {
        Hide();
    }

    private RectTransform getEditorCanvasTransform()
    {
        return GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
    }

    public void SetValues((string label, ElementPreset.PresetCategory item)[] values)
    {   
        // Removing the handlers before adding them keeps repeated SetValues calls from stacking
        // duplicate handlers.
        dropdownButton.onClick.RemoveAllListeners();
        OnClickItem -= _OnClickItem;

        var valueList = new List<(string label, ElementPreset.PresetCategory item)>();
        foreach (var bin in values)
        {
            valueList.Add(bin);
        }
        
        dropdownButton.onClick.AddListener(OnClickDropdown);
        OnClickItem += _OnClickItem;
        SetItems(valueList);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
    

    private void Awake()
    {
        
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            var go = Algorithm.GetRaycastResults<MonoBehaviour>();
            foreach (var m in go)
            {
                // A click that lands on this control or on the panel returns early; any other
                // click falls through to Hide.
                if (m.gameObject == gameObject || m.gameObject == menuTransform.gameObject) return;
            }
            Hide();
        }

        boundImage.sprite = IsOpen ? activeBoundSprite : normalBoundSprite;
    }
}
