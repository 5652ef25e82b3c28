/*
 * Answers /preview/ requests for the live preview page. It serves images and movie files from
 * elements of the current editor context, a JSON snapshot of the selected page, and static files
 * for other paths. Routing is a chain of regex tests on the lower-cased absolute URI, checked in
 * order, so the first matching branch wins. MakeImage and GetMovieLocalPath find media by using
 * each element's GUID as a pattern against the URL, reading the MainController found by object
 * name at call time. Failures produce a bad-request response plus a log entry.
 */
using System;
using System.Net;
using BreakFast;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class HttpPreviewController : HttpBaseController
{
    public async override UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        // Lower-casing lets the path and extension tests ignore case, and the GUID patterns in
        // MakeImage and GetMovieLocalPath are also matched against this lower-cased string.
        var absolutePath = context.Request.Url.AbsoluteUri.ToLower();

        if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @"/preview/img/"))
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @".(jpg|png)$"))
            {
                var imageBytes = MakeImage(absolutePath);
                // MakeImage returns a zero-length array both when no GUID matches and when the
                // matched element has no data, and either case becomes a bad request here.
                if (imageBytes.Length > 0)
                {
                    HttpServerHelper.ResponseImage(context, imageBytes);
                }
                else
                {
                    HttpServerHelper.ResponseBadRequest(context);
                    Debug.LogError("[HttpPreviewController] ResponseBadRequest(jpg|png). Server returned Zero Byte.");
                }
            }
            else
            {
                HttpServerHelper.ResponseBadRequest(context);
                Debug.LogError("[HttpPreviewController] ResponseBadRequest(jpg|png)");
            }
        }
        else if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @"/preview/movie/"))
        {
            try
            {
                // A non-empty Range header switches to partial-content streaming even without a
                // .mp4 or .mov ending. An empty header value falls through to the extension check.
                if (context.Request.Headers["Range"] != null)
                {
                    var rangeValue = context.Request.Headers["Range"];
                    if (rangeValue.Length > 0)
                    {
                        Debug.Log("[HttpPreviewController] Response Range: " + GetMovieLocalPath(absolutePath));
                        // The streaming call returns once started, and the handler returns without
                        // waiting for it to finish.
                        HttpServerHelper.ResponseMovieRangeRequest(context, GetMovieLocalPath(absolutePath), rangeValue).Forget();
                        return;
                    }
                }

                if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @".(mp4|mov)$"))
                {
                    Debug.Log("[HttpPreviewController] Response Range: " + GetMovieLocalPath(absolutePath));
                    HttpServerHelper.ResponseMovie(context, GetMovieLocalPath(absolutePath)).Forget();
                    return;
                }

                HttpServerHelper.ResponseBadRequest(context);
                Debug.LogError("[HttpPreviewController] ResponseBadRequest(mp4|mov)");
            }
            catch (Exception e)
            {
                HttpServerHelper.ResponseBadRequest(context);
                Debug.LogException(e);
            }
        }
        else if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @"/preview/json"))
        {
            var json = MakeJson();
            HttpServerHelper.ResponseString(context, json);
        }
        else if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @"/preview/"))
        {
            // Other /preview/ paths are served from streaming assets with any "speaker-notes/"
            // segment removed, so a speaker-notes path maps onto the same asset location as its
            // preview path.
            HttpServerHelper.ResponseStreamingAssets(context, absolutePath.Replace("speaker-notes/", ""));
        }
        else if (System.Text.RegularExpressions.Regex.IsMatch(absolutePath, @"\/preview\/presenter\/"))
        {
            Debug.Log(absolutePath);
            HttpServerHelper.ResponseStreamingAssets(context, absolutePath.Replace("speaker-notes/", ""));
        }
        else
        {
            Debug.LogError("HttpPreviewController:ResponseBadRequest");
            HttpServerHelper.ResponseBadRequest(context);
        }
    }


    /// <summary>
    /// Serializes the selected page of the current editor context with its theme, notebook and page
    /// titles, screen mode, width and all elements. The notebook title may be null when no notebook
    /// is selected. With no page selected it still returns a document: empty GUID and titles, the
    /// FlatYellow theme, full screen mode, width 800 and no elements.
    /// </summary>
    private string MakeJson()
    {
        var mainController = GameObject.Find("MainController").GetComponent<MainController>();
        var context = mainController.BreakFastEditorRef.CurrentEditorContext;
        var documentContext = mainController.CurrentDocumentContext;
        var notebookName = mainController.NotebookViewRef.SelectedItem?.NotebookRef.Content.title;
        var selectedPageElem = mainController.PageViewRef.SelectedItem?.PageRef;
        if (selectedPageElem != null)
        {
            var pageName = selectedPageElem.Content.title;
            var currentBreakFastTheme = context.CurrentPresentation.Theme;
            var elements = context.CurrentPresentation.Elements;
            return BreakFast.JsonSerializer.Serialize(selectedPageElem.Content.guid, currentBreakFastTheme, notebookName, pageName, selectedPageElem.Content.screenMode, selectedPageElem.Content.screenWidth, elements, JsonSerializationOptions.None);
        }
        else
        {
            var elements = new System.Collections.Generic.List<Element>();
            return BreakFast.JsonSerializer.Serialize(string.Empty, ThemeType.FlatYellow, "", "", ScreenMode.Full, 800, elements, JsonSerializationOptions.None);
        }
    }

    /// <summary>
    /// Scans elements in order and returns data from the first one whose GUID pattern matches the
    /// URL. For an image element this is the image bytes, or the video thumbnail when the image
    /// bytes are empty; for any element it is the background image bytes. An image element with an
    /// empty ImageGuid skips the rest of that iteration, so its background image is not checked.
    /// </summary>
    private byte[] MakeImage(string url)
    {
        var elements = GameObject.Find("MainController").GetComponent<MainController>().BreakFastEditorRef.CurrentEditorContext.CurrentPresentation.Elements;
        foreach (var element in elements)
        {
            if (element.GetElementType() == ElementType.Image)
            {
                var img = (ElementImage)element;

                if (string.IsNullOrEmpty(img.Content.ImageGuid))
                {
                    Debug.LogWarning("[HttpPreviewController] ImageGuid is empty. " + img.ToString());
                    continue;
                }

                // The GUID is used as a regex pattern, so it matches when it occurs anywhere in
                // the URL, as in "/preview/img/<guid>.png".
                if (System.Text.RegularExpressions.Regex.IsMatch(url, img.Content.ImageGuid))
                {
                    Debug.Log("[HttpPreviewController] URL: " + url + ", GUID: " + img.Content.ImageGuid);
                    Debug.Log("[HttpPreviewController] Response: " + img.ToString());
                    if (img.Content.ImageBytes.Length > 0)
                    {
                        return img.Content.ImageBytes;
                    }
                    else if (img.Content.VideoThumbnailBytes.Length > 0)
                    {
                        return img.Content.VideoThumbnailBytes; //videoの時はこっち
                    }
                    else
                    {
                        Debug.LogError("[HttpPreviewController] Failed to response.(Empty Data)");
                        // A matched element with no data returns zero bytes at once; later
                        // elements are not examined.
                        return Algorithm.ZeroBytes; //画像見つかったが本体がEmpty
                    }
                }
            }

            // Elements without a background GUID are skipped here, after the image check has
            // already run for image elements.
            if (string.IsNullOrEmpty(element.CommonContent.BackgroundImageGuid))
            {
                Debug.LogWarning("[HttpPreviewController] BackgroundImageGuid is empty. " + element.ToString());
                continue;
            }

            if (System.Text.RegularExpressions.Regex.IsMatch(url, element.CommonContent.BackgroundImageGuid))
            {
                Debug.Log("[HttpPreviewController] URL: " + url + ", BackgroundImageGUID: " + element.CommonContent.BackgroundImageGuid);
                Debug.Log("[HttpPreviewController] Response: " + element.ToString());
                if (element.CommonContent.BackgroundImageBytes.Length > 0)
                {
                    return element.CommonContent.BackgroundImageBytes;
                }
                else
                {
                    Debug.LogError("[HttpPreviewController] Failed to response. (EmptyData)");
                    return Algorithm.ZeroBytes; //画像見つかったが本体がEmpty
                }
            }
        }
        Debug.LogError("[HttpPreviewController] Failed to response.(Not Matched Guid.) " + url);
        return Algorithm.ZeroBytes;
    }

    /// <summary>
    /// Finds the local video file for the URL. Image elements count only when they have a video
    /// thumbnail sprite, and text elements only when their background content type is video. The
    /// first GUID match returns its video path, and no match returns an empty string, which the
    /// callers pass on to the response helpers.
    /// </summary>
    private string GetMovieLocalPath(string url)
    {
        var elements = GameObject.Find("MainController").GetComponent<MainController>().BreakFastEditorRef.CurrentEditorContext.CurrentPresentation.Elements;
        foreach (var element in elements)
        {
            if (element.GetElementType() == ElementType.Image)
            {
                var img = (ElementImage)element;

                if (img.Content.VideoThumbnailSprite == null)
                {
                    //動画じゃないと思われるので破棄。
                    continue;
                }

                if (string.IsNullOrEmpty(img.Content.ImageGuid))
                {
                    Debug.LogWarning("[HttpPreviewController] ImageGuid is empty. " + img.ToString());
                    continue;
                }

                // As in MakeImage, the GUID acts as a regex pattern searched anywhere in the
                // lower-cased URL.
                if (System.Text.RegularExpressions.Regex.IsMatch(url, img.Content.ImageGuid))
                {
                    Debug.Log("[HttpPreviewController] Response URL: " + url + ", GUID: " + img.Content.ImageGuid);
                    return img.GetVideoPath();
                }
            }

            if (element.GetElementType() == ElementType.Text)
            {
                var ele = (ElementText)element;

                if (ele.CommonContent.BackgroundContentType == ImageType.Video)
                {
                    if (string.IsNullOrEmpty(ele.CommonContent.BackgroundImageGuid))
                    {
                        Debug.LogWarning("[HttpPreviewController] ImageGuid is empty. " + ele.ToString());
                    }
                    else
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(url, ele.CommonContent.BackgroundImageGuid))
                        {
                            Debug.Log("[HttpPreviewController] Response URL: " + url + ", GUID: " + ele.CommonContent.BackgroundImageGuid);
                            return ele.CommonContent.GetVideoPath();
                        }
                    }
                }
            }

        }
        Debug.LogError("[HttpPreviewController] Failed to response. (Not Matched Guid.) " + url);
        return "";
    }
}
