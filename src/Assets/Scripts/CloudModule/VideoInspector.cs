/*
 * Drives an inspector panel for a selected video element: it previews the clip in an AVPro
 * MediaPlayer with play/pause, a seek slider and a timecode, shows the file name and size, and
 * lets the user replace the video or its poster frame. UpdateUI reads firstElement to choose what
 * is visible, and reopens the player only when the resolved video path differs from the one the
 * player holds. Every edit builds its changes with ImageInspectorController.Apply over elements
 * and passes them to invokeCommitElements; most edits then call UpdateUI. Start wires the buttons,
 * slider and player events, and Update polls playback to move the slider and timecode.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using BreakFast;
using BreakFast.Cloud;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using File = BreakFast.IO.File;

public class VideoInspector : ImageInspectorBase
{
    /// <summary>
    /// The single player instance that is reused for every selection; UpdateUI compares its
    /// MediaPath.Path with the element's path to decide whether to reload.
    /// </summary>
    [SerializeField]
    MediaPlayer videoPlayer;

    [SerializeField]
    DisplayUGUI renderVideoImage;

    [SerializeField]
    Image backgroundVideoImage;

    [SerializeField]
    Image placeholderImage;

    [SerializeField]
    Image errorIconImage;

    [SerializeField]
    Button importVideoButton;

    [SerializeField]
    Slider slider;

    [SerializeField]
    SeekbarEventHandler sliderEventHandler;

    [SerializeField]
    Button playButton;

    [SerializeField]
    TextMeshProUGUI timecodeText;

    [SerializeField]
    TextMeshProUGUI fileNameText;

    [SerializeField]
    Button revealFinderButton;

    [SerializeField]
    Image posterFrameImage;

    [SerializeField]
    Button presetButton;

    [SerializeField]
    Button importPosterFrameButton;

    [SerializeField]
    Button generatePosterFrameButton;

    [SerializeField]
    Sprite playSprite;

    [SerializeField]
    Sprite pauseSprite;

    /// <summary>
    /// fileSizeWarnTransform is shown only when the file is larger than the account's upload limit;
    /// fileSizeText switches between the two colors below.
    /// </summary>
    [Header("Warn FileSize")]
    [SerializeField]
    RectTransform fileSizeWarnTransform;

    [SerializeField]
    TextMeshProUGUI fileSizeText;

    [SerializeField]
    TextMeshProUGUI fileSizeWarnText;

    [SerializeField]
    Color fileSizeColor = Color.white;

    [SerializeField]
    Color fileSizeWarnColor = Color.red;

    /// <summary>
    /// Being async void, UpdateUI does not wait for this, so the warning can appear after the rest
    /// of the panel is drawn. When the user is authenticated, it compares the length with
    /// max_upload_file_bytes from the cached account info. For example, a 150 MB file against a 100
    /// MB limit fills the warning with the plan name and the limit and turns the size red. If the
    /// account info is null, the warning is hidden and the method returns before the layout
    /// rebuild.
    /// </summary>
    async void SetVideoFileSize(long fileLength)
    {
        fileSizeText.text = LanguageHelper.GetFileSizeString(fileLength);
        if (CloudAuth.IsUserAuthenticated)
        {
            var accountInfo = await CloudProfile.GetCachedAccountInfoAsync();
            if (accountInfo == null)
            {
                fileSizeWarnTransform.gameObject.SetActive(false);
                return;
            }
            if (accountInfo.max_upload_file_bytes < fileLength)
            {
                string planName = LanguageHelper.GetCloudPlanName(accountInfo.GetPlanType());
                string warningFormat = LanguageHelper.GetString(LanguageEnum.SectionType.Cloud, "WarnFileSize");
                fileSizeWarnText.text = string.Format(
                    warningFormat,
                    planName,
                    LanguageHelper.GetFileSizeString(accountInfo.max_upload_file_bytes));
                Debug.Log(string.Format(
                    warningFormat,
                    planName,
                    LanguageHelper.GetFileSizeString(accountInfo.max_upload_file_bytes)));

                fileSizeText.color = fileSizeWarnColor;
                fileSizeWarnTransform.gameObject.SetActive(true);
            }
            else
            {
                fileSizeText.color = fileSizeColor;
                fileSizeWarnTransform.gameObject.SetActive(false);
            }
        }
        else
        {
            fileSizeWarnTransform.gameObject.SetActive(false);
        }
        // The size and warning texts change height, so the panel layout is rebuilt at once rather
        // than on a later frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    void UpdateVideoTimeCode(double seconds)
    {
        timecodeText.text = Algorithm.ParseToTimeCode(seconds);
    }

    readonly static MediaPath emptyMedia = new MediaPath(string.Empty, MediaPathType.AbsolutePathOrURL);
    /// <summary>
    /// Stops the player, opens the empty path without autoplay, then closes it. The timecode and
    /// slider are reset even when there is no player, and SetValueWithoutNotify keeps
    /// OnChangedSliderValue from seeking.
    /// </summary>
    void DisposeVideoPlayer()
    {
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
            videoPlayer.OpenMedia(emptyMedia, autoPlay: false);
            videoPlayer.CloseMedia();
        }
        UpdateVideoTimeCode(0);
        slider.SetValueWithoutNotify(0);
    }

    /// <summary>
    /// Expects videoPlayer to be non-null. It opens the file without autoplay, sets full volume and
    /// seeks to the start, so the first frame is ready while playback stays paused.
    /// </summary>
    void SetupVideoPlayer(string videoPath)
    {
        // Load the video
        MediaPath mediaPath = new MediaPath(videoPath, MediaPathType.AbsolutePathOrURL);
        videoPlayer.OpenMedia(mediaPath, false);
        videoPlayer.Control.SetVolume(1f);
        videoPlayer.Control.Seek(0);
    }
    void SetVideoFileErrorActive(bool active)
    {
        backgroundVideoImage.gameObject.SetActive(active);
        errorIconImage.gameObject.SetActive(active);
    }

    /// <summary>
    /// The slider value is a 0 to 1 fraction of the duration. For example, 0.25 on a 120 s clip
    /// seeks to 30 s, and the timecode is then read back from the player.
    /// </summary>
    void OnChangedSliderValue(float normalizedValue)
    {
        videoPlayer.Control.Seek(videoPlayer.Info.GetDuration() * normalizedValue);
        UpdateVideoTimeCode(videoPlayer.Control.GetCurrentTime());
    }

    /// <summary>
    /// Paired with the press handler in Start, which calls Play. Playback runs while the slider is
    /// held and pauses when it is released.
    /// </summary>
    void OnReleasedSlider()
    {
        videoPlayer.Pause();
    }

    /// <summary>
    /// Toggles playback. The null-conditional calls are redundant after the early return.
    /// </summary>
    void OnClickVideoPlayButton()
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
    /// Shows the loading indicator and yields one frame before the heavy load, so the indicator
    /// gets a chance to draw.
    /// </summary>
    async UniTask LoadVideoAsync(string filePath)
    {
        Action closeIndicator = AppDialog.ShowLoadingIndicator();
        await UniTask.Yield();
        try
        {
            ElementImage newElement = await File.LoadVideoAsync(
                filePath: filePath,
                token: this.GetCancellationTokenOnDestroy());

            // Every selected element gets the new absolute path with the relative path cleared,
            // plus the new thumbnail bytes, duration and byte length. The thumbnail sprite is set
            // to null and a new ImageGuid is assigned, so cached images are keyed anew. IsExpand
            // is set when the thumbnail ratio is above 1.
            var modifies = ImageInspectorController.Apply(elements, (content) =>
            {
                content.VideoRelativePath = "";
                content.VideoAbsolutePath = filePath;
                content.VideoThumbnailBytes = newElement.Content.VideoThumbnailBytes;
                content.VideoThumbnailSprite = null;
                content.ImageGuid = ImageCacheManager.CreateGuid();
                content.VideoDurationMilisec = newElement.Content.VideoDurationMilisec;
                content.VideoFileByteLength = newElement.Content.VideoFileByteLength;
                content.ContentState.IsExpand = newElement.GetThumbnailRatio() > 1.0f;
                return content;
            });
            invokeCommitElements(modifies);

            UpdateUI();
            closeIndicator();
        }
        catch (Exception e)
        {
            closeIndicator();
            Debug.LogException(e);
            AppDialog.ShowGenericErrorDialog(LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError, "VideoErrorFile"));
        }
    }

    /// <summary>
    /// The file panel is filtered by File.VideoExts. The chosen path is converted to Unicode NFC
    /// form before loading, so it is consistent with composed-character paths.
    /// </summary>
    void OnClickImportButton()
    {
        FileBrowser.OpenFilePanel("Open Video", null, File.VideoExts, null,
            async (bool cancelled, string filePath) =>
            {
                if (cancelled)
                {
                    Debug.Log("[VideoInspector] Import Video is cancelled.");
                    return;
                }
                string normalizedPath = Algorithm.GetNFCNormalizedString(filePath);

                await LoadVideoAsync(normalizedPath);
            });
    }

    void OnClickRevealFinder()
    {
        try
        {
            File.RevealInFinderOrExplorer(firstElement.GetVideoPath());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Opens the media selector for images on the first element and does nothing unless an image
    /// was selected. The sprite and ratio are taken inside the using block, before the temporary
    /// image is disposed.
    /// </summary>
    async UniTask OnClickPresetButton()
    {
        var result = await AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Image, firstElement);
        if (result.IsSelected)
        {
            try
            {
                using (var temp = File.LoadImage(result.ImageByte))
                {
                    var sprite = temp.ToSprite();
                    float ratio = Algorithm.GetRatio(temp.Texture2D);
                    var modifies = ImageInspectorController.Apply(elements, (content) =>
                    {
                        content.VideoThumbnailSprite = sprite;
                        content.VideoThumbnailBytes = result.ImageByte;
                        content.ImageGuid = ImageCacheManager.CreateGuid();
                        // A ratio above 1 means wider than tall, which marks the content as
                        // expanded.
                        content.ContentState.IsExpand = ratio > 1;
                        return content;
                    });
                    invokeCommitElements(modifies);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                AppDialog.ShowGenericErrorDialog(LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError, "ImageErrorFile"));
            }
        }
    }

    /// <summary>
    /// Reads the chosen image synchronously and decodes it as a standard image. The ratio comes
    /// from the sprite rect; for example, 1280×720 gives about 1.78, which sets IsExpand. Read or
    /// decode errors are logged and reported with the image error dialog.
    /// </summary>
    void OnClickImportThumbnailButton()
    {
        FileBrowser.OpenFilePanel("Open Image", null, File.ImageExts, null, (bool cancelled, string filePath) =>
        {
            if (cancelled)
            {
                Debug.Log("[VideoInspector::onClickImportThumbnailButton] Cancelled.");
                return;
            }
            try
            {
                byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
                var tempElement = ElementImage.LoadAsStandardImageFromBytes(imageBytes);
                var sprite = tempElement.Content.ImageSprite;
                var ratio = sprite.rect.width / sprite.rect.height;

                var modifies = ImageInspectorController.Apply(elements, (content) =>
                {
                    content.VideoThumbnailBytes = imageBytes;
                    content.VideoThumbnailSprite = tempElement.Content.VideoThumbnailSprite;
                    content.ImageGuid = ImageCacheManager.CreateGuid();
                    content.ContentState.IsExpand = ratio > 1;
                    return content;
                });
                invokeCommitElements(modifies);
                UpdateUI();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                AppDialog.ShowGenericErrorDialog(LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError, "ImageErrorFile"));
            }
        });
    }

    /// <summary>
    /// Turns the player's callback-based frame extraction into an awaitable. It polls a flag once
    /// per frame until the callback stores the frame and sets the flag.
    /// </summary>
    async UniTask<Texture2D> GetVideoFrameAsync()
    {
        Texture2D texture = null;
        bool isCompleted = false;
        this.videoPlayer.ExtractFrameAsync(texture, (frame) =>
            {
                texture = frame;
            isCompleted = true;
            });
        await UniTask.WaitUntil(() => { return isCompleted; });
        return texture;
    }

    /// <summary>
    /// Grabs the frame at the current playback position and stores it on every selected element as
    /// PNG bytes and as a sprite with its pivot at the bottom-left corner.
    /// </summary>
    async UniTask OnClickGenerateThumbnailButton()
    {
        var clodeIndicator = AppDialog.ShowLoadingIndicator();
        try
        {
            var texture = await GetVideoFrameAsync();
            var modifies = ImageInspectorController.Apply(elements, (content) =>
            {
                content.VideoThumbnailBytes = texture.EncodeToPNG();
                // Each sprite is built on an Instantiate copy, because the extracted texture is
                // destroyed right after Apply.
                content.VideoThumbnailSprite = Sprite.Create(Instantiate(texture), new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                content.ImageGuid = ImageCacheManager.CreateGuid();
                return content;
            });
            if (texture != null)
            {
                GameObject.Destroy(texture);
            }
            invokeCommitElements(modifies);
            UpdateUI();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        // Runs after both the success path and the catch, so the indicator always closes unless
        // the catch itself throws.
        clodeIndicator();
    }

    /// <summary>
    /// With no selection, or a selection that is not a video, the player is released and the panel
    /// is hidden. Otherwise the path is resolved against MainController.FilePath.
    /// </summary>
    public override void UpdateUI()
    {
        if (firstElement == null)
        {
            DisposeVideoPlayer();
            SetActive(false);
            return;
        }

        if (firstElement.Content.Type != ImageType.Video)
        {
            DisposeVideoPlayer();
            SetActive(false);
            return;
        }

        SetActive(true);
        var mainController = GameObject.FindObjectOfType<MainController>();
        string videoPath = firstElement.GetVideoPath(mainController.FilePath);
        bool hasVideoFile = !string.IsNullOrEmpty(videoPath);
        bool existVideoFile = System.IO.File.Exists(videoPath);
        bool isActive = hasVideoFile && existVideoFile;
        placeholderImage.gameObject.SetActive(true);

        // The error icon shows only when a path is set but no file exists there; an empty path
        // shows no error.
        SetVideoFileErrorActive(hasVideoFile && !existVideoFile);

        if (hasVideoFile)
        {
            bool isVideoPathChanged = false;
            isVideoPathChanged |= videoPlayer == null;
            if (videoPlayer != null)
            {
                isVideoPathChanged |= videoPath != videoPlayer.MediaPath.Path;
            }

            // The player is reloaded only on a change, so repeated UpdateUI calls for the same
            // video do not reset playback to the start.
            if (isVideoPathChanged)
            {
                DisposeVideoPlayer();
                SetupVideoPlayer(videoPath);
                UpdateVideoTimeCode(videoPlayer.Control.GetCurrentTime());
            }

            // The file is checked again through FileInfo, which also provides the length for the
            // size display.
            var info = new FileInfo(videoPath);
            if (info.Exists)
            {
                fileSizeText.gameObject.SetActive(true);
                SetVideoFileSize(info.Length);
            }
            else
            {
                fileSizeText.gameObject.SetActive(false);
                fileSizeWarnTransform.gameObject.SetActive(false);
            }

            renderVideoImage.gameObject.SetActive(info.Exists);
        }
        else
        {
            renderVideoImage.gameObject.SetActive(false);
            fileSizeWarnTransform.gameObject.SetActive(false);
            fileSizeText.gameObject.SetActive(false);
            DisposeVideoPlayer();
        }

        // The controls that need a playable file depend on isActive. Choosing a preset or
        // importing a poster frame stays enabled, so a poster can be set even when the video file
        // is missing.
        slider.enabled = isActive;
        playButton.enabled = isActive;
        revealFinderButton.enabled = isActive;
        presetButton.enabled = true;
        importPosterFrameButton.enabled = true;
        generatePosterFrameButton.enabled = isActive;
        posterFrameImage.sprite = firstElement.Content.VideoThumbnailSprite;
        fileNameText.text = Path.GetFileName(videoPath);
    }

    public override void SetViewport(RectTransform viewport)
    {
        // Do Nothing Method.
        // JUST REQUIRED base class method.
    }


    /// <summary>
    /// When a clip finishes playing it is paused, so IsPlaying turns false and Update switches the
    /// button back to the play icon.
    /// </summary>
    void OnDispatchPlayerEvents(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        switch (eventType)
        {
            case MediaPlayerEvent.EventType.FinishedPlaying:
                player.Pause();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Registers every UI and player listener once. The player must already be assigned here,
    /// because its Events are accessed directly.
    /// </summary>
    void Start()
    {
        playButton.onClick.AddListener(OnClickVideoPlayButton);

        revealFinderButton.onClick.AddListener(OnClickRevealFinder);

        importVideoButton.onClick.AddListener(OnClickImportButton);

        slider.onValueChanged.AddListener(OnChangedSliderValue);

        sliderEventHandler.OnSeekbarPressed += () => { videoPlayer.Play();  };
        sliderEventHandler.OnSeekbarReleased += OnReleasedSlider;

        presetButton.onClick.AddListener(() => OnClickPresetButton().Forget());

        importPosterFrameButton.onClick.AddListener(OnClickImportThumbnailButton);

        generatePosterFrameButton.onClick.AddListener(() => OnClickGenerateThumbnailButton().Forget());

        videoPlayer.Events.AddListener(OnDispatchPlayerEvents);
    }

    /// <summary>
    /// Each frame, the button icon follows the playing state. While playing, the slider is moved
    /// with SetValueWithoutNotify so that following playback does not trigger a seek through
    /// OnChangedSliderValue.
    /// </summary>
    void Update()
    {
        if (elements == null)
        {
            return;
        }
        if (firstElement == null)
        {
            return;
        }
        if (videoPlayer != null && videoPlayer.Control != null)
        {
            playButton.image.sprite = videoPlayer.Control.IsPlaying() ? pauseSprite : playSprite;
            if (videoPlayer.Control.IsPlaying())
            {
                var normalizedPosition = Algorithm.GetVideoNormalizedPosition(ref this.videoPlayer);
                slider.SetValueWithoutNotify(normalizedPosition);
                UpdateVideoTimeCode(videoPlayer.Control.GetCurrentTime());
            }
        }
    }
}
