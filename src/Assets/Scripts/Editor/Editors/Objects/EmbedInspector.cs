/*
 * Shows and edits the settings of embed elements in an inspector panel. The current selection is
 * kept in _elements. The panel shows the first element's raw HTML and height, and hides itself
 * unless every selected element is an embed. Edits become ModifyElement pairs that go to the
 * callback passed to SetDeliverEvent, so that must be called before any commit. Height changes
 * commit at once. Typed HTML commits only when the text area loses focus or the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public class EmbedInspector : IElementInspector
{
    /// <summary>
    /// These toggles go to the ToggleManager in Awake, together with the three height values Low,
    /// Medium and High.
    /// </summary>
    [SerializeField] private List<Toggle> heightToggles = new List<Toggle>();
    [SerializeField] private InspectorScrollTextArea rawHtmlTextArea;

    ToggleManager<HightType> heightToggleManager;

    /// <summary>
    /// It starts empty, so UpdateUI hides the panel until a selection arrives.
    /// </summary>
    IEnumerable<Element> _elements = new Element[] { };

    Action<IEnumerable<ModifyElement>> deliverElement;

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        deliverElement = onModify;
    }

    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        // When Algorithm.SequenceReferenceEqual reports that the incoming elements match the
        // current ones, nothing is committed or redrawn.
        if (Algorithm.SequenceReferenceEqual(_elements, elements))
        {
            return;
        }

        // This runs before _elements is replaced, so that pending typed HTML is applied to the
        // elements it was typed for and not to the new selection.
        CommitTextInvokeIfNeeded();

        _elements = elements.ToList();
        UpdateUI();
    }

    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        // Apply returns a lazy query, and each enumeration of it builds new ElementEmbed objects.
        // Listing it once makes the elements delivered here the same objects that are stored in
        // _elements below.
        modifyElements = modifyElements.ToList();
        deliverElement.Invoke(modifyElements);

        // Set new elements from new array. because element require tag and proper id.
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {
        rawHtmlTextArea.InspectorViewportRtf = viewport;
    }

    public override void SetTheme(ThemeType themeType)
    {
    }

    public void CommitTextInvokeIfNeeded()
    {
        // The text is compared only with the first element's RawHtml. If the first element is not
        // an embed, nothing is committed.
        if (_elements.FirstOrDefault() is not ElementEmbed firstEmbed)
        {
            return;
        }

        if (rawHtmlTextArea.text != firstEmbed.Content.RawHtml)
        {
            // The same text is written into every embed in the selection. Non-embed elements are
            // dropped by Apply.
            var result = Apply(_elements,
                content =>
                {
                    content.RawHtml = rawHtmlTextArea.text;
                    return content;
                });
            Commit(result);
        }
    }

    public void OnFocusChanged(bool focus)
    {
        if (!focus)
        {
            CommitTextInvokeIfNeeded();
        }
    }

    /// <summary>
    /// Lazily pairs each embed element with a new ElementEmbed built from f applied to its Content.
    /// Elements of any other type produce no pair.
    /// </summary>
    IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<ElementEmbed.ContentType, ElementEmbed.ContentType> f)
    {
        return elements.Where(e => e.GetElementType() == ElementType.Embed)
            .Cast<ElementEmbed>()
            .Select(e => new ModifyElement()
            {
                oldElement = e,
                newElement = new ElementEmbed(f(e.Content))
            });
    }

    void OnSelectedHeightType(HightType height)
    {
        Debug.Log("OnSelected: " + height);
        var result = Apply(_elements,
            content =>
            {
                content.Height = height;
                return content;
            });
        Commit(result);
    }


    void Awake()
    {
        rawHtmlTextArea.OnFocusChanged += OnFocusChanged;
        heightToggleManager = new ToggleManager<HightType>(
            heightToggles,
            new HightType[] {HightType.Low, HightType.Medium, HightType.High});
        heightToggleManager.OnToggleSelected += OnSelectedHeightType;
    }


    void Start()
    {
        UpdateUI();
    }

    /// <summary>
    /// The panel is hidden when the selection is empty or holds any non-embed element. Otherwise it
    /// is shown with the first element's HTML and height.
    /// </summary>
    void UpdateUI()
    {
        var first = _elements.FirstOrDefault();

        if (first == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (first.GetElementType() != ElementType.Embed)
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (var _element in _elements)
        {
            if (_element.GetElementType() != ElementType.Embed)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        var element = first as ElementEmbed;

        rawHtmlTextArea.text = element.Content.RawHtml;
        heightToggleManager.Select(element.Content.Height);
        gameObject.SetActive(true);
    }
}
