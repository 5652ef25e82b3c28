/*
 * Drives an inspector panel that edits the color and background of the selected elements. The host
 * passes in a selection through SetCurrentElements and a callback through SetDeliverEvent. Each UI
 * event builds old/new ModifyElement pairs with Apply (shared content, any element type) or
 * ApplyElementText (text elements only). Commit sends those pairs to the callback and keeps the
 * new elements as the current selection, and UpdateUI then redraws the panel from the first
 * element. For text elements with no theme color, a background image or video can be imported. The
 * video is previewed in an AVPro MediaPlayer whose slider and timecode are kept in step by Update.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using BreakFast;
using TMPro;
using System.IO;
using File = BreakFast.IO.File;

public class ColorInspectorController : IElementInspector
{ 
    [Header("Bindings")]
    public Image PlainImageRef;
    public Image SubImageRef;
    public Image PrimalImageRef;
    public List<Toggle> ColorToggleRefs;
    public Toggle BackgroundImageToggleRef;
    public Toggle BackgroundVideoToggleRef;
    public RectTransform OverLayFilterTransform;
    public Toggle OverLayFilter;
    public RectTransform ColorsTransform;

    // Background
    public RectTransform BackgroundTransform;
    public RectTransform BackgroundContentInspector;
    public RectTransform BackgroundImageInspector;
    public RectTransform BackgroundVideoInspector;

    [Header("BackgroundImageInspector")]
    public Image BackgroundImage;
    public Button ImportImageButton;
    public Button MediaSelecterButton;
    public Button ExportImageButton;
    public Toggle BlurToggle;
    public Toggle InverseTextColorToggle;
    
    [Header("BackgroundVideoInspector")]
    public MediaPlayer videoPlayer;
    public DisplayUGUI renderVideoImage;
    public Image backgroundVideoImage;
    public Image errorIconImage;
    
    public Button importVideoButton;
    public Slider videoSlider;
    public SeekbarEventHandler videoSliderEventHandler;
    public Button playButton;
    public TextMeshProUGUI timecodeText;
    public Button revealButton;
    public TextMeshProUGUI fileNameText;
    
    public Sprite playSprite;
    public Sprite pauseSprite;
    
    [Header("Warn FileSize")]
    [SerializeField] RectTransform fileSizeWarnTransform;
    [SerializeField] TextMeshProUGUI fileSizeText;
    [SerializeField] TextMeshProUGUI fileSizeWarnText;
    
    /// <summary>
    /// Alpha given to the theme swatches that are not selected, applied in SetTheme.
    /// </summary>
    [SerializeField] float disableColorAlpha = 0.3f;
    [SerializeField] Color fileSizeColor = Color.white;
    [SerializeField] Color fileSizeWarnColor = Color.red;
    
    /// <summary>
    /// Checked by OnChangeOverlayFilter, which returns early while it is true.
    /// </summary>
    bool _lockUIEvent;

    /// <summary>
    /// Current selection; UpdateUI and every handler read only this list, and Commit replaces it
    /// with the edited elements.
    /// </summary>
    IEnumerable<Element> _elements = new Element[] { };
    /// <summary>
    /// Callback set by SetDeliverEvent; Commit calls it with no null check, so it must be set
    /// before any edit is made.
    /// </summary>
    Action<IEnumerable<ModifyElement>> _deliver;

    /// <summary>
    /// Theme colors for the three swatches, refreshed by SetTheme.
    /// </summary>
    Color _PlainColor = Color.white;
    Color _SubColor = Color.white;
    Color _PrimalColor = Color.white;
    
    /// <summary>
    /// Built in Start; UpdateUI calls Select on both managers, so UpdateUI needs Start to have run
    /// first.
    /// </summary>
    private ToggleManager<ElementColorType> _colorToggleManager;
    private ToggleManager<(ElementColorType, ImageType)> _backgroundToggleManager;
    /// <summary>
    /// Spacer created in Awake and sized in Update to stand in for the background image inspector
    /// while that inspector is hidden.
    /// </summary>
    LayoutElement blankLayoutElement;
    
    
    void UpdateVideoTimeCode(double seconds)
    {
        timecodeText.text = Algorithm.ParseToTimeCode(seconds);
    }

    /// <summary>
    /// Opens the file without auto-play, sets full volume and seeks to the start; the
    /// FinishedPlaying listener pauses the player at the end instead of leaving it stopped.
    /// </summary>
    void SetupVideoPlayer(string videoPath)
    {
        MediaPath mediaPath = new MediaPath(videoPath, MediaPathType.AbsolutePathOrURL);
        videoPlayer.OpenMedia(mediaPath, false);
        videoPlayer.Control.SetVolume(1.0f);
        videoPlayer.Control.Seek(0);
        videoPlayer.Events.AddListener(OnDispatchPlayerEvents);
    }
    
    
    /// <summary>
    /// Stops playback, opens an empty path and then closes the media, and resets the timecode and
    /// slider to zero without firing the slider's change event.
    /// </summary>
    void DisposeVideoPlayer()
    {
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
            videoPlayer.OpenMedia(new MediaPath("", MediaPathType.AbsolutePathOrURL), true);
            videoPlayer.CloseMedia();
        }

        UpdateVideoTimeCode(0.0);
        videoSlider.SetValueWithoutNotify(0.0f);
    }

    /// <summary>
    /// Shows both the placeholder image and the error icon together, used when a video path is set
    /// but the file is missing.
    /// </summary>
    void SetVideoFileErrorActive(bool active)
    {
        backgroundVideoImage.gameObject.SetActive(active);
        errorIconImage.gameObject.SetActive(active);
    }

    void OnDispatchPlayerEvents(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode) 
    {
        switch (eventType) {
            case MediaPlayerEvent.EventType.FinishedPlaying: {
                player.Pause();
                break;
            }
        }
    }

    /// <summary>
    /// The slider value runs from 0 to 1 and is scaled by the duration, so 0.25 on an 80-long clip
    /// seeks to 20; the timecode is then read back from the player.
    /// </summary>
    void OnSliderValueChanged(float normalizedValue)
    {
        videoPlayer.Control.Seek(videoPlayer.Info.GetDuration() * normalizedValue);
        UpdateVideoTimeCode(videoPlayer.Control.GetCurrentTime());
    }

    void OnSliderReleased()
    {
        videoPlayer.Pause();
    }

    /// <summary>
    /// Toggles between play and pause based on the player's current state.
    /// </summary>
    void OnClickVideoPlay()
    {
        if (videoPlayer == null)
        {
            return;
        }

        if (videoPlayer.Control.IsPlaying())
        {
            videoPlayer?.Pause();
        }
        else
        {
            videoPlayer?.Play();
        }
    }

    /// <summary>
    /// Only runs when the first selected element is text; the thumbnail, duration and file length
    /// are read before any element is changed, so an exception leaves the selection untouched.
    /// </summary>
    async UniTask OnClickImportVideo()
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        // Kept outside the try so the indicator can be closed either by the catch block or after
        // it.
        Action closeIndicator = null;
        if (_elements.First().GetElementType() == ElementType.Text)
        {
            try
            {
                // The file dialog is opened from the main thread.
                await UniTask.SwitchToMainThread();
                string videoPath = await FileBrowser.OpenFilePanelAsync("Open Video", null, File.VideoExts);
                
                closeIndicator = AppDialog.ShowLoadingIndicator();
                // Yields one Update frame after showing the indicator before the loading work
                // starts.
                await UniTask.Yield(PlayerLoopTiming.Update);
                
                var videoLoader = new File.VideoLoader(videoPath);
                // Cancels the loads if this component is destroyed while they are pending.
                var token = this.GetCancellationTokenOnDestroy();

                var duration = await videoLoader.LoadDurationAsync(token);
                var thumbnail = await videoLoader.LoadThumbnailAsync(token);
                var fileInfo = new FileInfo(videoPath);
                // The thumbnail is stored as JPEG bytes at quality 95 and becomes the element's
                // background image, so the element has a still picture of the video.
                var thumbnailBytes = thumbnail.EncodeToJPG(95);
                var dummyTexture = File.LoadImage(thumbnailBytes);
                var sprite = dummyTexture.ToSprite(true);
                
                // Every text element in the selection gets the same video, thumbnail and a fresh
                // image guid; the path is stored as absolute with an empty relative path.
                IEnumerable<ModifyElement> modifyElements = ApplyElementText(_elements, (content) =>
                {
                    content.Common.BackgroundImageBytes = thumbnailBytes;
                    content.Common.BackgroundImageSprite = sprite;
                    content.Common.BackgroundImageGuid = ImageCacheManager.CreateGuid();
                    content.Common.BackgroundContentType = ImageType.Video;
                    content.Common.VideoRelativePath = "";
                    content.Common.VideoAbsolutePath = videoPath;
                    content.Common.VideoDurationMilisec = duration;
                    content.Common.VideoFileByteLength = fileInfo.Length;

                    return content;
                });

                dummyTexture.Dispose();
                
                Commit(modifyElements);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Closed and cleared here so the invoke after the try does not close it a second
                // time.
                closeIndicator?.Invoke();
                closeIndicator = null;

                AppDialog.ShowGenericErrorDialog(
                    LanguageHelper.GetString(
                        LanguageEnum.SectionType.FileLoadError, "VideoErrorFile"));
            }
        }
        
        // Runs on success and after an error; it is null on the error path, so nothing happens
        // twice.
        closeIndicator?.Invoke();
        UpdateUI();
    }
    
    /// <summary>
    /// Creates a bare GameObject holding only a LayoutElement; Awake parents it next to this panel.
    /// </summary>
    private LayoutElement CreateBlankHeight()
    {
        var heightLayoutGo = new GameObject("BlankLayout");
        return heightLayoutGo.AddComponent<LayoutElement>();
    }

    public void SetColorTogglesActive(bool active)
    {
        foreach (var colorToggle in ColorToggleRefs)
        {
            colorToggle.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Sets toggles by index from the array; an array longer than ColorToggleRefs throws, which is
    /// logged, and the toggles already set stay as they are. Toggles past the array's end are left
    /// unchanged.
    /// </summary>
    public void SetColorTogglesActive(bool[] active)
    {
        try
        {
            for (int i = 0; i < active.Length; i++)
            {
                ColorToggleRefs[i].gameObject.SetActive(active[i]);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        _deliver = onModify;
    }

    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {
    }

    /// <summary>
    /// Runs f on each element's common content and pairs the old element with the result. ToList
    /// evaluates at once, so f runs exactly once per element.
    /// </summary>
    IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<Element.CommonContentType, Element.CommonContentType> f)
    {
        return elements.Select(
            e =>
            {
                var me = new ModifyElement
                {
                    oldElement = e,
                    newElement = e.SetCommonContent(f(e.CommonContent))
                };

                // Only text elements may have ElementColor None; for any other type a None result
                // is replaced by the old color, while the rest of f's changes are kept. For
                // example, choosing the video background on an image element keeps its previous
                // color.
                if (me.newElement.GetElementType() != ElementType.Text
                    && me.newElement.CommonContent.ElementColor == ElementColorType.None)
                {
                    // Fix element color if it not yet setted
                    var commonContent = me.newElement.CommonContent;
                    commonContent.ElementColor = me.oldElement.CommonContent.ElementColor;
                    me.newElement = me.newElement.SetCommonContent(commonContent);
                }

                return me;
            }).ToList();
    }

    /// <summary>
    /// Skips every non-text element, so after Commit the selection holds only the text elements;
    /// each text element is rebuilt from its edited content.
    /// </summary>
    IEnumerable<ModifyElement> ApplyElementText(IEnumerable<Element> elements ,Func<ElementText.ContentType, ElementText.ContentType> f)
    {
        return elements.Where(e => e.GetElementType() == ElementType.Text)
            .Select(e => {
                var et = e as ElementText;
                var content = f(et.Content);

                return new ModifyElement
                {
                    oldElement = e,
                    newElement = new ElementText(content)
                };
            }).ToList();
    }
    
    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        // Returns early when Algorithm.SequenceReferenceEqual reports the new sequence equal to
        // the current one, so the panel is not redrawn for it.
        if (Algorithm.SequenceReferenceEqual(_elements, elements))
        { return; }
        
        // Copied into a list so later repeated enumeration does not re-run the caller's query.
        _elements = elements.ToList();
        UpdateUI();
    }

    /// <summary>
    /// True for text and image elements and for chart or pictogram widgets; other widget types and
    /// element types return false.
    /// </summary>
    private bool ShouldDisplayOverlayFilter(Element first)
    {
        bool res = first.GetElementType() == ElementType.Text ||
                    first.GetElementType() == ElementType.Image;
        if (first.GetElementType() == ElementType.Widget)
        {
            WidgetType widgetType = (first as ElementWidget).Content.Type;
            res |= widgetType == WidgetType.Chart || widgetType == WidgetType.Pictogram;
        }

        return res;
    }

    /// <summary>
    /// With a chart in the selection, only the first two color toggles (Plain and Sub) stay
    /// visible.
    /// </summary>
    static readonly bool[] widgetChartToggleStates = { true, true, false };

    /// <summary>
    /// Higher numbers win when UpdateUI picks the type that decides the layout; unlisted types
    /// count as 0, the same as Text.
    /// </summary>
    private static int GetColorPriority(BreakFast.ElementType elementType)
    {
        switch (elementType)
        {
            case ElementType.Text: return 0;
            case ElementType.Image: return 1;
            case ElementType.Embed: return 2;
            case ElementType.Widget: return 3;
        }

        return 0;
    }

    void UpdateUI()
    {
        // An empty selection hides the whole panel and releases the video player.
        if (_elements.Count() == 0)
        {
            DisposeVideoPlayer();
            gameObject.SetActive(false);
            return;
        }
        
        var first = _elements.FirstOrDefault();
        if (first == null)
        {
            return;
        }
        
        var firstType = first.GetElementType();
        bool chartRes = false;
        // firstType ends up as the highest-priority type in the selection; for a text element plus
        // a widget it becomes Widget, so the background section is hidden even though the first
        // element is text.
        foreach(var e in _elements)
        {
            // Get max element priority
            int curPriority = GetColorPriority(firstType);
            int elmtPriority = GetColorPriority(e.GetElementType());
            if (curPriority < elmtPriority)
            {
                firstType = e.GetElementType();
            }

            // A chart anywhere in the selection, not only the first element, limits the color
            // toggles.
            if (e.GetElementType() == ElementType.Widget &&
                (e as ElementWidget).Content.Type == WidgetType.Chart)
            {
                chartRes = true;
            }
        }

        if (chartRes)
        {
            SetColorTogglesActive(widgetChartToggleStates);
        }
        else
        {
            SetColorTogglesActive(true);
        }

        bool showOverlayFilter = ShouldDisplayOverlayFilter(first);
        // Both the first element and the winning type must allow it; a first image element with a
        // chart widget selected shows the filter in ShouldDisplayOverlayFilter but not here,
        // because firstType is Widget.
        OverLayFilterTransform.gameObject.SetActive(showOverlayFilter && 
                                                     (firstType == ElementType.Text || firstType == ElementType.Image));
        OverLayFilter.SetIsOnWithoutNotify(first.CommonContent.OverLayFilter);

        if (firstType == ElementType.Text)
        {
            // All text-specific controls read only the first element, even when several text
            // elements are selected.
            var et = first as ElementText;
            BackgroundTransform.gameObject.SetActive(true);
            // ElementColor None means the text uses background content instead of a theme color,
            // so the background controls show only in that case, and only the image or the video
            // inspector, whichever matches the content type.
            BackgroundContentInspector.gameObject.SetActive(et.CommonContent.ElementColor == ElementColorType.None);
            BackgroundImageInspector.gameObject.SetActive(et.CommonContent.ElementColor == ElementColorType.None && et.CommonContent.BackgroundContentType == ImageType.SingleImage);
            BackgroundVideoInspector.gameObject.SetActive(et.CommonContent.ElementColor == ElementColorType.None && et.CommonContent.BackgroundContentType == ImageType.Video);

            BlurToggle.SetIsOnWithoutNotify(et.CommonContent.BackgroundImageBlur);
            BlurToggle.gameObject.SetActive(et.CommonContent.ElementColor == ElementColorType.None);
            InverseTextColorToggle.SetIsOnWithoutNotify(et.CommonContent.BackgroundImageTextColorInverse);
            InverseTextColorToggle.gameObject.SetActive(et.CommonContent.ElementColor == ElementColorType.None);

            if (et.CommonContent.BackgroundContentType == ImageType.SingleImage)
            {
                BackgroundImage.sprite = et.CommonContent.BackgroundImageSprite;
            }

            if (et.CommonContent.BackgroundContentType == ImageType.Video)
            {
                // The video path comes from the element's common content combined with
                // MainController.FilePath.
                var mainController = FindObjectOfType<MainController>();
                var videoPath = et.CommonContent.GetVideoPath(mainController.FilePath);
                var fileNameOnly = Path.GetFileName(videoPath);
                var exist = System.IO.File.Exists(videoPath);

                // The player is reopened only when there is no player or the path differs from the
                // one it holds, so a redraw keeps the current playback position.
                bool fileChanged = false;
                fileChanged |= videoPlayer == null;
                if (videoPlayer != null)
                {
                    fileChanged |= videoPath != videoPlayer.MediaPath.Path;
                }
                
                if (fileChanged)
                {
                    SetupVideoPlayer(videoPath);
                }
                fileNameText.text = fileNameOnly;

                playButton.enabled = exist;
                videoSlider.enabled = exist;
                
                // An empty path shows no error; only a set path whose file is missing does.
                SetVideoFileErrorActive(!string.IsNullOrEmpty(videoPath) && !exist);
                
                // The slider and timecode are reset only when a new file was opened, so they are
                // not moved back to zero on an ordinary redraw.
                if (fileChanged)
                {
                    videoSlider.SetValueWithoutNotify(0.0f);
                    UpdateVideoTimeCode(0.0);
                }

                // The size label and any upload warning are shown only for an existing file, and
                // the size check is started through SetVideoFileSize.
                if (exist)
                {
                    var fileInfo = new FileInfo(videoPath);
                    fileSizeText.gameObject.SetActive(true);
                    SetVideoFileSize(fileInfo.Length);
                }
                else
                {
                    fileSizeWarnTransform.gameObject.SetActive(false);
                    fileSizeText.gameObject.SetActive(false);
                }
                
                renderVideoImage.gameObject.SetActive(exist);
            }
            else
            {
                renderVideoImage.gameObject.SetActive(false);
                fileSizeWarnTransform.gameObject.SetActive(false);
                fileSizeText.gameObject.SetActive(false);
                // Leaving video mode releases the player and hides the preview and size labels.
                DisposeVideoPlayer();
            }
            
            // Rebuilt at once so the panel's height follows the sections just shown or hidden.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }
        else
        {
            BackgroundTransform.gameObject.SetActive(false);
            BackgroundContentInspector.gameObject.SetActive(false);
            BackgroundImageInspector.gameObject.SetActive(false);
            BackgroundVideoInspector.gameObject.SetActive(false);
            
            DisposeVideoPlayer();
        }
        
        // Activated before the toggle managers select, so the toggles are active when their state
        // is set.
        gameObject.SetActive(true);
        _colorToggleManager.Select(first.CommonContent.ElementColor);
        _backgroundToggleManager.Select((first.CommonContent.ElementColor, first.CommonContent.BackgroundContentType));
    }

    /// <summary>
    /// async void: the size text is set right away, and the warning is updated later once the
    /// cached account returns; the caller does not wait for it.
    /// </summary>
    async void SetVideoFileSize(long fileLength)
    {
        fileSizeText.text = LanguageHelper.GetFileSizeString(fileLength);
        
        var account = await BreakFast.Cloud.CloudProfile.GetCachedAccountInfoAsync();
        // Without account info the warning is hidden and the text color is left as it was.
        if (account == null)
        {
            fileSizeWarnTransform.gameObject.SetActive(false);
            return;
        }
        
        // The warning shows only when the file is strictly larger than the plan's upload limit; a
        // file exactly at the limit passes.
        if (account.max_upload_file_bytes < fileLength)
        {
            var planName = LanguageHelper.GetCloudPlanName(account.GetPlanType());
            var warnFmt = LanguageHelper.GetString(LanguageEnum.SectionType.Cloud, "WarnFileSize");
                    
            fileSizeWarnText.text = 
                string.Format(warnFmt,
                    planName, LanguageHelper.GetFileSizeString(account.max_upload_file_bytes));
                    
            fileSizeText.color = fileSizeWarnColor;

            fileSizeWarnTransform.gameObject.SetActive(true);
        }
        else
        {
            fileSizeText.color = fileSizeColor;
            fileSizeWarnTransform.gameObject.SetActive(false);
        }
        
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    /// <summary>
    /// The selected swatch is drawn fully opaque and the others at disableColorAlpha, so with the
    /// default 0.3 and Sub selected, Plain and Primal show at 30 percent.
    /// </summary>
    public override void SetTheme(ThemeType theme)
    {
        var themeBook = Theme.GetTheme(theme);
        _PlainColor = themeBook.GetElementColor(ElementColorType.Plain);
        _SubColor = themeBook.GetElementColor(ElementColorType.Sub);
        _PrimalColor = themeBook.GetElementColor(ElementColorType.Primal);

        var type = _colorToggleManager.IsOnValue;
        PlainImageRef.color = _PlainColor.GetTransparentColor(type == ElementColorType.Plain ? 1f : disableColorAlpha);
        SubImageRef.color = _SubColor.GetTransparentColor(type == ElementColorType.Sub ? 1f : disableColorAlpha);
        PrimalImageRef.color = _PrimalColor.GetTransparentColor(type == ElementColorType.Primal ? 1f : disableColorAlpha);
    }

    void Awake()
    {
        // The spacer is created only in play mode, under this panel's parent, so it takes part in
        // the same layout.
        if (Application.isPlaying)
        {
            blankLayoutElement = CreateBlankHeight();
            blankLayoutElement.transform.SetParent(transform.parent);
        }
    }

    public void Start()
    {
        // Only the first three color toggles are mapped, in the order Plain, Sub, Primal; any
        // further toggles in ColorToggleRefs are shown or hidden but never selected.
        _colorToggleManager = new ToggleManager<ElementColorType>(ColorToggleRefs.GetRange(0, 3), new[] {
            ElementColorType.Plain,
            ElementColorType.Sub,
            ElementColorType.Primal,
        });
        _colorToggleManager.OnToggleSelected += OnSelectedColor;

        // Both background choices set ElementColor to None, which OnSelectedBackground writes into
        // the content together with the image type.
        _backgroundToggleManager = new ToggleManager<(ElementColorType, ImageType)>(new List<Toggle> {
            BackgroundImageToggleRef,
            BackgroundVideoToggleRef,
        }, new[] {
            (ElementColorType.None, ImageType.SingleImage),
            (ElementColorType.None, ImageType.Video),
        });
        _backgroundToggleManager.OnToggleSelected += OnSelectedBackground;

        OverLayFilter.onValueChanged.AddListener(OnChangeOverlayFilter);
        ImportImageButton.onClick.AddListener(OnClickImportImage);
        MediaSelecterButton.onClick.AddListener(OnClickImportPreset);
        ExportImageButton.onClick.AddListener(OnClickExportImage);
        // The returned task is awaited inside the listener lambda; errors during the import are
        // logged by OnClickImportVideo.
        importVideoButton.onClick.AddListener(async () => await OnClickImportVideo());
        revealButton.onClick.AddListener(OnClickRevealInFinder);
        playButton.onClick.AddListener(OnClickVideoPlay);
        videoSlider.onValueChanged.AddListener(OnSliderValueChanged);
        videoSliderEventHandler.OnSeekbarReleased += OnSliderReleased;

        BlurToggle.onValueChanged.AddListener(OnSelectedBackgroundImageBlur);
        InverseTextColorToggle.onValueChanged.AddListener(OnSelectedBackgroundImageTextColorInverse);

        // First redraw, which needs the toggle managers built above.
        UpdateUI();
    }

    void Update()
    {
        // Fix blank size
        if (blankLayoutElement != null)
        {
            // The spacer copies the image inspector's height and is active only while that
            // inspector is inactive, so the space it takes in the parent layout stays the same.
            blankLayoutElement.preferredHeight = BackgroundImageInspector.rect.height;
            blankLayoutElement.gameObject.SetActive(!BackgroundImageInspector.gameObject.activeSelf);
        }
        
        if (videoPlayer != null)
        {
            if (videoPlayer.Control != null)
            {
                // The button icon follows the player every frame, so pausing at the end of the
                // clip or on slider release changes it too.
                playButton.image.sprite = videoPlayer.Control.IsPlaying() ? pauseSprite : playSprite;
                if (videoPlayer.Control.IsPlaying())
                {
                    // Uses SetValueWithoutNotify so moving the slider with playback does not fire
                    // OnSliderValueChanged and seek again.
                    var normalizedSeek = Algorithm.GetVideoNormalizedPosition(ref videoPlayer);
                    videoSlider.SetValueWithoutNotify(normalizedSeek);
                    UpdateVideoTimeCode(videoPlayer.Control.GetCurrentTime());     
                }   
            }
        }
        else
        {
            videoSlider.SetValueWithoutNotify(0.0f);
        }
    }

    /// <summary>
    /// The callback gets the pairs before _elements is replaced, and all handlers call UpdateUI
    /// after Commit so the panel shows the new values.
    /// </summary>
    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        _deliver(modifyElements);
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    void OnSelectedColor(ElementColorType color)
    {
        var modifyElements = Apply(_elements, (content) => {
            // Leaving the background mode for a theme color turns the inverse text color option
            // off.
            if (content.ElementColor == ElementColorType.None)
            {
                content.BackgroundImageTextColorInverse = false;
            }
            content.ElementColor = color;
            return content;
        });
        Commit(modifyElements);
        UpdateUI();
    }

    void OnSelectedBackground((ElementColorType, ImageType) value)
    {
        var modifyElements = Apply(_elements, (content) => {
            // Coming from a theme color, blur and inverse text color start off for the new
            // background.
            if (content.ElementColor != ElementColorType.None)
            {
                content.BackgroundImageBlur = false;
                content.BackgroundImageTextColorInverse = false;
            }
            content.ElementColor = value.Item1;
            content.BackgroundContentType = value.Item2;
            return content;
        });
        Commit(modifyElements);
        UpdateUI();
    }

    void OnChangeOverlayFilter(bool isOn)
    {
        if (_lockUIEvent) return;
        
        var modifyElements = Apply(_elements, (content) =>
        {
            content.OverLayFilter = isOn;
            return content;
        });
        
        Commit(modifyElements);
        UpdateUI();
    }

    /// <summary>
    /// Reads the chosen file fully into memory, and all selected text elements get the same bytes,
    /// sprite, a single-image type and a fresh guid.
    /// </summary>
    async void OnClickImportImage()
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        if (_elements.First().GetElementType() == ElementType.Text)
        {
            try
            {
                var imagPath = await FileBrowser.OpenFilePanelAsync("Open Image", null, File.ImageExts);
                var bytes = System.IO.File.ReadAllBytes(imagPath);

                // The texture is disposed when the using block ends, after the sprite has been
                // created from it and the edit has been committed.
                using (var texture = File.LoadImage(bytes))
                {
                    var sprite = texture.ToSprite(true);
                    var modifyElements = ApplyElementText(_elements, (content) =>
                    {
                        content.Common.BackgroundImageBytes = bytes;
                        content.Common.BackgroundImageSprite = sprite;
                        content.Common.BackgroundContentType = ImageType.SingleImage;
                        content.Common.BackgroundImageGuid = ImageCacheManager.CreateGuid();

                        return content;
                    });
                    
                    Commit(modifyElements);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        UpdateUI();
    }

    async void OnClickImportPreset()
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        var element = _elements.First();
        if (element.GetElementType() == ElementType.Text)
        {
            try
            {
                // The dialog receives the first element; nothing changes unless the user selects
                // an image.
                var result = await AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Image, element);
                if (result.IsSelected)
                {
                    var bytes = result.ImageByte;
                    
                    using (var texture = File.LoadImage(bytes))
                    {
                        var sprite = texture.ToSprite(true);
                        // Unlike a file import, the background content type is not set here, so an
                        // element stays in its current image or video mode.
                        var modifyElements = ApplyElementText(_elements, (content) =>
                        {
                            content.Common.BackgroundImageBytes = bytes;
                            content.Common.BackgroundImageSprite = sprite;
                            content.Common.BackgroundImageGuid = ImageCacheManager.CreateGuid();

                            return content;
                        });
                    
                        Commit(modifyElements);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        UpdateUI();
    }

    void OnClickExportImage()
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        var element = _elements.First();
        if (element.GetElementType() == ElementType.Text)
        {
            // A zero-length image byte array is logged and nothing is exported.
            if ((element as ElementText).Content.Common.BackgroundImageBytes.Length < 1)
            {
                Debug.Log("[ColorInspectorController] EmptyImage...");
                return;
            }
            
            try
            {
                // Exports the first element's background image under the name
                // TextElement_Background; failures are logged.
                InspectorUtility.ExportImage(ref element, "TextElement_Background");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    void OnClickRevealInFinder()
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        var element = _elements.First();
        if (element.GetElementType() == ElementType.Text)
        {
            var et = element as ElementText;
            var mainController = FindObjectOfType<MainController>();
            // The path is resolved the same way as in UpdateUI, so it points to the file shown in
            // the video inspector.
            var videoPath = et.CommonContent.GetVideoPath(mainController.FilePath);
            
            try
            {
                File.RevealInFinderOrExplorer(videoPath);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Applies to every text element in the selection, but only when the first element is text;
    /// otherwise nothing is changed or redrawn.
    /// </summary>
    void OnSelectedBackgroundImageBlur(bool enable)
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        if (_elements.First().GetElementType() == ElementType.Text)
        {
            var modifyElements = ApplyElementText(_elements, (content) =>
            {
                content.Common.BackgroundImageBlur = enable;

                return content;
            });

            Commit(modifyElements);

            UpdateUI();
        }
    }


    /// <summary>
    /// Same pattern as the blur handler: runs only when the first element is text, and sets the
    /// inverse text color flag on every selected text element.
    /// </summary>
    void OnSelectedBackgroundImageTextColorInverse(bool enable)
    {
        if (_elements.Count() == 0)
        {
            return;
        }

        if (_elements.First().GetElementType() == ElementType.Text)
        {
            var modifyElements = ApplyElementText(_elements, (content) =>
            {
                content.Common.BackgroundImageTextColorInverse = enable;

                return content;
            });

            Commit(modifyElements);

            UpdateUI();
        }
    }
}
