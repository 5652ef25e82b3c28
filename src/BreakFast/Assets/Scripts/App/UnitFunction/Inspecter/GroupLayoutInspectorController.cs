/*
 * Inspector panel that sets the layout of the selected elements: vertical, or one of several grid
 * or frame variants chosen through toggle groups. SetCurrentElements stores a snapshot and
 * refreshes the toggles from the first element. A user selection builds one ModifyElement per
 * element with updated common content. If any element would change, it sends them through the
 * callback from SetDeliverEvent and adopts the new elements as current. The toggle managers are
 * created in Start, which then refreshes the UI once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;

public class GroupLayoutInspectorController : IElementInspector {
    /// <summary>
    /// Starts empty, so UpdateUI hides the panel until elements arrive.
    /// </summary>
    private IEnumerable<Element> _elements = new Element[] { };

    private Action<IEnumerable<ModifyElement>> _deliver;
    /// <summary>
    /// Set by each selection handler just before Commit; false when every element already has the
    /// chosen layout.
    /// </summary>
    private bool                               _sendEvent;

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify) {
        _deliver = onModify;
    }

    public override void SetViewport(UnityEngine.RectTransform viewport, UnityEngine.UI.ScrollRect inspectorScrollRect) {
        return;
    }

    private IEnumerable<ModifyElement> Apply(IEnumerable<Element>                   elements,
                                             Func<Element.CommonContentType,
                                                  Element.CommonContentType> func) {
        // The sequence is lazy and func runs only when it is enumerated. When Commit returns
        // early, no new content is ever built.
        return elements.Select(element => new ModifyElement {
            oldElement = element, newElement = element.SetCommonContent(func(element.CommonContent))
        });
    }

    public override void SetCurrentElements(IEnumerable<Element> elements) {
        // The same instances in the same order skip the refresh, so repeated calls do not reset
        // the toggles.
        if (Algorithm.SequenceReferenceEqual(_elements, elements)) { return; }

        // ToList fixes a snapshot, so later changes to the caller's sequence do not affect this
        // panel.
        _elements = elements.ToList();
        UpdateUI();
    }

    private void UpdateUI() {
        if (_elements.Count() == 0) {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);
        var firstElement = _elements.First();

        // The toggles reflect only the first element, even when other selected elements use a
        // different layout.
        switch (firstElement.CommonContent.ElementLayout) {
            case ElementLayoutType.Vertical:
                // SetIsOnWithoutNotify does not fire onValueChanged, so showing the current state
                // does not commit anything.
                VerticalToggleRef.SetIsOnWithoutNotify(true);
                return;

            case ElementLayoutType.Horizontal:
                UnityEngine.Debug.Log("Horizontal Layout is not supported.");
                return;

            case ElementLayoutType.Grid:
                _gridToggleManager.Select(firstElement.CommonContent.GridLayout);
                return;

            case ElementLayoutType.Frame:
                _frameToggleManager.Select(firstElement.CommonContent.FrameLayout);
                return;

            default:
                return;
        }
    }

    //-----------------------------------------------------------------

    void Start() {
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<UnityEngine.RectTransform>());

        var mainController = UnityEngine.GameObject.Find("MainController").GetComponent<MainController>();

        //-------------------------------------------------------------
        VerticalToggleRef.onValueChanged.AddListener(value => {
                                                         // Only a toggle turning on commits; the false event
                                                         // from a toggle turning off is ignored.
                                                         if (value) {
                                                             OnSelectedLayout(ElementLayoutType.Vertical);
                                                         }
                                                     });
        //-------------------------------------------------------------
        _gridToggleManager = new ToggleManager<GridLayoutType>(
            GridToggleRefs,
            new[] {
                GridLayoutType.Tile2, GridLayoutType.Tile3, GridLayoutType.Tile4,
                GridLayoutType.ListLeft, GridLayoutType.ListRight, GridLayoutType.WingEdge
            });
        // Grid and frame handlers set both the layout type and the variant, so picking a variant
        // also switches the layout.
        _gridToggleManager.OnToggleSelected += OnSelectedGridDetails;

        //-------------------------------------------------------------
        _frameToggleManager = new ToggleManager<FrameLayoutType>(
            FrameToggleRefs,
            new[] {
                FrameLayoutType.StepLeft, FrameLayoutType.StepRight,
                FrameLayoutType.BrickTop, FrameLayoutType.BrickBottom
            });
        _frameToggleManager.OnToggleSelected += OnSelectedFrameDetails;

        UpdateUI();
    }

    //-------------------------------------------------------------
    // ElementLayoutType
    [UnityEngine.Header("Vertical")] public UnityEngine.UI.Toggle VerticalToggleRef;

    //-------------------------------------------------------------
    // ElementLayout : Grid
    [UnityEngine.Header("Grid")] public List<UnityEngine.UI.Toggle> GridToggleRefs;
    private ToggleManager<GridLayoutType> _gridToggleManager;
    //-------------------------------------------------------------

    //-------------------------------------------------------------
    // ElementLayout : Frame
    [UnityEngine.Header("Frame")] public List<UnityEngine.UI.Toggle> FrameToggleRefs;
    private ToggleManager<FrameLayoutType> _frameToggleManager;

    //-------------------------------------------------------------
    // Functions
    //-------------------------------------------------------------

    public void Commit(IEnumerable<ModifyElement> modifyElements) {
        // When no element would change, nothing is delivered and the current elements are kept.
        if (_sendEvent == false) { return; }

        modifyElements = modifyElements.ToList();
        // SetDeliverEvent must have been called first, because _deliver is invoked without a null
        // check.
        _deliver(modifyElements);

        // Adopts the new elements, so the next change check compares against the updated layout.
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    private void OnSelectedLayout(ElementLayoutType layout) {
        // For example, if three elements are all Vertical and Vertical is chosen, this is false
        // and nothing is sent.
        _sendEvent = _elements.Any(e => e.ElementLayout != layout);

        var modifyElements = Apply(_elements,
                                   content => {
                                       content.ElementLayout = layout;
                                       return content;
                                   });

        Commit(modifyElements);

        var firstElement = _elements.First();
    }

    private void OnSelectedGridDetails(GridLayoutType grid) {
        // Counts as a change if any element is not in grid layout or uses another variant. For
        // example, all elements on Grid/Tile2 with Tile3 picked gives true.
        _sendEvent = _elements.Any(e => e.ElementLayout != ElementLayoutType.Grid ||
                                        e.CommonContent.GridLayout != grid);

        var modifyElements = Apply(_elements,
                                   content => {
                                       // Setting both fields moves elements from any layout into
                                       // grid with the chosen variant.
                                       content.ElementLayout = ElementLayoutType.Grid;
                                       content.GridLayout    = grid;
                                       return content;
                                   });

        Commit(modifyElements);
    }

    private void OnSelectedFrameDetails(FrameLayoutType frame) {
        // Same rule as for grid, checked against Frame and the chosen frame variant.
        _sendEvent = _elements.Any(e => e.ElementLayout != ElementLayoutType.Frame ||
                                        e.CommonContent.FrameLayout != frame);

        var modifyElements = Apply(_elements,
                                   content => {
                                       content.ElementLayout = ElementLayoutType.Frame;
                                       content.FrameLayout   = frame;
                                       return content;
                                   });

        Commit(modifyElements);
    }

    public override void SetTheme(ThemeType themeType) {
        
    }
}
