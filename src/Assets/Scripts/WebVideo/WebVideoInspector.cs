/*
 * Edits image elements whose content is a web video: the URL, the poster-frame image and the
 * service data fetched for it. Every edit maps the selection through
 * ImageInspectorController.Apply into ModifyElement records and hands them on with
 * invokeCommitElements. URL text is committed when the field loses focus, and a thumbnail download
 * starts then if the first element has no thumbnail bytes. A download runs one request per
 * web-video element at once, behind a loading indicator and an input-blocking modal, and failures
 * show a localized message in the error panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using File = BreakFast.IO.File;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

public class WebVideoInspector : ImageInspectorBase
{
    [SerializeField] private InspectorTextArea urlTextArea = null;
    [SerializeField] private Button openPageButton = null;
    [SerializeField] private Button downloadPosterFrameButton = null;
    [SerializeField] private Image posterFrameImage = null;
    [SerializeField] private Button mediaSelectorButton = null;
    [SerializeField] private Button importPosterFrameButton = null;
    [SerializeField] private Button exportPosterFrameButton = null;
    [SerializeField] private RectTransform loadingIndicatorTransform = null;
    [SerializeField] private RectTransform thumbnailErrorTransform = null;
    [SerializeField] private TMPro.TextMeshProUGUI thumbnailErrorMessageText = null;

    public override void SetViewport(RectTransform viewport)
    {
        this.urlTextArea.SetScrollViewport(viewport);
    }

    /// <summary>
    /// Only the first element decides visibility: the panel hides when there is none or its content
    /// is not a WebVideo, and the URL and poster frame shown are that element's.
    /// </summary>
    public override void UpdateUI()
    {
        if (this.firstElement == null)
        {
            this.SetActive(false);
            return;
        }

        if (this.firstElement.Content.Type != ImageType.WebVideo)
        {
            this.SetActive(false);
            return;
        }

        this.SetActive(true);
        this.urlTextArea.text = this.firstElement.Content.VideoUrl;
        this.posterFrameImage.sprite = this.firstElement.Content.VideoThumbnailSprite;
    }

    /// <summary>
    /// Always hides the loading indicator; a null or empty message hides the error panel and clears
    /// its text, and any other message shows it.
    /// </summary>
    private void showErrorMessage(string message)
    {
        this.loadingIndicatorTransform.gameObject.SetActive(false);
        if (string.IsNullOrEmpty(message))
        {
            this.thumbnailErrorTransform.gameObject.SetActive(false);
            this.thumbnailErrorMessageText.text = string.Empty;
        }
        else
        {
            this.thumbnailErrorTransform.gameObject.SetActive(true);
            this.thumbnailErrorMessageText.text = message;
        }
    }

    /// <summary>
    /// Shows the loader, clears any error, opens a clear modal over the object named EditorCanvas
    /// and dims input with UnclickableRegion. The returned action closes that modal and hides the
    /// loader and the region, so the caller must run it when the work ends or input stays blocked.
    /// </summary>
    private System.Action showLoadingIndicator()
    {
        this.loadingIndicatorTransform.gameObject.SetActive(true);
        this.thumbnailErrorTransform.gameObject.SetActive(false);
        this.thumbnailErrorMessageText.text = string.Empty;
        var appCanvasRect = GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
        var index = ModalHelper.Open(appCanvasRect, null, color: Color.clear);
        UnclickableRegion.Show(new Color(0, 0, 0, 0.2f));
        return () =>
        {
            ModalHelper.Close(index);
            this.loadingIndicatorTransform.gameObject.SetActive(false);
            UnclickableRegion.Hide();
        };
    }

    /// <summary>
    /// Lets the user pick an image from the media selector and sets it as the poster frame of every
    /// selected element; nothing happens when nothing is selected, and a decode failure is logged
    /// and reported in a generic error dialog.
    /// </summary>
    private async UniTask onClickPresetButton()
    {
        var result =
            await AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Image, this.firstElement);
        if (result.IsSelected)
        {
            try
            {
                using var texture = File.LoadImage(result.ImageByte);
                // One sprite is built here and shared by all the modified contents.
                var sprite = texture.ToSprite();
                var ratio = Algorithm.GetRatio(texture.Texture2D);

                var modifyElements = ImageInspectorController.Apply(
                    this.elements,
                    content =>
                    {
                        content.VideoThumbnailSprite = sprite;
                        content.VideoThumbnailBytes = result.ImageByte;
                        content.ImageGuid = ImageCacheManager.CreateGuid();
                        // Each content gets a fresh ImageGuid from ImageCacheManager, and IsExpand
                        // becomes true only when GetRatio of the texture is above 1.
                        content.ContentState.IsExpand = ratio > 1;

                        return content;
                    });

                this.invokeCommitElements(modifyElements);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                AppDialog.ShowGenericErrorDialog(
                    LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError, "ImageErrorFile"));
            }
        }
    }

    /// <summary>
    /// Reads an image file chosen in the file panel, applies it as the poster frame of all selected
    /// elements, then refreshes the view; cancelling only logs, and read or decode failures show
    /// the generic file error dialog.
    /// </summary>
    private void onClickImportPosterFrame()
    {
        FileBrowser.OpenFilePanel(
            "Open Image", null,
            File.ImageExts,
            null,
            (cancelled, filePath) =>
            {
                if (cancelled)
                {
                    Debug.Log($"[VideoInspector::onClickImportThumbnailButton] Cancelled.");
                    return;
                }

                try
                {
                    var imageBytes = System.IO.File.ReadAllBytes(filePath);
                    using var texture = File.LoadImage(imageBytes);
                    var ratio = Algorithm.GetRatio(texture.Texture2D);

                    var modifyElements = ImageInspectorController.Apply(
                        this.elements,
                        content =>
                        {
                            content.VideoThumbnailBytes = imageBytes;
                            content.VideoThumbnailSprite = texture.ToSprite();
                            content.ImageGuid = ImageCacheManager.CreateGuid();
                            content.ContentState.IsExpand = ratio > 1;

                            return content;
                        });

                    this.invokeCommitElements(modifyElements);
                    this.UpdateUI();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    AppDialog.ShowGenericErrorDialog(LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError,
                        "ImageErrorFile"));
                }
            });
    }

    /// <summary>
    /// Exports the first element's poster frame, named from the selected page title and the
    /// element's 1-based position among the non-separator elements of the current presentation: the
    /// third such element on a page titled Intro gives Intro_WebVideo_3. It looks up the objects
    /// named BreakFastEditor and MainController, so both must be in the scene.
    /// </summary>
    private void onClickExportPosterFrame()
    {
        if (this.firstElement == null)
        {
            Debug.LogError("[WidgetInspector] Selected element is null.");
            return;
        }

        Element element = this.firstElement;
        var editor = GameObject.Find("BreakFastEditor").GetComponent<BreakFastEditor>();
        var pageName = GameObject.Find("MainController").GetComponent<MainController>().PageViewRef.SelectedItem
            .PageRef.Content.title;
        var index = editor.CurrentEditorContext.CurrentPresentation.Elements
            .Where(e => !e.IsSeparator).ToList().ReferenceIndexOf(element) + 1;

        InspectorUtility.ExportImage(ref element, $"{pageName}_WebVideo_{index}");
    }

    /// <summary>
    /// Opens the URL only when the text passes IsValidString; the text is used as typed, not the
    /// stored VideoUrl.
    /// </summary>
    private void onClickOpenPage()
    {
        if (this.urlTextArea.text.IsValidString())
        {
            Algorithm.SafeOpen(this.urlTextArea.text);
        }
    }

    /// <summary>
    /// Asks WebVideoHelper about the URL and returns to the main thread before touching Unity
    /// objects. It commits a change for this one element only when the thumbnail bytes are PNG or
    /// JPG; other formats or null bytes change nothing and show no message. With overwriteThumbnail
    /// false the service, video id and a new ImageGuid are still written, but the stored thumbnail
    /// bytes are kept.
    /// </summary>
    private async UniTask GetVideoThumbnailAsync(ElementImage elementImage, string url, bool overwriteThumbnail = true)
    {
        WebVideoHelper.ServiceResponse response;
        // The specific video exceptions are caught before Exception, and each is logged and shown
        // as its own localized message, so errors from the request or the commit are reported here
        // rather than thrown to the caller.
        try
        {
            response = await WebVideoHelper.GetVideoServiceResponse(url);

            await UniTask.SwitchToMainThread();

            if (response.ThumbnailBytes != null)
            {
                var format = File.GetImageFormat(response.ThumbnailBytes);
                if (format == File.ImageFormat.PNG ||
                    format == File.ImageFormat.JPG)
                {
                    var modifyElements = ImageInspectorController.Apply(
                        new ElementImage[] { elementImage },
                        content =>
                        {
                            content.VideoService = response.Service;

                            if (overwriteThumbnail)
                            {
                                content.VideoThumbnailBytes = response.ThumbnailBytes;
                            }

                            content.VideoId = response.VideoId;
                            content.ImageGuid = ImageCacheManager.CreateGuid();

                            return content;
                        });
                    this.invokeCommitElements(modifyElements);
                    this.UpdateUI();
                }
            }
        }
        catch(VideoHttpException ex)
        {
            Debug.LogException(ex);
            this.showErrorMessage(LanguageHelper.GetString(LanguageEnum.SectionType.WebVideoWidgetInspector, "HttpError"));
        }
        catch(VideoUrlParseException ex)
        {
            Debug.LogException(ex);
            this.showErrorMessage(LanguageHelper.GetString(LanguageEnum.SectionType.WebVideoWidgetInspector, "ParseError"));
        }
        catch(VideoNetworkException ex)
        {
            Debug.LogException(ex);
            this.showErrorMessage(LanguageHelper.GetString(LanguageEnum.SectionType.WebVideoWidgetInspector, "NetworkError"));
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            this.showErrorMessage(LanguageHelper.GetString(LanguageEnum.SectionType.WebVideoWidgetInspector, "UnknownError"));
        }
    }

    /// <summary>
    /// Shows the loader, waits for the LastPostLateUpdate point of the player loop and disables the
    /// download button. It then starts one GetVideoThumbnailAsync per selected image element whose
    /// content is WebVideo and waits for all of them. Each task reports its own errors, so WhenAll
    /// completes; the loader is then closed and the button re-enabled whatever the URL.
    /// </summary>
    private async UniTask onClickDownloadThumbnail()
    {
        await UniTask.SwitchToMainThread();
        var close = this.showLoadingIndicator();
        await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
        this.downloadPosterFrameButton.interactable = false;

        var list = new List<UniTask>();
        foreach (var element in this.elements)
        {
            if (element.GetElementType() == ElementType.Image)
            {
                var elementImage = (ElementImage) element;
                if (elementImage.Content.Type == ImageType.WebVideo)
                {
                    // Each element is fetched with its own stored VideoUrl, not the text in the
                    // field.
                    list.Add(this.GetVideoThumbnailAsync(elementImage, elementImage.Content.VideoUrl));
                }
            }
        }

        await UniTask.WhenAll(list);
        await UniTask.SwitchToMainThread();

        close();
        this.downloadPosterFrameButton.interactable = true;
    }

    /// <summary>
    /// Typing refreshes the download button and clears any error, but commits nothing; the URL is
    /// committed in onFocusChaneged.
    /// </summary>
    private void onChangedVideoUrl(string url)
    {
        this.updateDownloadButton(url);
        this.showErrorMessage(string.Empty);
    }

    private void updateDownloadButton(string url)
    {
        var valid = WebVideoHelper.IsValidVideoUrl(url);
        this.downloadPosterFrameButton.interactable = valid;
    }

    /// <summary>
    /// When focus is lost and the text differs from the first element's VideoUrl, the text is
    /// written to every selected element and committed. If the first element then has null or empty
    /// thumbnail bytes, a download starts without being awaited. The download button is refreshed
    /// in every case.
    /// </summary>
    private void onFocusChaneged(bool focus)
    {
        if (!focus && this.urlTextArea.text != this.firstElement.Content.VideoUrl)
        {
            var modifyElements = ImageInspectorController.Apply(
                this.elements,
                content =>
                {
                    content.VideoUrl = this.urlTextArea.text;
                    return content;
                });
            this.invokeCommitElements(modifyElements);
            if (this.firstElement.Content.VideoThumbnailBytes == null || this.firstElement.Content.VideoThumbnailBytes.Length == 0)
            {
                this.onClickDownloadThumbnail().Forget();
            }
        }

        this.updateDownloadButton(this.urlTextArea.text);
    }

    /// <summary>
    /// Async handlers are started with Forget so the button callbacks stay synchronous. OnChanged
    /// is assigned, replacing any earlier handler, while OnFocusChanged is added to.
    /// </summary>
    void Start()
    {
        this.mediaSelectorButton.onClick.AddListener(() => this.onClickPresetButton().Forget());
        this.importPosterFrameButton.onClick.AddListener(this.onClickImportPosterFrame);
        this.exportPosterFrameButton.onClick.AddListener(this.onClickExportPosterFrame);
        this.openPageButton.onClick.AddListener(this.onClickOpenPage);
        this.downloadPosterFrameButton.onClick.AddListener(() => this.onClickDownloadThumbnail().Forget());

        this.urlTextArea.OnChanged = this.onChangedVideoUrl;
        this.urlTextArea.OnFocusChanged += this.onFocusChaneged;

        this.updateDownloadButton(this.urlTextArea.text);

        this.loadingIndicatorTransform.gameObject.SetActive(false);
        this.showErrorMessage(string.Empty);
    }
}
