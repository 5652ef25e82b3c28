using Cysharp.Threading.Tasks;
using NanoPlist;
using Paroxe.PdfRenderer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;

namespace BreakFast.IO
{
    public static partial class File
    {
        // https://en.wikipedia.org/wiki/List_of_file_signatures
        private static readonly byte[] HeaderJPG = { 0xFF, 0xD8 };
        private static readonly byte[] HeaderPNG = { 0x89, 0x50, 0x4E, 0x47 };

        public enum ImageFormat
        {
            None,
            PNG,
            JPG,
            Unknown = None
        }

        public static readonly string[] ImageExts
            = new[] { "png", "PNG", "jpg", "JPG", "jpeg", "JPEG" };

        public static readonly string[] VideoExts
            = new[] { "mp4", "MP4", "mov", "MOV", "m4v", "M4V", "wmv", "WMV", "avi", "AVI" };

        public class DisposableTexture2D : IDisposable
        {
            public Texture2D Texture2D { get; private set; }

            public DisposableTexture2D(Texture2D texture)
            {
                Texture2D = texture;
            }

            public Sprite ToSpriteRawSize()
            {
                return Sprite.Create
                (
                    Texture2D,
                    new Rect(0, 0, Texture2D.width, Texture2D.height),
                    Vector2.zero
                );
            }

            public Sprite ToSpriteDownsized(int maxResolution = 960)
            {
                (int scaledWidth, int scaledHeight) = ElementCompression.Downsize
                (
                    maxResolution,
                    Texture2D.width,
                    Texture2D.height
                );
                TextureScale.Bilinear(Texture2D, scaledWidth, scaledHeight);
                
                return Sprite.Create
                (
                    Texture2D,
                    new Rect(0, 0, Texture2D.width, Texture2D.height),
                    Vector2.zero
                );
            }

            // spriteを作る、縮小も行う
            public Sprite ToSprite(bool downsized = true)
            {
                if (downsized)
                {
                    return ToSpriteDownsized();
                }
                else
                {
                    return ToSpriteRawSize();
                }
            }

            public void Dispose()
            {
            }
        }

        public static bool IsImportableFilePath(string filePath)
        {
            return (IsImageFilePath(filePath) || PDFLoader.IsPdfFilePath(filePath) || IsVideoFilePath(filePath));
        }
        static int ExtractLastBlacketedNumber(string input)
        {
            var pattern1 = @"(?<=\()\d{1,}(?=\)$)";
            var regex = new Regex(pattern1);
            var matches = regex.Matches(input);
            if (matches.Count != 1)
            {
                throw new Exception("Not Matched.");
            }
            foreach (Match m in matches)
            {
                GroupCollection gc = m.Groups;
                for (var i = 0; i < gc.Count; i++)
                {
                    try
                    {
                        return int.Parse(gc[i].Value);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            }
            throw new Exception("Not Matched.");
        }

        static int GetMinSerialNumber(IEnumerable<int> numbers, int first = 1)
        {
            int serial = first;
            foreach (int num in numbers)
            {
                if (serial == num)
                {
                    serial++;
                }
            }
            return serial;
        }

        // 同パスの同名ファイルが無ければそのまま、あれば連番を付ける
        public static string GetNameAvoidDuplicate(IEnumerable<string> names, string input)
        {
            if (!names.Contains(input))
            {
                return input;
            }

            string processedInput = input;
            bool inputNumberMatched = Regex.IsMatch(input, @"(?<= \()\d{1,}(?=\)$)");
            if (inputNumberMatched)
            {
                string pattern2 = @" \(\d{1,}\)$";
                processedInput = Regex.Replace(processedInput, pattern2, "");
            }
            string pattern = @"^" + Regex.Escape(processedInput) + @" \(\d{1,}\)$";
            List<string> matcheds
                = names
                    .Where(name => Regex.IsMatch(name, pattern))
                    .ToList();

            // 括弧前までを取り出しつつ
            // 括弧内の数を順番に集計する
            List<int> bracketedNumbers = new List<int>();
            foreach (string item in matcheds)
            {
                try
                {
                    int n = ExtractLastBlacketedNumber(item);
                    bracketedNumbers.Add(n);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
            }

            // 最小番号を計算する
            bracketedNumbers.Sort();
            int first = 1;
            try
            {
                first = inputNumberMatched ? ExtractLastBlacketedNumber(input) : 1;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            int minNumber = GetMinSerialNumber(bracketedNumbers, first);

            return $"{processedInput} ({minNumber})";
        }

        // Legacy
        public static IEnumerable<ElementImage> GetElementsRequiredUpdate(Document document)
        {
            List<ElementImage> results = new List<ElementImage>();
            for (int n = 0; n < document.Notebooks.Count; n++)
            {
                Notebook notebook = document.Notebooks[n];
                for (int p = 0; p < notebook.Content.pages.Count; p++)
                {
                    IList<Element> elements = notebook.Content.pages[p].Content.EditorContextRef.CurrentPresentation.Elements;
                    foreach (Element element in elements)
                    {
                        if (FilterRequiredUpdate(element))
                        {
                            results.Add(element as ElementImage);
                        }
                    }
                }
            }
            return results;
        }

        // Legacy
        public static async UniTask UpdateElementImageAsync(ElementImage elementImageRef, CancellationToken token = default(CancellationToken))
        {
            if (!System.IO.File.Exists(elementImageRef.GetVideoPath()))
            {
                throw new FileNotFoundException(Path.GetFileName(elementImageRef.GetVideoPath()) + " does not exist.");
            }
            VideoLoader videoLoader = new VideoLoader(elementImageRef.GetVideoPath());
            long duration = await videoLoader.LoadDurationAsync(token);
            FileInfo fileInfo = new FileInfo(elementImageRef.GetVideoPath());

            elementImageRef.SetDuration(duration);
            elementImageRef.SetFileLength(fileInfo.Length);
        }

        // Legacy
        public static bool FilterRequiredUpdate(Element element)
        {
            try
            {
                if (element.GetElementType() != ElementType.Image)
                {
                    return false;
                }
                ElementImage elementImageRef = element as ElementImage;
                if (elementImageRef.Content.Type == ImageType.Image)
                {
                    return false;
                }
                string elementVideoPath = elementImageRef.GetVideoPath();
                if (!Algorithm.IsValidString(elementVideoPath))
                {
                    Debug.LogError("[File] ElementImage.Content.VideoPath is null or empty.");
                    return false;
                }
                if (!System.IO.File.Exists(elementVideoPath))
                {
                    Debug.LogError($"[File] {Path.GetFileName(elementVideoPath)} does not exist.");
                    return false;
                }
                FileInfo fileInfo = new FileInfo(elementVideoPath);
                long d = elementImageRef.Content.VideoDurationMilisec;
                long l = elementImageRef.Content.VideoFileByteLength;
                return d < 1 || l != fileInfo.Length;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public static async UniTask<Document> ReadDocumentAsync(string filePath, CancellationToken token = default(CancellationToken)) 
        {
            await UniTask.SwitchToThreadPool();
            byte[] byteData = await ReadAsync(filePath);
            object plist = Plist.IsBinaryPlist(byteData) ? Plist.ReadObjectBinary(byteData) : Plist.ReadObjectXML(byteData);
            Migration migration = new Migration(filePath);
            await UniTask.SwitchToMainThread(token);
            return DocumentSerialization.UnPackDocument(migration.Migrate_InPlace(plist), true);
        }

        private static async UniTask<byte[]> ReadAsync(string filePath)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                byte[] data = new byte[fs.Length];
                await fs.ReadAsync(data, 0, data.Length);

                return data;
            }
        }

        public static async UniTask<IEnumerable<Element>> LoadFilesAsync(string[] filePaths, CancellationToken token = default(CancellationToken))
        {
            List<Element> newElements = new List<Element>();
            List<string> pdfFilePaths = filePaths.Where(path => PDFLoader.IsPdfFilePath(path)).ToList();

            // エラー発生時用
            HashSet<string> errorMessages = new HashSet<string>();

            // ロードインジケータを表示する
            await UniTask.SwitchToMainThread();
            Action closeIndicator = AppDialog.ShowLoadingIndicator();

            // 画像、動画ファイルをキャンバスにロード
            foreach (string filePath in filePaths)
            {
                if (IsImageFilePath(filePath))
                {
                    try
                    {
                        ElementImage elementImage = ElementImage.LoadAsStandardImageFromPath(filePath);
                        newElements.Add(new ElementSeparator());
                        newElements.Add(elementImage);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        errorMessages.Add(LanguageHelper.GetLoadErrorString("ImageErrorFile"));
                        continue;
                    }
                }
                else if (IsVideoFilePath(filePath))
                {
                    try
                    {
                        ElementImage elementImage = await LoadVideoAsync(filePath);
                        elementImage.IsExpand = false;
                        newElements.Add(new ElementSeparator());
                        newElements.Add(elementImage);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        errorMessages.Add(LanguageHelper.GetLoadErrorString("VideoErrorFile"));
                        continue;
                    }
                }
            }

            // PDFファイルをキャンバスにロード
            foreach (string filePath in pdfFilePaths)
            {
                await UniTask.SwitchToMainThread();
                try
                {
                    IEnumerable<ElementImage> elementImages = await LoadPDFAsync(filePath, token: token);
                    if (elementImages.Count() > 0)
                    {
                        newElements.Add(new ElementSeparator());
                        newElements.AddRange(elementImages);
                    }
                }
                catch (OperationCanceledException oe)
                {
                    Debug.LogException(oe);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    errorMessages.Add(LanguageHelper.GetString(LanguageEnum.SectionType.FileLoadError, "PDFErrorGeneric"));
                }
            }

            // ロードインジケータを終了する
            await UniTask.Yield(PlayerLoopTiming.Update);
            closeIndicator();

            // エラーダイアログを表示する
            if (errorMessages.Count > 0)
            {
                AppDialog.ShowGenericErrorDialog(string.Join("\n", errorMessages.ToArray()));
            }

            return newElements;
        }

        public static void RevealInFinderOrExplorer(string filePath)
        {

            if (string.IsNullOrEmpty(filePath))
            {
                throw new IOException("[File] filePath is empty or null.");
            }

            if (!System.IO.File.Exists(filePath) && !Directory.Exists(filePath))
            {
                throw new IOException($"[File] {filePath} does not exist.");
            }

            Debug.Log("[File] Open " + filePath);

#if UNITY_STANDALONE_WIN
            string replacedPath = filePath.Replace("/", "\\");

            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + replacedPath + "\"");
#endif
        }

        public static bool IsImageFilePath(string filePath)
        {
            return ImageExts.Any(e => filePath.EndsWith(e));
        }

        public static ImageFormat GetImageFormat(byte[] data)
        {
            ImageFormat format = ImageFormat.None;
            if (IsArrayMatched(data, HeaderJPG))
            {
                format = ImageFormat.JPG;
            }
            if (IsArrayMatched(data, HeaderPNG))
            {
                format = ImageFormat.PNG;
            }
            return format;
        }

        // data が header で始まるか (data が短ければ false)
        private static bool IsArrayMatched(byte[] data, byte[] header)
        {
            if (data == null || data.Length < header.Length)
            {
                return false;
            }
            for (int i = 0; i < header.Length; i++)
            {
                if (data[i] != header[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetImageMimeType(byte[] data)
        {
            switch (GetImageFormat(data))
            {
                case ImageFormat.None:
                    Debug.LogWarning("[FileImage] ImageFormat.None");
                    return string.Empty;
                case ImageFormat.PNG:
                    return "image/png";
                case ImageFormat.JPG:
                    return "image/jpeg";
                default:
                    Debug.LogWarning("[FileImage] Undefined Type.");
                    return string.Empty;
            }
        }

        public static async UniTask<Texture2D> RenderTextureTo2D(RenderTexture renderTexture)
        {
            if (renderTexture.format != RenderTextureFormat.BGRA32)
            {
                throw new Exception("[BreakFast.IO.File] Invalid Texture Format. Support BGRA32 only.");
            }

            AsyncGPUReadbackRequest request = AsyncGPUReadback.Request(renderTexture);
            await UniTask.WaitUntil(() => request.done);

            Texture2D texture2D
                = new Texture2D
                (
                    renderTexture.width,
                    renderTexture.height,
                    TextureFormat.BGRA32,
                    false
                );

            texture2D.LoadRawTextureData(request.GetData<Color32>(0));
            texture2D.Apply();

            return texture2D;
        }

        public static Texture2D LoadImageAsTexture2D(byte[] bytes)
        {
            Texture2D texture2D = new Texture2D(2, 2);
            bool isLoaded = ImageConversion.LoadImage(texture2D, bytes);
            if (!isLoaded || texture2D.width <= 8 || texture2D.height <= 8)
            {
                throw new IOException("[BreakFast.IO.File] Failed to load image.");
            }
            texture2D.Apply();

            try
            {
                using (MemoryStream afterStream = new MemoryStream(bytes))
                {
                    using (var reader = new ExifLib.ExifReader(afterStream))
                    {
                        ushort orientation;
                        if (reader.GetTagValue(ExifLib.ExifTags.Orientation, out orientation))
                        {
                            Texture2D p = texture2D;
                            switch (orientation)
                            {
                                case 1: // 回転させません
                                    break;
                                case 3: // 180 reverse
                                    texture2D = ImageRotation.Rotate(texture2D, 2);
                                    UnityEngine.Object.Destroy(p);
                                    break;
                                case 6: // 270
                                    texture2D = ImageRotation.Rotate(texture2D, 3);
                                    UnityEngine.Object.Destroy(p);
                                    break;
                                case 8: // 90
                                    texture2D = ImageRotation.Rotate(texture2D, 1);
                                    UnityEngine.Object.Destroy(p);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (ExifLib.ExifLibException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw e;
            }

            return texture2D;
        }

        public static DisposableTexture2D LoadImage(byte[] bytes)
        {
            return new DisposableTexture2D(LoadImageAsTexture2D(bytes));
        }

        public static async UniTask<IEnumerable<ElementImage>> LoadPDFAsync(string filePath, PDFDialogManager.Mode mode = PDFDialogManager.Mode.Full, CancellationToken token = default)
        {
            // ロード自体の進捗はPDFImportDialog側に表示
            PDFDocument pdfDocument = new PDFDocument(filePath);
            PDFDialogManager.Mode stashMode = (pdfDocument.GetPageCount() <= 1)
                ? PDFDialogManager.Mode.Resolution
                : mode;
            PDFImportSettings pdfImportSettings = await AppDialog.ShowPDFImportDialogAsync(pdfDocument, stashMode, token);
            int[] selectedPageIndexes = pdfImportSettings.Pages;
            if (selectedPageIndexes.Length < 1)
            {
                // Do nothing.
                return new ElementImage[0];
            }
            return await PDFLoader.LoadPagesAsync(pdfImportSettings);
        }

        public static bool IsVideoFilePath(string filePath)
        {
            return VideoExts.Any(e => filePath.EndsWith(e));
        }

        public static void ExportVideo(string srcFileName, string dest)
        {
            string srcDirectory = Path.GetDirectoryName(srcFileName);
            try
            {
                // テンポラリーに保存された動画を外にコピーする
                Debug.LogFormat("[File] ExportVideo. src: {0}, dest: {1}", new object[] { srcFileName, dest });
                if (dest.StartsWith("/"))
                {
                    // "/"で始まるパスは元ファイルのドライブのルートを付ける
                    string root = Path.GetPathRoot(srcDirectory);
                    dest = root + dest;
                }

                System.IO.File.Copy(
                    srcFileName,
                    dest,
                    true
                    );
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static async UniTask<ElementImage> LoadVideoAsync(string filePath, CancellationToken token = default)
        {
            if (!IsVideoFilePath(filePath))
            {
                throw new Exception("[File] Invalid video file path.");
            }

            VideoLoader videoLoader = new VideoLoader(filePath);
            long duration = 0;
            Texture2D texture = null;
            try
            {
                duration = await videoLoader.LoadDurationAsync(token);
                texture = await videoLoader.LoadThumbnailAsync(token);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            await UniTask.SwitchToMainThread();
            FileInfo fileInfo = new FileInfo(filePath);
            ElementImage.ContentType content = new ElementImage.ContentType();
            byte[] thumbBytes = ImageConversion.EncodeToJPG(texture, 95);
            try
            {
                content.Common = Element.CommonDefault();
                content.Type = ImageType.Video;
                content.VideoRelativePath = "";
                content.VideoAbsolutePath = filePath;
                content.VideoThumbnailBytes = thumbBytes;
                content.VideoDurationMilisec = duration;
                content.VideoFileByteLength = fileInfo.Length;
                content.ImageGuid = ImageCacheManager.CreateGuid();
                content.Caption = "";
                content.Clip = ClipMode.Fill;
                content.Height = HightType.High;
                content.CropPosition = AlignmentMode.Center;
                content.ImagePathForDebug = "";
                Algorithm.AvoidNull(ref content.ContentState, new ElementImage.State());
                content.ContentState.IsExpand = Algorithm.GetRatio(texture) > 1;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return new ElementImage(content, false);
        }

        public class VideoLoader
        {
            private string filePath = string.Empty;

            public VideoLoader(string path)
            {
                filePath = path;
            }

            public async UniTask<long> LoadDurationAsync(CancellationToken token = default)
            {
                Debug.Log("[BreakFast.IO.File.VideoLoader] Load Duration Async.");

                await UniTask.SwitchToMainThread();
                VideoPlayer videoPlayer = CreateVideoPlayer(filePath);
                bool doneLoad = false;
                long duration = 0;
                Exception exception = null;

                videoPlayer.prepareCompleted += delegate (VideoPlayer p)
                {
                    duration = (long)TimeSpan
                        .FromSeconds(videoPlayer.frameCount / videoPlayer.frameRate)
                        .TotalMilliseconds;
                    doneLoad = true;
                };
                videoPlayer.errorReceived += delegate (VideoPlayer source, string message)
                {
                    exception = new Exception(message);
                    doneLoad = true;
                };

                videoPlayer.Prepare();

                try
                {
                    await UniTask.WaitUntil(() => doneLoad, PlayerLoopTiming.Update, token);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // VideoPlayerのゲームオブジェクトを削除
                    UnityEngine.Object.Destroy(videoPlayer.gameObject);
                }

                if (exception != null)
                {
                    throw exception;
                }

                return duration;
            }

            public async UniTask<Texture2D> LoadThumbnailAsync(CancellationToken token = default)
            {
                Debug.Log("[BreakFast.IO.File.VideoLoader] Load Thumbnail Async.");
                await UniTask.SwitchToMainThread();

                VideoPlayer videoPlayer = CreateVideoPlayer(filePath);
                bool doneLoad = false;
                Texture2D thumbnailTexture = null;
                Exception exception = null;

                videoPlayer.prepareCompleted += delegate (VideoPlayer p)
                {
                    videoPlayer.frame = (long)videoPlayer.frameCount / 2;
                    videoPlayer.Play();
                };
                videoPlayer.frameReady += delegate (VideoPlayer player, long index)
                {
                    Texture sourceTexture = videoPlayer.texture;
                    RenderTexture renderTexture = sourceTexture as RenderTexture;
                    thumbnailTexture = new Texture2D(
                        renderTexture.width,
                        renderTexture.height,
                        TextureFormat.RGBA32,
                        false
                        );
                    RenderTexture active = RenderTexture.active;
                    RenderTexture.active = renderTexture;
                    thumbnailTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                    thumbnailTexture.Apply();
                    RenderTexture.active = active;
                    videoPlayer.Stop();
                    doneLoad = true;
                };
                videoPlayer.errorReceived += delegate (VideoPlayer source, string message)
                {
                    Debug.LogError("[VideoLoader::LoadThumbnailAsync::errorReceived] " + message);
                    doneLoad = true;
                };

                try
                {
                    videoPlayer.Prepare();
                    await UniTask.WaitUntil(() => doneLoad, PlayerLoopTiming.Update, token);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // VideoPlayerのゲームオブジェクトを削除
                    UnityEngine.Object.Destroy(videoPlayer.gameObject);
                }

                if (exception != null)
                {
                    throw exception;
                }

                return thumbnailTexture;
            }

            private static VideoPlayer CreateVideoPlayer(string filePath)
            {
                VideoPlayer videoPlayer = 
                    new GameObject("VideoLoader", typeof(VideoPlayer)).
                    GetComponent<VideoPlayer>();

                // Pre-Setup
                videoPlayer.playOnAwake = false;
                videoPlayer.renderMode = VideoRenderMode.APIOnly;
                videoPlayer.sendFrameReadyEvents = true;
                videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
                videoPlayer.url = filePath;

                return videoPlayer;
            }

        }

    }

    public class InvalidDocumentException : Exception
    {
        public InvalidDocumentException() { }
        public InvalidDocumentException(string message) : base(message) { }
        public InvalidDocumentException(string message, Exception e) : base(message, e) { }
        protected InvalidDocumentException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    public class UndefinedVersionException : Exception
    {
        public UndefinedVersionException() { }
        public UndefinedVersionException(string message) : base(message) { }
        public UndefinedVersionException(string message, Exception e) : base(message, e) { }
        protected UndefinedVersionException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    public class FileNotFoundException : Exception
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
        public FileNotFoundException(string message, Exception e) : base(message, e) { }
        protected FileNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
