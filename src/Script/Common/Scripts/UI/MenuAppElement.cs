/*
 * Defines the data model of a menu bar and a layout helper for its rows. MenuBarElement holds a
 * list of menus, and each MenuElement holds a label and a list of items. Each ItemElement holds a
 * label, shortcut text, click action, enabled and separator flags, an optional child menu and an
 * optional icon. ItemLayoutControl reports to Unity's layout system a preferred size that callers
 * push in with SetPreferredSize, rather than computing one itself.
 */
using UnityEngine;
using UnityEngine.UI;

///////////////////////////////////////////////////////// < ItemLayoutControl > /////////////////////////////////////////////////////////
public class ItemLayoutControl : MonoBehaviour, UnityEngine.UI.ILayoutElement
{
    /// <summary>
    /// Reported as both preferred width and height; min and flexible sizes are always zero, so
    /// layout groups size the element from this alone.
    /// </summary>
    [SerializeField] Vector2 _PreferredSize;
    /// <summary>
    /// When several layout elements sit on one GameObject, Unity takes each value from the one with
    /// the highest priority.
    /// </summary>
    [SerializeField] int LayoutPriority = 1;

    public float minWidth => 0.00f;
    public float preferredWidth => _PreferredSize.x;
    public float flexibleWidth => 0.00f;
    public float minHeight => 0.00f;
    public float preferredHeight => _PreferredSize.y; 
    public float flexibleHeight => 0.00f;
    public int layoutPriority => LayoutPriority;

    /// <summary>
    /// Empty because the size is pushed in through SetPreferredSize rather than computed during
    /// layout.
    /// </summary>
    public void CalculateLayoutInputHorizontal()
    {

    }
    
    public void CalculateLayoutInputVertical()
    {

    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void SetPreferredSize(Vector2 _Size)
    {
        _PreferredSize = _Size;
    }
    
    public Vector2 GetPreferredSize()
    {
        return _PreferredSize;
    }
}
/////////////////////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////// < ItemElement > /////////////////////////////////////////////////////////
public class ItemElement : IItemElement
{
    struct Item
    {
        public string Label;
        public string ShortCutLabel;  
        public System.Action onClick;
        public bool isEnable;
        public bool isSeparator;
        public IMenuElement ChildMenu;
        public Sprite IconSprite;
    }

    private Item _Item;

    public ItemElement(string _Label, string _ShortCutLabel, System.Action _onClick, bool _isSeparator , IMenuElement _ChildMenu = null, bool _isEnable = true, Sprite _IconSprite = null)
    {
        _Item.Label         = _Label;
        _Item.ShortCutLabel = _ShortCutLabel;
        _Item.onClick       = _onClick;
        _Item.isSeparator   = _isSeparator;
        _Item.ChildMenu     = _ChildMenu;
        _Item.isEnable      = _isEnable;
        
        // An item with a child menu never has an icon, its shortcut text becomes a small arrow,
        // and its click does nothing, so selecting it only opens the child menu.
        _Item.IconSprite    = (_Item.ChildMenu != null) ? null : _IconSprite;

        if (_Item.ChildMenu != null)
        {
            _Item.ShortCutLabel = "<size=10>▶";
            _Item.onClick = () => { };
        }
    }

    public string Label
    {
        get { return _Item.Label; }
        set { _Item.Label = value; }
    }

    public string ShortCutLabel
    {
        get { return _Item.ShortCutLabel; }
    }

    public Sprite IconSprite
    {
        get { return _Item.IconSprite; }
    }
    
    public bool IsEnable
    {
        get { return _Item.isEnable; }
        set { _Item.isEnable = value; }
    }
    
    public bool IsSeparator
    {
        get { return _Item.isSeparator; }
    }

    public IMenuElement ChildMenu
    {
        get { return _Item.ChildMenu; }
    }

    public void OnClick()
    {
        // The action runs only while the item is enabled; any exception it throws is logged and
        // not rethrown, so it never reaches the caller.
        if (_Item.onClick != null && _Item.isEnable)
        {
            try
            {
                _Item.onClick.Invoke();
            }
            catch (System.Exception _Exception)
            {
                Debug.LogException(_Exception);
            }
        }
    }
}
/////////////////////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////// < MenuElement > /////////////////////////////////////////////////////////
public class MenuElement : IMenuElement
{
    protected struct Menu
    {
        public string Label;
        public System.Collections.Generic.List<IItemElement> Items;
    }

    protected Menu _Menu;

    public MenuElement(string _Label, System.Collections.Generic.List<IItemElement> _Items = null)
    {
        _Menu.Label = _Label;
        // The list is stored as given and may be null; Items returns this same list rather than a
        // copy.
        _Menu.Items = _Items;
    }

    public string Label
    {
        get { return _Menu.Label; }
        set { _Menu.Label = value; }
    }

    public System.Collections.Generic.List<IItemElement> Items
    {
        get { return _Menu.Items; }
    }
}
/////////////////////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////// < MenuBarElement > /////////////////////////////////////////////////////////
public class MenuBarElement
{
    struct MenuBar
    {
        public System.Collections.Generic.List<IMenuElement> MenuElements;
    }

    private MenuBar _MenuBar;

    public MenuBarElement(System.Collections.Generic.List<IMenuElement> _MenuElements)
    {
        // The menu list is kept as given, and GetMenus returns the same reference.
        _MenuBar.MenuElements = _MenuElements;
    }

    public System.Collections.Generic.List<IMenuElement> GetMenus()
    {
        return _MenuBar.MenuElements;
    }
}
/////////////////////////////////////////////////////////////////////////////////////////////
