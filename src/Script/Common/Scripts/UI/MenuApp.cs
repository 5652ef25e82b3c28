/*
 * Drives one row of a dropdown menu: it shows an IItemElement's label, shortcut text or icon,
 * recolors itself on pointer events, and opens or closes the item's child menu after a hover
 * delay. Pointer enter and exit only set flags and reset timers. Update advances those timers and
 * turns them into isFocused, then either opens the child menu through the menu bar control or
 * destroys open child menus whose parent is this item. Entering an item also tells sibling items,
 * and the owners of other open child menus, to start closing. SetElement must be called before the
 * first Update, which reads the item element every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ItemElementControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] TextMeshProUGUI ItemNameText;
    [SerializeField] TextMeshProUGUI ShortCutText;
    
    [SerializeField] Image IconImage;

    [SerializeField] MenuElementControl MenuElementCtl;
    [SerializeField] Image Background;

    [SerializeField] MenuColors Colors;
    private IItemElement _ItemElement;
    private IMenuElement ChildMenu;
    
    /// <summary>
    /// Seconds spent hovering or away since the last enter or exit; each timer stops growing just
    /// past its wait time. At 60 frames a second, about 31 frames pass before 0.5 s is exceeded.
    /// </summary>
    [SerializeField] float EnteredDeltaTime;
    [SerializeField] float ExitedDeltaTime;
    [SerializeField] float EnteredWaitTime = 0.50f;
    [SerializeField] float ExitedWaitTime = 0.35f;
    
    [Header ("ChildMenu")]
    [SerializeField] bool isEntered, isExited;
    [SerializeField] public bool isFocused, isOpened;
    
    [Header ("Enable/Disable")]
    private bool isEnable = true;
 
    void Update()
    {
        if (isEntered && EnteredDeltaTime <= EnteredWaitTime)
        {
            EnteredDeltaTime += Time.deltaTime;
        }
        
        if (isExited && ExitedDeltaTime <= ExitedWaitTime)
        {
            ExitedDeltaTime += Time.deltaTime;
        }

        if (EnteredDeltaTime > EnteredWaitTime)
        {
            isFocused = true;
        }

        // Checked after the enter test, so if both timers have passed their waits the item ends up
        // unfocused.
        if (ExitedDeltaTime > ExitedWaitTime)
        {
            isFocused = false;
        }
        
        //OnFocused
        if (isFocused)
        {
            if (ChildMenu != null && isEnable && !isOpened)
            {
                MenuElementCtl.GetMenuBarCtl().OpenChildMenu(transform, ChildMenu);
                
                // Timers are reset so the next hover starts fresh, and isOpened stops this branch
                // from opening the menu again on every frame.
                EnteredDeltaTime = 0.00f;
                ExitedDeltaTime  = 0.00f;
                
                isOpened = true;
            }
        }
         
        //OnUnfocused
        else
        {
            if (ChildMenu != null && isEnable && isOpened)
            {
                // Open child menus are found by searching every MenuElementControl under the
                // item's grandparent and matching each one's parent menu object to this item.
                foreach(MenuElementControl _Menu in transform.parent.parent.GetComponentsInChildren<MenuElementControl>())
                {
                    if (gameObject == _Menu.GetParentMenu())
                    {
                       Destroy(_Menu.gameObject);     
                    }
                }
                
                EnteredDeltaTime = 0.00f;
                ExitedDeltaTime  = 0.00f;
                
                isOpened = false;
            }
        }
        
        // The enabled state is refreshed each frame from the item element, and an item whose child
        // menu has a null or empty item list is treated as disabled, so it never opens.
        isEnable = _ItemElement.IsEnable;
        if (_ItemElement.ChildMenu != null && (_ItemElement.ChildMenu.Items == null || _ItemElement.ChildMenu.Items.Count < 1))
        {
            isEnable = false;
        }
    }
    
    public void SetChildMenu(IMenuElement _ChildMenu)
    {
        ChildMenu = _ChildMenu;
    }
    
    public IMenuElement GetChildMenu()
    {
        return ChildMenu;
    }

    /// <summary>
    /// Setting isFocused directly skips the hover delay, so the next Update opens the child menu if
    /// it is not already open; ForceDisable likewise closes it on the next Update.
    /// </summary>
    public void ForceEnable()
    {
        EnteredDeltaTime = 0.00f;
        ExitedDeltaTime  = 0.00f;

        isEntered  = false;
        isExited   = false;
        isFocused  = true;
    }
    
    public void ForceDisable()
    {
        EnteredDeltaTime = 0.00f;
        ExitedDeltaTime  = 0.00f;

        isEntered  = false;
        isExited   = false;
        isFocused  = false;
    }

    public void SetMenuElementCtl(MenuElementControl _Element)
    {
        MenuElementCtl = _Element;
    }
    
    public void SetElement(IItemElement _Element)
    {
        _ItemElement = _Element;

        SetItemNameText(_Element.Label);

        // An icon is used only when there is no shortcut label and a sprite is given; in every
        // other case the icon object is destroyed, after which Unity's overloaded null check makes
        // SetIconColor skip it. Items with child menus always get the arrow shortcut, so they
        // never keep an icon.
        if (string.IsNullOrEmpty(_Element.ShortCutLabel))
        {
            if (_ItemElement.IconSprite != null)
            {
                SetShortCutText(string.Empty);
                IconImage.sprite = _Element.IconSprite;
            }
            else
            {
                SetShortCutText(_Element.ShortCutLabel);
                Destroy(IconImage.gameObject);
            }
        }
        else
        {
            SetShortCutText(_Element.ShortCutLabel);
            Destroy(IconImage.gameObject);
        }
    }
    
    public IItemElement GetElement()
    {
        return _ItemElement;
    }

    public void onClick()
    {
        _ItemElement.OnClick();
    }

    public ItemLayoutControl GetItemNameLayout()
    {
        return ItemNameText.GetComponent<ItemLayoutControl>();
    }

    public ItemLayoutControl GetShortCutLayout()
    {
        return ShortCutText.GetComponent<ItemLayoutControl>();
    }
    
    public void SetItemNameText(string _text)
    {
        ItemNameText.SetText(_text, true);
        // Forcing the mesh update first makes preferredWidth and preferredHeight measure the new
        // text before they are copied into the row's ItemLayoutControl.
        ItemNameText.ForceMeshUpdate();
        ItemNameText.GetComponent<ItemLayoutControl>().SetPreferredSize(new Vector2(ItemNameText.preferredWidth, ItemNameText.preferredHeight));
    }

    public void SetShortCutText(string _text)
    {
        ShortCutText.SetText(_text, true);
        ShortCutText.GetComponent<ItemLayoutControl>().SetPreferredSize(new Vector2(ShortCutText.preferredWidth, ShortCutText.preferredHeight));
    }

    public void SetBackgroundColor(Color _Color)
    {
        Background.color = _Color;
    }

    public void SetTextColor(Color _Color)
    {
        ItemNameText.color = _Color;
        ShortCutText.color = _Color;
    }

    public void SetIconColor(Color _Color)
    {
        if (IconImage != null)
        {
            IconImage.color = _Color;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Enabled items get submit colors when the menu bar is executable and focus colors
        // otherwise; disabled items get the disabled colors.
        if (isEnable)
        {           
            if (MenuElementCtl.GetMenuBarCtl().isExecutable)
            {
                SetBackgroundColor(Colors.Item.SubmitColor);
                SetTextColor(Colors.Text.SubmitColor);
                SetIconColor(Colors.Text.SubmitColor);
            }
            else
            {
                SetBackgroundColor(Colors.Item.FocusColor);
                SetTextColor(Colors.Text.SubmitColor);
                SetIconColor(Colors.Text.SubmitColor);
            }
        }
        else
        {
            SetBackgroundColor(Colors.DisableBackground);
            SetTextColor(Colors.DisableText);
            SetIconColor(Colors.DisableText);
        }

        // Entering restarts the enter timer and cancels any pending exit, so a quick
        // leave-and-return does not close an open child menu.
        if (ChildMenu != null) 
        { 
            isEntered = true; 
            isExited  = false;
            ExitedDeltaTime = 0.00f;
        }
        
        GameObject _MenuElement = transform.parent.gameObject;
        if (_MenuElement.GetComponent<MenuElementControl>() != null)
        {
            // Siblings in the same menu that are mid-hover stop entering and start their exit
            // timers, so only one sibling's child menu opens.
            foreach(ItemElementControl _ItemElement in _MenuElement.GetComponentsInChildren<ItemElementControl>())
            {
                if (_ItemElement.GetChildMenu() != null && _ItemElement.gameObject != gameObject && _ItemElement.isEntered)
                {
                    _ItemElement.isExited  = true;
                    _ItemElement.isEntered = false;
                }
            }
        }
        
        // Each open child menu is checked, and the method returns as soon as one is this item's
        // own child menu or contains this item, leaving later menus unchanged. Otherwise the item
        // that owns that child menu is reset to main colors and marked as exiting.
        foreach (MenuElementControl _MenuElementControl in transform.parent.parent.GetComponentsInChildren<MenuElementControl>())
        {
            if (_MenuElementControl.isChildMenu)
            {                
                if (_MenuElementControl.GetParentMenu() == gameObject)
                {
                    return;
                }

                foreach (ItemElementControl _ItemElementControl in _MenuElementControl.GetComponentsInChildren<ItemElementControl>())
                {
                    if (gameObject == _ItemElementControl.gameObject)
                    {
                        return;
                    }
                }
                
                _MenuElementControl.GetParentMenu().GetComponent<ItemElementControl>().isExited = true;
                _MenuElementControl.GetParentMenu().GetComponent<ItemElementControl>().SetBackgroundColor(Colors.Item.MainColor);
                _MenuElementControl.GetParentMenu().GetComponent<ItemElementControl>().SetTextColor(Colors.Text.MainColor);
                if (ChildMenu != null)
                {
                    _MenuElementControl.GetParentMenu().GetComponent<ItemElementControl>().isFocused = false;
                    // When this item has its own child menu it takes focus at once, skipping the
                    // enter delay, while the previous owner loses focus so its menu closes on the
                    // next Update.
                    isFocused = true;   
                }
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit restores the normal colors and starts the exit timer; the icon color set on enter
        // is left unchanged.
        if (isEnable)
        {
            SetBackgroundColor(Colors.Item.MainColor);
            SetTextColor(Colors.Text.MainColor);
        }
        else
        {
            SetBackgroundColor(Colors.Item.MainColor);
            SetTextColor(Colors.DisableText);
        }
        
        if (ChildMenu != null) 
        { 
            isEntered = false;
            isExited  = true;
            EnteredDeltaTime = 0.00f;
        }
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // Pressed and released colors apply only to enabled items.
        if (isEnable)
        {
            SetBackgroundColor(Colors.Item.SubmitColor);
            SetTextColor(Colors.Text.SubmitColor);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (isEnable)
        {
            SetBackgroundColor(Colors.Item.MainColor);
            SetTextColor(Colors.Text.MainColor);
        }
    }
}
