/*
 * Draws a group of element rows and acts as its own layout group. Every child except one named
 * "UI" counts as a row. Rows are stacked vertically below TopMargin, inset by SideMargin on both
 * sides, and the resulting height is reported as preferredHeight. Whether the group is expanded is
 * read from the first element's CommonContent.State. When collapsed, only the first row stays
 * active and an ElementStackController draws one layer for each hidden row. Canvas rebuilds drive
 * the layout, and Update refreshes button icons and selection state each frame while the group is
 * visible. The component also builds the group's right-click menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.ObjectModel;


[ExecuteInEditMode]
public class ElementGroupCompornent : ElementCompornent, ILayoutGroup, ILayoutElement, IBfContextMenu
{

    [Header("Margins")]
    [SerializeField] private float _SideMargin = 10f;
    [SerializeField] private float _TopMargin = 34f;
    [SerializeField] private float _BottomMargin = 10f;

    public float SideMargin => _SideMargin;
    public float TopMargin => _TopMargin;

    public bool HasMacroFocus = false;
    [SerializeField] private bool _selected;

    /// <summary>
    /// Receives the group's selection and focus state from UpdateState every frame.
    /// </summary>
    [SerializeField] private ElementSelection _selection;

    // connect icon
    public Image UpperConnectIconRef;
    public Image LowerConnectIconRef;
    public override Image UpperConnectIcon => UpperConnectIconRef;
    public override Image LowerConnectIcon => LowerConnectIconRef;

    [SerializeField] private Image _ColorBorderRef;

    [SerializeField] private Button _LayoutButtonRef;

    // Layout Button Icons
    private Image _LayoutButtonImageRef;

    [Header("Color Sprites")]
    [SerializeField] private Sprite _NoneSprite;

    [Header("Layout Sprites")]
    [SerializeField] private Sprite _VerticalSprite;
    [SerializeField] private Sprite _HorizontalSprite;


    /// <summary>
    /// Vertical and Horizontal map to single sprites. Grid and Frame need an entry in _GridSprites
    /// or _FrameSprites whose key matches the element's GridLayout or FrameLayout.
    /// </summary>
    public Sprite LayoutIconFor(Element element)
    {
        if (element == null) { return null; }

        var common = element.CommonContent;

        switch (common.ElementLayout)
        {
            case ElementLayoutType.Vertical:
                return _VerticalSprite;
            case ElementLayoutType.Horizontal:
                return _HorizontalSprite;
            case ElementLayoutType.Grid:
                return _GridSprites.Find(s => s.key == common.GridLayout).sprite;
            case ElementLayoutType.Frame:
                return _FrameSprites.Find(s => s.key == common.FrameLayout).sprite;
            default:
                return null;
        }
    }

    /// <summary>
    /// Key-to-sprite pair; the lists hold the concrete subclasses below, which are marked
    /// Serializable so Unity can store them.
    /// </summary>
    public class SpriteMap<T>
    {
        [SerializeField] public T key;
        [SerializeField] public Sprite sprite;
    }

    [Serializable] private class SpriteGridMap : SpriteMap<GridLayoutType> { }
    [SerializeField] private List<SpriteGridMap> _GridSprites = new();

    [Serializable] private class SpriteFrameMap : SpriteMap<FrameLayoutType> { }
    [SerializeField] private List<SpriteFrameMap> _FrameSprites = new();

    /// <summary>
    /// Written by SetLayoutVertical and exposed as preferredHeight to the parent layout.
    /// </summary>
    private float _PrefferedHeight;

    [SerializeField] private ElementStackController _ElementStackController;

    [SerializeField] private Sprite _ColorSprite;

    private ThemeType _theme;

    #region Visibility

    [Header("PositionTracker")]
    [SerializeField] private PositionTracker _GroupLayoutTracker = new();
    [SerializeField] private PositionTracker _GroupComponentTracker = new();

    /// <summary>
    /// Mirrors the first element's expand state; it is kept in sync by the expand button handler
    /// and by UpdateShrink.
    /// </summary>
    [SerializeField] private bool _IsExpand;
    public bool IsExpand => _IsExpand;

    [SerializeField] private Button _ExpandButtonRef;
    private Image _ExpandButtonImageRef;

    [SerializeField] private Sprite _ExpandSprite;
    [SerializeField] private Sprite _CollapseSprite;


    #endregion

    #region  Selected prop

    [SerializeField] private CanvasGroup _CanvasGroupRef;
    public CanvasGroup CanvasGroupRef => _CanvasGroupRef;
    /// <summary>
    /// Pushes the selection and macro-focus flags into _selection, always with the plain color and
    /// no connection; it runs on every Selected set and every frame from Update.
    /// </summary>
    private void UpdateState()
    {
        _selection.Selected = _selected;
        _selection.ColorType = ElementColorType.Plain;
        _selection.HasMacroFocus = HasMacroFocus;
        _selection.ConnectionState = ConnectionStateType.NoConnection;
    }

    public override bool Selected
    {
        get => _selected;
        set
        {
            // The time is recorded only on a false-to-true change, so setting Selected to true
            // again keeps the original selection time.
            if (!_selected && value)
            {
                _lastSelectedTime = Time.time;
            }

            _selected = value;

            UpdateState();
        }
    }

    private float _lastSelectedTime = 0f;
    public float LastSelectedTime => _lastSelectedTime;
    #endregion

    #region InterfaceProp

    /// <summary>
    /// A group has no Element of its own: the getter always returns null and the setter ignores its
    /// value.
    /// </summary>
    public override Element ElementRef
    {
        get
        {
            return null;
        }
        set { }
    }

    public override void SetTheme(ThemeType themeType)
    {
        _theme = themeType;
        UpdateTheme();
    }


    public void SetLayoutChangeEvent(Action<ElementGroupCompornent> action)
    {
        // Each call adds another listener, and none are removed here, so calling twice makes one
        // click run the action twice.
        _LayoutButtonRef.onClick.AddListener(() => action(this));
    }

    public void SetExpandChangeEvent(Action<ElementGroupCompornent> action)
    {
        _ExpandButtonRef.onClick.AddListener(() => action(this));
    }

    public void ForEachContentTransform(Action<RectTransform> action)
    {
        foreach (var rt in GetElementTransforms())
        {
            action(rt);
        }
    }

    /// <summary>
    /// Rows are yielded in sibling order. The enumeration is lazy and re-reads the children each
    /// time it is iterated.
    /// </summary>
    public IEnumerable<RectTransform> GetElementTransforms()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (t.name == "UI") { continue; }
            yield return t as RectTransform;
        }
    }

    public IEnumerable<Element> GetElements()
    {
        // Every row is expected to carry an ElementCompornent; the result is that component's
        // ElementRef for each row.
        return GetElementTransforms().Select(r => r.GetComponent<ElementCompornent>().ElementRef);
    }

    private void UpdateTheme()
    {
        var elements = GetElements();

        // With no rows, the border sprite and stack colors are left as they were.
        if (!elements.Any()) { return; }

        // The border style follows only the first element's group color: None selects _NoneSprite,
        // and any other color selects _ColorSprite.
        var isGroupNone = elements
            .First()
            .CommonContent
            .GroupColor == ElementColorType.None;

        if (isGroupNone)
        {
            _ColorBorderRef.sprite = _NoneSprite;
        }
        else
        {
            _ColorBorderRef.sprite = _ColorSprite;
        }

        var elementTransforms = GetElementTransforms();

        var n = elementTransforms.Count();

        // The first row is skipped, and each later row i feeds stack layer n-1-i. With 4 rows,
        // rows 1, 2 and 3 color layers 2, 1 and 0.
        foreach (var pair in GetElementTransforms()
                     .Select((e, i) =>
                         (e.GetComponent<ElementContainerCompornent>().ActualBackgroundColor, n - 1 - i)).Skip(1))
        {
            var (color, index) = pair;
            _ElementStackController.SetElemenetColor(index, color);
        }
    }

    #endregion



    #region Unity-Method

    private void Awake()
    {
        _LayoutButtonImageRef = _LayoutButtonRef.GetComponent<Image>();
        _ExpandButtonImageRef = _ExpandButtonRef.GetComponent<Image>();
    }

    private void Start()
    {
        UpperConnectIcon.color = Color.clear;
        LowerConnectIcon.color = Color.clear;

        ConnectArrowColor = Color.black;

        // Clicking the expand button flips the first element's state, copies it to every element,
        // and collapses each image row's container when the group collapses. It then reapplies row
        // visibility and sends a custom event named editor_expand or editor_collapse.
        SetExpandChangeEvent(e =>
        {
            var elements = e.GetElements();

            var state = elements.First().CommonContent.State;
            state.IsExpand = !state.IsExpand;
            _IsExpand = state.IsExpand;

            foreach (var element in elements)
            {
                element.CommonContent.State.IsExpand = _IsExpand;
            }

            if (!_IsExpand)
            {
                foreach (var c in e
                             .GetElementTransforms()
                             .Select(elementTransform =>
                                 elementTransform.GetComponent<ElementImageCompornent>()
                            ).Where(c => c != null))
                {
                    c.ElementImageContainerRef.Collapse();
                }
            }

            UpdateShrink();

            CustomEvent.Send(_IsExpand ? "editor_expand" : "editor_collapse");
        });
    }

    public override void Rebuild(CanvasUpdate executing)
    {
        base.Rebuild((executing));
        // The Prelayout phase forces Unity's layout system to run at once. The Layout phase then
        // applies this group's own row placement and updates collapsed-row visibility and the
        // stack.
        switch (executing)
        {
            case CanvasUpdate.Prelayout:
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                break;
            case CanvasUpdate.Layout:
                InvokeLayout();
                UpdateShrink();
                break;
        }
    }

    private float previousHeight;

    void Update()
    {
        if (!IsVisible) return;


        var elements = GetElements();

        if (elements.Any())
        {
            // The layout button always shows the icon for the first element's layout type.
            var icon = LayoutIconFor(elements.First());
            _LayoutButtonImageRef.sprite = icon;
        }

        _ExpandButtonImageRef.sprite = _IsExpand ? _ExpandSprite : _CollapseSprite;
        previousHeight = _PrefferedHeight;
        UpdateState();
    }

    /// <summary>
    /// Adopts the first element's expand state, marking the layout dirty when it changed. The first
    /// row is always active and the others follow _IsExpand. The stack shows one layer per hidden
    /// row, so 4 collapsed rows give StackNum 3. Finally the stack is sized to the group's width
    /// minus both side margins and placed 10 units above the bottom at its preferred height.
    /// </summary>
    public void UpdateShrink()
    {
        var elements = GetElements();

        if (!elements.Any()) { return; }

        var isExpand = elements.First().CommonContent.State.IsExpand;


        if (isExpand != IsExpand)
        {
            _IsExpand = isExpand;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        bool isFirst = true;

        foreach (var elementTransform in GetElementTransforms())
        {
            if (isFirst)
            {
                elementTransform.gameObject.SetActive(true);
                isFirst = false;
            }
            else
            {
                elementTransform.gameObject.SetActive(_IsExpand);
            }
        }

        if (_IsExpand)
        {
            _ElementStackController.StackNum = 0;
        }
        else
        {
            _ElementStackController.StackNum = GetElementTransforms().Count() - 1;
        }

        var mainStack = _ElementStackController.transform as RectTransform;

        {
            var width =
                (rectTransform.rect.width)
                ;

            mainStack.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, SideMargin, width - SideMargin * 2f);
        }

        {
            var height = LayoutUtility.GetPreferredHeight(mainStack);

            mainStack.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 10f, height);
        }
    }

    #endregion
    #region ILayoutGrop

    /// <summary>
    /// Extra gap added only to rows that are neither the first nor the last child.
    /// </summary>
    [SerializeField] private float testH = 0f;
    /// <summary>
    /// Values of -1 tell the parent layout to ignore a property; only preferredHeight carries a
    /// real value.
    /// </summary>
    public float minWidth => -1;

    public float preferredWidth => -1;

    public float flexibleWidth => -1;

    public float minHeight => -1;

    public float preferredHeight => _PrefferedHeight;

    public float flexibleHeight => -1;

    public int layoutPriority => 0;

    public void CalculateLayoutInputHorizontal() { }

    public void CalculateLayoutInputVertical() { }

    /// <summary>
    /// Each row gets left inset SideMargin and the remaining width minus both margins. For example,
    /// a width of 300 with margin 10 gives rows of width 280 at inset 10.
    /// </summary>
    public void SetLayoutHorizontal()
    {
        var rect = rectTransform.rect;

        foreach (var element in GetElementTransforms())
        {
            if (element == null) { continue; }

            float marginL = SideMargin;

            float w = rect.width - marginL * 2;

            element.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, marginL, w);
        }
    }

    /// <summary>
    /// Runs only with more than one row, so a single-row group keeps its previous preferred height.
    /// Inactive rows are skipped, which is how a collapsed group stacks only its first row.
    /// </summary>
    public void SetLayoutVertical()
    {
        float y = TopMargin;

        if (GetElementTransforms().Count() > 1)
        {
            int i = 0;
            foreach (var element in GetElementTransforms())
            {
                if (element == null) { continue; }

                if (!element.gameObject.activeSelf) continue;

                // The index counts only active rows, but the last-row test compares against the
                // total child count including inactive rows.
                float testH = i == 0 || i == GetElementTransforms().Count() - 1 ? 0 : this.testH;

                var height = LayoutUtility.GetPreferredHeight(element);

                // The absolute anchored y is taken as the row's current top offset, and the
                // tracker eases it toward the target y using the frame's delta time.
                var currentPos = Mathf.Abs(element.anchoredPosition.y);
                currentPos = _GroupLayoutTracker.Step(currentPos, y + testH, Time.deltaTime);
                element.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, currentPos, height);

                y += height + testH;
                i++;
            }

            // Example: TopMargin 34, two rows of height 100 and no extra gap end at y 234. Adding
            // a bottom margin of 10 gives 244, plus StackNum times the stack step.
            _PrefferedHeight = y + _BottomMargin + _ElementStackController._StackNum * _ElementStackController._Step;
        }
    }

    public void InvokeLayout()
    {
        SetLayoutHorizontal();
        SetLayoutVertical();
    }

    void OnRectTransformDimensionsChange()
    {
        // A resize only marks the layout dirty, so the actual re-placement happens on the next
        // canvas rebuild.
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }

    void OnTransformChildrenChanged()
    {
    }

    #endregion

    /// <summary>
    /// The sender must be a BfContextMenuManager. The element under the pointer is selected first,
    /// so the Group and Ungroup entries are enabled by CanGroup and CanUnGroup against that
    /// selection. The menu is one Element submenu holding the add-element items, Group (Ctrl+G),
    /// Ungroup (Ctrl+Shift+G) and the editor's edit items.
    /// </summary>
    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender,
            List<RaycastResult> raycastResults)
    {
        var bfContextMenuManager = sender as BfContextMenuManager;

        var controller = bfContextMenuManager.MainControllerRef;
        var editor = bfContextMenuManager.BreakFastEditorRef;

        editor.SelectElementForContextMenu(raycastResults);

        var menu = new ElementContextMenu(controller, editor);

        var builder = new BfContextMenuBuilder();
        using (builder.ScopedPush("Element", true))
        {
            using (builder.ScopedPush(LanguageHelper.GetMenuCaption("LayoutAddElement")))
            {
                editor.AddElementMenu.Items
                    .ToList()
                    .ForEach(item => builder.AddItem(item));
            }

            builder.AddSeparator();

            // group
            builder.AddItem(
                caption: LanguageHelper.GetMenuCaption("LayoutGroup"),
                shortcut: KeyboardShortcut.CTRL_("G"),
                onClick: () => editor.InvokeGroup(),
                interactable: editor.CanGroup()
            );

            // ungroup
            builder.AddItem(
                caption: LanguageHelper.GetMenuCaption("LayoutUnGroup"),
                shortcut: KeyboardShortcut.CTRL_SHIFT_("G"),
                onClick: () => editor.InvokeUnGroup(),
                interactable: editor.CanUnGroup()
            );

            builder.AddSeparator();

            editor.EditMenu.Items
                .ToList()
                .ForEach(item => builder.AddItem(item));
        }

        return new(builder.Build());
    }
}
