/*
 * Runs the page editor: it keeps the element views in _context.Components in the same order as the
 * current presentation's Elements, stacks them as a vertical column every frame, and turns clicks,
 * drags, keyboard shortcuts, menu items and dropped files into edits. Each edit builds a new
 * element list, wraps it in a Presentation and passes it to _context.Commit, while the matching
 * components are inserted, removed or re-pointed so the two lists stay aligned index for index.
 * Separators split the list into runs, _groupController shows group objects over the list, and the
 * code treats index 0 and the last index as edge slots that arrow keys, tooltips and separator
 * clicks leave alone. Update runs fixed passes in order: selection cursor, input, inspectors and
 * focus, theme, connection icons, layout, numbering, drag visuals and drop indicators. A drag
 * lifts components onto the canvas and keeps a snapshot for cancel, and a drop reinserts them at
 * an index found by SolveDrop or SolveDropForGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using BreakFast;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Except for ContentRef, whose absence makes Update return early, the serialized references are
/// used without null checks in Start and Update, so they must all be assigned in the scene.
/// </summary>
public class BreakFastEditor : MonoBehaviour
{
    /// <summary>
    /// Only its width is read: UpdatePlayAndShareButtonState switches to the compact icon form when
    /// sizeDelta.x is below 1170.
    /// </summary>
    [Header("System References")] public RectTransform EditorCanvasRef;
    public LayoutElement BfEditorLayoutElementRef;
    /// <summary>
    /// Parent of every element, separator and group object. Element widths come from its rect width
    /// minus twice EditorHorizontalMargin, and UpdateElementLayout sets its height to the stacked
    /// total plus BottomMargin.
    /// </summary>
    public RectTransform ContentRef;
    public ScrollRect ScrollRectRef;
    public RectTransform HeaderRef;
    /// <summary>
    /// Made interactable only while a context other than EditorContext.Nil is loaded;
    /// UpdateElementButtonState refreshes them every frame.
    /// </summary>
    public List<Button> HeaderButtonRefs = new List<Button>();
    public RectTransform FileIconRef;
    public ScrollRect InspectorScrollRectRef;
    public RectTransform InspectorContentRef;
    public RectTransform InspectorViewportRef;
    /// <summary>
    /// Each frame UpdateInspector hands these the selected single elements, or an empty sequence
    /// when macro focus is off; SetupInspector routes their edits back through NewElementDelivered.
    /// </summary>
    public List<IElementInspector> Inspectors = new List<IElementInspector>();
    /// <summary>
    /// Same as Inspectors, but these receive the member elements of selected groups instead of
    /// selected single elements.
    /// </summary>
    public List<IElementInspector> GroupInspectors = new List<IElementInspector>();

    public Button SharePageButtonRef;
    public MenuBarControl MenuBarControlRef;
    public MenuBarCreator MenuBarCreatorRef;

    [Header("Button Icons")] public Image ShareButtonIconImageRef;
    public TextMeshProUGUI ShareButtonTextRef;
    public Image PlayButtonIconImageRef;
    public TextMeshProUGUI PlayButtonTextRef;
    public RectTransform SharePlayContainer;

    /// <summary>
    /// Height of every separator except the one at index 0 of the layout list, which gets
    /// FirstSeparatorHeight.
    /// </summary>
    [Header("Parameters")] public float SeparatorHeight = 20;
    public float FirstSeparatorHeight = 20;
    /// <summary>
    /// Left inset of each laid-out item. Items are sized to the content width minus twice this
    /// value, and groups widen back by their SideMargin on each side.
    /// </summary>
    public int EditorHorizontalMargin = 25;
    /// <summary>
    /// Distance by which the two neighbours of a hovered separator are pulled toward it in
    /// UpdateElementSnap; with 7.75, each neighbour ends 7.75 units closer to the separator.
    /// </summary>
    public float SnapShift = 7.75f;
    /// <summary>
    /// Extra height added after the last item when UpdateElementLayout computes ContentRef's
    /// height.
    /// </summary>
    public float BottomMargin = 50;

    /// <summary>
    /// Gates inspector content, arrow-key navigation, shortcuts and most Can* checks. The property
    /// setter refreshes the header buttons only when the value actually changes.
    /// </summary>
    [Header("Focus")] [SerializeField] private bool _hasMacroFocus;

    [Header("Debug")] public RectTransform ElementDebugPrintRef;

    [Header("MakeVisible")] public AnimationCurve MakeVisibleEasing = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Separate repeat trackers for Up and Down. UpdateArrowKeyInput feeds both every frame before
    /// any early return, so their timing stays current even while navigation is disabled.
    /// </summary>
    private KeyRepeat _upKeyRepeat = new KeyRepeat();
    private KeyRepeat _downKeyRepeat = new KeyRepeat();
    /// <summary>
    /// Current page state: the presentation, its undo and redo, and the Components list, whose
    /// order must match the presentation's Elements index for index.
    /// </summary>
    private EditorContext _context;
    /// <summary>
    /// Builds and tracks group objects over Components. UpdateGroup resyncs it, and
    /// ComponentsForLayout supplies the list that UpdateElementLayout stacks.
    /// </summary>
    private GroupCompornentController _groupController = new GroupCompornentController();

    /// <summary>
    /// These are loaded from Resources by LoadPrefabIfNeeded on first use, then reused for every
    /// later instance.
    /// </summary>
    private RectTransform SeparatorPrefab;
    private RectTransform TextPrefab;
    private RectTransform ImagePrefab;
    private RectTransform WidgetPrefab;
    private RectTransform EmbedPrefab;
    private RectTransform GroupPrefab;

    /// <summary>
    /// Set while single elements are dragged and also by DragInExternalElements.
    /// UpdateElementLayout stops resizing ContentRef while it is true.
    /// </summary>
    private bool _isDragging = false;
    /// <summary>
    /// Set while a whole group object is being dragged; it is handled separately from _isDragging.
    /// </summary>
    private bool _isDraggingGroup = false;
    /// <summary>
    /// True when the dragged elements sat at consecutive presentation indices. OnEndDrag_Compornent
    /// then drops them as one run with no separators between them.
    /// </summary>
    private bool _chunkDragging = false;
    /// <summary>
    /// Written by UpdateElementLayout: true when every active item is within 0.01 of its target
    /// slot. Drop indicators for element and group drags are shown only then.
    /// </summary>
    private bool _isStablePosition;

    /// <summary>
    /// The object that started the current drag. Drag handlers ignore new drags while it is set,
    /// and end-drag handlers ignore events from any other object.
    /// </summary>
    private GameObject _draggingPointer = null;
    /// <summary>
    /// Snapshot of Components taken at drag start, before the dragged items and surplus separators
    /// are removed; OnCancelDrag_Compornent restores it.
    /// </summary>
    private List<ElementCompornent> _backup = null;
    /// <summary>
    /// Group object reparented to the canvas during a group drag and put back under ContentRef on
    /// drop.
    /// </summary>
    private RectTransform _holdingGroup = null;
    /// <summary>
    /// Components lifted out of Components and reparented to the canvas during an element drag;
    /// UpdateHoldingLayout keeps them under the pointer.
    /// </summary>
    private List<ElementCompornent> _holdings = null;

    /// <summary>
    /// Separators hidden at drag start because removing the dragged items left them next to each
    /// other. They are destroyed on drop and shown again on cancel.
    /// </summary>
    private List<ElementCompornent> _holdingsRecyle = null;

    /// <summary>
    /// Last index that Update sent to SetPreviewCursor; -1 makes the next valid selection be sent.
    /// Reset when a new context is set.
    /// </summary>
    private int _cursor = -1;
    public bool IsDragging => _isDragging || _isDraggingGroup;

    /// <summary>
    /// Anchor element for Shift range selection. It is held by reference so it survives index
    /// shifts, and Update clears it whenever no Shift key is held.
    /// </summary>
    private Element _shiftPIN = null;
    /// <summary>
    /// Compact-mode flag from the previous UpdatePlayAndShareButtonState call, used to rebuild the
    /// button layout only when the mode changes.
    /// </summary>
    private bool isPreframeMinimal = false;

    [Header("Text")] public UndefinedTextDetector UndefinedTextDetectorRef;

    [Header("Indicator")] public DropIndicator DropIndicatorRef;
    public RectTransform FileDropIndicatorRef;
    public DragSelectionIndicator DragSelectionIndicatorRef;
    private FileDropRegion _fileDropRegion;

    public TextMeshProUGUI Titletext;

    [Header("Presentation")] public PresentationModeSwitcher PresentationModeSwitcherRef;

    [Header("WidgetMenu")] public WidgetMenuControl WidgetMenuControlRef;

    [Header("WidgetTooltip")] public DropdownMenuControl ChartWidgetDropdownRef;

    [Header("Coroutine")] public CoroutineHost CoroutineHostRef;
    
    [Header("Feder")] public Fader FaderRef;

    /// <summary>
    /// Text component whose text area is open. It is set and cleared through the OnTextAreaActivate
    /// and OnTextAreaDeactivate callbacks wired in InstantiateElementText.
    /// </summary>
    private ElementTextCompornent editingComponent;
    private bool isElementTextEditing => editingComponent != null;
    /// <summary>
    /// Set by OnPointerClick_Compornent when a text component that was already selected is clicked
    /// again.
    /// </summary>
    private bool isElementTextAlreadySelected;

    /// <summary>
    /// Reused result objects. SolveDrop overwrites and returns these same instances, and
    /// SolveDropForGroup overwrites _dropToSeparator, so a DropInfo already returned changes on the
    /// next solve call.
    /// </summary>
    private DropToSeparator _dropToSeparator = new DropToSeparator();
    private DropAndConnect _dropAndConnect = new DropAndConnect();

    /// <summary>
    /// Pairs an element with its role for Algorithm.GroupOp and UnGroupOp, which reorder the list
    /// by Category.
    /// </summary>
    private class CategorizedElement
    {
        public Element element;
        public Algorithm.GroupCategory Category;
    }

    /// <summary>
    /// Shared empty sequence handed to inspectors when there is nothing to show.
    /// </summary>
    private static readonly IEnumerable<Element> EmptyElements = new Element[] { };

    public PositionTracker ElementDragTracker = new PositionTracker();
    /// <summary>
    /// Moves each item's anchored position part of the way toward its layout slot every frame,
    /// which produces the sliding motion after edits.
    /// </summary>
    public PositionTracker ElementLayoutTracker = new PositionTracker();
    /// <summary>
    /// Moves the neighbours of a hovered separator toward their snapped positions.
    /// </summary>
    public PositionTracker ElementSnapTracker = new PositionTracker();

    /// <summary>
    /// Switches the editor to another page. The old context's components are hidden and destroyed,
    /// and their enclosing group objects hidden, before _context is replaced, because the new
    /// context brings its own Components list. Images and video metadata of the new page then load
    /// asynchronously, and that load ends by rebuilding the components. Start sets _context to
    /// EditorContext.Nil, so the first call tears down Nil's components.
    /// </summary>
    public void SetEditorContext(EditorContext context)
    {
        _cursor = -1;

        foreach (var c in _context.Components)
        {
            var groupCompornent = c.GetComponentInParent<ElementGroupCompornent>();
            if (groupCompornent != null)
            {
                groupCompornent.gameObject.SetActive(false);
            }

            c.gameObject.SetActive(false);
            Destroy(c.gameObject);
        }

        _context.Components.Clear();
        _context = context;

        var elementImages = _context
            .CurrentPresentation.Elements.Where(e => e.GetElementType() == ElementType.Image)
            .Select(e => e as ElementImage)
            .ToList();

        // Runs without being awaited. The token is cancelled when this behaviour is destroyed, and
        // any exception is only logged.
        LoadAndUpdateElementImageAsync(elementImages.AsReadOnly(), this.GetCancellationTokenOnDestroy())
            .Forget(e =>
            {
                Debug.LogException(e);
            });

        // MainController re-checks the selected notebook right after the switch, while the image
        // load is still running.
        FindObjectOfType<MainController>().ValidateSelectedNotebook();
    }

    /// <summary>
    /// Loads every image not yet loaded, then refreshes the cached length and duration of video
    /// elements by comparing them with the file on disk. Afterward it rebuilds the components,
    /// pushes the presentation to the presentation view, scrolls to the top and closes the loading
    /// indicator. FpsSavingManager is switched off during the load and switched back on at the end.
    /// </summary>
    private async UniTask LoadAndUpdateElementImageAsync(ReadOnlyCollection<ElementImage> elements, CancellationToken token = default)
    {
        Action closeIndicator = null;

        // The loading indicator appears only when no modal dialog is showing. Otherwise
        // closeIndicator stays null and the end-of-frame wait below is skipped.
        if (!AppDialog.IsShowingModalDialog())
        {
            closeIndicator = AppDialog.ShowLoadingIndicator();
        }

        FpsSavingManager.Instance.IsActive = false;

        for (int i = 0; i < elements.Count; i++)
        {
            var element = elements[i];

            if (!element.IsLoadingCompleted)
            {
                element.LoadImage();

                // With ten or more elements, the loop yields at every third index whose image was
                // still loading. For example, 12 elements that are all unloaded yield at i = 0, 3,
                // 6 and 9, spreading the work over several frames.
                if (elements.Count >= 10 && i % 3 == 0)
                {
                    await UniTask.Delay(1, false, PlayerLoopTiming.Update, token);
                }
            }

            // The video check runs for every video element, whether or not its image was loaded in
            // this pass.
            if (element.Content.Type == ImageType.Video)
            {
                string videoFilePath = element.GetVideoPath();

                if (string.IsNullOrEmpty(videoFilePath))
                {
                    Debug.LogError($"[BreakFastEditor] ElementImage.Content.VideoPath is null or empty.");
                    // Without a path there is nothing to measure, so the cached values stay as
                    // they are.
                    continue;
                }

                long savedFileLength = element.Content.VideoFileByteLength;
                long savedVideoDuration = element.Content.VideoDurationMilisec;

                FileInfo videoFileInfo = new FileInfo(videoFilePath);

                // A missing file resets both cached values to zero. Because a zero duration is
                // under 1, the file is measured again on a later load if it reappears.
                if (!videoFileInfo.Exists)
                {
                    element.SetDuration(0);
                    element.SetFileLength(0);
                    Debug.LogErrorFormat("[BreakFastEditor] {0} does not exist.", Path.GetFileName(videoFilePath));
                }
                else if (savedFileLength != videoFileInfo.Length || savedVideoDuration < 1)
                {
                    Debug.LogFormat("[BreakFastEditor] Update Cache. {0}", videoFilePath);

                    try
                    {
                        // Reading the duration can throw. The exception is logged, and the element
                        // keeps its old values.
                        var videoLoader = new BreakFast.IO.File.VideoLoader(videoFilePath);
                        var duration = await videoLoader.LoadDurationAsync(token);

                        element.SetDuration(duration);
                        element.SetFileLength(videoFileInfo.Length);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        // Because this runs after the loop, RebuildRectTransforms finds every image already loaded
        // and does not load it a second time.
        RebuildRectTransforms();
        _context.UploadToPresentationView();

        // 1 is the top of the vertical scroll range.
        ScrollRectRef.verticalNormalizedPosition = 1f;

        if (closeIndicator != null)
        {
            closeIndicator.Invoke();
            // Frame saving is switched back on only after the frame in which the indicator closed
            // has ended.
            await UniTask.WaitForEndOfFrame(token);
        }

        FpsSavingManager.Instance.IsActive = true;
    }

    public EditorContext CurrentEditorContext => _context;

    /// <summary>
    /// Gives Unity keyboard focus to an element. The first selected component wins. Otherwise a
    /// selected group passes its selection to its first member. Otherwise, with at least three
    /// components, index 1, the first slot after the leading edge entry, is selected.
    /// </summary>
    public void SetFocusByKey()
    {
        // child elements has priority.
        foreach (var child in _context.Components)
        {
            if (child.Selected)
            {
                EventSystem.current.SetSelectedGameObject(child.gameObject);
                return;
            }
        }

        var preferredChild = false;

        // group compornent.
        foreach (var groupCompornent in ContentRef.GetComponentsInChildren<ElementGroupCompornent>())
        {
            if (groupCompornent.Selected)
            {
                // The group's first member stands in for the group, and the group itself is
                // deselected.
                var elementRectTransform = groupCompornent.GetElementTransforms().ToList()[0];
                var elementCompornent = elementRectTransform.GetComponent<ElementCompornent>();
                elementCompornent.Selected = true;
                EventSystem.current.SetSelectedGameObject(elementCompornent.gameObject);
                groupCompornent.Selected = false;
                preferredChild = true;
            }
            else if (preferredChild && groupCompornent.Selected)
            {
                groupCompornent.Selected = false;
            }
        }

        if (preferredChild)
        {
            return;
        }

        // With three or more entries, index 1 lies between the first and last entries.
        if (3 <= _context.Components.Count)
        {
            var firstChild = _context.Components[1];
            firstChild.Selected = true;
            EventSystem.current.SetSelectedGameObject(firstChild.gameObject);
        }
    }

    public bool HasMacroFocus
    {
        get => _hasMacroFocus;
        set
        {
            if (_hasMacroFocus != value)
            {
                _hasMacroFocus = value;
                UpdateElementButtonState();
            }
        }
    }

    /// <summary>
    /// Switches the share and play buttons between a compact form and a labelled form. Below a
    /// canvas width of 1170, both labels are hidden and the play icon is shown. At 1170 or more,
    /// both labels show and the play icon is hidden. The share icon stays visible in both forms.
    /// The layout is force-rebuilt only when the form flips or immediately is set, because Update
    /// calls this every frame.
    /// </summary>
    private void UpdatePlayAndShareButtonState(bool immediately = false)
    {
        bool isMinimal = this.EditorCanvasRef.sizeDelta.x < 1170f;

        ShareButtonIconImageRef.gameObject.SetActive(true);
        ShareButtonTextRef.gameObject.SetActive(!isMinimal);
        PlayButtonIconImageRef.gameObject.SetActive(isMinimal);
        PlayButtonTextRef.gameObject.SetActive(!isMinimal);

        if (isMinimal != isPreframeMinimal || immediately)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(SharePlayContainer);
        }

        isPreframeMinimal = isMinimal;
    }

    private void UpdateElementButtonState()
    {
        // Any loaded page enables every header button; EditorContext.Nil disables all of them.
        var validContext = _context != EditorContext.Nil;

        foreach (var button in HeaderButtonRefs)
        {
            button.interactable = validContext;
        }
    }

    /// <summary>
    /// Wires the disconnect button and the pointer callbacks of a non-separator element. The event
    /// trigger actions are assigned here, so text components can append their own handler afterward
    /// with +=.
    /// </summary>
    private void BindElementRectTransformEvent(ElementCompornent elementComponent)
    {
        elementComponent.DisConnectButton.onClick
            .AddListener(new UnityAction(() => { OnClick_DisConnect(elementComponent); }));

        var eventTrigger = elementComponent.EventTriggerRef;

        eventTrigger.ActionOnPointerClick = OnPointerClick_Compornent;
        eventTrigger.ActionOnPointerDoubleClick = OnPointerDoubleClick_Compornent;
        eventTrigger.ActionOnBeginDrag = OnBeginDrag_Compornent;
        eventTrigger.ActionDrag = OnDrag_Compornent;
        eventTrigger.ActionOnEndDrag = OnEndDrag_Compornent;
    }

    /// <summary>
    /// Loads through ref into the cached prefab field, so each path is read from Resources only
    /// once. A failed load leaves the field null, and the next call tries again.
    /// </summary>
    private void LoadPrefabIfNeeded(ref RectTransform prefab, string prefabPath)
    {
        if (prefab != null)
        {
            return;
        }

        prefab = Resources.Load<RectTransform>(prefabPath);
    }

    /// <summary>
    /// Creates the view for a separator, sized to the content width and SeparatorHeight. Its
    /// connect button joins the runs on both sides through OnClick_Separator, and a plain click on
    /// the separator acts like a click on the empty background.
    /// </summary>
    private ElementCompornent InstantiateSeparator(ElementSeparator element)
    {
        LoadPrefabIfNeeded(ref SeparatorPrefab, "Elements/ElementSeparator");
        var rect = Instantiate(SeparatorPrefab);

        rect.SetParent(ContentRef);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ContentRef.rect.width);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, SeparatorHeight);

        var elementComponent = rect.GetComponent<ElementSeparatorCompornent>();
        elementComponent.ElementRef = element;
        elementComponent.ConnectButtonRef.onClick
            .AddListener(() => { OnClick_Separator(elementComponent); });

        var tooltip = rect.GetComponent<BfTooltip>();

        // Evaluated whenever the tooltip is about to show, and the index is looked up at that
        // moment. Edge separators never show it, and no separator shows it during element, file or
        // rubber-band dragging or while text is being edited.
        tooltip.DisplayCondition = () =>
        {
            var index = _context.Components.ReferenceIndexOf(elementComponent);
            return (index != 0 && index != _context.Components.Count() - 1
                               && !IsDragging
                               && !NativePluginAPI.HasFileDragging()
                               && !DragSelectionIndicatorRef.IsActive
                               && !isElementTextEditing);
        };
        elementComponent.EventTriggerRef.ActionOnPointerClick = (e) => OnPointerClick_Background(e);

        return elementComponent;
    }

    /// <summary>
    /// Creates a text element view with the page theme. The double-click handler added here runs
    /// after OnPointerDoubleClick_Compornent, which BindElementRectTransformEvent assigned, and it
    /// opens the text area unless the click landed on an ignored child object.
    /// </summary>
    private ElementCompornent InstantiateElementText(ElementText element)
    {
        LoadPrefabIfNeeded(ref TextPrefab, "Elements/ElementText");
        var rect = Instantiate(TextPrefab);

        var elementComponent = rect.GetComponent<ElementTextCompornent>();
        elementComponent.ElementRef = element;
        elementComponent.SetTheme(_context.CurrentPresentation.Theme);

        rect.SetParent(ContentRef);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ContentRef.rect.width);

        // Forcing layout now gives the component its real height before UpdateElementLayout stacks
        // it for the first time.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        BindElementRectTransformEvent(elementComponent);

        elementComponent.EventTriggerRef.ActionOnPointerDoubleClick += (data) =>
        {           
            if (!(elementComponent.EventTriggerRef as ElementTextEventTrigger).ContainsIgnoreObjects())
            {
                elementComponent.ShowTextArea();
            }
        };

        // These callbacks keep editingComponent in step with the open text area;
        // ReleaseEditingComponent relies on that field to close editing from anywhere else.
        elementComponent.OnTextAreaActivate = () =>
        {
            editingComponent = elementComponent;
            return this;
        };

        elementComponent.OnTextAreaDeactivate = () =>
        {
            editingComponent = null;
            return null;
        };

        return elementComponent;
    }

    /// <summary>
    /// Creates an image or video element view. Layout is forced both before and after ElementRef is
    /// assigned, so the size is computed again once the element is attached.
    /// </summary>
    private ElementCompornent InstantiateElementImage(ElementImage element)
    {
        LoadPrefabIfNeeded(ref ImagePrefab, "Elements/ElementImage");
        var rect = Instantiate(ImagePrefab);

        rect.SetParent(ContentRef);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ContentRef.rect.width);

        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        var elementComponent = rect.GetComponent<ElementImageCompornent>();
        elementComponent.ElementRef = element;

        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        BindElementRectTransformEvent(elementComponent);

        return elementComponent;
    }

    /// <summary>
    /// Same flow as the image path, except that layout is forced only once, before ElementRef is
    /// set.
    /// </summary>
    private ElementCompornent InstantiateElementWidget(ElementWidget element)
    {
        LoadPrefabIfNeeded(ref WidgetPrefab, "Elements/ElementWidget");
        var rect = Instantiate(WidgetPrefab);

        rect.SetParent(ContentRef);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ContentRef.rect.width);

        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        var elementComponent = rect.GetComponent<ElementWidgetCompornent>();
        elementComponent.ElementRef = element;

        BindElementRectTransformEvent(elementComponent);

        return elementComponent;
    }

    private ElementCompornent InstantiateElementEmbed(ElementEmbed element)
    {
        LoadPrefabIfNeeded(ref EmbedPrefab, "Elements/ElementEmbed");
        var rect = Instantiate(EmbedPrefab);

        rect.SetParent(ContentRef);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ContentRef.rect.width);

        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        var elementComponent = rect.GetComponent<ElementEmbedCompornent>();
        elementComponent.ElementRef = element;

        BindElementRectTransformEvent(elementComponent);

        return elementComponent;
    }

    /// <summary>
    /// Creates a group object under ContentRef and wires its layout-change and pointer handlers to
    /// this editor. With fadeIn it starts transparent and fades to opaque over 0.25 s. Both the
    /// completion and the kill of the fade set alpha to 1, so an interrupted fade leaves the group
    /// fully opaque.
    /// </summary>
    private ElementGroupCompornent InstantiateGroupComponent(bool fadeIn = false)
    {
        LoadPrefabIfNeeded(ref GroupPrefab, "Elements/ElementGroup");
        var rect = Instantiate(GroupPrefab, ContentRef, false);

        var elementGroup = rect.GetComponent<ElementGroupCompornent>();
        elementGroup.SetLayoutChangeEvent(OnClick_GroupLayout);
        var eventTrigger = elementGroup.EventTriggerRef;

        eventTrigger.ActionOnPointerClick = OnPointerClick_Group;
        eventTrigger.ActionOnBeginDrag = OnBeginDrag_Group;
        eventTrigger.ActionDrag = OnDrag_Group;
        eventTrigger.ActionOnEndDrag = OnEndDrag_Group;

        if (fadeIn)
        {
            elementGroup.CanvasGroupRef.alpha = 0f;
            var fadeTween = elementGroup.CanvasGroupRef.DOFade(1f, 0.25f);
            fadeTween.onComplete += () => { elementGroup.CanvasGroupRef.alpha = 1.0f; };
            fadeTween.onKill += () => { elementGroup.CanvasGroupRef.alpha = 1.0f; };
        }
        else
        {
            elementGroup.CanvasGroupRef.alpha = 1.0f;
        }

        return elementGroup;
    }

    /// <summary>
    /// Routes the inspector's edits to NewElementDelivered and places it under the inspector
    /// content without keeping its world position.
    /// </summary>
    private void SetupInspector(ref IElementInspector inspector)
    {
        inspector.SetDeliverEvent(NewElementDelivered);
        inspector.SetViewport(InspectorViewportRef, InspectorScrollRectRef);
        inspector.transform.SetParent(InspectorContentRef, false);
    }

    /// <summary>
    /// Registers this editor's file drop region with the native drag-and-drop layer. When
    /// VCRuntime.IsInstalled reports false, nothing is registered and _fileDropRegion stays null,
    /// and UpdateDragAndDropIndicator then hides both drop indicators every frame.
    /// </summary>
    private void InitNativeFunctions()
    {
        if (!VCRuntime.IsInstalled())
        {
            Debug.LogError("[BreakFastEditor] Visual C++ Runtime is not installed.");
            return;
        }

        _fileDropRegion = new FileDropRegion
        {
            OnDrop = async filePaths => await OnFileDropped(filePaths)
        };

        DragDrop.RegisterDropRegion(_fileDropRegion);
    }

    /// <summary>
    /// Handles files dropped on the editor, and ignores them while the home screen shows. More than
    /// one file, or any PDF, is placed at the nearest separator through SolveDropForGroup; a single
    /// non-PDF file goes through SolveDrop and can join an element. The target is solved after the
    /// files finish loading, so it uses the pointer position at that moment. Any exception is
    /// logged.
    /// </summary>
    private async UniTask OnFileDropped(string[] filePaths)
    {
        if (HomeScreen.Instance.IsShowing)
        {
            return;
        }

        try
        {
            var containsPDF = filePaths.Any(f => { return PDFLoader.IsPdfFilePath(f); });

            IEnumerable<Element> elements = await BreakFast.IO.File.LoadFilesAsync(filePaths);

            OnCompleteFileDrop(elements, (filePaths.Length) > 1 || containsPDF ? SolveDropForGroup() : SolveDrop());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // Start is called before the first frame update
    private void Start()
    {
        this.InitNativeFunctions();

        for (int i = 0; i < Inspectors.Count; i++)
        {
            var inspector = Inspectors[i];
            SetupInspector(ref inspector);
        }

        for (int i = 0; i < GroupInspectors.Count; i++)
        {
            var inspector = GroupInspectors[i];
            SetupInspector(ref inspector);
        }

        _context = EditorContext.Nil;
        RebuildRectTransforms();
        UpdateElementButtonState();
        // A click on the empty area behind the content deselects everything through
        // OnPointerClick_Background.
        ContentRef.parent.gameObject.AddComponent<ElementEventTrigger>().ActionOnPointerClick = OnPointerClick_Background;
       
        // The drop indicator looks components up by index in the live list, so it follows every
        // insert and removal.
        DropIndicatorRef.GetElementComponentFunc = (index) => _context.Components[index];
        DragSelectionIndicatorRef.OnBeginDrag = OnBeginDragSelection;
        DragSelectionIndicatorRef.OnEndDrag = OnEndDragSelection;

        // Opening a context menu, the menu bar, a dropdown or search mode closes any open text
        // area first.
        BfContextMenuManager.OnContextMenuOpen += () => { ReleaseEditingComponent(); };
        MenuBarControl.OnMenuOpen += () => { ReleaseEditingComponent(); };
        DropdownMenuControl.OnDropdownMenuOpen += () => { ReleaseEditingComponent(); };
        SearchManager.OnSearchModeOpen += () => { ReleaseEditingComponent(); };

        SharePageButtonRef.onClick.AddListener(async () =>
        {
            await OnClickShare();
        });

        // Passing true forces the first layout rebuild even though the compact flag has not
        // changed yet.
        UpdatePlayAndShareButtonState(true);
        ScrollRectRef.scrollSensitivity = PlatformPreference.ScrollSensiticity;
    }

    /// <summary>
    /// Maps an element to its view by element type. An unknown type yields null, and callers add
    /// that result to Components unchanged.
    /// </summary>
    private ElementCompornent InstantiateElement(Element element)
    {
        var type = element.GetElementType();
        switch (type)
        {
            case ElementType.Separator:
                return InstantiateSeparator(element as ElementSeparator);
            case ElementType.Text:
                return InstantiateElementText(element as ElementText);
            case ElementType.Image:
                return InstantiateElementImage(element as ElementImage);
            case ElementType.Widget:
                return InstantiateElementWidget(element as ElementWidget);
            case ElementType.Embed:
                return InstantiateElementEmbed(element as ElementEmbed);
            default:
                return null;
        }
    }

    /// <summary>
    /// Brings Components in line with the presentation. When the sequence of element types matches
    /// one for one, the existing components are kept and only get the new ElementRef at the same
    /// index, as after editing the text in [Separator, Text, Separator]. Any change in count or
    /// type order, such as Text replaced by Image, destroys every component and creates new ones,
    /// then recomputes connections, lays out at once, hides the drop indicator and regroups.
    /// </summary>
    public void RebuildRectTransforms()
    {
        IEnumerable<ElementType> currentElementChileldType =
            _context.Components.Select(c => c.ElementRef.GetElementType());
        IEnumerable<ElementType> nextElementChildType = _context
            .CurrentPresentation.Elements
            .Select(e => e.GetElementType());

        if (currentElementChileldType.SequenceEqual(nextElementChildType))
        {
            for (int i = 0; i < _context.Components.Count; i++)
            {
                _context.Components[i].ElementRef = _context.CurrentPresentation.Elements[i];
            }
        }
        else
        {
            foreach (var c in _context.Components)
            {
                c.gameObject.SetActive(false);
                Destroy(c.gameObject);
            }

            _context.Components.Clear();

            var elements = _context.CurrentPresentation.Elements;

            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];

                // An image that is not loaded yet is loaded before its component is created.
                if (element.GetElementType() == ElementType.Image)
                {
                    var elemImage = element as ElementImage;

                    if (!elemImage.IsLoadingCompleted)
                    {
                        elemImage.LoadImage();
                    }
                }

                var elementComponent = InstantiateElement(element);
                _context.Components.Add(elementComponent);
            }

            UpdateElementConnection();
            UpdateElementLayout(true);
            DropIndicatorRef.SetActive(false);
            UpdateGroup();
        }
    }

    /// <summary>
    /// Groups created by this call fade in.
    /// </summary>
    private void UpdateGroup()
    {
        _groupController.UpdateGroup(
            _context.Components, ContentRef, () => InstantiateGroupComponent(fadeIn: true));
    }

    /// <summary>
    /// Sets the connector state of each interior element from its neighbours: 2 when the previous
    /// entry is not a separator, 1 when the next is not. In [Sep, A, B, Sep], A gets 1
    /// (ConnectedBottom) and B gets 2 (ConnectedTop), and the middle element of a run of three gets
    /// 3. A collapsed element (IsExpand false) gets NoConnection. The first and last entries are
    /// skipped, and when they are separators they are drawn fully transparent.
    /// </summary>
    private void UpdateElementConnection()
    {
        for (int i = 0; i < _context.Components.Count; i++)
        {
            if (i == 0 || i == _context.Components.Count - 1)
            {
                if (_context.Components[i].IsSeparator)
                {
                    (_context.Components[i] as ElementSeparatorCompornent).SeparatorImageRef.color =
                        Color.clear;
                }

                continue;
            }

            var preComponent = _context.Components[i - 1];
            var component = _context.Components[i];
            var nexComponent = _context.Components[i + 1];

            if (!component.IsSeparator)
            {
                var showTopIcon = 2;
                var showBottomIcon = 1;

                var compID = (preComponent.IsSeparator ? 0 : showTopIcon)
                             | (nexComponent.IsSeparator ? 0 : showBottomIcon);

                if (component.ElementRef.CommonContent.State.IsExpand == false)
                {
                    compID = 0;
                }

                switch (compID)
                {
                    case 0:
                        component.ConnectionState = ConnectionStateType.NoConnection;
                        break;
                    case 1:
                        component.ConnectionState = ConnectionStateType.ConnectedBottom;
                        break;
                    case 2:
                        component.ConnectionState = ConnectionStateType.ConnectedTop;
                        break;
                    case 3:
                        component.ConnectionState = ConnectionStateType.ConnectedBoth;
                        break;
                }
            }
        }
    }

    private void UpdateDisplayDebugInfo()
    {

    }

    /// <summary>
    /// Pushes the page theme to every container, component and group. Update calls this every
    /// frame, so a theme change shows without a rebuild.
    /// </summary>
    private void UpdateElementTheme()
    {
        var globalTheme = _context.CurrentPresentation.Content.Theme;

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            var container = component.ContainerComponentRef;

            if (container != null)
            {
                container.ThemeType = globalTheme;
            }

            if (component != null)
            {
                component.SetTheme(globalTheme);
            }
        }

        _groupController.UpdateTheme(globalTheme);
    }

    /// <summary>
    /// Stacks the layout list top to bottom, starting at y = 0 and moving down by each active
    /// item's height. When immidiateUpdate is set, or the item was never laid out before, it is
    /// placed at its slot at once; otherwise ElementLayoutTracker moves it part of the way each
    /// frame. The same pass sets visibility flags, separator hover pairs, the stable flag and
    /// ContentRef's height. For example, heights 20, 100 and 20 give slots at y 0, -20 and -120,
    /// and a content height of 140 plus BottomMargin.
    /// </summary>
    private void UpdateElementLayout(bool immidiateUpdate)
    {
        Dictionary<ElementCompornent, ElementSeparatorCompornent> componentPairs =
            new Dictionary<ElementCompornent, ElementSeparatorCompornent>();

        bool stablePosition = true;

        UpdateGroup();

        // The list can contain group objects, which are handled below as single items with a wider
        // layout.
        var updatedComponents = _groupController.ComponentsForLayout();
        var viewRect = Algorithm.GetCanvasRectangle(ScrollRectRef.viewport);

        #region For Debug

        GlobalRectDebugger.EditorViewportRect = viewRect;
        GlobalRectDebugger.Rects.Clear();

        #endregion

        bool containsVisible = false;
        bool overVisible = false;

        float totalHeight = 0f;
        for (int i = 0; i < updatedComponents.Count; i++)
        {
            var preComponent = (i < 1) ? null : updatedComponents[i - 1];

            var component = updatedComponents[i];
            var nexComponent = (i == updatedComponents.Count - 1) ? null : updatedComponents[i + 1];

            #region Element Visible

            // Visibility is updated until the first item that is not visible after a visible one;
            // items after that keep their previous IsVisible. An item counts as visible when its
            // bottom-left or top-right corner lies inside the viewport.
            if (!overVisible)
            {
                var compornentRect = Algorithm.GetCanvasRectangle(component.rectTransform);
                var leftBottom = new Vector2(compornentRect.xMin, compornentRect.yMin);
                var rightTop = new Vector2(compornentRect.xMax, compornentRect.yMax);

                bool cv = viewRect.Contains(leftBottom) || viewRect.Contains(rightTop);
                component.IsVisible = cv;
                GlobalRectDebugger.Rects.Add(compornentRect);

                if (!containsVisible)
                {
                    containsVisible = cv;
                }
                else
                {
                    if (!cv)
                    {
                        overVisible = true;
                    }
                }
            }

            #endregion

            #region Element Layouting

            // Inactive items, such as separators hidden during a drag, take no space and keep
            // their current position.
            if (component.gameObject.activeSelf)
            {
                component.rectTransform.SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Horizontal, ContentRef.rect.width - EditorHorizontalMargin * 2);

                float horizontalMargin = EditorHorizontalMargin;

                if (component is ElementSeparatorCompornent)
                {
                    var sepElem = component as ElementSeparatorCompornent;
                    component.rectTransform.SetSizeWithCurrentAnchors(
                        RectTransform.Axis.Vertical, i == 0
                            ? FirstSeparatorHeight
                            : SeparatorHeight);

                    // Separators move to the end of the sibling order, so they are drawn above
                    // elements.
                    component.rectTransform.SetAsLastSibling();

                    // A hovered interior separator records both of its neighbours for
                    // UpdateElementSnap; the first and last separators are never recorded.
                    if (sepElem.IsHovered && i != 0 && i != updatedComponents.Count - 1)
                    {
                        componentPairs.Add(preComponent, sepElem);
                        componentPairs.Add(nexComponent, sepElem);
                    }
                }
                else if (component is ElementTextCompornent
                         || component is ElementImageCompornent)
                {
                    // Text and image items are rebuilt only after their first placement. On the
                    // first placement, their creation-time layout is used.
                    if (component.IsLayoutAtLeastOnce)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.rectTransform);
                    }
                }
                else if (component is ElementGroupCompornent)
                {
                    var group = component as ElementGroupCompornent;

                    group.ForEachContentTransform(r =>
                    {
                        r.localScale = Vector3.one;
                    });

                    // A group is widened by SideMargin on each side and starts SideMargin further
                    // left than a single element.
                    group.rectTransform.SetSizeWithCurrentAnchors(
                        RectTransform.Axis.Horizontal, ContentRef.rect.width - (EditorHorizontalMargin - group.SideMargin) * 2);

                    horizontalMargin = EditorHorizontalMargin - group.SideMargin;

                }

                var elementHeight = component.rectTransform.sizeDelta.y;
                var nextPosition = new Vector2(horizontalMargin, -totalHeight);

                // A snapped item is left alone for one frame, because UpdateElementSnap already
                // moved it at the end of the previous frame. The flag is cleared here, so normal
                // layout takes over again once the hover ends.
                if (immidiateUpdate || component.IsLayoutAtLeastOnce == false)
                {
                    component.rectTransform.anchoredPosition = nextPosition;
                }
                else
                {
                    if (component.IsSnapped)
                    {
                        component.IsSnapped = false;
                    }
                    else
                    {
                        component.rectTransform.anchoredPosition = (Vector2)ElementLayoutTracker.Step(component.rectTransform.anchoredPosition, nextPosition, Time.deltaTime);
                    }
                }               

                component.IsLayoutAtLeastOnce = true;
                component.rectTransform.localScale = Vector3.one;

                // Any item farther than 0.01 from its slot marks the whole layout as still moving.
                if (Vector3.Distance(nextPosition, component.rectTransform.anchoredPosition) > 0.01f)
                {
                    stablePosition = false;
                }

                totalHeight += elementHeight;
            }

            #endregion
        }

        totalHeight += BottomMargin;

        // During an element drag the content keeps its old height, so the scroll range does not
        // shrink while items are lifted out.
        if (!_isDragging)
        {
            ContentRef.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        }

        _isStablePosition = stablePosition;

        UpdateElementSnap(componentPairs);
    }

    /// <summary>
    /// Pulls the two neighbours of a hovered separator toward it and fades in their connect arrows.
    /// It does nothing during any drag, rubber-band selection or text editing, or when the pairs do
    /// not come in whole twos. Entries at even positions in enumeration order count as the item
    /// above: its target y is the separator's y plus its own height minus SnapShift. The item below
    /// targets the separator's y minus the separator's height plus SnapShift. For a separator at y
    /// -300 with height 20, an upper item 100 high moves from -200 to -207.75 and the lower item
    /// moves from -320 to -312.25.
    /// </summary>
    private void UpdateElementSnap(Dictionary<ElementCompornent, ElementSeparatorCompornent> componentPairs)
    {
        if (!IsDragging
            && !NativePluginAPI.HasFileDragging()
            && !DragSelectionIndicatorRef.IsActive
            && !this.isElementTextEditing
            && componentPairs.Count > 1
            && componentPairs.Count % 2 == 0)
        {
            int n = 0;
            foreach (var pair in componentPairs)
            {
                var component = pair.Key;
                var sepComponent = pair.Value;

                if (component != null)
                {
                    ElementGroupCompornent groupComponent = component.GetComponent<ElementGroupCompornent>();
                    bool inGroup = groupComponent != null;

                    if (component == null)
                    {
                        continue;
                    }

                    var frontPart = (n % 2 == 0);
                    var nextPosition = new Vector2(
                        inGroup ? EditorHorizontalMargin - groupComponent.SideMargin : EditorHorizontalMargin,
                        sepComponent.rectTransform.anchoredPosition.y);
                    // IsSnapped makes the next UpdateElementLayout skip its own step for this
                    // item.
                    component.IsSnapped = true;

                    if (frontPart)
                    {
                        nextPosition += new Vector2(0, component.rectTransform.sizeDelta.y - SnapShift);
                        component.LowerConnectTween = ElementCompornent.PlayFadeTween(
                            component.LowerConnectIcon,
                            component.ConnectArrowColor,
                            0.25f);
                    }
                    else
                    {
                        nextPosition += new Vector2(0, -sepComponent.rectTransform.sizeDelta.y + SnapShift);
                        component.UpperConnectTween = ElementCompornent.PlayFadeTween(
                            component.UpperConnectIcon,
                            component.ConnectArrowColor,
                            0.25f);
                    }

                    component.rectTransform.anchoredPosition =
                        ElementSnapTracker.Step(
                            component.rectTransform.anchoredPosition,
                            nextPosition,
                            Time.deltaTime);
                    ++n;
                }
            }
        }
    }

    /// <summary>
    /// Numbers the elements that have a number label, from 1 in list order and skipping separators;
    /// [Sep, A, B, Sep, C, Sep] gives 1, 2, 3.
    /// </summary>
    private void UpdateElementNumber()
    {
        var number = 1;
        foreach (var component in _context.Components)
        {
            if (component.IsSeparator)
            {
                continue;
            }

            if (component.NumberText == null)
            {
                continue;
            }

            component.Number = number;
            number++;
        }
    }

    /// <summary>
    /// Keeps dragged items under the pointer while any mouse button is held. The pointer is mapped
    /// into the canvas and back to world space, a held group is placed there, and held elements are
    /// stacked downward from that point. Each frame, the scale moves 60% of the way toward 0.5 (1,
    /// 0.7, 0.58, and so on). Stacking uses half of each height, so with heights 100 and 80 the
    /// second element sits 50 below the first. Number labels are blanked while the items are held.
    /// </summary>
    private void UpdateHoldingLayout()
    {
        if (_holdings == null && _holdingGroup == null)
        {
            return;
        }

        if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
        {
            return;
        }

        var canvas = this.GetComponentInParent<Canvas>();

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            (canvas.transform as RectTransform),
            Input.mousePosition,
            canvas.worldCamera,
            out var position);
        var pos = canvas.transform.TransformPoint(position);
        var scale = 0.5f;

        if (_holdingGroup != null)
        {
            var group = _holdingGroup.GetComponent<ElementGroupCompornent>();

            if (group != null)
            {
                foreach (var r in group.GetElementTransforms())
                {
                    r.GetComponent<ElementCompornent>().NumberText.text = string.Empty;
                }
            }

            _holdingGroup.position = new Vector2(pos.x, pos.y);
            _holdingGroup.localScale = Vector3.Lerp(_holdingGroup.localScale, Vector3.one * scale, 0.6f);
        }

        var totalHeight = 0f;
        for (var i = 0; _holdings != null && i < _holdings.Count; i++)
        {
            _holdings[i].NumberText.text = string.Empty;
            var rect = _holdings[i].rectTransform;
            var elementHeight = rect.sizeDelta.y;
            rect.position = new Vector2(pos.x, pos.y - totalHeight);
            rect.localScale = Vector3.Lerp(rect.localScale, Vector3.one * scale, 0.6f);
            totalHeight += elementHeight * (scale * 1.0f);
        }
    }

    /// <summary>
    /// Copies macro focus to every element container and every group, every frame.
    /// </summary>
    public void UpdateMacroFocus()
    {
        foreach (var component in _context.Components)
        {
            var container = component.ContainerComponentRef;

            if (container != null)
            {
                container.HasMacroFocus = _hasMacroFocus;
            }
        }

        _groupController.GetGroupCompornents().ForEach(group => { group.HasMacroFocus = _hasMacroFocus; });
    }

    /// <summary>
    /// Describes where a drop lands, as decided by SolveDrop or SolveDropForGroup.
    /// </summary>
    public abstract class DropInfo
    {
        public abstract int ToIndex { get; set; }
    }

    /// <summary>
    /// A drop onto the separator at ToIndex. Callers insert at that index, which places the new
    /// content in front of that separator.
    /// </summary>
    public class DropToSeparator : DropInfo
    {
        public override int ToIndex { get; set; }
    }

    /// <summary>
    /// A drop onto the element at ToIndex. Top inserts at ToIndex and Bottom at ToIndex + 1, so the
    /// dropped content joins that element's run.
    /// </summary>
    public class DropAndConnect : DropInfo
    {
        public enum Location
        {
            Top,
            Bottom
        }

        public override int ToIndex { get; set; }
        public Location ToLocation { get; set; }
    }

    /// <summary>
    /// Finds the drop target under the pointer in screen coordinates, in this order. First, a
    /// component hit directly: a separator gives DropToSeparator, and an element gives
    /// DropAndConnect, with Top when the pointer is above the element's centre (screen y grows
    /// upward). Next, a group hit maps to its first member with Top or its last member with Bottom.
    /// Last, with the pointer inside the viewport's horizontal span, a pointer above the viewport
    /// maps to index 0 and any other position to the last index. Outside that span the result is
    /// null.
    /// </summary>
    private DropInfo SolveDrop()
    {
        var mousePosition = Input.mousePosition;

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            var rect = component.rectTransform;

            if (!rect.gameObject.activeSelf)
            {
                continue;
            }

            if (component.IsSeparator)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(rect, mousePosition))
                {
                    _dropToSeparator.ToIndex = i;
                    return _dropToSeparator;
                }
            }
            else
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(rect, mousePosition))
                {
                    var rectInScreenCoords = Algorithm.GetScreenRectangle(rect);
                    if (rectInScreenCoords.center.y < mousePosition.y)
                    {
                        _dropAndConnect.ToLocation = DropAndConnect.Location.Top;
                    }
                    else
                    {
                        _dropAndConnect.ToLocation = DropAndConnect.Location.Bottom;
                    }

                    _dropAndConnect.ToIndex = i;
                    return _dropAndConnect;
                }
            }
        }

        foreach (var group in _groupController.GetGroupCompornents())
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(group.rectTransform, mousePosition))
            {
                var rect = Algorithm.GetScreenRectangle(group.rectTransform);
                if (rect.center.y < mousePosition.y)
                {
                    var firstElement = group.GetElements().First();
                    var index = _context.Components.FindIndex(c => ReferenceEquals(c.ElementRef, firstElement));
                    // When the group's first member is not found in Components, this group is
                    // skipped and the search moves on.
                    if (index < 0)
                    {
                        continue;
                    }

                    _dropAndConnect.ToIndex = index;
                    _dropAndConnect.ToLocation = DropAndConnect.Location.Top;
                    return _dropAndConnect;
                }
                else
                {
                    var lastElement = group.GetElements().Last();
                    var index = _context.Components.FindIndex(c => ReferenceEquals(c.ElementRef, lastElement));
                    if (index >= 0)
                    {
                        _dropAndConnect.ToIndex = index;
                        _dropAndConnect.ToLocation = DropAndConnect.Location.Bottom;
                        return _dropAndConnect;
                    }
                }
            }
        }

        var viewportRect = Algorithm.GetScreenRectangle(ScrollRectRef.viewport);

        if (viewportRect.xMin < mousePosition.x && mousePosition.x < viewportRect.xMax)
        {
            if (viewportRect.yMax < mousePosition.y)
            {
                _dropToSeparator.ToIndex = 0;
                return _dropToSeparator;
            }
            else
            {
                _dropToSeparator.ToIndex = _context.Components.Count - 1;
                return _dropToSeparator;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the active separator whose middle, taken as half a height below its anchored position
    /// in ContentRef space, is closest to the pointer. The result is null only when no separator is
    /// active. Used for group drags and for drops of several files or a PDF.
    /// </summary>
    private DropInfo SolveDropForGroup()
    {
        var mousePosition = Input.mousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ContentRef, mousePosition, null, out var computedPosition);

        float minDist = 1000000;
        int selected = -1;

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            var rect = component.rectTransform;

            if (!rect.gameObject.activeSelf)
            {
                continue;
            }

            if (component.IsSeparator)
            {
                var dist = Mathf.Abs(rect.anchoredPosition.y - rect.rect.height * 0.5f - computedPosition.y);
                if (dist < minDist)
                {
                    minDist = dist;
                    selected = i;
                }
            }
        }

        if (0 <= selected)
        {
            _dropToSeparator.ToIndex = selected;
            return _dropToSeparator;
        }

        return null;
    }

    /// <summary>
    /// Handles an element drag that ends with no end-drag event: if the drag is still flagged while
    /// no mouse button is held, it is cancelled here.
    /// </summary>
    private void RetrievalMouseCancel()
    {
        if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2)
            && _isDragging)
        {
            OnCancelDrag_Compornent();
        }
    }

    /// <summary>
    /// Feeds the inspectors and sets the panel title. Selected single elements go to Inspectors and
    /// set a title for their type, or the 'Common' title when their types differ. Members of
    /// selected groups go to GroupInspectors and set the 'Group' title only if no element title was
    /// set. Without macro focus, every inspector gets EmptyElements and the title is left
    /// unchanged.
    /// </summary>
    private void UpdateInspector()
    {
        var hasTitle = false;
        // A deferred query, evaluated again at each use below.
        var seleted = _context.Components.Where(c => c.Selected).Select(c => c.ElementRef);
        var heterogeneousElement = false;

        // Any element whose type differs from the first one makes the selection mixed, for example
        // a text and an image.
        foreach (var S in seleted)
        {
            if (S.GetElementType() != seleted.First().GetElementType())
            {
                heterogeneousElement = true;
                break;
            }
        }

        for (int i = 0; i < Inspectors.Count; i++)
        {
            if (_hasMacroFocus)
            {
                var e = seleted.FirstOrDefault();
                if (e != null)
                {
                    if (heterogeneousElement)
                    {
                        Titletext.text = SettingsManager.Instance.GetText(
                                                LanguageEnum.SectionType.InspectorTitle,
                                                "Common",
                                                Titletext.text);
                    }
                    else
                    {
                        SetTitleText(e);
                    }

                    hasTitle = true;
                }
                else
                {
                    Titletext.text = "";
                }

                Inspectors[i].SetCurrentElements(seleted);
                Inspectors[i].SetTheme(_context.CurrentPresentation.Content.Theme);
            }
            else
            {
                Inspectors[i].SetCurrentElements(EmptyElements);
            }
        }

        var selectedElement = _groupController.GetGroupCompornents().SelectMany(g =>
        {
            return g.Selected ? g.GetElements() : EmptyElements;
        });

        for (int i = 0; i < GroupInspectors.Count; i++)
        {
            if (_hasMacroFocus)
            {
                if (selectedElement.ToList().Count != 0 && !hasTitle)
                {
                    Titletext.text = SettingsManager.Instance.GetText(
                        LanguageEnum.SectionType.InspectorTitle,
                        "Group",
                        Titletext.text);
                }

                GroupInspectors[i].SetCurrentElements(selectedElement);
                GroupInspectors[i].SetTheme(_context.CurrentPresentation.Content.Theme);
            }
            else
            {
                GroupInspectors[i].SetCurrentElements(EmptyElements);
            }
        }
    }

    /// <summary>
    /// Picks the localized title key from the element's type. Images are split into video, web
    /// video and still image, and widgets by widget type; a widget type not listed leaves the title
    /// unchanged.
    /// </summary>
    private void SetTitleText(Element element)
    {
        var lhelper = Titletext.GetComponent<LanguageTextHelper>();

        switch (element.GetElementType())
        {
            case ElementType.Text:
                Titletext.text = SettingsManager.Instance.GetText(
                    LanguageEnum.SectionType.InspectorTitle,
                    "Text",
                    Titletext.text);
                break;

            case ElementType.Image: {
                var imageElement = element as ElementImage;

                if (imageElement.Content.Type == ImageType.Video)
                {
                    Titletext.text = SettingsManager.Instance.GetText(
                         LanguageEnum.SectionType.InspectorTitle,
                         "Video",
                         Titletext.text);
                }
                else if (imageElement.Content.Type == ImageType.WebVideo)
                {
                    Titletext.text = SettingsManager.Instance.GetText(
                     LanguageEnum.SectionType.InspectorTitle,
                     "WebVideo",
                     Titletext.text);
                }
                else
                {
                    Titletext.text = SettingsManager.Instance.GetText(
                     LanguageEnum.SectionType.InspectorTitle,
                     "Image",
                     Titletext.text);
                }
            }
            break;

            case ElementType.Widget: {
                var wes = element as ElementWidget;
                var type = wes.Content.Type;

                switch (type)
                {
                    case WidgetType.Dice:
                        Titletext.text = SettingsManager.Instance.GetText(
                            LanguageEnum.SectionType.InspectorTitle,
                            "Dice",
                            Titletext.text);
                        break;
                    case WidgetType.Timer:
                        Titletext.text = SettingsManager.Instance.GetText(
                             LanguageEnum.SectionType.InspectorTitle,
                             "Timer",
                             Titletext.text);
                        break;
                    case WidgetType.Universe:
                        Titletext.text = SettingsManager.Instance.GetText(
                            LanguageEnum.SectionType.InspectorTitle,
                            "Universe",
                            Titletext.text);
                        break;
                    case WidgetType.WebCamera:
                        Titletext.text = SettingsManager.Instance.GetText(
                           LanguageEnum.SectionType.InspectorTitle,
                           "Camera",
                           Titletext.text);
                        break;
                    case WidgetType.Chart:
                        Titletext.text = SettingsManager.Instance.GetText(
                            LanguageEnum.SectionType.InspectorTitle,
                            "Chart",
                            Titletext.text);
                        break;
                    case WidgetType.Pictogram:
                        Titletext.text = SettingsManager.Instance.GetText(
                            LanguageEnum.SectionType.InspectorTitle,
                            "Pictogram",
                            Titletext.text);
                        break;

                }
            }
            break;

            case ElementType.Embed:
                Titletext.text = SettingsManager.Instance.GetText(
                      LanguageEnum.SectionType.InspectorTitle,
                      "Embed",
                      Titletext.text) ?? "";
                break;

            default:
                Titletext.text = "";
                break;
        }
    }

    /// <summary>
    /// Deletes the components in TrueList and commits what remains. Before deleting, it picks the
    /// component to select next: it scans forward from just after the first deleted component for a
    /// non-separator that stays, and if none is found it scans backward. In [S, A, S, B, C, S],
    /// deleting B selects C and deleting C selects B. Separators left next to each other are
    /// reduced by CleanDuplicatedToken, and an element left alone between two separators is reset
    /// to Vertical layout.
    /// </summary>
    private void ProcessDeleteGrouped(Algorithm.Grouped<ElementCompornent> grouped)
    {
        //  true list.
        var possibleClickTarget = grouped.TrueList.FirstOrDefault();

        var index = -1;
        var barrier = false;

        index = _context.Components.ReferenceIndexOf(possibleClickTarget) + 1;

        // The forward scan stops before the last entry; the backward scan stops once index reaches
        // 1.
        for (; index < _context.Components.Count - 1; index++)
        {
            if (!_context.Components[index].IsSeparator && !grouped.TrueList.Contains(_context.Components[index]))
            {
                barrier = true;
                break;
            }
        }

        if (!barrier)
        {
            index = _context.Components.ReferenceIndexOf(possibleClickTarget) - 1;
            for (; index > 1; index--)
            {
                if (!_context.Components[index].IsSeparator && !grouped.TrueList.Contains(_context.Components[index]))
                {
                    barrier = true;
                    break;
                }
            }
        }

        // Read from the old list before anything is destroyed, and selected only if it is not a
        // separator.
        var componentToSelect = _context.Components[index];

        foreach (var remove in grouped.TrueList)
        {
            CustomEvent.Editor.SendDeleteElement(remove.ElementRef);
            remove.gameObject.SetActive(false);
            Destroy(remove.gameObject);
        }

        // Separators left next to each other by the deletion are reduced, and the erased ones are
        // destroyed as well.
        var result = Algorithm.CleanDuplicatedToken(grouped.FalseList, c => c.IsSeparator);

        foreach (var remove in result.ErasedTokens)
        {
            remove.gameObject.SetActive(false);
            Destroy(remove.gameObject);
        }

        var saveContent = _context.CurrentPresentation.Content;

        #region Merge Separator

        List<Element> updateElements = new List<Element>();

        for (int i = 0; i < result.CleanList.Count; i++)
        {
            var comp = result.CleanList[i].GetComponent<ElementCompornent>();

            if (i == 0 || i == result.CleanList.Count - 1)
            {
                updateElements.Add(comp.ElementRef);
            }
            else
            {
                var preCompornent = result.CleanList[i - 1].GetComponent<ElementCompornent>();
                var nextCompornent = result.CleanList[i + 1].GetComponent<ElementCompornent>();

                if (preCompornent.IsSeparator && nextCompornent.IsSeparator)
                {
                    // An element with separators on both sides is alone in its run, so it is reset
                    // to Vertical layout.
                    comp.ElementRef = comp.ElementRef.SetElementLayout(ElementLayoutType.Vertical);
                }

                updateElements.Add(comp.ElementRef);
            }
        }

        #endregion

        // The element list is built from the cleaned components, so Components and the
        // presentation line up after the commit.
        saveContent.Elements = new ReadOnlyCollection<Element>(updateElements);

        _context.Commit(new Presentation(saveContent));

        _context.Components = result.CleanList;

        if (componentToSelect != null && !componentToSelect.IsSeparator)
        {
            componentToSelect.Selected = true;

            CoroutineHostRef.StartCoroutine(MakeVisible(componentToSelect.rectTransform, 0.15f, 0.3f));
            
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(componentToSelect.gameObject);
        }
    }

    public void DeleteSelectedCompornent()
    {
        var grouped = Algorithm.BinaryGrouping(_context.Components, (c) => c.Selected);
        ProcessDeleteGrouped(grouped);
    }

    /// <summary>
    /// Deletes every member of each selected group, matching components to members by element
    /// reference.
    /// </summary>
    private void DeleteSelectedGroup()
    {
        var removeElements = _groupController.GetGroupCompornents()
            .SelectMany(g => (g.Selected ? g.GetElements() : (new Element[] { })))
            .ToList();
        Func<ElementCompornent, bool> predicate = (c) =>
        {
            var element = c.ElementRef;
            return removeElements.Any(rm => rm == element);
        };
        var grouped = Algorithm.BinaryGrouping(_context.Components, predicate);
        ProcessDeleteGrouped(grouped);
    }

    /// <summary>
    /// Deletes only when an element or a group holds Unity focus. Selected elements and then
    /// selected groups can both be deleted in the same call.
    /// </summary>
    public void InvokeBackspace()
    {
        if (!_context.Components.Any(c => c.HasUnityFocus)
         && !_groupController.GetGroupCompornents().Any(g => g.HasUnityFocus))
        {
            return;
        }

        if (_context.Components.Any(c => c.Selected))
        {
            DeleteSelectedCompornent();
        }

        if (_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            DeleteSelectedGroup();
        }
    }

    public bool CanUndo()
    {
        if (HomeScreen.Instance.IsShowing)
        {
            return false;
        }

        return _context.CanUndo;
    }

    /// <summary>
    /// RebuildRectTransforms re-syncs the components with whatever presentation Undo leaves
    /// current.
    /// </summary>
    public void InvokeUndo()
    {
        if (CanUndo())
        {
            _context.Undo();
            RebuildRectTransforms();
        }
    }

    public bool CanRedo()
    {
        if (HomeScreen.Instance.IsShowing)
        {
            return false;
        }

        return _context.CanRedo;
    }

    /// <summary>
    /// Same as InvokeUndo for redo, but it checks _context.CanRedo directly instead of going
    /// through CanRedo.
    /// </summary>
    public void InvokeRedo()
    {
        if (_context.CanRedo)
        {
            _context.Redo();
            RebuildRectTransforms();
        }
    }

    /// <summary>
    /// True when more than one item is selected in total, with groups and single elements counted
    /// alike; one group plus one element is enough.
    /// </summary>
    public bool CanGroup()
    {
        IEnumerable<ElementGroupCompornent> selectedGroups = _groupController.GetGroupCompornents().Where(
            g => g.Selected);

        IEnumerable<ElementCompornent> selectedElements = _context.Components.Where(c => c.Selected);

        if (selectedGroups.Count() > 1)
        {
            return true;
        }
        else if (selectedElements.Count() > 1)
        {
            return true;
        }
        else if (selectedGroups.Count() + selectedElements.Count() > 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when a group is selected, or when a selected interior element shares its run with a
    /// neighbour, meaning at least one side is not a separator.
    /// </summary>
    public bool CanUnGroup()
    {
        // グループが選択されている
        if (_groupController.GetGroupCompornents().Where(g => g.Selected).Count() > 0)
        {
            return true;
        }

        // グループでかつ、仕切りがない時アンイグループできる。
        for (int i = 1; i < _context.Components.Count - 1; i++)
        {
            var component = _context.Components[i];

            if (component.IsSeparator)
            {
                continue;
            }

            if (!component.Selected)
            {
                continue;
            }

            var beforeComponent = _context.Components[i - 1];
            var afterComponent = _context.Components[i + 1];

            if (!beforeComponent.IsSeparator || !afterComponent.IsSeparator)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when anything at all is selected. InvokeGroup uses it as its guard, and the ungroup
    /// shortcut uses it for the menu blink.
    /// </summary>
    public bool CanGroupUnGroup()
    {
        if (_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            return true;
        }

        if (_context.Components.Any(c => c.Selected))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tags each presentation element as Separator or Element, then retags as SelectedElement every
    /// element of a selected component or of a selected group, matched by reference. The list keeps
    /// the presentation's order.
    /// </summary>
    private List<CategorizedElement> GetCategorizedElement()
    {
        var categorizedElements = _context
            .CurrentPresentation
            .Elements.Select(e => new CategorizedElement {element = e})
            .ToList();
        for (int i = 0; i < categorizedElements.Count; i++)
        {
            categorizedElements[i].Category = categorizedElements[i].element.IsSeparator
                ? Algorithm.GroupCategory.Separator
                : Algorithm.GroupCategory.Element;
        }

        foreach (var c in _context.Components)
        {
            if (c.Selected)
            {
                var selectedElement = c.ElementRef;
                categorizedElements.First(e => e.element == selectedElement).Category =
                    Algorithm.GroupCategory.SelectedElement;
            }
        }

        foreach (var g in _groupController.GetGroupCompornents())
        {
            if (g.Selected)
            {
                foreach (var selectedElement in g.GetElements())
                {
                    categorizedElements.First(e => e.element == selectedElement).Category =
                        Algorithm.GroupCategory.SelectedElement;
                }
            }
        }

        return categorizedElements;
    }

    /// <summary>
    /// Used to tag clipboard data with the document it came from; Paste compares it to choose
    /// between Clone and Export.
    /// </summary>
    private string GetCurrentDocumentFilePath()
    {
        return GameObject.Find("MainController").GetComponent<MainController>().FilePath; 
    }

    /// <summary>
    /// Groups the selection. When no selected element already belongs to a group, each one is first
    /// switched to Grid layout through NewElementDelivered, which also refreshes every ElementRef,
    /// so the reference matches in GetCategorizedElement still find them. Algorithm.GroupOp then
    /// reorders the tagged list and creates separators as needed, and the result is committed and
    /// rebuilt. Finally, every group that contains a selected element is selected.
    /// </summary>
    public void InvokeGroup()
    {
        if (CanGroupUnGroup() == false)
        {
            return;
        }

        var selectedComponents = _context.Components.Where(c => c.Selected).ToList();

        if (selectedComponents.All(c => c.CurrentGroup == null || c.CurrentGroup == c))
        {
            List<ModifyElement> news = new List<ModifyElement>();

            foreach (var c in selectedComponents)
            {
                Element.CommonContentType newContent = c.ElementRef.CommonContent;
                newContent.ElementLayout = ElementLayoutType.Grid;

                news.Add(new ModifyElement
                {
                    oldElement = c.ElementRef,
                    newElement = c.ElementRef.SetCommonContent(newContent)
                });
            }

            NewElementDelivered(news);
        }

        var categorizedOrigin = GetCategorizedElement();

        var categorized = Algorithm.GroupOp(
            categorizedOrigin,
            e => e.Category,
            () => new CategorizedElement
            {
                element = new ElementSeparator(),
                Category = Algorithm.GroupCategory.Separator
            });

        var newContentType = _context.CurrentPresentation.Content;
        newContentType.Elements = new ReadOnlyCollection<Element>(
            categorized.Select(e => e.element).ToList());

        _context.Commit(new Presentation(newContentType));

        RebuildRectTransforms();

        var selectedElements = categorized
            .Where(e => e.Category == Algorithm.GroupCategory.SelectedElement)
            .Select(e => e.element)
            .ToList();

        foreach (var groupCompornent in _groupController.GetGroupCompornents())
        {
            foreach (var groupedElement in groupCompornent.GetElements())
            {
                if (selectedElements.Any(s => s == groupedElement))
                {
                    groupCompornent.Selected = true;
                    break;
                }
            }
        }

        CustomEvent.Send("editor_group_new");
    }

    /// <summary>
    /// Ungroups the selection with Algorithm.UnGroupOp, normalizes common attributes, commits and
    /// rebuilds. Elements are then reselected by position: new element i is selected when
    /// categorized entry i was tagged SelectedElement.
    /// </summary>
    public void InvokeUnGroup()
    {
        var categorized = Algorithm.UnGroupOp(
            GetCategorizedElement(),
            e => e.Category,
            () => new CategorizedElement
            {
                element = new ElementSeparator(),
                Category = Algorithm.GroupCategory.Separator
            });

        var newContentType = _context.CurrentPresentation.Content;
        newContentType.Elements = new ReadOnlyCollection<Element>(
            Algorithm.NormalizeCommonAttributes(
                categorized.Select(e => e.element).ToList(), false));

        _context.Commit(new Presentation(newContentType));

        RebuildRectTransforms();

        var selectedElements = newContentType.Elements
            .Where((e, i) => categorized[i].Category == Algorithm.GroupCategory.SelectedElement);

        foreach (var component in _context.Components)
        {
            var thisElement = component.ElementRef;
            if (selectedElements.Any(s => s == thisElement))
            {
                component.Selected = true;
            }
        }
    }

    /// <summary>
    /// Auto-scrolls during element, group, file or rubber-band drags, when the content is taller
    /// than the viewport and the pointer is within the viewport's horizontal span. Within
    /// DragScrollEdge (40) of the upper edge it scrolls up, and within 40 of the lower edge it
    /// scrolls down. The speed is 200 units/s times EdgeScrollVelocityScale of how deep the pointer
    /// is in the band. With the default linear curve, 10 units from the edge gives 150 units/s, or
    /// 0.15 normalized per second for a scroll range of 1000.
    /// </summary>
    private void UpdateDragScroll()
    {
        var fullHeight = ContentRef.rect.height;
        var viewporHeight = ScrollRectRef.viewport.rect.height;
        var diffHeight = fullHeight - viewporHeight;

        bool inDrag =_isDragging || _isDraggingGroup || (NativePluginAPI.HasFileDragging() && NativePluginAPI.GetFilesDragging().Length > 0)
                     || DragSelectionIndicatorRef.IsActive;

        if (inDrag && viewporHeight < fullHeight)
        {
            var viewportRect = Algorithm.GetScreenRectangle(ScrollRectRef.viewport);

            if (viewportRect.xMin < Input.mousePosition.x && Input.mousePosition.x < viewportRect.xMax)
            {
                var mouseY = Input.mousePosition.y;
                // Distance below the viewport's upper edge in screen units. It is 0 when the
                // pointer is above the viewport, which gives full speed.
                var bottomDiff = Mathf.Max(viewportRect.yMax - mouseY, 0f);

                if (bottomDiff < DragScrollEdge)
                {
                    // Time builds up in either band and is reset only when no drag is active or
                    // the content fits the viewport. Scrolling starts once it passes 0.75 s, so
                    // later edge visits during the same drag scroll immediately.
                    _dragScrollTime += Time.deltaTime;

                    var velocity = DragScrollBaseVelocity * EdgeScrollVelocityScale.Evaluate(1f - bottomDiff / DragScrollEdge);

                    if (_dragScrollTime > DragScrollTimeMargin)
                    {                       
                        // Dividing by the scrollable height converts units per second into
                        // normalized position per second.
                        ScrollRectRef.verticalNormalizedPosition += velocity * Time.deltaTime / diffHeight;
                    }
                }

                var topDiff = Math.Max(mouseY - viewportRect.yMin, 0f);

                if (topDiff < DragScrollEdge)
                {
                    _dragScrollTime += Time.deltaTime;

                    var velocity = DragScrollBaseVelocity * EdgeScrollVelocityScale.Evaluate(1f - topDiff / DragScrollEdge);

                    if (_dragScrollTime > DragScrollTimeMargin)
                    {                       
                        ScrollRectRef.verticalNormalizedPosition -= velocity * Time.deltaTime / diffHeight;
                    }
                }
            }
        }
        else
        {
            _dragScrollTime = 0.0f;
        }
    }

    /// <summary>
    /// Index of the selected component with the latest LastSelectedTime, or -1 when there are fewer
    /// than three components or nothing is selected. On a tie, the lower index is kept.
    /// </summary>
    private int IndexOfLatestSelection()
    {
        if (this._context.Components.Count < 3)
        {
            return -1;
        }

        int selectedIndex = -1;
        float selectedTime = 0f;

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            if (component.Selected)
            {
                if (selectedIndex < 0 || (selectedTime < component.LastSelectedTime))
                {
                    selectedIndex = i;
                    selectedTime = component.LastSelectedTime;
                }
            }
        }

        return selectedIndex;
    }

    /// <summary>
    /// Moves the selection with the arrow keys while macro focus is on and at least three
    /// components exist. With no element selected, it selects the first member of the most recently
    /// selected group, or index 1. Otherwise it steps up to two places in the pressed direction,
    /// clamped to 1..Count-2, which skips one separator. Holding Shift extends a range from
    /// _shiftPIN instead of moving, and the new item is scrolled into view.
    /// </summary>
    private void UpdateArrowKeyInput()
    {
        var upKeyInput = _upKeyRepeat.GetKeyDown(
            AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.UpArrow),
            Input.GetKey(KeyCode.UpArrow));
        var downKeyInput = _downKeyRepeat.GetKeyDown(
            AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.DownArrow),
            Input.GetKey(KeyCode.DownArrow));

        if (!HasMacroFocus)
        {
            return;
        }

        if (_context.Components.Count < 3)
        {
            return;
        }

        if (!upKeyInput && !downKeyInput)
        {
            return;
        }

        var selectedIndex = IndexOfLatestSelection();

        //　何も選択されていない時は、Firstを選択する
        if (selectedIndex < 0)
        {
            List<ElementGroupCompornent> groupCompornents = _groupController.GetGroupCompornents().ToList();
            ElementGroupCompornent lastSelectedGroupCompornent = null;
            float lastSelectedTime = 0f;

            for (int i = 0; i < groupCompornents.Count; i++)
            {
                var groupCompornent = groupCompornents[i];
                if (groupCompornent.Selected)
                {
                    if (groupCompornent.LastSelectedTime > lastSelectedTime)
                    {
                        lastSelectedTime = groupCompornent.LastSelectedTime;
                        lastSelectedGroupCompornent = groupCompornent;
                    }
                }
            }

            int selectIndex = 1;

            if (lastSelectedGroupCompornent != null)
            {
                selectIndex = _context.Components.ReferenceIndexOf(
                    lastSelectedGroupCompornent.GetElementTransforms().First().GetComponent<ElementCompornent>());
                foreach (var g in _groupController.GetGroupCompornents().ToList())
                {
                    g.Selected = false;
                }
            }

            _context.Components[selectIndex].Selected = true;
            EventSystem.current.SetSelectedGameObject(_context.Components[selectIndex].gameObject);

            return;
        }

        // When both keys fire in the same frame, Down wins.
        var sideKeyInput = 0;

        if (upKeyInput)
        {
            sideKeyInput = -1;
        }

        if (downKeyInput)
        {
            sideKeyInput = 1;
        }

        var nextIndex = selectedIndex;
        bool foundNextIndex = false;

        // For [S0, A1, S2, B3, S4], Down from A1 reaches S2 and then B3. Down from B3 clamps to 3
        // twice, which equals the start, so nothing moves.
        for (int i = 0; i < 2; i++)
        {
            nextIndex += sideKeyInput;
            nextIndex = Mathf.Clamp(nextIndex, 1, _context.Components.Count - 2);
            if (!_context.Components[nextIndex].IsSeparator
                && nextIndex != selectedIndex)
            {
                foundNextIndex = true;
                break;
            }
        }

        if (foundNextIndex)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                // The anchor is pinned at the element selected before the first Shift move. Each
                // later move selects every non-separator between the anchor and the target and
                // deselects the rest.
                if (_shiftPIN == null)
                {
                    _shiftPIN = _context.CurrentPresentation.Content.Elements[selectedIndex];
                }

                int f1 = _context.CurrentPresentation.Content.Elements.ReferenceIndexOf(_shiftPIN);
                int f2 = nextIndex;

                if (f2 < f1)
                {
                    Algorithm.Swap(ref f1, ref f2);
                }

                for (int j = 0; j < _context.Components.Count; j++)
                {
                    var b = (f1 <= j && j <= f2);
                    var component = _context.Components[j];

                    if (!component.IsSeparator && component.Selected != b)
                    {
                        component.Selected = b;
                    }
                }
            }
            else
            {
                _context.Components.ForEach(c =>
                {
                    c.Selected = false;
                });
                _context.Components[nextIndex].Selected = true;
                EventSystem.current.SetSelectedGameObject(_context.Components[nextIndex].gameObject);
            }

            CoroutineHostRef.StartCoroutine(MakeVisible(_context.Components[nextIndex].rectTransform, 0f, 0.2f));
        }
    }

    public bool CanCut()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        if (!_context.Components.Any(c => c.Selected) && !_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies first, then turns selected groups into selected members so DeleteSelectedCompornent
    /// removes them as well.
    /// </summary>
    public void Cut()
    {
        if (CanCut() == false)
        {
            return;
        }

        Copy();

        var selectedGroups = _groupController.GetGroupCompornents().Where(g => g.Selected).ToList();

        if (selectedGroups.Any())
        {
            foreach (var selectedGroup in selectedGroups)
            {
                foreach (var r in selectedGroup.GetElementTransforms())
                {
                    r.GetComponent<ElementCompornent>().Selected = true;
                }

                selectedGroup.Selected = false;
            }
        }

        if (_context.Components.Any(c => c.Selected))
        {
            DeleteSelectedCompornent();
        }
    }

    public bool CanCopy()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        if (!_context.Components.Any(c => c.Selected) && !_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Assigns clones of the selection to AppClipboard.Data, tagged with the document path.
    /// Selected single elements are cloned in order, with a new separator between clones that were
    /// not adjacent: selections at 1, 2 and 5 give [A, B, Sep, C], and C, now alone in its run, is
    /// reset to Vertical. Selected groups are cloned member by member with a separator after each
    /// group, and the last separator is dropped. When both kinds are selected, the group data is
    /// assigned last and replaces the element data.
    /// </summary>
    public void Copy()
    {
        if (CanCopy() == false)
        {
            return;
        }

        int copyCount = 0;

        if (_context.Components.Any(c => c.Selected))
        {
            var index = -1;
            var elements = new List<Element>();

            for (var i = 0; i < _context.Components.Count; i++)
            {
                var component = _context.Components[i];
                if (!component.IsSeparator && component.Selected)
                {
                    if (0 <= index && 1 < Math.Abs(index - i))
                    {
                        elements.Add(new ElementSeparator());
                    }

                    elements.Add(component.ElementRef.Clone());
                    index = i;
                }
            }

            var sepGroup = Algorithm.GroupBySeparator(elements, (element) => element.IsSeparator);

            // Every run of fewer than two clones is set to Vertical layout.
            foreach (var indices in sepGroup)
            {
                if (indices.Count < 2)
                {
                    foreach (var index1 in indices)
                    {
                        var modified = elements[index1].SetElementLayout(ElementLayoutType.Vertical);
                        elements[index1] = modified;
                    }
                }
            }

            if (0 <= index)
            {
                AppClipboard.Data = new ClipboardDataElements(GetCurrentDocumentFilePath(), elements);
                copyCount++;
            }
        }

        if (_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            var elements = new List<Element>();

            foreach (var group in _groupController.GetGroupCompornents())
            {
                if (group.Selected)
                {
                    foreach (var element in group.GetElements())
                    {
                        elements.Add(element.Clone());
                    }
                    elements.Add(new ElementSeparator());
                }
            }

            if (elements.Any())
            {
                if (elements.Last().IsSeparator)
                {
                    elements.RemoveAt(elements.Count - 1);
                }

                AppClipboard.Data = new ClipboardDataElements(GetCurrentDocumentFilePath(), elements);
                copyCount++;
            }
        }

        if (copyCount > 0)
        {
            AppClipboard.Clear();
        }
    }

    /// <summary>
    /// Handles clipboard shortcuts unless a drag is active. The menu bar item blinks with its
    /// current availability before the action runs, and each action checks its own Can* again.
    /// </summary>
    private void UpdateCopyPaste()
    {
        if (IsDragging)
        {
            return;
        }

        if (KeyboardShortcut.GetKeyCopy())
        {
            MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.CopyMenu, CanCopy());
            Copy();
        }

        if (KeyboardShortcut.GetKeyPaste())
        {
            MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.PasteMenu, CanPaste());
            Paste();
        }

        if (KeyboardShortcut.GetKeyDuplicate())
        {
            MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.DuplicateMenu, CanDuplicate());
            Duplicate();
        }

        if (KeyboardShortcut.GetKeyCut())
        {
            MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.CutMenu, CanCut());
            Cut();
        }
    }

    /// <summary>
    /// Pasting needs macro focus plus either editor elements on the clipboard or outside text or
    /// image data.
    /// </summary>
    public bool CanPaste()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        return AppClipboard.Data is ClipboardDataElements
            || AppClipboard.HasOutsideTextData
            || AppClipboard.HasOutsideImageData;
    }

    /// <summary>
    /// Outside text is checked before outside image data, and both before editor elements. Each
    /// text line becomes its own element: a valid video URL becomes a web video, and anything else
    /// becomes an NFC-normalized text element. Each element is added selected, so the next line is
    /// placed relative to the one just added. An outside image is encoded to PNG and loaded as a
    /// standard image, and any failure is logged. Editor elements are cloned when they came from
    /// the current document and exported otherwise.
    /// </summary>
    public void Paste()
    {
        if (CanPaste() == false)
        {
            return;
        }

        if (AppClipboard.HasOutsideTextData)
        {
            foreach (var text in Algorithm.GetLineCompornents(AppClipboard.GetString()))
            {
                if (WebVideoHelper.IsValidVideoUrl(text))
                {
                    var elemImage = ElementImage.Default(ImageType.WebVideo, false).Content;
                    elemImage.VideoUrl = text;

                    this.AddNewElement(new ElementImage(elemImage, false), true);
                }
                else
                {
                    var elemCont = ElementText.Default().Content;
                    elemCont.ContentText = Algorithm.GetNFCNormalizedString(text);
                    AddNewElement(new ElementText(elemCont), true);
                }
            }
        }
        else if (AppClipboard.HasOutsideImageData)
        {
            try
            {
                Texture2D texture = AppClipboard.GetImageAsTexture2D();

                if (texture != null)
                {
                    var elmImg = ElementImage.LoadAsStandardImageFromBytes(texture.EncodeToPNG());
                    AddNewElement(elmImg, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            var data = AppClipboard.Data as ClipboardDataElements;

            // An empty clipboard payload adds nothing.
            if (!data.IsEmpty)
            {
                if (GetCurrentDocumentFilePath() == data.DocumentFilePath)
                {
                    this.AddNewElements(data.Clone().AsReadOnly(), true);
                }
                else
                {
                    this.AddNewElements(data.Export().AsReadOnly(), true);
                }
            }
        }
    }

    /// <summary>
    /// Turns selected groups into selected members, then splits the selected non-separator
    /// components into runs that end at a separator. Unselected elements inside a run do not split
    /// it, so [S, A*, B, C*, S, D*, S] gives [[A, C], [D]]. A run is kept only when a separator
    /// follows it.
    /// </summary>
    private List<List<ElementCompornent>>
    makeGroupFromSelectedElements(IList<ElementCompornent> components)
    {
        // To group select elements, convert grouped component to element component.
        foreach (var group in _groupController.GetGroupCompornents())
        {
            if (group.Selected)
            {
                foreach (var r in group.GetElementTransforms())
                {
                    r.GetComponent<ElementCompornent>().Selected = true;
                }

                group.Selected = false;
            }
        }

        var groups = new List<List<ElementCompornent>>();
        var currentGroup = new List<ElementCompornent>();

        for (int i = 0; i < components.Count; i++)
        {
            var element = components[i];

            if (element.Selected && !element.IsSeparator)
            {
                currentGroup.Add(element);
            }
            else if (currentGroup.Count > 0 && element.IsSeparator)
            {
                groups.Add(new List<ElementCompornent>(currentGroup));
                currentGroup.Clear();
            }
        }

        return groups;
    }

    public bool CanDuplicate()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        if (!_context.Components.Any(c => c.Selected) && !_groupController.GetGroupCompornents().Any(g => g.Selected))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Duplicates each selected run right after the division that holds it. For each run, the
    /// clones are given new components, and a clone alone in its run is set to Vertical; the
    /// originals are deselected while their indices are collected. The clones are inserted back to
    /// front at the index just past the last entry of the first original's division, and a new
    /// separator is then inserted at the same index, so it ends up in front of the copies.
    /// content.Elements is updated in each round so later rounds see earlier inserts, and a single
    /// commit follows.
    /// </summary>
    public void Duplicate()
    {
        if (CanDuplicate() == false)
        {
            return;
        }

        var content = _context.CurrentPresentation.Content;
        var currentComponents = _context.Components;

        var groups = makeGroupFromSelectedElements(currentComponents);

        if (groups.Count < 1)
        {
            return;
        }

        foreach (var group in groups)
        {
            var currentComponents_ = _context.Components;
            var currentElements = new List<Element>(content.Elements);

            var copiedElements = group.Select(e =>
            {
                var copiedElement = e.ElementRef.Clone();

                if (group.Count < 2)
                {
                    copiedElement = copiedElement.SetElementLayout(ElementLayoutType.Vertical);
                }

                return copiedElement;
            })
            .ToList();

            var copiedComponents = new List<ElementCompornent>();

            foreach (var copiedElement in copiedElements)
            {
                var component = InstantiateElement(copiedElement);
                copiedComponents.Add(component);

                CoroutineHostRef.StartCoroutine(MakeVisible(component.rectTransform, 0.1f, 0.35f));
            }

            // Deselects each original as it looks up its index; the ToList below forces this to
            // run.
            Func<ElementCompornent, int> GetIndicesFunc = (e) =>
            {
                e.Selected = false;
                return currentComponents_.ReferenceIndexOf(e);
            };

            var indices = group.Select(e => GetIndicesFunc.Invoke(e)).ToList();

            var divs = Algorithm.GroupBySeparator(currentComponents_,
                e => e.IsSeparator);

            var lastIndex = divs.First(g => g.Contains(indices[0])).Last() + 1;

            for (var i = copiedElements.Count - 1; i > -1; i--)
            {
                currentElements.Insert(lastIndex, copiedElements[i]);
            }

            for (var i = copiedComponents.Count - 1; i > -1; i--)
            {
                copiedComponents[i].Selected = true;
                _context.Components.Insert(lastIndex, copiedComponents[i]);
            }

            var separator = new ElementSeparator();
            currentElements.Insert(lastIndex, separator);

            _context.Components.Insert(lastIndex, InstantiateSeparator(separator));
            content.Elements = new ReadOnlyCollection<Element>(currentElements);
        }

        _context.Commit(new Presentation(content));
    }

    /// <summary>
    /// Works out from the current state which of Expand and Collapse are available. Collapse is
    /// available when any image with content or any group is expanded, and Expand when any is
    /// collapsed. Images with neither a sprite nor a video thumbnail are ignored.
    /// </summary>
    private void UpdateExpandUI()
    {
        bool containsExpanded = false;
        bool containCollapse = false;

        foreach (var c in _context.Components)
        {
            if (c is ElementImageCompornent)
            {
                var imageCompornent = c as ElementImageCompornent;
                var element = imageCompornent.ElementRef as ElementImage;
                if (element.Content.ImageSprite != null
                    || element.Content.VideoThumbnailSprite != null)
                {
                    containsExpanded |= imageCompornent.ElementImageContainerRef.IsExpand;
                    containCollapse |= !imageCompornent.ElementImageContainerRef.IsExpand;
                }
            }
        }

        foreach (var groupComponent in _groupController.GetGroupCompornents())
        {
            bool expand = groupComponent.IsExpand;
            containsExpanded |= expand;
            containCollapse = containCollapse || !expand;
        }

        enableCollapse = containsExpanded;
        enableExpand = containCollapse;
    }

    /// <summary>
    /// Positions and shows the drop indicators every frame, and moves the file drop region to the
    /// current viewport. While importable files are dragged over the viewport, both indicators
    /// show, with the target from SolveDropForGroup for several files or a PDF and from SolveDrop
    /// otherwise. Element and group drags show the indicator only once layout is stable. With no
    /// drag of any kind, both indicators are hidden.
    /// </summary>
    private void UpdateDragAndDropIndicator()
    {
        if (_fileDropRegion == null)
        {
            this.DropIndicatorRef.gameObject.SetActive(false);
            this.FileDropIndicatorRef.gameObject.SetActive(false);
            Debug.LogError("[BreakFastEditor] DragDropRegion is not registered.");
            return;
        }

        _fileDropRegion.ScreenRegion = Algorithm.GetScreenRectangle(this.ScrollRectRef.viewport);

        // A deferred filter, evaluated again by each Count and Any below.
        var supportDraggingFiles = NativePluginAPI.GetFilesDragging().Where(f =>
        {
            return BreakFast.IO.File.IsImportableFilePath(f);
        });

        bool dragOverSupportedFile = supportDraggingFiles.Count() > 0;

        bool showFileDropRegion = NativePluginAPI.HasFileDragging()
                                  && _fileDropRegion.ScreenRegion.Contains(Input.mousePosition)
                                  && dragOverSupportedFile;

        if (showFileDropRegion)
        {
            this.FileDropIndicatorRef.gameObject.SetActive(true);
            this.DropIndicatorRef.SetActive(true);

            bool containsPdf = supportDraggingFiles.Any(f =>
            {
                return PDFLoader.IsPdfFilePath(f);
            });

            var dropInfo = supportDraggingFiles.Count() > 1 || containsPdf ? this.SolveDropForGroup() : this.SolveDrop();
            DropIndicatorRef.UpdateAnchoredPosition(dropInfo);
        }

        if (_isDragging && _isStablePosition)
        {
            var dropInfo = SolveDrop();
            DropIndicatorRef.SetActive(true);
            DropIndicatorRef.UpdateAnchoredPosition(dropInfo);
        }

        if (_isDraggingGroup && _isStablePosition)
        {
            var dropInfo = SolveDropForGroup();
            DropIndicatorRef.SetActive(true);
            DropIndicatorRef.UpdateAnchoredPosition(dropInfo);
        }

        if (!_isDragging && !_isDraggingGroup && !showFileDropRegion)
        {
            DropIndicatorRef.SetActive(false);
            FileDropIndicatorRef.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the rubber-band selector's region equal to the viewport in canvas space.
    /// </summary>
    private void UpdateDragSelection()
    {
        DragSelectionIndicatorRef.EditorViewportRegion = Algorithm.GetCanvasRectangle(ScrollRectRef.viewport);
    }

    /// <summary>
    /// Runs editor shortcuts only with macro focus, no drag and no modal dialog. Select all selects
    /// every non-separator and gives Unity focus to each in turn, so the last one keeps it. Return
    /// opens the text area when exactly one element is selected and it is a text element.
    /// </summary>
    private void UpdateKeyboardShortcut()
    {
        if (HasMacroFocus && !IsDragging && !AppDialog.IsShowingModalDialog())
        {
            if (KeyboardShortcut.GetKeyUndo())
            {
                MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.UndoMenu, CanUndo());
                InvokeUndo();
            }

            if (KeyboardShortcut.GetKeyRedo())
            {
                MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.RedoMenu, CanRedo());
                InvokeRedo();
            }

            if (KeyboardShortcut.GetKeyDelete())
            {
                InvokeBackspace();
            }

            if (KeyboardShortcut.GetKeyInvokeGroup())
            {
                MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.GroupMenu, CanGroup());
                InvokeGroup();
            }

            if (KeyboardShortcut.GetKeyInvokeUnGroup())
            {
                MenuBarControlRef.BlinkMenubar(MenuBarCreatorRef.UngroupMenu, CanGroupUnGroup());
                InvokeUnGroup();
            }

            if (KeyboardShortcut.GetKeySelectAll())
            {
                foreach (var component in _context.Components)
                {
                    if (!component.IsSeparator)
                    {
                        component.Selected = true;
                        EventSystem.current.SetSelectedGameObject(component.gameObject);
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.Return))
            {
                var selectedComponent = this._context.Components.Where(component => component.Selected).ToList();

                if (selectedComponent.Count == 1)
                {
                    var activeTextComponent = selectedComponent.FirstOrDefault();

                    if (activeTextComponent is ElementTextCompornent)
                    {
                        (activeTextComponent as ElementTextCompornent).ShowTextArea();
                    }
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (this.ContentRef == null)
        {
            return;
        }

        UpdateExpandUI();

        #region First or Last Selected Cursor ...

        var selectedTime = 0f;
        var selectedIndex = -1;

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            if (component.Selected)
            {
                if (selectedTime < component.LastSelectedTime)
                {
                    selectedTime = component.LastSelectedTime;
                    selectedIndex = i;
                }
            }
        }

        // Index 0 counts as no selection here, so groups are checked whenever no element past the
        // first entry is selected.
        if (selectedIndex < 1)
        {
            selectedTime = 0f;

            var groups = _groupController.GetGroupCompornents().ToList();

            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                var element = group.GetElementTransforms().FirstOrDefault();

                if (group.Selected && selectedTime < group.LastSelectedTime && element != null)
                {
                    selectedTime = group.LastSelectedTime;
                    selectedIndex = _context.Components.ReferenceIndexOf(element.GetComponent<ElementCompornent>());
                }
            }
        }

        if (_cursor != selectedIndex && 0 <= selectedIndex)
        {
            this._cursor = selectedIndex;
            SetPreviewCursor(_cursor);
        }

        #endregion

        UpdateDisplayDebugInfo();
        UpdateArrowKeyInput();
        UpdateCopyPaste();
        UpdateKeyboardShortcut();
        RetrievalMouseCancel();

        UpdateElementButtonState();

        // Releasing Shift ends the current range anchor.
        if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            _shiftPIN = null;
        }

        UpdateInspector();
        UpdateMacroFocus();

        UpdateElementTheme();

        UpdateElementConnection();
        UpdateElementLayout(false);
        UpdateElementNumber();
        UpdateHoldingLayout();
        UpdateDragScroll();
        UpdateDragAndDropIndicator();
        UpdateDragSelection();

        // Separators move to the end of the sibling order again after all other passes, so they
        // stay drawn on top.
        for (int i = 0; i < _context.Components.Count; i++)
        {
            if (_context.Components[i] is ElementSeparatorCompornent)
            {
                _context.Components[i].rectTransform.SetAsLastSibling();
            }
        }

        UpdatePlayAndShareButtonState();
    }

    /// <summary>
    /// Returns the indices of every separator-bounded division that holds at least one selected
    /// entry; [S, A, B*, S, C, S] gives the indices of A and B.
    /// </summary>
    public List<int> SelectedAndConnectedElementIndices()
    {
        var components = _context.Components;

        var result = Algorithm.GroupBySeparator(components, (r) => r.IsSeparator);

        var list = new List<int>();

        foreach (var indices in result)
        {
            if (indices.Any(index => components[index].Selected))
            {
                list.AddRange(indices);
            }
        }

        return list;
    }

    /// <summary>
    /// Applies a color to every run that contains a selection. Each changed element is written both
    /// to the rebuilt list and to the component at the same index, which relies on the two lists
    /// lining up, and the result is then committed.
    /// </summary>
    public void OnSelected_Color_ByInspector(
        ElementColorType elementColor)
    {
        var selectedAndConnectedIndices = SelectedAndConnectedElementIndices();
        List<Element> rebuildList = new List<Element>(_context.CurrentPresentation.Elements);

        foreach (var index in selectedAndConnectedIndices)
        {
            _context.Components[index].ElementRef
                = rebuildList[index]
                    = rebuildList[index].SetElementColor(elementColor);
        }

        var currentPresentation = _context.CurrentPresentation.Content;
        currentPresentation.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(currentPresentation));
    }

    /// <summary>
    /// Same as the color path, but it sets the layout of every element in the affected runs.
    /// </summary>
    public void OnSelected_Layout_ByInspector(ElementLayoutType layout)
    {
        var selectedAndConnectedIndices = SelectedAndConnectedElementIndices();

        List<Element> rebuildList = new List<Element>(_context.CurrentPresentation.Elements);

        foreach (var index in selectedAndConnectedIndices)
        {
            _context.Components[index].ElementRef
                = rebuildList[index]
                    = rebuildList[index].SetElementLayout(layout);
        }

        var currentPresentation = _context.CurrentPresentation.Content;
        currentPresentation.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(currentPresentation));
    }

    /// <summary>
    /// Applies the animation mode only to the selected elements, not to their whole runs.
    /// </summary>
    public void OnSelected_Animation(AnimationMode animationMode)
    {
        List<Element> rebuildList = new List<Element>(_context.CurrentPresentation.Elements);

        for (int i = 0; i < _context.Components.Count; i++)
        {
            var component = _context.Components[i];
            if (component.Selected)
            {
                component.ElementRef
                    = rebuildList[i]
                        = rebuildList[i].SetElementAnimation(animationMode);
            }
        }

        var currentPresentation = _context.CurrentPresentation.Content;
        currentPresentation.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(currentPresentation));
    }

    /// <summary>
    /// Joins the two runs on either side of a clicked separator; edge separators are ignored. When
    /// neither neighbour already belongs to a group, both are set to Grid through
    /// NewElementDelivered. The separator is then removed from the elements and from Components,
    /// attributes are normalized across the merged list, every ElementRef is refreshed and the
    /// result is committed. Afterward the separator object is destroyed, groups are rebuilt, and
    /// any group holding either neighbour is selected and sent as the preview cursor.
    /// </summary>
    public void OnClick_Separator(
        ElementSeparatorCompornent separatorComponent)
    {
        // Closes text editing first and deselects the element that was being edited.
        var previouslyEditingComponent = ReleaseEditingComponent();
        if (previouslyEditingComponent != null)
        {
            previouslyEditingComponent.Selected = false;
        }

        var atIndex = _context.Components.ReferenceIndexOf(separatorComponent);
        if (atIndex == 0 || atIndex == _context.Components.Count - 1)
        {
            return;
        }

        CustomEvent.Send("editor_group_new");
        var deleteTarget = new List<ElementCompornent> {
            _context.Components[atIndex - 1],
            _context.Components[atIndex + 1]
        };
        // The neighbours are captured before the separator is removed, so atIndex - 1 and atIndex
        // + 1 still point at them.
        var changeCandidate = deleteTarget.All(e => e.CurrentGroup == null || e.CurrentGroup == e);

        _context.Components.ForEach(c => c.Selected = false);
        var content = _context.CurrentPresentation.Content;

        if (changeCandidate)
        {
            var indices = new int[] { atIndex - 1, atIndex + 1 };
            var news = new List<ModifyElement>();
            foreach (var index in indices)
            {
                var element = _context.CurrentPresentation.Elements[index];
                var commonContent = element.CommonContent;
                commonContent.ElementLayout = ElementLayoutType.Grid;

                news.Add(new ModifyElement()
                {
                    oldElement = element,
                    newElement = element.SetCommonContent(commonContent)
                });
            }
            NewElementDelivered(news);

        }

        content.Elements = new ReadOnlyCollection<Element>(_context.CurrentPresentation.Elements
            .RemoveCopy(atIndex));
        _context.Components.RemoveAt(atIndex);

        content.Elements = new ReadOnlyCollection<Element>(Algorithm.NormalizeCommonAttributes(content.Elements, true));

        for (int i = 0; i < _context.Components.Count; i++)
        {
            _context.Components[i].ElementRef = content.Elements[i];
        }

        _context.Commit(new Presentation(content));

        separatorComponent.gameObject.SetActive(false);
        Destroy(separatorComponent.gameObject);

        UpdateGroup();

        foreach (var group in _groupController.GetGroupCompornents())
        {
            group.Selected = false;

            foreach (var childElement in group.GetElements())
            {
                if (deleteTarget.Any(e => e.ElementRef == childElement))
                {
                    group.Selected = true;

                    var transform = group.GetElementTransforms().First();
                    var element = transform.GetComponent<ElementCompornent>();
                    var index = _context.Components.ReferenceIndexOf(element);
                    this.SetPreviewCursor(index);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Splits a run by inserting a new separator in front of the given element, normalizing
    /// attributes and committing. The separator component goes into Components at the same index,
    /// and every ElementRef is refreshed. If a group is selected, its first member is sent as the
    /// preview cursor.
    /// </summary>
    public void OnClick_DisConnect(ElementCompornent elementComponent)
    {
        var atIndex = _context.Components.ReferenceIndexOf(elementComponent);
        elementComponent.DisConnectButton
            .GetComponent<GroupDisConnectButtonController>()
            .ResetImages();

        var separator = new ElementSeparator();
        var content = _context.CurrentPresentation.Content;

        var elements = Algorithm.NormalizeCommonAttributes(
                            _context.CurrentPresentation.Elements.InsertCopy(
                                atIndex,
                                separator), false);

        content.Elements = new ReadOnlyCollection<Element>(elements);
        _context.Commit(new Presentation(content));

        var component = InstantiateSeparator(separator);
        _context.Components.Insert(atIndex, component);

        for (var i = 0; i < _context.Components.Count; i++)
        {
            _context.Components[i].ElementRef = content.Elements[i];
        }

        var selectedGroup = _groupController.GetGroupCompornents().Where(g => g.Selected);

        if (selectedGroup.Count() > 0)
        {
            var first = selectedGroup.First()
                                    .GetElementTransforms().Select(r => r.GetComponent<ElementCompornent>()).First();

            var index = _context.Components.ReferenceIndexOf(first);

            SetPreviewCursor(index);
        }
    }

    /// <summary>
    /// Advances the layout of every element in the clicked element's run to the next enum value,
    /// updates their components and commits once.
    /// </summary>
    public void OnClick_Layout(ElementCompornent elementComponent)
    {
        var atIndex = _context.Components.ReferenceIndexOf(elementComponent);
        var divs = Algorithm.GroupBySeparator(_context.CurrentPresentation.Elements, e => e.IsSeparator);

        var divGroup = divs.First(g => g.Contains(atIndex));

        var content = _context.CurrentPresentation.Content;
        var rebuildList = new List<Element>(content.Elements);

        foreach (var index in divGroup)
        {
            var layout = rebuildList[index].ElementLayout;
            var component = _context.Components[index];

            var nextLayout = Algorithm.NextEnum(layout);
            Debug.Log(nextLayout);
            rebuildList[index] = rebuildList[index].SetElementLayout(nextLayout);
            component.ElementRef = rebuildList[index];
        }

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(content));
    }

    /// <summary>
    /// Cycles one element's color, skipping None, through _context.Edit rather than by building and
    /// committing a whole new list.
    /// </summary>
    public void OnClick_Color(ElementCompornent elementComponent)
    {
        var atIndex = _context.Components.ReferenceIndexOf(elementComponent);
        var theElement = _context.CurrentPresentation.Elements[atIndex];

        var nextColor = theElement.ElementColor.NextColorWithoutNone();
        var newElement = theElement.SetElementColor(nextColor);

        _context.Edit(atIndex, newElement, focus: true);
        _context.Components[atIndex].ElementRef = newElement;
    }

    /// <summary>
    /// Takes the next group color after the first member's current one, with None included in the
    /// cycle, and gives every member that same color.
    /// </summary>
    public void OnClick_GroupColor(ElementGroupCompornent elementGroup)
    {
        var content = _context.CurrentPresentation.Content;
        var rebuildList = new List<Element>(content.Elements);
        var targetColor = elementGroup
            .GetElements()
            .First()
            .CommonContent.GroupColor
            .NextColorWithNone();

        foreach (var childElement in elementGroup.GetElements())
        {
            var index = _context.CurrentPresentation.Elements.ReferenceIndexOf(childElement);
            var commonElement = childElement.CommonContent;
            commonElement.GroupColor = targetColor;

            rebuildList[index] = childElement.SetCommonContent(commonElement);
            _context.Components[index].ElementRef = rebuildList[index];
        }

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(content));
    }

    /// <summary>
    /// Advances each member's common layout with Algorithm.NextLayout and commits. Members are
    /// located in the presentation by reference.
    /// </summary>
    public void OnClick_GroupLayout(ElementGroupCompornent elementGroup)
    {
        var content = _context.CurrentPresentation.Content;
        var rebuildList = new List<Element>(content.Elements);

        foreach (var childElement in elementGroup.GetElements())
        {
            var index = _context.CurrentPresentation.Elements.ReferenceIndexOf(childElement);
            var commonElement = childElement.CommonContent;

            rebuildList[index] = childElement.SetCommonContent(Algorithm.NextLayout(commonElement));
            _context.Components[index].ElementRef = rebuildList[index];
        }

        var first = elementGroup.GetElements().First();

        CustomEvent.Send("editor_group_changelayout", CustomEvent.Editor.GroupLayout(first));

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(content));
    }

    /// <summary>
    /// Selects the whole run around a double-clicked element; with Ctrl held, the previous
    /// selection is kept. On a text element it acts only when the click hit one of the element's
    /// ignored objects, and otherwise the text element's own handler opens the text area.
    /// </summary>
    public void OnPointerDoubleClick_Compornent(PointerEventData data)
    {
        var component = data.pointerDrag.GetComponent<ElementCompornent>();
        var index = _context.Components.ReferenceIndexOf(component);

        if (index < 0)
        {
            return;
        }

        //テキストコンポーネントの再インスタンス化に影響を受けたくないので直でキャスト チェックは先に入れちゃってます
        if (component is ElementTextCompornent && !(component.EventTriggerRef as ElementTextEventTrigger).ContainsIgnoreObjects())
        {
            return;
        }

        var grouped = Algorithm.GroupBySeparator(
                            _context.Components,
                            (c) => c.IsSeparator)
                                .First(g => g.Contains(index));

        if (!KeyboardShortcut.IsCtrl)
        {
            foreach (var c in _context.Components)
            {
                c.Selected = false;
            }
        }

        foreach (var groupIndex in grouped)
        {
            _context.Components[groupIndex].Selected = true;
        }
    }

    /// <summary>
    /// Deselects every element and group, moves Unity focus to the content and closes text editing.
    /// </summary>
    public void OnPointerClick_Background(BaseEventData data)
    {
        _context.Components.ForEach(c => c.Selected = false);

        // group components.
        _groupController.ForEachGroupTransform(r =>
        {
            r.GetComponent<ElementCompornent>().Selected = false;
        });

        EventSystem.current.SetSelectedGameObject(this.ContentRef.gameObject);
        this.ReleaseEditingComponent();
    }

    /// <summary>
    /// Clears selection in the same way as a background click, but leaves focus and text editing
    /// alone.
    /// </summary>
    private void DeselectAllComponents()
    {
        _context.Components.ForEach(c => c.Selected = false);

        // group components.
        _groupController.ForEachGroupTransform(r =>
        {
            r.GetComponent<ElementCompornent>().Selected = false;
        });
    }

    private void SelectGroupComponents(IEnumerable<ElementGroupCompornent> components)
    {
        DeselectAllComponents();

        foreach (var c in components)
        {
            c.Selected = true;
        }
    }

    private void SelectGroupComponent(ElementGroupCompornent component)
    {
        DeselectAllComponents();
        SelectGroupComponents(new ElementGroupCompornent[] { component });
    }

    public void SelectComponents(IEnumerable<ElementCompornent> components)
    {
        DeselectAllComponents();

        foreach (var c in components)
        {
            c.Selected = true;
        }
    }

    public void SelectComponent(ElementCompornent component)
    {
        SelectComponents(new ElementCompornent[] { component });
    }

    /// <summary>
    /// Handles a click on a group, and always closes text editing first. Ctrl toggles the group,
    /// and when it joins already selected elements, group selections are converted into member
    /// selections. Shift selects a range from the anchor, or from the latest selected element, to
    /// the group's first member when the group lies above the anchor or its last member when it
    /// lies below. If only groups were selected, they are converted first and their members
    /// reselected at the end. A plain click selects this group alone.
    /// </summary>
    public void OnPointerClick_Group(PointerEventData data)
    {
        this.ReleaseEditingComponent();

        var groupComponent = data.pointerDrag.GetComponent<ElementGroupCompornent>();

        if (KeyboardShortcut.IsCtrl)
        {
            groupComponent.Selected = !groupComponent.Selected;

            if ((_context.Components.Any(c => c.Selected)) && groupComponent.Selected)
            {
                GroupSelectionToElementSelection();
            }
        }
        else if (KeyboardShortcut.IsShift)
        {
            int lastSelectedComponent = -1;
            if (_shiftPIN != null)
            {
                lastSelectedComponent =
                    _context.CurrentPresentation.Elements.ReferenceIndexOf(_shiftPIN);
            }
            else if (lastSelectedComponent < 0)
            {
                lastSelectedComponent = IndexOfLatestSelection();
            }

            var groupCompornents = _groupController.GetGroupCompornents().Where(g => g.Selected).ToList();
            var groupChanged = false;

            if (lastSelectedComponent < 0 && groupCompornents.Count() > 0)
            {
                // any normal compornent doesn't exists but group compornent is exists.
                GroupSelectionToElementSelection();
                lastSelectedComponent = IndexOfLatestSelection();
                groupChanged = true;
            }

            if (lastSelectedComponent < 0)
            {
                // any selecting component is not exists, so this group compornent select.
                SelectGroupComponent(groupComponent);
            }
            else
            {
                // last selected compornent is exists.
                var selectElement = groupComponent.GetElementTransforms().FirstOrDefault().GetComponent<ElementCompornent>();
                var selectedIndex = _context.CurrentPresentation.Elements.ReferenceIndexOf(selectElement.ElementRef);

                if (selectedIndex < lastSelectedComponent)
                {
                    ApplyMultipleSelection(selectElement);
                }
                else if (lastSelectedComponent < selectedIndex)
                {
                    ApplyMultipleSelection(groupComponent.GetElementTransforms().LastOrDefault().GetComponent<ElementCompornent>());
                }
                else
                {
                    SelectGroupComponent(groupComponent);
                }
            }

            if (groupChanged)
            {
                // apply cached group compornents
                groupCompornents.ToList().ForEach((group) =>
                {
                    group.GetElementTransforms()
                        .Select(c => c.GetComponent<ElementCompornent>()).ToList()
                        .ForEach(e => e.Selected = true);
                });
            }
        }
        else
        {
            SelectGroupComponent(groupComponent);
        }
    }

    /// <summary>
    /// Starting a rubber-band selection closes text editing and deselects the element that was
    /// being edited.
    /// </summary>
    public void OnBeginDragSelection(Vector2 point)
    {
        var previouslyEditingComponent = ReleaseEditingComponent();
        if (previouslyEditingComponent != null)
        {
            previouslyEditingComponent.Selected = false;
        }
    }

    /// <summary>
    /// Selects the elements whose rectangles overlap the rubber-band rectangle. Both rectangles are
    /// brought into a common y-down space: the selection by shifting x by half the content width
    /// and flipping y, and each element from its bounds relative to ContentRef, flipped and shifted
    /// by EditorHorizontalMargin. Without Ctrl or Shift, elements that do not overlap are
    /// deselected. Groups are always deselected.
    /// </summary>
    public void OnEndDragSelection(Rect selectionRect)
    {
        var rect = DragSelectionIndicatorRef.SelectionRect;
        var position = new Vector2(rect.position.x + ContentRef.rect.width / 2, rect.y * -1);
        var size = rect.size * new Vector2(1, -1);

        var selectedRect = new Rect(position, size);

        var addMode = KeyboardShortcut.IsCtrl || KeyboardShortcut.IsShift;

        foreach (var component in _context.Components)
        {
            if (!component.IsSeparator)
            {
                var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(ContentRef, component.rectTransform);
                var center = bounds.center;
                var size_ = (Vector3)component.rectTransform.rect.size;
                var pos = new Vector2(center.x, (-1 * center.y) - (size_.y / 2));

                pos += new Vector2(EditorHorizontalMargin, 0);

                var rect2 = new Rect(pos, size_);

                if (rect2.Overlaps(selectedRect, true))
                {                   
                    component.Selected = true;                    
                }
                else if (!addMode)
                {
                    component.Selected = false;
                }
            }
        }

        var groupCompornents = _groupController.GetGroupCompornents();

        foreach (var g in groupCompornents)
        {
            g.Selected = false;
        }
    }

    /// <summary>
    /// Moves the selection from each selected group to the group's members.
    /// </summary>
    private void GroupSelectionToElementSelection()
    {
        var groupCompornents = _groupController.GetGroupCompornents().Where(g => g.Selected).ToList();

        foreach (var g in groupCompornents)
        {
            g.Selected = false;

            var comps = g.GetElementTransforms().Select(r => r.GetComponent<ElementCompornent>()).ToList();

            foreach (var e in comps)
            {
                e.Selected = true;
            }
        }
    }

    /// <summary>
    /// Picks the right-click target. When the hit element is already selected, the current
    /// selection is kept so the context menu acts on all of it; otherwise that element becomes the
    /// only selection. First throws when no hit carries an element component.
    /// </summary>
    public void SelectElementForContextMenu(List<RaycastResult> raycastResults)
    {
        var componentResult = raycastResults.Where(r => r.gameObject.GetComponent<ElementCompornent>() != null).Select(r => r.gameObject.GetComponent<ElementCompornent>()).First();

        if (componentResult.Selected)
        {
            return;
        }

        this._groupController.ForEachGroupTransform(r =>
        {
            r.GetComponent<ElementCompornent>().Selected = false;
        });

        this._context.Components.ForEach(c => c.Selected = false);
        componentResult.Selected = true;
    }

    /// <summary>
    /// Handles a click on an element; right clicks are ignored here. Clicking a different element
    /// closes any open text area, and clicking the edited text element outside its text area closes
    /// editing and keeps the element selected. Ctrl toggles the element, Shift extends a range
    /// through ApplyMultipleSelection, and a plain click selects only this element and deselects
    /// groups.
    /// </summary>
    public void OnPointerClick_Compornent(PointerEventData data)
    {
        this.isElementTextAlreadySelected = false;

        if (data.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        var component = data.pointerDrag.GetComponent<ElementCompornent>();

        if (editingComponent != null)
        {
            if (editingComponent != component)
            {
                ReleaseEditingComponent();
            }
            else if (!(editingComponent.EventTriggerRef as ElementTextEventTrigger).ContainsTextArea())
            {
                ReleaseEditingComponent().Selected = true;
            }
        }

        if (component is ElementTextCompornent && component.Selected)
        {
            this.isElementTextAlreadySelected = true;
        }

        if (KeyboardShortcut.IsCtrl)
        {
            if (!component.Selected)
            {
                // Adding to the selection first turns selected groups into member selections.
                GroupSelectionToElementSelection();
            }

            component.Selected = !component.Selected;
        }
        else if (KeyboardShortcut.IsShift)
        {
            ApplyMultipleSelection(component);
        }
        else
        {
            _groupController.ForEachGroupTransform(r =>
            {
                r.GetComponent<ElementGroupCompornent>().Selected = false;
            });
            foreach (var c in _context.Components)
            {
                if (c != component)
                {
                    c.Selected = false;
                }
            }

            component.Selected = true;
        }
    }

    /// <summary>
    /// Selects a range ending at lastSelectComponent. Selected groups are flattened to their
    /// members and deselected, then the element selection is rebuilt from an anchor. The anchor is
    /// the existing _shiftPIN; or, when nothing was selected, the range starts at 0 and the anchor
    /// becomes index 1; or else the latest selected element. Every non-separator between anchor and
    /// target is selected, so an anchor at 2 and a target at 6 select the elements among 2..6.
    /// Finally, the members of the groups that were selected are selected again.
    /// </summary>
    private void ApplyMultipleSelection(ElementCompornent lastSelectComponent)
    {
        var groupCache = _groupController.GetGroupCompornents()
            .Where(g => g.Selected).ToList();

        foreach (var g in groupCache)
        {
            foreach (var r in g.GetElementTransforms())
            {
                r.GetComponent<ElementCompornent>().Selected = true;
            }

            g.Selected = false;
        }

        // Read before the selection is cleared, so the latest selection can still serve as the
        // anchor.
        int selectedIndex = this.IndexOfLatestSelection();

        _context.Components.ForEach(c => c.Selected = false);

        // An anchor that is no longer in the presentation, such as a deleted element, is dropped.
        if (_shiftPIN != null && _context.CurrentPresentation.Content.Elements.ReferenceIndexOf(_shiftPIN) < 0)
        {
            this._shiftPIN = null;
        }

        if (_shiftPIN != null)
        {
            int start = _context.CurrentPresentation.Content.Elements.ReferenceIndexOf(_shiftPIN);
            int end = _context.Components.ReferenceIndexOf(lastSelectComponent);

            _shiftPIN = _context.CurrentPresentation.Content.Elements[start];

            if (end < start)
            {
                Algorithm.Swap(ref end, ref start);
            }

            for (int i = start; i <= end; i++)
            {
                var component = _context.Components[i];
                if (!component.IsSeparator)
                {
                    component.Selected = true;
                    EventSystem.current.SetSelectedGameObject(component.gameObject);
                }
            }
        }
        else if (_shiftPIN == null && selectedIndex < 0)
        {
            var end = _context.Components.ReferenceIndexOf(lastSelectComponent);

            for (int i = 0; i <= end; i++)
            {
                var component = _context.Components[i];
                if (!component.IsSeparator)
                {
                    component.Selected = true;
                    EventSystem.current.SetSelectedGameObject(component.gameObject);
                }
            }

            // ドキュメント冒頭のSeparatorの下を指している
            this._shiftPIN = _context.CurrentPresentation.Content.Elements[1];
        }
        else if (_shiftPIN == null && 0 <= selectedIndex)
        {
            var start = selectedIndex;
            var end = _context.Components.ReferenceIndexOf(lastSelectComponent);
            this._shiftPIN = _context.CurrentPresentation.Content.Elements[start];

            if (end < start)
            {
                Algorithm.Swap(ref end, ref start);
            }

            for (int i = start; i <= end; i++)
            {
                var component = _context.Components[i];
                if (!component.IsSeparator)
                {
                    component.Selected = true;
                    EventSystem.current.SetSelectedGameObject(component.gameObject);
                }
            }
        }

        groupCache.ForEach(group =>
        {
            foreach (var r in group.GetElementTransforms())
            {
                r.GetComponent<ElementCompornent>().Selected = true;
            }
        });
    }

    /// <summary>
    /// Applies edits from inspectors and other callers. Each presentation element equal to some
    /// oldElement is replaced by its newElement and the rest are kept, so count and order do not
    /// change. After the commit, every component's ElementRef is refreshed by index, and
    /// MainController validates the document.
    /// </summary>
    public void NewElementDelivered(IEnumerable<ModifyElement> modifyElements)
    {
        var content = _context.CurrentPresentation.Content;
        var rebuildList = content.Elements.Select(
                    e =>
                    {
                        foreach (var me in modifyElements)
                        {
                            if (e == me.oldElement)
                            {
                                return me.newElement;
                            }
                        }
                        return e;
                    });

        content.Elements = new ReadOnlyCollection<Element>(rebuildList.ToList());
        _context.Commit(new Presentation(content));

        for (var i = 0; i < _context.Components.Count; i++)
        {
            _context.Components[i].ElementRef = content.Elements[i];
        }

        FindObjectOfType<MainController>().ValidateDocument();
    }

    /// <summary>
    /// Re-points components at the current presentation by index; both lists must have the same
    /// length.
    /// </summary>
    public void UpdateElementRefs()
    {
        for (var i = 0; i < _context.Components.Count; i++)
        {
            _context.Components[i].ElementRef = _context.CurrentPresentation.Content.Elements[i];
        }
    }

    public void OnBeginDrag_Group(PointerEventData data)
    {

    }

    /// <summary>
    /// Starts a group drag once the pointer has moved 30 units from the press point. The group is
    /// detached from the controller and reparented to the canvas. Its members are dropped from
    /// Components, and separators left next to each other are reduced, with the erased ones hidden
    /// and kept for cleanup. The members are deselected and the group is selected.
    /// </summary>
    public void OnDrag_Group(PointerEventData data)
    {
        if (_draggingPointer != null)
        {
            return;
        }

        if (Vector2.Distance(data.pressPosition, data.position) < 30f)
        {
            return;
        }

        _draggingPointer = data.pointerClick;
        _isDraggingGroup = true;

        var component = data.pointerClick.GetComponent<RectTransform>();

        _backup = new List<ElementCompornent>(_context.Components);
        _holdingGroup = component;

        var holdingGroupComponent = _holdingGroup.GetComponent<ElementGroupCompornent>();

        this._groupController.PurgeGroupTransform(holdingGroupComponent);

        var canvasRectTransform = this.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        _holdingGroup.SetParent(canvasRectTransform);

        var grouped = Algorithm.CleanDuplicatedToken(_context.Components.Where(
                      r => holdingGroupComponent.GetElementTransforms().Contains(r.rectTransform) == false).ToList(), (r) => r.IsSeparator);

        foreach (var e in grouped.ErasedTokens)
        {
            e.gameObject.SetActive(false);
        }

        _holdingsRecyle = grouped.ErasedTokens;
        _context.Components = grouped.CleanList;

        foreach (var selectedComponent in holdingGroupComponent.GetElementTransforms())
        {
            selectedComponent.GetComponent<ElementCompornent>().Selected = false;
        }

        holdingGroupComponent.Selected = true;
    }

    /// <summary>
    /// Drops a dragged group at the nearest separator. A new separator and the group's members are
    /// inserted at that index, reparented under the content and committed, and the group is merged
    /// back into the controller. The separators hidden at drag start are then destroyed.
    /// </summary>
    public void OnEndDrag_Group(PointerEventData data)
    {
        if (_draggingPointer != data.pointerDrag)
        {
            return;
        }

        if (_isDraggingGroup == false)
        {
            Debug.LogWarning("already _isDraggingGroup == false");
            return;
        }

        var dropToIndex = ((DropToSeparator)SolveDropForGroup()).ToIndex;
        var move = new List<Element>();
        var moveComps = new List<ElementCompornent>();
        var holdingGroupComponent = _holdingGroup.GetComponent<ElementGroupCompornent>();

        var sep = new ElementSeparator();
        move.Add(sep);
        moveComps.Add(InstantiateSeparator(sep));

        foreach (var childTransform in holdingGroupComponent.GetElementTransforms())
        {
            var childCompornent = childTransform.GetComponent<ElementCompornent>();
            var element = childCompornent.ElementRef;

            move.Add(element);
            moveComps.Add(childCompornent);
        }

        foreach (var comp in moveComps)
        {
            comp.rectTransform.SetParent(ContentRef);
        }

        // Built from the post-removal Components, the same list SolveDropForGroup indexed.
        var rebuildList = _context.Components.Select(c => c.ElementRef).ToList();
        rebuildList.InsertRange(dropToIndex, move);

        var content = _context.CurrentPresentation.Content;
        content.Elements = new ReadOnlyCollection<Element>(rebuildList);

        _context.Components.InsertRange(dropToIndex, moveComps);

        _context.Commit(new Presentation(content));

        this._holdingGroup.SetParent(this.ContentRef);
        this._groupController.MergeGroupTransform(holdingGroupComponent);
        this.UpdateGroup();

        this.UpdateElementConnection();

        _holdingGroup = null;
        _backup = null;
        _isDraggingGroup = false;

        _holdingsRecyle.ForEach(r=>Destroy(r.gameObject));
        _holdingsRecyle = null;

        _draggingPointer = null;
    }

    /// <summary>
    /// Marks an outside drag as active so drop indicators and auto-scroll run;
    /// ResolveDropExternalElements clears the flag.
    /// </summary>
    public void DragInExternalElements()
    {
        _isDragging = true;
    }

    /// <summary>
    /// Inserts outside elements at the pointer. DropAndConnect maps to ToIndex, or ToIndex + 1 for
    /// Bottom, and DropToSeparator maps to ToIndex. When the entry at that index is a separator, a
    /// new separator goes in front of the elements; otherwise one goes after them. For example,
    /// Bottom on index 3 gives index 4, and if entry 4 is a separator, [Sep, items] are inserted
    /// there. The drag flag is cleared even when this throws.
    /// </summary>
    public void ResolveDropExternalElements(IEnumerable<Element> elements)
    {
        try
        {
            var dropInfo = SolveDrop();
            int dropToIndex = -1;

            if (dropInfo is DropAndConnect)
            {
                var dropAndConnect = dropInfo as DropAndConnect;

                dropToIndex = dropAndConnect.ToLocation == DropAndConnect.Location.Top
                    ? dropAndConnect.ToIndex
                    : dropAndConnect.ToIndex + 1;
            }
            else if (dropInfo is DropToSeparator)
            {
                dropToIndex = (dropInfo as DropToSeparator).ToIndex;
            }

            if (_context.CurrentPresentation.Content.Elements[dropToIndex].IsSeparator)
            {
                var eList = new List<Element>(elements);
                eList.Insert(0, new ElementSeparator());
                InsertNewElements(eList, dropToIndex, true);
            }
            else
            {
                var eList = new List<Element>(elements);
                eList.Insert(eList.Count, new ElementSeparator());
                InsertNewElements(eList, dropToIndex, true);
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
        finally
        {
            _isDragging = false;
        }
    }

    public void OnBeginDrag_Compornent(PointerEventData data)
    {
    }

    /// <summary>
    /// Starts an element drag once the pointer has moved 30 units, unless the element's text area
    /// is open. A selected element drags the whole selection, and an unselected one drags alone.
    /// The held items are removed from Components and reparented to the canvas, _backup keeps the
    /// snapshot for cancel, and separators left next to each other are reduced and hidden.
    /// </summary>
    public void OnDrag_Compornent(PointerEventData data)
    {
        if (_draggingPointer != null)
        {
            return;
        }

        if (Vector2.Distance(data.pressPosition, data.position) < 30f)
        {
            return;
        }

        var component = data.pointerClick.GetComponent<ElementCompornent>();
        var rectTransform = component.rectTransform;

        if (component is ElementTextCompornent && ((ElementTextCompornent)component).IsTextAreaActive)
        {
            return;
        }

        _draggingPointer = data.pointerDrag;
        _isDragging = true;

        ReleaseEditingComponent();

        // start dragging.

        var holdings = component.Selected
            ? _context.Components.Where(c => c.Selected).ToList()
            : new List<ElementCompornent> { component };

        _backup = new List<ElementCompornent>(_context.Components);

        var elementHolding = new List<ElementCompornent>();

        for (int i = 0; i < holdings.Count; i++)
        {
            elementHolding.Add(holdings[i]);
            _context.Components.Remove(holdings[i]);
        }

        var canvasRectTransform = this.GetComponentInParent<Canvas>().GetComponent<RectTransform>();

        for (int i = 0; i < elementHolding.Count; i++)
        {
            elementHolding[i].rectTransform.SetParent(canvasRectTransform);
        }

        _holdings = elementHolding;

        var grouped = Algorithm.CleanDuplicatedToken(_context.Components, (r) => r.IsSeparator);

        foreach (var e in grouped.ErasedTokens)
        {
            e.gameObject.SetActive(false);
        }

        _holdingsRecyle = grouped.ErasedTokens;
        _context.Components = grouped.CleanList;

        var indices = _holdings.Select(h => _context.CurrentPresentation.Elements.ReferenceIndexOf(h.ElementRef)).ToList();
        // Presentation indices still describe the original positions, because nothing is committed
        // until the drop.
        _chunkDragging = Algorithm.IndexIsSequencial(indices);
    }

    /// <summary>
    /// Completes an element drag; with no target, the drag is cancelled. Dropping on an element
    /// applies that element's group values to each held element and inserts them into its run.
    /// Dropping on a separator inserts a new separator followed by the held elements; unless they
    /// were consecutive, a separator is added before each one whose original index is more than one
    /// past the previous one's. Originals at 2, 3 and 7 give [Sep, A, B, Sep, C]. Attributes are
    /// then normalized, ElementRefs refreshed and the result committed.
    /// </summary>
    public void OnEndDrag_Compornent(PointerEventData data)
    {
        if (_draggingPointer != data.pointerDrag)
        {
            return;
        }

        if (_isDragging == false)
        {
            Debug.LogWarning("already _isDragging == false");
            return;
        }

        var dropInfo = SolveDrop();

        if (dropInfo == null)
        {
            OnCancelDrag_Compornent();
            return;
        }

        int dropToIndex = -1;
        var elementHolding = new List<Element>();

        var elementChildren = new List<ElementCompornent>();

        if (dropInfo is DropAndConnect)
        {
            var dropAndConnect = dropInfo as DropAndConnect;
            // Read from the post-removal list, which is the list SolveDrop indexed.
            var commonSetting = _context.Components[dropAndConnect.ToIndex].ElementRef.CommonContent;

            dropToIndex = dropAndConnect.ToLocation == DropAndConnect.Location.Top
                ? dropAndConnect.ToIndex
                : dropAndConnect.ToIndex + 1;

            for (int i = 0; i < _holdings.Count; i++)
            {
                var e = _holdings[i].ElementRef;

                var commonContent = commonSetting.GroupValueApplyTo(e.CommonContent);
                e = e.SetCommonContent(commonContent);

                elementHolding.Add(e);
                elementChildren.Add(_holdings[i]);
            }
        }
        else if (dropInfo is DropToSeparator)
        {
            dropToIndex = (dropInfo as DropToSeparator).ToIndex;

            var separator = new ElementSeparator();
            elementHolding.Add(separator);
            elementChildren.Add(InstantiateSeparator(separator));

            // Chunk dragging or each dragging.

            if (_chunkDragging)
            {
                for (int i = 0; i < _holdings.Count; i++)
                {
                    var element = _holdings[i].ElementRef;
                    elementHolding.Add(element);
                    elementChildren.Add(_holdings[i]);
                }
            }
            else
            {
                var eCount = 0;
                for (int i = 0; i < _holdings.Count; i++)
                {
                    var index = _context.CurrentPresentation.Elements.ReferenceIndexOf(_holdings[i].ElementRef);
                    var dif = index - eCount;

                    if (i > 0 && 1 < dif)
                    {
                        var invokeSeparator = new ElementSeparator();
                        elementHolding.Add(invokeSeparator);
                        elementChildren.Add(InstantiateSeparator(invokeSeparator));
                    }

                    var e = _holdings[i].ElementRef;
                    elementHolding.Add(e);
                    elementChildren.Add(_holdings[i]);

                    eCount = index;
                }
            }
        }

        foreach (var child in elementChildren)
        {
            child.rectTransform.SetParent(ContentRef);
        }

        // Built from the post-removal Components, so the drop index lines up with it.
        var rebuildList = _context.Components.Select(c => c.ElementRef).ToList();

        rebuildList.InsertRange(dropToIndex, elementHolding);

        var content = _context.CurrentPresentation.Content;

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Components.InsertRange(dropToIndex, elementChildren);

        content.Elements = new ReadOnlyCollection<Element>(Algorithm.NormalizeCommonAttributes(content.Elements, false));

        for (int i = 0; i < _context.Components.Count; i++)
        {
            _context.Components[i].ElementRef = content.Elements[i];
        }

        _context.Commit(new Presentation(content));

        UpdateElementConnection();

        _holdings = null;

        for (int i = 0; i < _holdingsRecyle.Count; i++)
        {
            _holdingsRecyle[i].gameObject.SetActive(false);
            Destroy(_holdingsRecyle[i].gameObject);
        }

        _holdingsRecyle = null;
        _backup = null;
        _isDragging = false;
        _draggingPointer = null;
    }

    /// <summary>
    /// Cancels an element drag. Components gets the pre-drag snapshot back, and the held items and
    /// hidden separators are put back under the content, with the separators shown again. The
    /// presentation was never changed, so nothing is committed.
    /// </summary>
    public void OnCancelDrag_Compornent()
    {
        if (!_isDragging)
        {
            Debug.LogWarning("already _isDragging == false");
            return;
        }

        if (_holdings == null)
        {
            Debug.LogWarning("Holding Elements don't exist.");
            return;
        }

        if (_holdings.Count < 1)
        {
            Debug.LogWarning("Holding Elements don't exist.");
            return;
        }

        _context.Components = _backup;

        foreach (var hold in _holdings)
        {
            hold.rectTransform.localScale = Vector3.one;
            hold.rectTransform.SetParent(ContentRef);
        }

        foreach (var hold in _holdingsRecyle)
        {
            hold.rectTransform.gameObject.SetActive(true);
            hold.rectTransform.SetParent(ContentRef);
        }

        _holdingsRecyle = null;
        _holdings = null;
        _backup = null;
        _isDragging = false;
        _draggingPointer = null;
    }

    /// <summary>
    /// Adds a block of elements and commits once. With no selected element, the block starts with a
    /// new separator and goes before the last entry, or right after the last member of the last
    /// selected group. With a selected element, a single new element added to a run of two or more
    /// joins that run right after the selected element, taking its layout settings, with separators
    /// removed. Every other case starts a new run after the selected element's run. Inserting back
    /// to front at one index keeps the block's order, and with select, only the new components end
    /// up selected.
    /// </summary>
    public List<ElementCompornent> AddNewElements(ReadOnlyCollection<Element> elements, bool select)
    {
        ReleaseEditingComponent();

        var selected = _context.Components.LastOrDefault(c => c.Selected);
        var content = _context.CurrentPresentation.Content;

        _context.Components.ForEach(c => c.Selected = false);

        var newElementComponents = new List<ElementCompornent>();
        var rebuildList = new List<Element>(content.Elements);

        var invokeList = new List<Element>(elements);

        if (selected == null)
        {
            var addAt = rebuildList.Count - 1;

            invokeList.Insert(0, new ElementSeparator());

            var selectedGroups = _groupController.GetGroupCompornents().Where(g => g.Selected);

            if (selectedGroups.Count() > 0)
            {
                var component = selectedGroups.Last().GetElementTransforms().Last().GetComponent<ElementCompornent>();
                addAt = _context.Components.ReferenceIndexOf(component) + 1;
            }

            for (var i = 0; i < invokeList.Count; i++)
            {
                var element = invokeList[invokeList.Count - i - 1];

                var comp = InstantiateElement(element);
                rebuildList.Insert(addAt, element);

                _context.Components.Insert(addAt, comp);
                newElementComponents.Add(comp);

                if (i + 1 == invokeList.Count)
                {
                    CoroutineHostRef.StartCoroutine(MakeVisible(comp.rectTransform, 0.15f, 0.3f));
                    
                    EventSystem.current.SetSelectedGameObject(comp.gameObject);
                }
            }
        }
        else
        {
            var index = _context.Components.ReferenceIndexOf(selected);
            var grouped = Algorithm.GroupBySeparator(_context.Components, (r) => r.IsSeparator);
            var divGroup = grouped.First(g => g.Contains(index));
            var rangeIndices = divGroup.Where(i => i != index);

            const int normalLayout = 0;
            const int normalAddLength = 1;
            const int longerElement = 2;

            // Bit 1 means two or more new elements, and bit 2 means the selected element's run has
            // two or more entries. Only bit 2 alone (value 2) joins the run: one pasted text next
            // to an element in a run of three joins it, while two pasted texts form a new run.
            int layoutChanged = ((invokeList.Count < 2) ? 0 : normalAddLength)
                              | ((divGroup.Count < 2) ? 0 : longerElement);

            int addAt = -1;

            switch (layoutChanged)
            {
                case normalLayout:
                case normalAddLength:
                case normalAddLength | longerElement:
                    addAt = divGroup.Last() + 1;
                    invokeList.Insert(0, new ElementSeparator());
                    break;

                case longerElement: {
                    addAt = index + 1;

                    var baseCommonContent = selected.ElementRef.CommonContent;
                    var layout = baseCommonContent.ElementLayout;
                    var gridLayout = baseCommonContent.GridLayout;
                    var frameLayout = baseCommonContent.FrameLayout;

                    invokeList = invokeList
                        .Where(e => { return e.IsSeparator == false; })
                        .Select(e =>
                        {
                            var commonContent = e.CommonContent;

                            commonContent.ElementLayout = layout;
                            commonContent.GridLayout = gridLayout;
                            commonContent.FrameLayout = frameLayout;

                            return e.SetCommonContent(commonContent);
                        })
                        .ToList();
                }
                break;
            }

            for (int i = 0; i < invokeList.Count; i++)
            {
                var element = invokeList[invokeList.Count - i - 1];

                CustomEvent.Editor.SendAddElement(element);
                var comp = InstantiateElement(element);

                rebuildList.Insert(addAt, element);
                _context.Components.Insert(addAt, comp);
                newElementComponents.Add(comp);

                if (i == 0)
                {
                    CoroutineHostRef.StartCoroutine(MakeVisible(comp.rectTransform, 0.15f, 0.3f));
                    EventSystem.current.SetSelectedGameObject(comp.gameObject);
                }
            }
        }

        if (select)
        {
            _context.Components.ForEach(c => c.Selected = false);
            _groupController.GetGroupCompornents().ToList().ForEach(g => g.Selected = false);
            newElementComponents.ForEach(c => c.Selected = true);
            EventSystem.current.SetSelectedGameObject(newElementComponents.First().gameObject);
        }

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(content));

        return newElementComponents;
    }

    /// <summary>
    /// Adds one element and commits. With no selected element, it goes after the last member of the
    /// last selected group with a new separator in front. Without a selected group, it is appended
    /// after the current last entry, followed by a new separator that becomes the last entry. When
    /// the selected element is alone in its run, the new element goes right after it with a
    /// separator in front. In a run of two or more, it joins right after the selected element with
    /// that element's layout, grid and frame settings, and separatorAtFirst puts a separator in
    /// front.
    /// </summary>
    public ElementCompornent AddNewElement(Element element, bool select, bool separatorAtFirst = false)
    {
        ReleaseEditingComponent();
        var selected = _context.Components.LastOrDefault(c => c.Selected);
        var content = _context.CurrentPresentation.Content;

        var newCompornent = this.InstantiateElement(element);
        CustomEvent.Editor.SendAddElement(element);

        CoroutineHostRef.StartCoroutine(MakeVisible(newCompornent.rectTransform, 0.15f, 0.3f));

        if (selected == null)
        {
            var rebuildList = new List<Element>(content.Elements);

            var addAt = rebuildList.Count - 1;
            var separator = new ElementSeparator();

            var selectedGroups = _groupController.GetGroupCompornents().Where(g => g.Selected);

            if (selectedGroups.Count() > 0)
            {
                var component = selectedGroups.Last().GetElementTransforms().Last().GetComponent<ElementCompornent>();
                addAt = _context.Components.ReferenceIndexOf(component) + 1;
                rebuildList.Insert(addAt, element);
                _context.Components.Insert(addAt, newCompornent);
                rebuildList.Insert(addAt, separator);
                _context.Components.Insert(addAt, InstantiateSeparator(separator));
            }
            else
            {
                rebuildList.Add(element);
                _context.Components.Add(newCompornent);
                rebuildList.Add(separator);
                _context.Components.Add(InstantiateSeparator(separator));
            }

            content.Elements = new ReadOnlyCollection<Element>(rebuildList);
            _context.Commit(new Presentation(content));
        }
        else
        {
            var index = _context.Components.ReferenceIndexOf(selected);
            var grouped = Algorithm.GroupBySeparator(_context.Components, (r) => r.IsSeparator)
                .First(g => g.Contains(index));

            var addAt = index + 1;
            var rebuildList = new List<Element>(content.Elements);

            if (grouped.Count < 2)
            {
                var separator = new ElementSeparator();
                rebuildList.Insert(addAt, element);
                _context.Components.Insert(addAt, newCompornent);
                rebuildList.Insert(addAt, separator);
                _context.Components.Insert(addAt, InstantiateSeparator(separator));
            }
            else
            {
                var elementLayout = selected.ElementRef.CommonContent.ElementLayout;
                var gridLayout = selected.ElementRef.CommonContent.GridLayout;
                var frameLayout = selected.ElementRef.CommonContent.FrameLayout;

                var commonContent = element.CommonContent;

                commonContent.ElementLayout = elementLayout;
                commonContent.GridLayout = gridLayout;
                commonContent.FrameLayout = frameLayout;

                element = element.SetCommonContent(commonContent);
                newCompornent.ElementRef = element;

                rebuildList.Insert(addAt, element);
                _context.Components.Insert(addAt, newCompornent);

                if (separatorAtFirst)
                {
                    var separator = new ElementSeparator();
                    rebuildList.Insert(addAt, separator);
                    _context.Components.Insert(addAt, InstantiateSeparator(separator));
                }

                // Lays out at once, so the joined element takes its slot immediately.
                UpdateElementLayout(true);
            }

            content.Elements = new ReadOnlyCollection<Element>(rebuildList);
            _context.Commit(new Presentation(content));
        }

        if (select)
        {
            _context.Components.ForEach(c => c.Selected = false);
            _groupController.GetGroupCompornents().ToList().ForEach(g => g.Selected = false);
            newCompornent.Selected = true;
            EventSystem.current.SetSelectedGameObject(newCompornent.gameObject);
        }

        return newCompornent;
    }

    /// <summary>
    /// Inserts elements at index and commits. At index 1 or at the end, a trailing separator is
    /// appended to the caller's list when it is missing. Existing components are deselected, each
    /// new one gets select, and the last entry of the list is scrolled to and focused.
    /// </summary>
    public IList<ElementCompornent> InsertNewElements(IList<Element> elements, int index, bool select)
    {
        var content = _context.CurrentPresentation.Content;
        var rebuildList = new List<Element>(content.Elements);
        var newComponents = new List<ElementCompornent>();

        if (index == 1 || index == rebuildList.Count)
        {
            if (!elements.LastOrDefault().IsSeparator)
            {
                elements.Add(new ElementSeparator());
            }
        }

        _context.Components.ForEach(c => { c.Selected = false; });

        for (int i = 0; i < elements.Count; i++)
        {
            var element = elements[elements.Count - 1 - i];
            var ec = InstantiateElement(element);
            CustomEvent.Editor.SendAddElement(element);

            rebuildList.Insert(index, element);
            newComponents.Add(ec);

            _context.Components.Insert(index, ec);

            if (i == 0)
            {
                CoroutineHostRef.StartCoroutine(MakeVisible(ec.rectTransform, 0.15f, 0.3f));                               
                EventSystem.current.SetSelectedGameObject(ec.gameObject);
            }

            ec.Selected = select;
        }

        content.Elements = new ReadOnlyCollection<Element>(rebuildList);
        _context.Commit(new Presentation(content));

        return newComponents;
    }

    /// <summary>
    /// Scrolls so rectTransform sits inside the viewport with a 50-unit margin, or centred when
    /// forceCenter is set. Starting a new call cancels the running one through the shared
    /// MakeVisibleAnimation flag. The pixel offset becomes a normalized target by dividing by the
    /// scrollable height: with the item's lower edge 20 below the margin line, dif is 20, and for a
    /// scroll range of 1000 the position drops by 0.02. The move is eased with MakeVisibleEasing
    /// over animationDuration, and a duration of 0 jumps at once.
    /// </summary>
    private IEnumerator MakeVisible(RectTransform rectTransform, float delayScroll, float animationDuration, bool forceCenter = false)
    {
        if (_makingVisible != null)
        {
            _makingVisible.IsCanceled = true;
        }

        MakeVisibleAnimation makingVisibleInstance = _makingVisible = new MakeVisibleAnimation();

        if (Mathf.Epsilon <= delayScroll)
        {
            yield return new WaitForSeconds(delayScroll);
        }

        Rect viewportRect = Algorithm.GetScreenRectangle(ScrollRectRef.viewport);
        Rect componentRect = Algorithm.GetScreenRectangle(rectTransform);

        float margin = 50f;
        float dif = 0f;

        if (forceCenter)
        {
            // to center.
            dif = viewportRect.center.y - componentRect.center.y;
        }
        else if (componentRect.min.y < viewportRect.min.y + margin)
        {
            // to top.
            dif = viewportRect.min.y + margin - componentRect.min.y;
        }
        else if (componentRect.max.y > viewportRect.max.y - margin)
        {
            // to bottom.
            dif = viewportRect.max.y - margin - componentRect.max.y;
        }
        else
        {
            // The item is already in view, so there is nothing to animate, and the slot is
            // released.
            _makingVisible = null;
            yield break;
        }

        float fullHeight = ContentRef.rect.height;
        float viewporHeight = ScrollRectRef.viewport.rect.height;
        float diffHeight = fullHeight - viewporHeight;

        float duration = animationDuration;
        float normalziedFrom = this.ScrollRectRef.verticalNormalizedPosition;
        float normalizedTo = this.ScrollRectRef.verticalNormalizedPosition - (dif / diffHeight);

        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            ScrollRectRef.verticalNormalizedPosition
                        = Mathf.Lerp(normalziedFrom, normalizedTo, MakeVisibleEasing.Evaluate(time / duration));

            // A newer call set IsCanceled. This one stops without touching _makingVisible, which
            // now belongs to the newer call.
            if (makingVisibleInstance.IsCanceled)
            {
                yield break;
            }

            yield return null;
        }

        if (makingVisibleInstance.IsCanceled)
        {
            yield break;
        }

        ScrollRectRef.verticalNormalizedPosition = normalizedTo;
        _makingVisible = null;
        yield return null;
    }

    /// <summary>
    /// Per-call cancel flag. Each MakeVisible keeps its own instance and checks it every frame.
    /// </summary>
    private class MakeVisibleAnimation
    {
        public bool IsCanceled { get; set; }
    }

    /// <summary>
    /// Flag of the running MakeVisible, or null when none is running.
    /// </summary>
    private MakeVisibleAnimation _makingVisible = null;

    /// <summary>
    /// Each add button refuses to work without a loaded page, and otherwise adds a default element
    /// and selects it.
    /// </summary>
    public void ButtonPush_AddText()
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = ElementText.Default();
        AddNewElement(element, true);
    }

    public void ButtonPush_AddImage()
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = ElementImage.Default(ImageType.SingleImage, true);
        AddNewElement(element, true);
    }

    public void ButtonPush_AddVideo()
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = ElementImage.Default(ImageType.Video, false);
        AddNewElement(element, true);
    }

    public void ButtonPush_AddWidget()
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = new ElementWidget();
        AddNewElement(element, true);
    }

    public void ButtonPush_AddEmbed()
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = ElementEmbed.Default();
        AddNewElement(element, true);
    }

    /// <summary>
    /// Waits one frame, closes text editing, then opens the cloud upload dialog for the current
    /// file and the notebook and page selected in MainController's views.
    /// </summary>
    private async UniTask OnClickShare()
    {
        await UniTask.Yield(PlayerLoopTiming.Update);

        ReleaseEditingComponent();
        var mainController = FindObjectOfType<MainController>();
        string fileName = Path.GetFileName(mainController.FilePath);
        Notebook notebook = mainController.NotebookViewRef.SelectedItem.NotebookRef;
        Page page = mainController.PageViewRef.SelectedItem.PageRef;

        await AppDialog.ShowCloudUploadDialogAsync(fileName, notebook, page);
    }

    /// <summary>
    /// True when a page is loaded and the home screen is not covering the editor.
    /// </summary>
    public bool HasContext()
    {
        if (HomeScreen.Instance.IsShowing)
        {
            return false;
        }

        return _context != EditorContext.Nil;
    }

    public void AddWidget(WidgetType widgetType)
    {
        if (_context == EditorContext.Nil)
        {
            Debug.LogError("Not selected page ?");
            return;
        }

        var element = ElementWidget.Default(widgetType);
        AddNewElement(element, true);
    }

    /// <summary>
    /// Runs action on each component that carries an image component.
    /// </summary>
    private void forEachElementImageCompornent(Action<ElementImageCompornent> action)
    {
        foreach (var c in _context.Components)
        {
            var component = c.GetComponent<ElementImageCompornent>();
            if (component != null)
            {
                action.Invoke(component);
            }
        }
    }

    /// <summary>
    /// Refreshed every frame by UpdateExpandUI and read by CanExpand and CanCollapse.
    /// </summary>
    private bool enableExpand = false;
    private bool enableCollapse = false;
    /// <summary>
    /// Time spent in an auto-scroll band during the current drag.
    /// </summary>
    private float _dragScrollTime = 0.0f;

    /// <summary>
    /// Maps how deep the pointer is in the edge band (0 at the band's inner edge, 1 at the viewport
    /// edge) to a speed factor.
    /// </summary>
    public AnimationCurve EdgeScrollVelocityScale = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    private readonly float DragScrollBaseVelocity = 200f;
    private readonly float DragScrollEdge = 40f;
    private readonly float DragScrollTimeMargin = 0.75f;

    public bool CanExpand()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        return enableExpand;
    }

    /// <summary>
    /// Expands every image component and every group member, not only the selected ones. It then
    /// lays out at once and centres the latest selected element without animation.
    /// </summary>
    public void OnSelectedExpand()
    {
        int selectedIndex = this.IndexOfLatestSelection();

        this.forEachElementImageCompornent(image =>
        {
            image.ElementImageContainerRef.Expand();
        });

        foreach (var element in _groupController.GetGroupCompornents().SelectMany(g => g.GetElements()))
        {
            element.CommonContent.State.IsExpand = true;
        }

        foreach (var group in _groupController.GetGroupCompornents())
        {
            group.UpdateShrink();
        }

        UpdateElementLayout(true);

        if (0 <= selectedIndex)
        {
            CoroutineHostRef.StartCoroutine(MakeVisible(this._context.Components[selectedIndex].rectTransform, 0.0f, 0.0f, forceCenter: true));
        }

        CustomEvent.Send("editor_expand");
    }

    public bool CanCollapse()
    {
        if (!HasMacroFocus)
        {
            return false;
        }

        return enableCollapse;
    }

    /// <summary>
    /// Mirror of OnSelectedExpand: collapses every image component and group member, lays out at
    /// once and centres the latest selection.
    /// </summary>
    public void OnSelectedCollapse()
    {
        int selectedIndex = this.IndexOfLatestSelection();

        this.forEachElementImageCompornent(image =>
        {
            image.ElementImageContainerRef.Collapse();
        });

        foreach (var element in _groupController.GetGroupCompornents().SelectMany(g => g.GetElements()))
        {
            element.CommonContent.State.IsExpand = false;
        }

        foreach (var group in _groupController.GetGroupCompornents())
        {
            group.UpdateShrink();
        }

        UpdateElementLayout(true);

        if (0 <= selectedIndex)
        {
            CoroutineHostRef.StartCoroutine(MakeVisible(this._context.Components[selectedIndex].rectTransform, 0.0f, 0.0f, forceCenter: true));
        }

        CustomEvent.Send("editor_collapse");
    }

    /// <summary>
    /// Inserts dropped files. DropToSeparator inserts the loaded elements unchanged at ToIndex.
    /// DropAndConnect removes separators from them and inserts at ToIndex, or ToIndex + 1 for
    /// Bottom, so they join the target run.
    /// </summary>
    public void OnCompleteFileDrop(IEnumerable<Element> elements, DropInfo dropInfo)
    {
        if (dropInfo == null)
        {
            Debug.LogError("DropInfo must not be null.");
            return;
        }

        if (dropInfo is DropToSeparator)
        {
            var dropInfo2 = dropInfo as DropToSeparator;
            InsertNewElements(elements.ToList(), dropInfo2.ToIndex, true);
            return;
        }
        else if (dropInfo is DropAndConnect)
        {
            var dropToConnect = dropInfo as DropAndConnect;

            var insertElements = elements.Where(e => !e.IsSeparator).ToList();
            var dropToIndex = dropToConnect.ToIndex;
            dropToIndex += dropToConnect.ToLocation == DropAndConnect.Location.Bottom ? 1 : 0;

            InsertNewElements(insertElements, dropToIndex, true);
        }
    }

    private void SetEditingComponent(ElementTextCompornent component)
    {
        editingComponent = component;
    }

    /// <summary>
    /// Hides the open text area, if there is one, and returns the component that was editing so
    /// callers can change its selection. Returns null when nothing was being edited.
    /// </summary>
    private ElementCompornent ReleaseEditingComponent()
    {
        ElementCompornent released = null;

        if (editingComponent != null)
        {
            released = editingComponent;
            editingComponent.HideTextArea();
            editingComponent = null;
        }

        return released;
    }

    /// <summary>
    /// Collects the characters the detector reports as undefined across all display strings,
    /// logging each string that contains any and then the combined set.
    /// </summary>
    public void CheckText()
    {
        var undefinedCharBuffer = new HashSet<string>();

        foreach (string text in _context.CurrentPresentation.DisplayStrings())
        {
            if (UndefinedTextDetectorRef.ContainsUndefinedChars(text, undefinedCharBuffer))
            {
                Debug.LogErrorFormat("\"{0}\" contains undefined chars...", text);
            }
        }

        if (undefinedCharBuffer.Count > 0)
        {
            string undefinedChars = string.Join("", undefinedCharBuffer.ToArray());
            Debug.LogError("[BreakFastEditor] Undefined String: " + undefinedChars);
        }
    }

    /// <summary>
    /// Closes any open text area when the application quits.
    /// </summary>
    private void OnApplicationQuit()
    {
        this.ReleaseEditingComponent();
    }

    #region Web Server API

    /// <summary>
    /// Broadcasts the preview cursor as the 1-based count of non-separators up to and including
    /// elementIndex, and reports the element at that index. In [S, A, S, B], index 3 sends 2. An
    /// index outside the list sends nothing.
    /// </summary>
    public void SetPreviewCursor(int elementIndex)
    {
        var currentPresentation = _context.CurrentPresentation;
        int count = _context.CurrentPresentation.Elements.Count;

        int pageMsgElemCount = 0;

        for (var i = 0; i < count; i++)
        {
            if (currentPresentation.Elements[i].GetElementType() != ElementType.Separator)
            {
                pageMsgElemCount++;
            }

            if (i == elementIndex)
            {
                HttpServer.Instance.BroadcastFocus(pageMsgElemCount);
                CustomEvent.Editor.SendFocusElement(currentPresentation.Elements[i]);
            }
        }
    }

    /// <summary>
    /// Sends the cursor for the first selected element, or the first member of the first selected
    /// group. When its index is 0 or not found, nothing is sent; with no selection at all, index 1
    /// is sent.
    /// </summary>
    public void SetPreviewCursor()
    {
        var selectedComponent = _context.Components.Where(c => c.Selected).FirstOrDefault();

        if (selectedComponent == null)
        {
            var selectedGroup = _groupController.GetGroupCompornents().Where(c => c.Selected).FirstOrDefault();
            if (selectedGroup != null)
            {
                selectedComponent = selectedGroup.GetElementTransforms().Select(e => e.GetComponent<ElementCompornent>()).FirstOrDefault();
            }
        }

        if (selectedComponent != null)
        {
            var selectedIndex = _context.CurrentPresentation.Elements.ReferenceIndexOf(selectedComponent.ElementRef);

            if (selectedIndex > 0)
            {
                SetPreviewCursor(selectedIndex);
            }
        }
        else
        {
            SetPreviewCursor(1);
        }
    }

    #endregion

    #region ContextMenu

    /// <summary>
    /// Builds a new add-element menu on every read, with captions from LanguageHelper; the embed
    /// entry carries the experimental mark.
    /// </summary>
    public BfContextMenu AddElementMenu
    {
        get
        {
            return new BfContextMenu(
                LanguageHelper.GetMenuCaption("LayoutAddElement"),
                new List<BfContextMenuItem>
                {
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementText"),
                        "",
                        delegate { ButtonPush_AddText(); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementImage"),
                        "",
                        delegate { ButtonPush_AddImage(); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementVideo"),
                        "",
                        delegate { ButtonPush_AddVideo(); }),
                    BfContextMenuItem.CreateSeparator(),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementTimerWidget"),
                        "",
                        delegate { AddWidget(WidgetType.Timer); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementDiceWidget"),
                        "",
                        delegate { AddWidget(WidgetType.Dice); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementWebCameraWidget"),
                        "",
                        delegate { AddWidget(WidgetType.WebCamera); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementUniverseWidget"),
                        "",
                        delegate { AddWidget(WidgetType.Universe); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementWebVideoWidget"),
                        "",
                        delegate { AddNewElement(ElementImage.Default(ImageType.WebVideo, false), true); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementChartWidget"),
                        "",
                        delegate { AddWidget(WidgetType.Chart); }),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("LayoutAddElementPictogramWidget"),
                        "",
                        delegate { AddWidget(WidgetType.Pictogram); }),
                    BfContextMenuItem.CreateSeparator(),
                    new BfContextMenuItem(
                        LanguageHelper.AppendExperimental(LanguageHelper.GetMenuCaption("LayoutAddElementEmbed")),
                        "",
                        delegate { ButtonPush_AddEmbed();})
                });
        }
    }

    /// <summary>
    /// Builds a new edit menu on every read, so each item's isEnabled reflects the state at that
    /// moment, and the actions check macro focus again when chosen. Delete is enabled for, and acts
    /// on, selected single elements only.
    /// </summary>
    public BfContextMenu EditMenu
    {
        get
        {
            return new BfContextMenu(
                LanguageHelper.GetMenuCaption("Edit"),
                new List<BfContextMenuItem>
                {
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditCut"),
                        KeyboardShortcut.CTRL_("X"),
                        () =>
                        {
                            if (HasMacroFocus)
                            {
                                Cut();
                            }
                        },
                        isEnabled: CanCut()),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditCopy"),
                        KeyboardShortcut.CTRL_("C"),
                        () =>
                        {
                            if (HasMacroFocus)
                            {
                                Copy();
                            }
                        },
                        isEnabled: CanCopy()),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditPaste"),
                        KeyboardShortcut.CTRL_("V"),
                        () =>
                        {
                            if (HasMacroFocus)
                            {
                                Paste();
                            }
                        },
                        isEnabled: CanPaste()),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditDuplicate"),
                        KeyboardShortcut.CTRL_("D"),
                        () =>
                        {
                            if (HasMacroFocus)
                            {
                                Duplicate();
                            }
                        },
                        isEnabled: CanDuplicate()),
                    new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditDelete"),
                        KeyboardShortcut.Delete,
                        () =>
                        {
                            if (_context.Components.Any(c => c.Selected))
                            {
                                DeleteSelectedCompornent();
                            }
                        },
                        isEnabled: _context.Components.Any(c => c.Selected))
                });
        }
    }

    /// <summary>
    /// A single delete item with the same rules as the delete entry in EditMenu.
    /// </summary>
    public BfContextMenuItem DeleteMenuItem
    {
        get
        {
            return new BfContextMenuItem(
                        LanguageHelper.GetMenuCaption("EditDelete"),
                        KeyboardShortcut.Delete,
                        () =>
                        {
                            if (_context.Components.Any(c => c.Selected))
                            {
                                DeleteSelectedCompornent();
                            }
                        },
                        isEnabled: _context.Components.Any(c => c.Selected));
        }
    }

    #endregion
}
