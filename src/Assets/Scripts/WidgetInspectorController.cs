/*
 * Shows the shared title and caption fields for selected widget elements and hosts six
 * type-specific WidgetInspectorBase panels. SetCurrentElements first writes pending title and
 * caption edits to the old selection, then stores the new one, hands it to each panel and
 * refreshes. Edits from the panels and from the text fields all go through Commit, which passes
 * them to the callback set by SetDeliverEvent and replaces the selection with the new elements.
 * The panel is visible only when every selected element is a widget of the same type as the first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UIWidgets;
using Cysharp.Threading.Tasks;
using System.Linq;
using BreakFast;
using Object = UnityEngine.Object;
using Button = UIWidgets.Button;
using File = BreakFast.IO.File;
using InputField = TMPro.TMP_InputField;
using RectTransform = UnityEngine.RectTransform;
using Regex = System.Text.RegularExpressions.Regex;


public class WidgetInspectorController : IElementInspector
{
    public RectTransform CommonContentTransformRef;

    public RectTransform TitleContainerRef;
    public InspectorTextArea InspectorTitleTextAreaRef;

    public LanguageTextHelper CaptionLabelTextHelper;
    public InspectorTextArea InspectorCaptionTextAreaRef;

    public LayoutElement CaptionMarginTopRef;
    public LayoutElement CaptionMarginBottomRef;


    public Sprite NormalBoundSprite;
    public Sprite ActiveBoundSprite;

    [Header("Widget Inspectors")]
    [SerializeField] private DiceWidgetInspector diceWidgetInspector;
    [SerializeField] private TimerWidgetInspector timerWidgetInspector;
    [SerializeField] private CameraWidgetInspector cameraWidgetInspector;
    [SerializeField] private UniverseWidgetInspector universeWidgetInspector;
    [SerializeField] private ChartWidgetInspector chartWidgetInspector;
    [SerializeField] private PictogramWidgetInspector pictogramWidgetInspector;

    /// <summary>
    /// Starts as an empty array so FirstOrDefault works before any selection arrives.
    /// </summary>
    private IEnumerable<Element> _elements = new Element[0];
    private bool _lockUIEvent;
    private System.Action<IEnumerable<ModifyElement>> _deliver;

    private List<string> _camDevices = new List<string>();
    private List<WidgetInspectorBase> widgetInspectors = new List<WidgetInspectorBase>();

    /// <summary>
    /// Title and caption are filled from the first element before the others are checked. Any
    /// non-widget element, or a widget of a different type, hides the whole panel, and the panels'
    /// UpdateUI runs only when all match.
    /// </summary>
    private void UpdateUI()
    {
        var firstElement = this._elements.FirstOrDefault();
        if (firstElement == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        if (firstElement.GetElementType() != ElementType.Widget)
        {
            this.gameObject.SetActive(false);
            return;
        }

        var firstWidget = firstElement as ElementWidget;
        this.InspectorTitleTextAreaRef.text = firstWidget.Content.Title;
        this.InspectorCaptionTextAreaRef.text = firstWidget.Content.Caption;

        foreach (var element in this._elements)
        {
            if (element.GetElementType() != ElementType.Widget)
            {
                this.gameObject.SetActive(false);
                return;
            }

            var ew = element as ElementWidget;
            if (ew.Content.Type != firstWidget.Content.Type)
            {
                this.gameObject.SetActive(false);
                return;
            }
        }

        foreach (var inspector in widgetInspectors)
        {
            inspector.UpdateUI();
        }

        this.gameObject.SetActive(true);
    }

    private void Awake()
    {
        // Filled in Awake so the list is complete before Start subscribes Commit to each panel's
        // CommitElements.
        this.widgetInspectors.Clear();
        this.widgetInspectors.Add(diceWidgetInspector);
        this.widgetInspectors.Add(timerWidgetInspector);
        this.widgetInspectors.Add(cameraWidgetInspector);
        this.widgetInspectors.Add(universeWidgetInspector);
        this.widgetInspectors.Add(chartWidgetInspector);
        this.widgetInspectors.Add(pictogramWidgetInspector);
    }


    private void Start()
    {
        foreach (var inspector in this.widgetInspectors)
        {
            inspector.CommitElements += Commit;
        }

        BindOnFocusChanged(InspectorTitleTextAreaRef);
        BindOnFocusChanged(InspectorCaptionTextAreaRef);

        this.UpdateUI();

        // Rebuilds this object's layout at once instead of waiting for the next layout pass.
        var layout = this.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
    }

    /// <summary>
    /// Runs every frame while the first element is a widget: the title row is hidden for Pictogram
    /// widgets and the caption label switches to the Pictogram section, with UpdateText called only
    /// when the section changes.
    /// </summary>
    private void Update()
    {
        var firstElement = this._elements.FirstOrDefault() as ElementWidget;
        if (firstElement == null)
        {
            return;
        }

        this.TitleContainerRef.gameObject.SetActive(firstElement.Content.Type != WidgetType.Pictogram);
        var captionSection = firstElement.Content.Type == WidgetType.Pictogram
            ? LanguageEnum.SectionType.PictogramWidgetInspector
            : LanguageEnum.SectionType.WidgetInspector;
        if (captionSection != this.CaptionLabelTextHelper.Section)
        {
            this.CaptionLabelTextHelper.Section = captionSection;
            this.CaptionLabelTextHelper.UpdateText();
        }

        // Sets the top margin's preferred height and the bottom margin's preferred width to 24 on
        // each frame.
        var captionMarginHeight = 24f;
        this.CaptionMarginTopRef.preferredHeight = captionMarginHeight;
        this.CaptionMarginBottomRef.preferredWidth = captionMarginHeight;
    }


    private void BindOnFocusChanged(InspectorTextArea inspectorTextArea)
    {
        // Assigns rather than adds the handler, so any earlier OnFocusChanged handler on this text
        // area is replaced; losing focus commits changed text.
        inspectorTextArea.OnFocusChanged = (focus =>
        {
            if (!focus)
            {
                this.CommitTextInvokeIfNeeded();
            }
        });
    }


    private void CommitTextInvokeIfNeeded()
    {
        var isModified = false;
        var firstElement = this._elements.FirstOrDefault() as ElementWidget;
        if (firstElement == null)
        {
            return;
        }

        // The non-short-circuit | evaluates both comparisons, and both are made against the first
        // element only.
        isModified |= 
            this.InspectorTitleTextAreaRef.text != firstElement.Content.Title |
            this.InspectorCaptionTextAreaRef.text != firstElement.Content.Caption;

        if (isModified)
        {
            // Both fields are written to every selected widget: if only the title was edited, the
            // first element's caption, still in the caption field, also replaces the captions of
            // the other selected widgets.
            var modifyElements = WidgetInspectorController.Apply(
                this._elements,
                c =>
                {
                    c.Title = this.InspectorTitleTextAreaRef.text;
                    c.Caption = this.InspectorCaptionTextAreaRef.text;
                    return c;
                });

            this.Commit(modifyElements);
            this.UpdateUI();
        }
    }

    public static void BindSpinnerInputEvents(ref Spinner spinner, System.Action action)
    {
        spinner.onEndEdit.AddListener(value =>
        {
            action.Invoke();
        });
        spinner.onPlusClick.AddListener(() =>
        {
            action.Invoke();
        });
        spinner.onMinusClick.AddListener(() =>
        {
            action.Invoke();
        });
    }

    /// <summary>
    /// Keeps only widget elements, dropping others silently. The result is lazy: f runs and new
    /// ElementWidget objects are built each time it is enumerated, so each enumeration yields fresh
    /// instances.
    /// </summary>
    public static IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<ElementWidget.ContentType, ElementWidget.ContentType> f)
    {
        return elements
            .Where(e => e.GetElementType() == ElementType.Widget)
            .Cast<ElementWidget>()
            .Select(e => new ModifyElement
            {
                oldElement = e,
                newElement = new ElementWidget(f(e.Content))
            });
    }

    /// <summary>
    /// _deliver must be set by SetDeliverEvent first, or this call throws. ToList enumerates
    /// modifyElements again after the callback, so with a lazy sequence from Apply the stored
    /// elements are newly built instances.
    /// </summary>
    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        this._deliver(modifyElements);
        this._elements = modifyElements.Select(e => e.newElement).ToList();
    }

    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {
        foreach (var inspector in this.widgetInspectors)
        {
            inspector.SetViewport(viewport);
        }
        this.InspectorTitleTextAreaRef.SetScrollViewport(viewport);
        this.InspectorCaptionTextAreaRef.SetScrollViewport(viewport);
    }

    public override void SetTheme(ThemeType themeType)
    {
    }

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        this._deliver = onModify;
    }

    /// <summary>
    /// Returns at once when Algorithm.SequenceReferenceEqual accepts the old and new sequences.
    /// Otherwise, text still in the fields is committed to the old selection before the new one is
    /// copied with ToList and passed to every panel.
    /// </summary>
    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        if (Algorithm.SequenceReferenceEqual(this._elements, elements))
        {
            return;
        }

        this.CommitTextInvokeIfNeeded();

        this._elements = elements.ToList();

        foreach (var inspector in this.widgetInspectors)
        {
            inspector.SetCurrentElements(this._elements);
        }

        this.UpdateUI();
    }
}
