/*
 * Builds a dropdown menu bar under this object's UI canvas and manages its open panels.
 * CreateMenuBar makes one sized entry per top-level menu. OpenMenu and OpenChildMenu instantiate
 * item-holder panels beside the clicked control and record them in _CurrentOpenedMenu and
 * _CurrentOpenedChildMenu. The close and cancel methods clear those records and destroy panels.
 * SetupMenuResources, called from Start, must run before any of these methods, since they parent
 * everything under Canvas.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuBarControl : MonoBehaviour
{
    [SerializeField]
    private MenuColors Colors;
    [SerializeField]
    private GameObject MenuBarPrefab;
    [SerializeField]
    private GameObject MenuPrefab;
    [SerializeField]
    private GameObject ItemHolderPrefab;
    [SerializeField]
    private GameObject ItemPrefab;
    [SerializeField]
    private GameObject ItemSeparatePrefab;
    /// <summary>
    /// Null until CreateMenuBar runs; BlinkMenubar iterates it, so the bar must be built first.
    /// </summary>
    public ReadOnlyCollection<MenuBarElementControl > ElementCtls { get; private set; }

    /// <summary>
    /// Static and preset to empty lambdas so they can be invoked without a null check; every
    /// instance of this class shares them.
    /// </summary>
    public static Action OnMenuOpen = () => { };
    public static Action OnMenuClose = () => { };

    /// <summary>
    /// Offsets added to a panel's position when it is placed; assigned in SetupMenuResources.
    /// </summary>
    private Vector3 ShiftItemHolder;
    private Vector3 ShiftChildItemHolder;
    /// <summary>
    /// The bar and all panels are parented here, which is why GetMenus and GetOpenedMenus search
    /// this object's children.
    /// </summary>
    private GameObject Canvas;
    public bool isOn;
    public bool isFirstOpen;
    public bool isExecutable;

    /// <summary>
    /// A default OpenedMenu has a null Menu, and that null is the test for "nothing open".
    /// </summary>
    public OpenedMenu _CurrentOpenedMenu;
    public OpenedMenu _CurrentOpenedChildMenu;

    private GameObject MenuBar;
    private MenuBarElement _MenuBarElement;

    public void SetupMenuResources()
    {
        ShiftItemHolder = new Vector3(-6, -11, 0);
        ShiftChildItemHolder = new Vector3(-5, -11, 0);

        Canvas = gameObject;
    }

    void Start()
    {
        SetupMenuResources();
    }

    void Update()
    {
    }

    public GameObject CreateMenuBar(MenuBarElement _MenuBar)
    {
        MenuBar = Instantiate(MenuBarPrefab, Canvas.transform);
        List<MenuBarElementControl> Temp = new List<MenuBarElementControl> { };

        foreach (IMenuElement _MenuElement in _MenuBar.GetMenus())
        {
            GameObject Rt = Instantiate(MenuPrefab, MenuBar.transform);
            Rt.name = _MenuElement.Label;
            MenuBarElementControl MenuBarElementCtl = Rt.GetComponent<MenuBarElementControl>();
            MenuBarElementCtl.SetElement(_MenuElement);
            MenuBarElementCtl.SetLabel(_MenuElement.Label);
            // Forces a layout pass so the preferred width reflects the new label before it is
            // measured.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Rt.GetComponent<RectTransform>());

            float _controlWidth = LayoutUtility.GetPreferredWidth(Rt.GetComponent<RectTransform>());
            // Truncated to whole pixels, e.g. 57.8 becomes 57, then pinned through a LayoutElement
            // so the bar keeps each entry at its label width.
            _controlWidth = (int)_controlWidth;

            LayoutElement layoutElement = Rt.AddComponent<LayoutElement>();
            layoutElement.preferredWidth = _controlWidth;

            MenuBarElementCtl.SetMenuBar(this);
            Temp.Add(MenuBarElementCtl);
        }

        // Rebuilt once after all entries exist, so the bar lays out the pinned widths together.
        LayoutRebuilder.ForceRebuildLayoutImmediate(MenuBar.GetComponent<RectTransform>());

        _MenuBarElement = _MenuBar;
        ElementCtls = Temp.AsReadOnly();

        return MenuBar;
    }

    public void OpenMenu(Transform _Transform, IMenuElement _MenuElement)
    {
        // Only one top-level panel exists at a time; closing the old one fires OnMenuClose before
        // this call fires OnMenuOpen.
        if (_CurrentOpenedMenu.Menu != null)
            CloseMenu(_CurrentOpenedMenu.ItemHolder.GetComponent<MenuElementControl>());

        GameObject Rt = Instantiate(ItemHolderPrefab, _Transform.position, Quaternion.identity, Canvas.transform);
        Rt.GetComponent<MenuElementControl>().SetMenuBarCtl(gameObject.GetComponent<MenuBarControl>());
        Rt.GetComponent<MenuElementControl>().SetParentMenu(_Transform.gameObject);
        Rt.name = _MenuElement.Label;

        MenuElementControl ItemHolderCtl = Rt.GetComponent<MenuElementControl>();
        foreach (IItemElement _Item in _MenuElement.Items)
        {
            // Separators receive no element or controller links and are skipped by the rest of the
            // loop.
            if (_Item.IsSeparator)
            {
                GameObject item = Instantiate(ItemSeparatePrefab, Rt.transform);
                item.name = "Separator";
                continue;
            }

            GameObject Ri = Instantiate(ItemPrefab, Rt.transform);
            Ri.GetComponent<ItemElementControl>().SetElement(_Item);
            // Disabled items, and items whose submenu has zero items, are drawn in the disabled
            // colour but still get their element and child menu assigned.
            if ((!_Item.IsEnable) || (_Item.ChildMenu != null && _Item.ChildMenu.Items.Count < 1))
            {
                Ri.GetComponent<ItemElementControl>().SetTextColor(Colors.DisableText);
            }

            if (_Item.ChildMenu != null)
            {
                Ri.GetComponent<ItemElementControl>().SetChildMenu(_Item.ChildMenu);
            }
            Ri.GetComponent<ItemElementControl>().SetMenuElementCtl(ItemHolderCtl);
            Ri.name = _Item.Label;
        }
        ItemHolderCtl.GetComponent<MenuLayoutControl>().OptimizeLayout();

        LayoutRebuilder.ForceRebuildLayoutImmediate(Rt.GetComponent<RectTransform>());
        // Placed at the control's local position plus ShiftItemHolder, e.g. a control at (120, 0)
        // gives (114, -11).
        Rt.GetComponent<RectTransform>().anchoredPosition = _Transform.localPosition + ShiftItemHolder;
        // Instantiate appends the panel as the last child; moving it back one index draws it
        // beneath the sibling that was previously last.
        Rt.transform.SetSiblingIndex(Rt.transform.GetSiblingIndex() - 1);

        _CurrentOpenedMenu = new OpenedMenu(_Transform.gameObject, Rt);
        OnMenuOpen();
    }

    /// <summary>
    /// Unlike OpenMenu, this neither closes an existing child panel nor fires OnMenuOpen; it only
    /// overwrites _CurrentOpenedChildMenu.
    /// </summary>
    public void OpenChildMenu(Transform _Transform, IMenuElement _MenuElement)
    {
        GameObject Rt = Instantiate(ItemHolderPrefab, _Transform.position, Quaternion.identity, Canvas.transform);
        MenuElementControl ItemHolderCtl = Rt.GetComponent<MenuElementControl>();

        ItemHolderCtl.SetMenuBarCtl(gameObject.GetComponent<MenuBarControl>());
        ItemHolderCtl.SetParentMenu(_Transform.gameObject);
        ItemHolderCtl.isChildMenu = true;
        ItemHolderCtl.name = _MenuElement.Label;

        foreach (IItemElement _Item in _MenuElement.Items)
        {
            if (_Item.IsSeparator)
            {
                GameObject item = Instantiate(ItemSeparatePrefab, Rt.transform);
                item.name = "Separator";
                continue;
            }

            GameObject Ri = Instantiate(ItemPrefab, Rt.transform);
            Ri.GetComponent<ItemElementControl>().SetElement(_Item);
            if ((!_Item.IsEnable) || (_Item.ChildMenu != null && _Item.ChildMenu.Items.Count < 1))
            {
                Ri.GetComponent<ItemElementControl>().SetTextColor(Colors.DisableText);
            }

            if (_Item.ChildMenu != null)
            {
                Ri.GetComponent<ItemElementControl>().SetChildMenu(_Item.ChildMenu);
            }
            Ri.GetComponent<ItemElementControl>().SetMenuElementCtl(ItemHolderCtl);
            Ri.name = _Item.Label;
        }

        VerticalLayoutGroup _vGroup = Rt.GetComponent<VerticalLayoutGroup>();
        // Top padding is set equal to bottom padding, and that value is reused in the position
        // offset below.
        _vGroup.padding.top = _vGroup.padding.bottom;
        ItemHolderCtl.GetComponent<MenuLayoutControl>().OptimizeLayout();

        LayoutRebuilder.ForceRebuildLayoutImmediate(Rt.GetComponent<RectTransform>());

        Vector2 paddingVector = new Vector2(_Transform.GetComponent<RectTransform>().sizeDelta.x, _vGroup.padding.top);

        // X starts from the parent panel's local x, then adds the item's position, the shift, and
        // the item's width and top padding. E.g. parent x=100, item at (0,-30), width 150, padding
        // 4 gives (245, -37), to the right of the item.
        Rt.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(_Transform.parent.transform.localPosition.x, 0)
            + (Vector2)_Transform.localPosition
            + (Vector2)ShiftChildItemHolder + paddingVector;
        Rt.transform.SetSiblingIndex(Rt.transform.GetSiblingIndex() - 1);

        _CurrentOpenedChildMenu = new OpenedMenu(_Transform.gameObject, Rt);
    }

    public void CloseMenu(MenuElementControl _MenuElementControl)
    {
        // The record is cleared and isExecutable reset before the panel is destroyed and listeners
        // are told.
        _CurrentOpenedMenu = new OpenedMenu();
        isExecutable = false;
        Destroy(_MenuElementControl.gameObject);
        OnMenuClose();
    }

    /// <summary>
    /// Unlike CloseMenu, this fires no event and leaves isExecutable unchanged.
    /// </summary>
    public void CloseChildMenu(MenuElementControl _MenuElementControl)
    {
        _CurrentOpenedChildMenu = new OpenedMenu();
        Destroy(_MenuElementControl.gameObject);
    }

    public List<RaycastResult> GetRaycastResults(PointerEventData eventData)
    {
        List<RaycastResult> results = new List<RaycastResult>();
        // Collects every UI hit under the pointer into a fresh list on each call.
        EventSystem.current.RaycastAll(eventData, results);
        return results;
    }

    public OpenedMenu GetCurrentOpenedMenu()
    {
        return _CurrentOpenedMenu;
    }

    public OpenedMenu GetCurrentOpenedChildMenu()
    {
        return _CurrentOpenedChildMenu;
    }


    /// <summary>
    /// Turns off every bar toggle, destroys every open panel, and resets flags and both records.
    /// </summary>
    public void CancelMenu()
    {
        foreach (MenuBarElementControl _MenuBar in GetMenus())
            _MenuBar.GetComponent<Toggle>().isOn = false;

        foreach (MenuElementControl _Menu in GetOpenedMenus())
            Destroy(_Menu.gameObject);

        isExecutable = false;
        isOn = false;
        // OnMenuClose fires only if a top-level menu was recorded, so cancelling with nothing open
        // raises no event.
        bool wasOpen = _CurrentOpenedMenu.Menu != null;
        _CurrentOpenedMenu = new OpenedMenu();
        _CurrentOpenedChildMenu = new OpenedMenu();
        if (wasOpen)
            OnMenuClose();
    }

    public MenuBarElement GetMenuBarElement()
    {
        return _MenuBarElement;
    }

    public MenuBarElementControl[] GetMenus()
    {
        // GetComponentsInChildren without arguments skips inactive objects, so hidden entries are
        // not returned.
        return gameObject.GetComponentsInChildren<MenuBarElementControl>();
    }

    public MenuElementControl[] GetOpenedMenus()
    {
        return gameObject.GetComponentsInChildren<MenuElementControl>();
    }

    /// <summary>
    /// Matches by reference against each menu's top-level items only, so an item inside a child
    /// menu finds no match. The first matching bar entry blinks, and the search stops.
    /// </summary>
    public void BlinkMenubar(IItemElement itemElement, bool canBlink)
    {
        if (canBlink == false)
            return;

        foreach (MenuBarElementControl _MenuBar in ElementCtls)
        {
            foreach (IItemElement item in _MenuBar.GetElement().Items)
            {
                if (item == itemElement)
                {
                    _MenuBar.Blink();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Pairs the control that opened a panel with the panel itself; the default value has both set
    /// to null.
    /// </summary>
    public struct OpenedMenu
    {
        public GameObject Menu;
        public GameObject ItemHolder;

        public OpenedMenu(GameObject _Menu, GameObject _ItemHolder)
        {
            Menu = _Menu;
            ItemHolder = _ItemHolder;
        }
    }
}
