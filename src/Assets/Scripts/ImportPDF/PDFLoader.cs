/*
 * Static helpers that turn a PDF document into image elements. LoadPagesAsync checks the settings,
 * walks the document's pages in order, and renders each page whose 0-based index appears in
 * settings.Pages at a pixel size taken from its point size and the DPI. Each page is encoded to
 * PNG and wrapped in an ElementImage. GetLibraryLastErrorMessage maps the renderer library's last
 * error code to a localized message, which is used when the document is invalid.
 */
using Cysharp.Threading.Tasks;
using Paroxe.PdfRenderer;
using UnityEngine;
using BreakFast;
using BreakFast.IO;
using System.Linq;
using System.Collections.Generic;

public static class PDFLoader
{
    public const int DefaultDpi = 96;

    public static readonly string[] PdfExts = new string[] { "PDF", "pdf", "Pdf" };

    /// <summary>
    /// Whether the path is PDF.
    /// </summary>
    public static bool IsPdfFilePath(string filePath)
    {
        // The path is lowercased before the comparison, so "Scan.PDF" matches through the
        // lowercase entry.
        return PdfExts.Any(ext =>
        {
            return filePath.ToLower().EndsWith(ext);
        });
    }

    /// <summary>
    /// Get last occured error as string.
    /// </summary>
    public static string GetLibraryLastErrorMessage()
    {
        // Logs the raw code name before mapping it to a localized string.
        PDFLibrary.ErrorCode code = PDFLibrary.GetLastError();
        Debug.Log(code.ToString());
        switch (code)
        {
            case PDFLibrary.ErrorCode.ERR_FILE:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorFile");
            case PDFLibrary.ErrorCode.ERR_FORMAT:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorFormat");
            case PDFLibrary.ErrorCode.ERR_PAGE:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorPage");
            case PDFLibrary.ErrorCode.ERR_SECURITY:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorSecurity");
            case PDFLibrary.ErrorCode.ERR_PASSWORD:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorPassword");
            case PDFLibrary.ErrorCode.ERR_UNKNOWN:
                return BreakFast.LanguageHelper.GetLoadErrorString("PDFErrorUnknown");
            // Success and any code not listed here fall through to the generic file error.
            default: // ERR_SUCCESS
                return BreakFast.LanguageHelper.GetLoadErrorString("GenericErrorFile");
        }
    }

    /// <summary>
    /// Convert points to pixel by Dpi.
    /// </summary>
    public static int PointToPixel(int Dpi, double value)
    {
        // PDF sizes are in points at 72 per inch: 612 pt at 96 DPI gives 612 * 96 / 72 = 816 px,
        // and the cast truncates any fraction.
        return (int)(value * (double)Dpi / 72.0);
    }

    /// <summary>
    /// Create Card list from the specified document.
    /// </summary>
    public static async UniTask<IEnumerable<ElementImage>> LoadPagesAsync(PDFImportSettings settings)
    {
        // Rendering and texture creation happen after this switch, on Unity's main thread.
        await UniTask.SwitchToMainThread();
        if (!settings.Document.IsValid)
        {
            throw new System.Exception(GetLibraryLastErrorMessage() ?? "");
        }

        if (settings.Pages == null)
        {
            throw new System.Exception("[PDFDocument] pageIndices[] is null.");
        }

        if (settings.Pages.Length < 1)
        {
            throw new System.Exception("[PDFDocument] pageIndices[] is empty.");
        }

        int pageCount = settings.Document.GetPageCount();
        List<ElementImage> newElements = new List<ElementImage>();
        // Iterates over the document and filters, rather than walking settings.Pages, so the
        // output follows page order whatever order Pages has, and a duplicated index still yields
        // one image.
        for (int i = 0; i < pageCount; i++)
        {
            PDFPage page = settings.Document.GetPage(i);
            if (settings.Pages == null || settings.Pages.Contains(i))
            {
                int width = PointToPixel(settings.Dpi, page.GetPageSize(1f).x);
                int height = PointToPixel(settings.Dpi, page.GetPageSize(1f).y);
                Texture2D pageTexture = settings.Document.Renderer.RenderPageToTexture(page, width, height);
                byte[] bytes = pageTexture.EncodeToPNG();
                // The texture is destroyed right after encoding, and only the PNG bytes are kept.
                UnityEngine.Object.Destroy(pageTexture);
                ElementImage e = bytesToElementImage(bytes);
                e.IsExpand = false;
                newElements.Add(e);
                // Awaits a one-millisecond delay after each page so frames keep running during a
                // long import.
                await UniTask.Delay(1);
            }
        }
        return newElements;
    }

    /// <summary>
    /// bytes[] to ElementImage.
    /// </summary>
    private static ElementImage bytesToElementImage(byte[] bytes)
    {
        // Rejects bytes that File.GetImageFormat reports as Unknown.
        if (File.GetImageFormat(bytes) == File.ImageFormat.Unknown)
        {
            throw new System.Exception("This byte array is not PNG or JPG format.");
        }
        return new ElementImage(new ElementImage.ContentType()
        {
            Common = Element.CommonDefault(),
            Type = ImageType.SingleImage,
            ImageBytes = bytes,
            Caption = "",
            Clip = ClipMode.Fit,
            Height = HightType.High,
            ImagePathForDebug = ""
        }, false);
    }
}
