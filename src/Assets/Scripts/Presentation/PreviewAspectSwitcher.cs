/*
 * Dropdown for the preview aspect ratio, 4:3 or 16:9, whose items call the SetPreviewSize
 * delegate. Open reads MainController.PreviewSize to highlight the current ratio, builds a fresh
 * holder and places it at this control's position plus ShiftPosition. OnButtonClick toggles
 * between opening and closing. Update finds the main controller and editor canvas by name when
 * they are missing, and closes the menu on a click outside this control and the item area. It also
 * re-pins the open holder to the button on every frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PreviewAspectSwitcher : DropdownMenuControl
{
    /// <summary>
    /// The item actions invoke this directly, so it must be assigned before any item is clicked or
    /// the call throws.
    /// </summary>
    public Action<PreviewManager.AspectRatio> SetPreviewSize;
    
    [Header("Sprites")]
    [SerializeField] private Sprite Aspect43Sprite;
    [SerializeField] private Sprite Aspect169Sprite;
    
    private MenuElement _Aspect43;
    private MenuElement _Aspect169;
    
    /// <summary>
    /// Offset added to this control's world position when opening and on every frame while the menu
    /// is open.
    /// </summary>
    [Header("Settings")]
    public Vector2 ShiftPosition;
    
    private void Start()
    {
        // Each element starts on when PreviewSize equals that ratio's enum value: 1 for 4:3, 2 for
        // 16:9.
        _Aspect43 = new MenuElement("4 : 3", Aspect43Sprite, 
            () => { SetPreviewSize.Invoke(PreviewManager.AspectRatio.Screen43); }, MainController.PreviewSize == (int)PreviewManager.AspectRatio.Screen43);
        _Aspect169 = new MenuElement("16 : 9", Aspect169Sprite, 
            () => { SetPreviewSize.Invoke(PreviewManager.AspectRatio.Screen169); }, MainController.PreviewSize == (int)PreviewManager.AspectRatio.Screen169);
        
        // 16:9 is added first, so it is listed first in the menu.
        items.Add(_Aspect169);
        items.Add(_Aspect43);
    }

    private void Update()
    {
        // Looked up by scene object name whenever the reference is null, then kept for later
        // frames.
        if (mainControllerRef == null)
            mainControllerRef = GameObject.Find("MainController").GetComponent<MainController>();
        if (canvas == null)
            canvas = GameObject.Find("EditorCanvas").GetComponent<Canvas>();
        
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (currentOpenedDropdownMenu != null)
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current);
                pointerData.position = Input.mousePosition;

                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerData, results);
                
                foreach (var go in results)
                {
                    // A hit on this control or on the open menu's item container keeps the menu
                    // open; any other click closes it.
                    var control = go.gameObject.GetComponent<DropdownMenuControl>();
                    
                    if (control != null && control == this) return;
                    if (go.gameObject == currentMenuLayoutControl.ItemsTransform.gameObject) return;
                }
                
                Close();
            }
        }

        if (currentOpenedDropdownMenu != null)
        {
            // Moves the open holder back to the button plus ShiftPosition on every frame, then
            // rebuilds its layout, so the menu stays attached if the button moves.
            var holderTransform = currentOpenedDropdownMenu.GetComponent<RectTransform>();
            var pos = (Vector2)gameObject.GetComponent<RectTransform>().position + ShiftPosition;
            holderTransform.position = pos;
            LayoutRebuilder.ForceRebuildLayoutImmediate(holderTransform);
        }
    }

    public override void Open(Vector2 position)
    {
        _Aspect43.IsOn = MainController.PreviewSize == (int)PreviewManager.AspectRatio.Screen43;
        _Aspect169.IsOn = MainController.PreviewSize == (int)PreviewManager.AspectRatio.Screen169;
        
        var canvasTransfrom = canvas.transform;
        var holder = Instantiate(itemHolderPrefab, canvas.transform);
        var layoutControl = holder.GetComponent<DropdownMenuLayoutControl>();

        // The holder prefab must provide at least three BgLayoutElements, because indices 0 to 2
        // are written here.
        layoutControl.BgLayoutElements[0].minWidth = 23;
        layoutControl.BgLayoutElements[2].minWidth = 23;
        layoutControl.BgLayoutElements[1].minWidth = 25;
        
        layoutControl.GridLayout.padding = layout.Padding;
        layoutControl.GridLayout.spacing = layout.Spacing;
        layoutControl.GridLayout.cellSize = layout.CellSize;
        layoutControl.GridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layoutControl.GridLayout.constraintCount = layout.ColumnCount;
        
        layoutControl.LeftTailRatio = holderLeftTailRatio;

        foreach (MenuElement item in items)
        {
            var itemControl = Instantiate(itemPrefab, layoutControl.ItemsTransform).GetComponent<DropdownMenuItemControl>();
            
            itemControl.ItemSprite = item.Sprite;
            itemControl.ItemName = item.ItemName;
            itemControl.ItemButton.image.color = item.IsOn ? Color.white : new Color(1, 1, 1, 0.5f);
            itemControl.ItemNameTextRef.color = item.IsOn ? Color.black : new Color(0, 0, 0, 0.5f);

            itemControl.ItemButton.onClick.AddListener(() =>
            {
                item.OnClick();
                Close();
            });
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutControl.ItemsTransform.GetComponent<RectTransform>());
        layoutControl.OptimizeHolderPosition();
        
        holder.transform.SetParent(canvasTransfrom);
        
            
        currentOpenedDropdownMenu = holder;
        // The holder is placed at the given position only after layout and reparenting, and Update
        // then keeps it at the same offset from the button.
        holder.GetComponent<RectTransform>().position = position;
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutControl.ItemsTransform.GetComponent<RectTransform>());
        
        isOpen = true;
        
        OnDropdownMenuOpen.Invoke();
    }

    /// <summary>
    /// currentOpenedDropdownMenu serves as the open flag: with no holder the menu opens at the
    /// button plus ShiftPosition, otherwise it closes.
    /// </summary>
    public override void OnButtonClick()
    {
        if (currentOpenedDropdownMenu == null)
        {
            var position = (Vector2)(gameObject.GetComponent<RectTransform>().position);
            Open(position + ShiftPosition);
        }
        else
        {
            Close();
        }
    }
    
    /// <summary>
    /// Adds the on/off flag that Open uses to dim the unselected ratio.
    /// </summary>
    public class MenuElement : DropdownMenuElement
    {
        public bool IsOn;
        
        public MenuElement(string itemName, Sprite sprite, Action onClick, bool isOn) : base(itemName, sprite, onClick)
        {
            IsOn = isOn;
        }
    }
}
