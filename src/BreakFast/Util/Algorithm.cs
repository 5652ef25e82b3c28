/*
 * Helpers for saving an element's image data to a user-chosen file. ExtractImageBytes decides
 * which bytes belong to an element: picture data or a video thumbnail for image elements, and the
 * background image for the others. ExportImage runs those bytes through format detection to choose
 * an extension, opens a save panel, and writes the file from the panel's callback. Widgets have no
 * image data, so both methods reject them by throwing.
 */
using System;
using UnityEngine;
using Color = UnityEngine.Color;

namespace BreakFast
{
    public static class InspectorUtility
    {
        /// <summary>
        /// Removes, rather than replaces, each character the current platform treats as invalid in
        /// file names. For example, on a platform where '/' and ':' are invalid, "a/b:c" becomes
        /// "abc".
        /// </summary>
        public static string ReplaceToValidFileName(string s)
        {
            var str = s;
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            string replaceTarget = "";
            foreach (var invalidChar in invalidChars)
            {
                replaceTarget = invalidChar.ToString();
                str = str.Replace(replaceTarget, "");
            }
            return str;
        }

        /// <summary>
        /// Null byte arrays come back as Algorithm.ZeroBytes, so callers never receive null.
        /// </summary>
        public static byte[] ExtractImageBytes(ref Element element)
        {
            if (element.GetElementType() == global::BreakFast.ElementType.Widget)
            {
                throw new Exception(string.Format("[InspectorUtility] element({0}) does not have image data.", element.GetElementType()));
            }

            if (element.GetElementType() == global::BreakFast.ElementType.Image)
            {
                var imageElement = element as ElementImage;
                // Streaming and stored video both use their thumbnail. Any other image type falls
                // back to the zero-byte value.
                switch (imageElement.Content.Type)
                {
                    case ImageType.Picture:
                        return imageElement.Content.ImageBytes == null ? Algorithm.ZeroBytes : imageElement.Content.ImageBytes;

                    case ImageType.Video:
                    case ImageType.VideoStreaming:
                        return imageElement.Content.VideoThumbnailBytes == null ? Algorithm.ZeroBytes : imageElement.Content.VideoThumbnailBytes;

                    default:
                        return Algorithm.ZeroBytes;
                }
            }

            // Every other non-widget element type supplies its background image.
            return element.CommonContent.BackgroundImageBytes == null ? Algorithm.ZeroBytes : element.CommonContent.BackgroundImageBytes;
        }

        public static void ExportImage(ref Element element, string fileName)
        {
            if (element.GetElementType() == global::BreakFast.ElementType.Widget)
            {
                throw new Exception(string.Format("[InspectorUtility] element({0}) does not have image data.", element.GetElementType()));
            }

            // The bytes are read before the dialog opens and are captured by the callback below.
            var imageBytes = ExtractImageBytes(ref element);

            // Only PNG and JPG can be saved. Any other detected format throws before the panel
            // opens.
            var imageFormat = IO.File.GetImageFormat(imageBytes);
            var ext = string.Empty;
            if (imageFormat == IO.File.ImageFormat.PNG)
            {
                ext = "png";
            }
            else if (imageFormat == IO.File.ImageFormat.JPG)
            {
                ext = "jpg";
            }
            else
            {
                throw new Exception("[InspectorUtility] Not support image data format.");
            }

            var defaultFileName = string.Format("{0}.{1}", ReplaceToValidFileName(fileName), ext);
            var extensions = new string[] { ext };
            // A cancelled panel writes nothing. A write failure is logged and shown to the user,
            // and it is not rethrown.
            System.Action<bool, string> pathCallback = delegate (bool canceled, string path)
            {
                if (canceled)
                {
                    return;
                }

                try
                {
                    System.IO.File.WriteAllBytes(path, imageBytes);
                    Debug.Log("[InspectorUtility] Success to save image. " + path);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("FailedSaveErrorMessage"));
                }
            };

            // The write happens in pathCallback, so it can run after this method has returned.
            FileBrowser.SaveFilePanel("Save Image", null, defaultFileName, extensions, null, pathCallback);
        }
    }
}
