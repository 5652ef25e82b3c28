using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Controls an opened menu (the holder of the items of a MenuElement).
/// A click on one of its items runs the item and closes the menu bar's menus.
/// </summary>
public class MenuElementControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private MenuBarControl MenuBarCtl;

    /// <summary>
    /// The object that opened this menu (the menu of the menu bar, or the item of the parent menu)
    /// </summary>
    private GameObject ParentMenu;

    public bool isChildMenu;

    void Update()
    {
        // A click outside the menus closes them (the root menu does it for all)
        if (isChildMenu || MenuBarCtl == null || EventSystem.current == null)
        {
            return;
        }

        if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1))
        {
            return;
        }

        PointerEventData _EventData = new PointerEventData(EventSystem.current);
        _EventData.position = Input.mousePosition;

        foreach (RaycastResult _Result in MenuBarCtl.GetRaycastResults(_EventData))
        {
            if (_Result.gameObject.GetComponentInParent<MenuElementControl>() != null ||
                _Result.gameObject.GetComponentInParent<MenuBarElementControl>() != null)
            {
                return;
            }
        }

        MenuBarCtl.CancelMenu();
    }

    public void SetMenuBarCtl(MenuBarControl _MenuBarCtl)
    {
        MenuBarCtl = _MenuBarCtl;
    }

    public MenuBarControl GetMenuBarCtl()
    {
        return MenuBarCtl;
    }

    public void SetParentMenu(GameObject _ParentMenu)
    {
        ParentMenu = _ParentMenu;
    }

    public GameObject GetParentMenu()
    {
        return ParentMenu;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        ItemElementControl _Item = GetItemUnderPointer(eventData);
        if (_Item != null)
        {
            _Item.OnPointerDown(eventData);
        }
    }

    /// <summary>
    /// Runs the item under the pointer. Also called by MenuBarElementControl
    /// when the mouse is pressed on the menu bar and released over this menu.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        ItemElementControl _Item = GetItemUnderPointer(eventData);
        if (_Item == null)
        {
            return;
        }

        _Item.OnPointerUp(eventData);

        IItemElement _Element = _Item.GetElement();
        if (_Element == null || _Element.IsSeparator || !_Element.IsEnable || _Element.ChildMenu != null)
        {
            return;
        }

        MenuBarCtl.CancelMenu();
        _Item.onClick();
    }

    /// <summary>
    /// The item of this menu under the pointer, or null
    /// </summary>
    private ItemElementControl GetItemUnderPointer(PointerEventData eventData)
    {
        foreach (RaycastResult _Result in MenuBarCtl.GetRaycastResults(eventData))
        {
            ItemElementControl _Item = _Result.gameObject.GetComponentInParent<ItemElementControl>();
            if (_Item != null && _Item.transform.parent == transform)
            {
                return _Item;
            }
        }
        return null;
    }
}
