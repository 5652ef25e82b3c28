/*
 * Edits the display settings of selected image elements from an inspector panel and hands each
 * change out as old/new element pairs. Each UI callback builds its changes through Apply and
 * passes them to Commit. Commit delivers them to the handler given to SetDeliverEvent, replaces
 * the held selection with the new elements, and the panel is then refreshed through UpdateUI.
 * Three sub-inspectors share the selection and commit through the same Commit. The caption is
 * written back only when its text area loses focus or the selection changes, so a pending edit is
 * flushed before a new selection replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BreakFast;
using Debug = UnityEngine.Debug;

public class ImageInspectorController : IElementInspector
{
    [SerializeField] List<Toggle> heightToggles = new();
    
    [SerializeField] List<Toggle> clippingToggles = new();

    [SerializeField] List<Toggle> alignmentToggles = new();
    [SerializeField] private VideoInspector videoInspector;

    [SerializeField] private SingleImageInspector singleImageInspector;
    
    [SerializeField] private WebVideoInspector webVideoInspector;
    
    [Header("Common UI")]
    [SerializeField] InspectorTextArea captionTextArea;
    
    [SerializeField] Sprite[] alignmentSprites = new Sprite[0];
    [SerializeField] Image alignmentImage;
    [SerializeField] CanvasGroup alignmentGroup;
    [SerializeField] RectTransform videoTogglesTransform;
    [SerializeField] RectTransform linkToURLTranform;
    [SerializeField] Toggle linkToURLToggle;
    [SerializeField] InspectorTextArea linkToURLTextArea;
    [SerializeField] Button openUrlButton;
    
    /// <summary>
    /// Starts empty, so UpdateUI finds no first element and hides the panel until a selection
    /// arrives.
    /// </summary>
    IEnumerable<Element> _elements = new Element[0];

    /// <summary>
    /// Set through SetDeliverEvent; Commit invokes it without a null check, so it must be assigned
    /// before any change is committed.
    /// </summary>
    Action<IEnumerable<ModifyElement>> _deliver;
    
    List<ImageInspectorBase> inspectors = new();

    ToggleManager<HightType> heightToggleManager;
    ToggleManager<ClipMode> clipModeToggleManager;
    ToggleManager<AlignmentMode> alignmentToggleManager;

    /// <summary>
    /// This order is shared by the alignment toggles and by alignmentSprites, so CenterTop at index
    /// 2 maps to both the third toggle's value and alignmentSprites[2].
    /// </summary>
    static readonly ReadOnlyCollection<AlignmentMode> ImageCrops = new(
        new List<AlignmentMode>()
        {
            AlignmentMode.CenterMiddle,
            AlignmentMode.LeftMiddle,
            AlignmentMode.CenterTop,
            AlignmentMode.RightMiddle,
            AlignmentMode.CenterBottom,
        }
    );

    /// <summary>
    /// Non-image elements are filtered out, so the result has one pair per image element. ToList
    /// runs the callers' editing lambdas once, here. Commit enumerates the result twice, and a lazy
    /// sequence would build a different set of new elements for _elements than the set that was
    /// delivered.
    /// </summary>
    public static IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<ElementImage.ContentType, ElementImage.ContentType> f)
    {
        return elements.Where(e => e.GetElementType() == ElementType.Image)
            .Cast<ElementImage>()
            .Select(e =>
            {
                var newElement = new ElementImage(f(e.Content),false);
                return new ModifyElement()
                {
                    oldElement = e,
                    newElement = newElement,
                };
            })
            .ToList();
    }

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        _deliver = onModify;
    }

    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        // Skips all work when the incoming selection matches the held one by
        // SequenceReferenceEqual.
        if (_elements.SequenceReferenceEqual(elements))
        {
            return;
        }
        // Flushes an unsaved caption against the old selection first; replacing _elements earlier
        // would write that caption onto the new selection instead.
        CommitTextInvokeIfNeeded();
        _elements = elements.ToList();
        foreach (var inspectorBase in inspectors)
        {
            inspectorBase.SetCurrentElements(elements);
        }
        UpdateUI();
    }

    void CommitTextInvokeIfNeeded()
    {
        // There is nothing to flush when the selection is empty or starts with a non-image
        // element.
        if (!(_elements.FirstOrDefault() is ElementImage firstImage))
        {
            return;
        }

        // Only the first image's caption is compared, but the text is then written to every image
        // element in the selection.
        if (captionTextArea.text != firstImage.Content.Caption)
        {
            var modifications =Apply(_elements, c =>
            {
                c.Caption = captionTextArea.text;
                return c;
            });
            Commit(modifications);
        }
    }

    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        _deliver(modifyElements);
        // Because Apply drops non-image elements, the held selection afterwards contains only the
        // new image elements, which later edits build on.
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }
    
    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {
        captionTextArea.Viewport = viewport;
        foreach (var inspector in inspectors)
        {
            inspector.SetViewport(viewport);
        }
    }

    public override void SetTheme(ThemeType themeType)
    {
    }
    
    void OnChangedFocus(bool focus)
    {
        if (!focus)
        {
            CommitTextInvokeIfNeeded();
        }
    }

    void OnSelectedHeightType(HightType height)
    {
        var commands = Apply(_elements, content =>
        {
            content.Height = height;
            return content;
        });
        Commit(commands);
        UpdateUI();
    }

    void OnSelectedClipping(ClipMode clipMode)
    {
        var commands = Apply(_elements, content =>
        {
            content.Clip = clipMode;
            return content;
        });
        Commit(commands);
        UpdateUI();
    }
    
    void OnSelectedLinkToURL(bool enable)
    {
        var commands = Apply(_elements, content =>
        {
            content.LinkToURL = enable;
            return content;
        });
        Commit(commands);
        UpdateUI();
    }
    
    void OnFocusChangedLinkToURL(bool focus)
    {
        // The URL text is committed only when the field loses focus.
        if(focus) return;
        var commands =Apply(_elements, content =>
        {
            content.LinkedURL = linkToURLTextArea.text;
            return content;
        });
        Commit(commands);
        UpdateUI();
    }

    void OnSelectedImageType(ImageType imageType)
    {
        // SingleImage is rejected with an error and nothing is committed.
        if (imageType == ImageType.SingleImage)
        {
            Debug.LogError("[ImageInspectorController] ImageType.Single is not supported.");
            return;
        }
        var commands = Apply(_elements, content =>
        {
            content.Type = imageType;
            return content;
        });
        
        Commit(commands);
        UpdateUI();
    }

    void OnClickedOpenUrl()
    {
        // Does nothing when the URL text is null, empty or whitespace only.
        if(string.IsNullOrEmpty(linkToURLTextArea.text) || string.IsNullOrWhiteSpace(linkToURLTextArea.text)) return;
        Application.OpenURL(linkToURLTextArea.text);
    }
    
    void OnSelectedAlignmentMode(AlignmentMode mode)
    {
        // Any mode not listed in ImageCrops is logged and replaced by CenterMiddle before it is
        // committed.
        if (!ImageCrops.Contains(mode))
        {
            Debug.LogError("[ImageInspectorController] Invalid AlignmentMode. " + mode);
            mode = AlignmentMode.CenterMiddle;
        }
        var commands = Apply(_elements, content =>
        {
            content.CropPosition = mode;
            return content;
        });
        
        Commit(commands);
        UpdateUI();
    }

    Sprite GetAlignmentSprites(AlignmentMode alignmentMode)
    {
        try
        {
            // IndexOf returns -1 for a mode outside ImageCrops, and an index past the array's end
            // also throws; both cases fall back to the first sprite, or to null when the array is
            // empty.
            return alignmentSprites[ImageCrops.IndexOf(alignmentMode)];
        }
        catch (Exception)
        {
            return alignmentSprites.FirstOrDefault();
        }
    }
    
    void UpdateUI()
    {
        // The panel hides itself when the selection is empty, starts with a non-image, contains
        // any non-image or mixes image types; otherwise it shows the first image's values.
        var element = _elements.FirstOrDefault();
        if (element == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (element.GetElementType() != ElementType.Image)
        {
            gameObject.SetActive(false);
            return;
        }
        
        var firstImage = element as ElementImage;
        captionTextArea.text = firstImage.Content.Caption;

        foreach (var c in _elements)
        {
            // 複数選択時に異なる要素がある場合は非表示
            if (c.GetElementType() != ElementType.Image)
            {
                gameObject.SetActive(false);
                return;
            }

            if ((c as ElementImage).Content.Type != firstImage.Content.Type)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        heightToggleManager.Select(firstImage.Content.Height);
        clipModeToggleManager.Select(firstImage.Content.Clip);
        
        // The alignment controls are enabled only for Fill, Circle and Square clipping, and are
        // dimmed to 0.4 alpha and made non-interactable for every other mode.
        if (firstImage.Content.Clip == ClipMode.Fill || 
            firstImage.Content.Clip == ClipMode.Circle ||
            firstImage.Content.Clip == ClipMode.Square)
        {
            alignmentToggleManager.Select(firstImage.Content.CropPosition);
            alignmentGroup.alpha = 1;
            alignmentGroup.interactable = true;
            alignmentImage.sprite = GetAlignmentSprites(firstImage.Content.CropPosition);
        }
        else
        {
            alignmentToggleManager.Select(AlignmentMode.Center); // 前回クリップしていたものの影響を受けないように、Centerに変更しておく
            alignmentGroup.alpha = 0.4f;
            alignmentGroup.interactable = false;
            alignmentImage.sprite = GetAlignmentSprites(AlignmentMode.CenterMiddle);
        }

        foreach (var inspector in inspectors)
        {
            inspector.UpdateUI();
        }
        
        // The link-to-URL row appears only for SingleImage content.
        linkToURLTranform.gameObject.SetActive(firstImage.Content.Type == ImageType.SingleImage);
        // Sets the toggle without firing onValueChanged, so a refresh does not call
        // OnSelectedLinkToURL and start another commit and refresh.
        linkToURLToggle.SetIsOnWithoutNotify(firstImage.Content.LinkToURL);
        linkToURLTextArea.text = firstImage.Content.LinkedURL;
        
        gameObject.SetActive(true);
    }

    private void Awake()
    {
        // Filled here so Start can subscribe to each sub-inspector's CommitElements;
        // SetCurrentElements and SetViewport also forward to this list.
        inspectors.Clear();
        inspectors.Add(singleImageInspector);
        inspectors.Add(videoInspector);
        inspectors.Add(webVideoInspector);
    }

    private void Start()
    {
        foreach (var inspector in inspectors)
        {
            // Sub-inspector changes go through the same Commit, so they reach the handler and
            // update the held selection just like local edits.
            inspector.CommitElements += Commit;
        }
        
        heightToggleManager = new ToggleManager<HightType>(heightToggles, new []
        {
            HightType.Low,
            HightType.Medium,
            HightType.High,
        });
        
        clipModeToggleManager = new ToggleManager<ClipMode>(clippingToggles, new []
        {
            ClipMode.Fill,
            ClipMode.Fit,
            ClipMode.Circle,
            ClipMode.Square,
            ClipMode.Block,
        });
        
        // Reuses ImageCrops so the toggle values keep the same order as alignmentSprites.
        alignmentToggleManager = new ToggleManager<AlignmentMode>(alignmentToggles, ImageCrops.ToArray());
        
        captionTextArea.OnFocusChanged += OnChangedFocus;
        heightToggleManager.OnToggleSelected += OnSelectedHeightType;
        clipModeToggleManager.OnToggleSelected += OnSelectedClipping;
        alignmentToggleManager.OnToggleSelected += OnSelectedAlignmentMode;
        linkToURLToggle.onValueChanged.AddListener(OnSelectedLinkToURL);
        linkToURLTextArea.OnFocusChanged += OnFocusChangedLinkToURL;
        openUrlButton.onClick.AddListener(OnClickedOpenUrl);

        // Runs after the toggle managers are created, since UpdateUI calls Select on them.
        UpdateUI();
    }
    
    
}
