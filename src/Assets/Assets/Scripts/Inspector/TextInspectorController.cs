/*
 * Edits the text content and layout options of the selected text elements and hands each change to
 * a delivery callback. A selection arrives through SetCurrentElements. UpdateUI copies the first
 * element's values into the controls and hides the panel unless every element is text. Each
 * control handler builds ModifyElement pairs with Apply and passes them to Commit, which delivers
 * the pairs and points _elements at the new instances so later edits build on them. Typed text is
 * mirrored into the elements every frame in Update, and is committed only when a text area loses
 * focus or the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine.UI;
using UnityEngine;
using Action = UnityEngine.Events.UnityAction;

public class TextInspectorController : IElementInspector
{
    [Header("TextAreas")]
    public InspectorTextArea InspectorCaptionTextAreaRef;
    public InspectorScrollTextArea InspectorMainTextAreaRef;
    
    [Header("TextStyles")]
    public TextStyleMenuControl MainTextStyleMenuRef;
    public TextStyleMenuControl CaptionTextStyleMenuRef;
    public FontStyleDropdownList MainTextFontStyleListRef;
    public FontStyleDropdownList CaptionTextFontStyleListRef;
    
    public InspectorTextArea InspectorLinkToURLAreaRef;
    [HideInInspector]
    public ScrollRect InspectorScrollRectRef;
    
    
    public List<Toggle> FontSizeToggleRefs;
    public List<Toggle> HeightToggleRefs;
    public List<Toggle> AlignVToggleRefs;
    public List<Toggle> AlignHToggleRefs;

    private ToggleManager<BreakFast.TextSizeMode> _FontSizeToggleManager;
    private ToggleManager<BreakFast.HightType> _HeightToggleManager;
    private ToggleManager<BreakFast.TextVerticalAlignmentMode> _AlignVToggleManager;
    private ToggleManager<BreakFast.TextAlignmentMode> _AlignHToggleManager;

    public Toggle LinkToURLRef;
    
    /// <summary>
    /// Starts as an empty array so FirstOrDefault yields null and the text paths return early until
    /// a selection arrives.
    /// </summary>
    private IEnumerable<BreakFast.Element> _elements = new BreakFast.Element[0];
    /// <summary>
    /// Receives every batch of old/new pairs built by Commit, so it must be set through
    /// SetDeliverEvent before any edit is committed.
    /// </summary>
    private Action<IEnumerable<ModifyElement>> _deliver;

    /// <summary>
    /// Raised while UpdateUI writes LinkToURLRef.isOn, so the onValueChanged callback that write
    /// raises in OnChangeLinkToURL does not commit a change the user never made.
    /// </summary>
    private bool _lockUIEvent = false;

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        this._deliver = onModify;
    }

    public override void SetCurrentElements(IEnumerable<BreakFast.Element> elements)
    {
        // Reselecting the same elements would otherwise commit pending text and rebuild the
        // controls for no change.
        if (Algorithm.SequenceReferenceEqual(_elements, elements))
            return;
        
        // Pending text edits are committed before the swap, because the commit reads the old
        // _elements while the text areas still hold the typed text.
        this.CommitTextInvokeIfNeeded();
        // Copied to a list so the stored selection stays fixed even if the caller's sequence
        // changes later.
        this._elements = elements.ToList();
        this.UpdateUI();
    }

    /// <summary>
    /// Sends a batch of edits and adopts the results: ResetMutable runs on the outgoing text
    /// elements first, then the batch is delivered, and finally _elements points at the new
    /// elements. Non-text elements drop out of _elements here, because Apply only produces pairs
    /// for text elements.
    /// </summary>
    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        // ResetMutable
        foreach (var element in _elements)
        {
            if (element is ElementText textElement)
            {
                textElement.ResetMutable();
            }
        }
        
        // Apply returns a lazy query; materialising it here makes the delivered pairs and the
        // stored newElement values the same instances, instead of a second freshly constructed
        // set.
        modifyElements = modifyElements.ToList();
        this._deliver(modifyElements);
    
        this._elements = modifyElements.Select(e => e.newElement).ToList();
    }

    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {
        this.InspectorScrollRectRef = inspectorScrollRect;
        this.InspectorMainTextAreaRef.InspectorViewportRtf = viewport;
        this.InspectorCaptionTextAreaRef.Viewport = viewport;
        this.InspectorLinkToURLAreaRef.Viewport = viewport;
    }

    public override void SetTheme(BreakFast.ThemeType themeType)
    {
        this.MainTextFontStyleListRef.ThemeType = themeType;
        this.CaptionTextFontStyleListRef.ThemeType = themeType;
    }

    public void SetFocus(bool SelectAll)
    {
        this.InspectorMainTextAreaRef.ForceFocus(SelectAll);
    }

    /// <summary>
    /// Fills every control from the first element only, and hides the panel afterwards if the
    /// selection is mixed. Example: a text element followed by a non-text element still writes the
    /// text values, but the object ends inactive.
    /// </summary>
    void UpdateUI()
    {
        var firstElement = this._elements.FirstOrDefault();
        
        if (firstElement == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (firstElement.GetElementType() == ElementType.Text)
        {
            var elementText = firstElement as ElementText;
            this.MainTextStyleMenuRef.Select(elementText.Content.ContentTextBullet);
            this.CaptionTextStyleMenuRef.Select(elementText.Content.CaptionBullet);
            this.MainTextFontStyleListRef.ApplySelection(elementText.Content.ContentTextFontType);
            this.CaptionTextFontStyleListRef.ApplySelection(elementText.Content.CaptionFontType);
            // The toggle managers switch their toggles without raising OnToggleSelected, so
            // filling the controls commits nothing.
            this._FontSizeToggleManager.Select(elementText.Content.TextSize);
            this._HeightToggleManager.Select(elementText.Content.TextHeight);
            this._AlignVToggleManager.Select(elementText.Content.TextVerticalAlignment);
            this._AlignHToggleManager.Select(elementText.Content.TextAlignment);
            _lockUIEvent = true;
            this.LinkToURLRef.isOn = elementText.Content.LinkToURL;
            _lockUIEvent = false;
            // Setting the text areas does not commit; a commit happens only once
            // CommitTextInvokeIfNeeded finds an area that differs from the element content.
            this.InspectorMainTextAreaRef.text = elementText.Content.ContentText;
            this.InspectorCaptionTextAreaRef.text = elementText.Content.Caption;
            this.InspectorLinkToURLAreaRef.text = elementText.Content.LinkedURL;
        }
        
        if (!_elements.All(e => e.GetElementType() == ElementType.Text))
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Creates the toggle managers and wires every handler; UpdateUI runs last because it calls
    /// Select on those managers.
    /// </summary>
    private void Start()
    {
        MainTextStyleMenuRef.OnSelectedTextBullet += OnSelectedMainTextBullet;
        CaptionTextStyleMenuRef.OnSelectedTextBullet += OnSelectedCaptionTextBullet;
        
        // Each values array pairs with its toggle list by index, so the first toggle in
        // FontSizeToggleRefs means Small, the second Regular and the third Large. Reordering
        // either side changes which value a toggle commits.
        this._FontSizeToggleManager = new ToggleManager<BreakFast.TextSizeMode>(
            this.FontSizeToggleRefs,
            values: new[] { BreakFast.TextSizeMode.Small, BreakFast.TextSizeMode.Regular, BreakFast.TextSizeMode.Large });
        this._FontSizeToggleManager.OnToggleSelected += OnSelectedTextSize;
        
        this._HeightToggleManager = new ToggleManager<BreakFast.HightType>(
            this.HeightToggleRefs,
            values: new[] { BreakFast.HightType.Low, BreakFast.HightType.Medium, BreakFast.HightType.High });
        this._HeightToggleManager.OnToggleSelected += OnSelectedHeight;
        
        this._AlignVToggleManager = new ToggleManager<BreakFast.TextVerticalAlignmentMode>(
            this.AlignVToggleRefs,
            values: new[] { BreakFast.TextVerticalAlignmentMode.Top, BreakFast.TextVerticalAlignmentMode.Center, BreakFast.TextVerticalAlignmentMode.Bottom });
        this._AlignVToggleManager.OnToggleSelected += OnSelectedTextAlignV;
        
        this._AlignHToggleManager = new ToggleManager<BreakFast.TextAlignmentMode>(
            this.AlignHToggleRefs,
            values: new[] { BreakFast.TextAlignmentMode.Left, BreakFast.TextAlignmentMode.Center, BreakFast.TextAlignmentMode.Right });
        this._AlignHToggleManager.OnToggleSelected += OnSelectedTextAlignH;
        
        this.LinkToURLRef.onValueChanged.AddListener(OnChangeLinkToURL);
        
        // Shared by all three text areas: losing focus in any of them compares every area with the
        // first element and commits each field that changed.
        var onFocusChanged = new Action<bool>(focus =>
        {
            if (focus == false)
                this.CommitTextInvokeIfNeeded();
        });
        
        this.InspectorMainTextAreaRef.OnFocusChanged = onFocusChanged;
        this.InspectorCaptionTextAreaRef.OnFocusChanged = onFocusChanged;
        this.InspectorLinkToURLAreaRef.OnFocusChanged = onFocusChanged;
        
        this.MainTextFontStyleListRef.OnClickItem += OnSelectedMainTextFontType;
        this.CaptionTextFontStyleListRef.OnClickItem += OnSelectedCaptionTextFontType;
        
        this.UpdateUI();
    }
    /// <summary>
    /// Runs every frame. The live text of the main and caption areas is stored as the first
    /// element's EdittingText and EdittingCaption, and is copied to every text element only while
    /// it differs from the committed content.
    /// </summary>
    private void Update()
    {
        var elementText = this._elements.FirstOrDefault() as ElementText;
        
        if (elementText == null)
            return;

        elementText.EdittingText = this.InspectorMainTextAreaRef.text;
        elementText.EdittingCaption = this.InspectorCaptionTextAreaRef.text;
        
        foreach (var element in _elements)
        {
            if (element.GetElementType() == ElementType.Text)
            {
                var textElement = element as ElementText;
                if (elementText.EdittingText != elementText.Content.ContentText)
                {
                    textElement.EdittingText = elementText.EdittingText;
                }

                if (elementText.EdittingCaption != elementText.Content.Caption)
                {
                    textElement.EdittingCaption = elementText.EdittingCaption;
                }
            }
        }
        
        // While either font dropdown is open, the inspector stops scrolling and all three text
        // areas are hidden.
        var someScreenSelectOpened = this.MainTextFontStyleListRef.IsOpen || this.CaptionTextFontStyleListRef.IsOpen;

        this.InspectorScrollRectRef.enabled = !someScreenSelectOpened;
        
        this.InspectorMainTextAreaRef.HideTextArea = someScreenSelectOpened;
        this.InspectorCaptionTextAreaRef.HideTextArea = someScreenSelectOpened;
        this.InspectorLinkToURLAreaRef.HideTextArea = someScreenSelectOpened;
    }
    
    /// <summary>
    /// Compares each text area with the first element's committed value and commits the main text,
    /// caption and URL as separate batches, one Commit per changed field. The debug lines log the
    /// current selection and both sides of each comparison.
    /// </summary>
    public void CommitTextInvokeIfNeeded()
    {
        for (int i = 0; i < this._elements.Count(); i++)
        {
            var element = this._elements.ElementAt(i);
            Debug.Log($"Element[{i}]: {element}");
        }
        
        var elementText = this._elements.FirstOrDefault() as ElementText;
        if (elementText == null)
            return;


        Debug.Log("CommitTextInvokeIfNeeded");
        Debug.Log("ContentText: " + this.InspectorMainTextAreaRef.text + ", " + elementText.Content.ContentText);
        Debug.Log("Caption: " + this.InspectorCaptionTextAreaRef.text + ", " + elementText.Content.Caption);
        Debug.Log("LinkedURL: " + this.InspectorLinkToURLAreaRef.text + ", " + elementText.Content.LinkedURL);

        if (this.InspectorMainTextAreaRef.text != elementText.Content.ContentText)
        {
            var modifyElements = Apply(_elements, c => { c.ContentText = this.InspectorMainTextAreaRef.text; return c; });
            Commit(modifyElements);
        }
        
        if (this.InspectorCaptionTextAreaRef.text != elementText.Content.Caption)
        {
            var modifyElements = Apply(_elements, c => { c.Caption = this.InspectorCaptionTextAreaRef.text; return c; });
            Commit(modifyElements);
        }

        if (this.InspectorLinkToURLAreaRef.text != elementText.Content.LinkedURL)
        {
            var modifyElements = Apply(_elements, c => { c.LinkedURL = this.InspectorLinkToURLAreaRef.text; return c; });
            Commit(modifyElements);
        }
    }

    /// <summary>
    /// Builds one old/new pair per text element by passing its Content through f and wrapping the
    /// result in a new ElementText; non-text elements yield nothing. The query is lazy, so f runs
    /// only when the result is enumerated, which Commit does once with ToList.
    /// </summary>
    IEnumerable<ModifyElement> Apply(IEnumerable<BreakFast.Element> elements, Func<ElementText.ContentType, ElementText.ContentType> f)
    {
        return elements
            .Where(e => e.GetElementType() == ElementType.Text)
            .Cast<ElementText>()
            .Select(e => new ModifyElement()
            {
                oldElement = e,
                newElement = new ElementText(f(e.Content))
            });
    }

    /// <summary>
    /// Every toggle and menu handler follows this pattern: set a single content field on every
    /// selected text element and commit the whole batch. Example: picking Large with three text
    /// elements selected delivers three pairs, each with TextSize set to Large.
    /// </summary>
    void OnSelectedTextSize(BreakFast.TextSizeMode size)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.TextSize = size;
            return content;
        });
        Commit(modifyElements);
    }

    void OnSelectedMainTextBullet(TextBulletMode mode)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.ContentTextBullet = mode;
            return content;
        });
        Commit(modifyElements);
    }
    
    void OnSelectedCaptionTextBullet(TextBulletMode mode)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.CaptionBullet = mode;
            return content;
        });
        Commit(modifyElements);
    }

    void OnSelectedHeight(BreakFast.HightType height)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.TextHeight = height;
            return content;
        });
        Commit(modifyElements);
    }
    
    void OnSelectedTextAlignV(BreakFast.TextVerticalAlignmentMode align)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.TextVerticalAlignment = align;
            return content;
        });
        Commit(modifyElements);
    }

    void OnSelectedTextAlignH(BreakFast.TextAlignmentMode align)
    {
        var modifyElements = Apply(_elements, content => 
        {
            content.TextAlignment = align;
            return content;
        });
        Commit(modifyElements);
    }

    void OnChangeLinkToURL(bool isOn)
    {
        // Skips the change raised by UpdateUI while it syncs the toggle to the selection.
        if (_lockUIEvent)
            return;
        
        var modifyElements = Apply(_elements, content => 
        {
            content.LinkToURL = isOn;
            return content;
        });
        Commit(modifyElements);
    }

    public void OnClickOpenLinkButton()
    {
        var url = InspectorLinkToURLAreaRef.text;
        // Only a non-empty URL is passed to Algorithm.SafeOpen; null or empty text does nothing.
        if (url != null && url.Length > 0)
            Algorithm.SafeOpen(url);
    }

    public void OnSelectedMainTextFontType(BreakFast.ElementFontType fontType)
    {
        var modifyElements = Apply(_elements, content =>
        {
            content.ContentTextFontType = fontType;
            return content;
        });
        Commit(modifyElements);
    }
    
    public void OnSelectedCaptionTextFontType(BreakFast.ElementFontType fontType)
    {
        var modifyElements = Apply(_elements, content =>
        {
            content.CaptionFontType = fontType;
            return content;
        });
        Commit(modifyElements);
    }
}
