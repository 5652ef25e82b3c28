/*
 * Models two kinds of document element. One holds a picture, a local video or a web video together
 * with its caption. The other holds styled text. It also has a small container that groups
 * elements into a categorised preset. Each element keeps a value-type content struct. Every change
 * copies that struct, edits the copy and assigns it back through the private Content setter, which
 * normalises video paths and gives the element its own copy of the common state. Image and
 * thumbnail bytes are decoded into sprites either at construction or later through LoadImage.
 * PrepareSerialize must run before JSON export, because it fills the Base64 and export-path fields
 * that the serialized form carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using TMPro;
using DG.Tweening;

namespace BreakFast
{
    /// <summary>
    /// Image-type element covering three media kinds: a single picture, a local video file and a
    /// web video. The kind in use is selected by Content.Type.
    /// </summary>
    [Serializable]
    public class ElementImage : Element
    {
        /// <summary>
        /// Unity-serialized backing store. Everything except Dispose reads and writes it through
        /// the Content property, so the setter's normalisation and state cloning are applied.
        /// </summary>
        [SerializeField] ElementImage.ContentType ElementContent;

        /// <summary>
        /// Assigning through the getter's struct copy still takes effect, because ContentState is a
        /// class reference. Any element holding the same State object sees the change as well.
        /// </summary>
        public bool IsExpand
        {
            get => Content.ContentState.IsExpand;
            set => Content.ContentState.IsExpand = value;
        }

        public new ElementImage.ContentType Content
        {
            get => this.ElementContent;
            // Private, so outside code changes content only through the Set* methods, LoadImage or
            // PrepareSerialize. Each of these reassigns the whole struct so this logic runs again.
            private set
            {
                this.ElementContent = value;
                this.ElementContent.VideoAbsolutePath = PathResolver.Normalize(this.ElementContent.VideoAbsolutePath);
                this.ElementContent.VideoRelativePath = PathResolver.Normalize(this.ElementContent.VideoRelativePath);
                // Stores a clone of the incoming Common.State, so later edits through the caller's
                // struct copy do not reach this element's state.
                this.ElementContent.Common.State = value.Common.State.Clone();
            }
        }

        // Is the image loading finished?
        public bool IsLoadingCompleted
        {
            get
            {
                // Checks the sprite that the media kind displays: the picture sprite for single
                // images, the thumbnail sprite for both video kinds. Any other type counts as
                // loaded straight away.
                switch (this.Content.Type)
                {
                    case ImageType.SingleImage:
                        if (this.Content.ImageSprite == null) return false;
                        break;
                    case ImageType.Video:
                    case ImageType.WebVideo:
                        if (this.Content.VideoThumbnailSprite == null) return false;
                        break;
                    default:
                        break;
                }
                return true;
            }
        }

        public override CommonContentType CommonContent => this.Content.Common;

        // Only READ
        public static readonly AlignmentMode[] AlignmentModes = new AlignmentMode[]
        {
            AlignmentMode.CenterMiddle,
            AlignmentMode.LeftMiddle,
            AlignmentMode.CenterTop,
            AlignmentMode.CenterBottom,
            AlignmentMode.RightMiddle
        };

        /// <summary>
        /// Hides the base member of the same name. It is serialized with the element and returned
        /// by GetElementType.
        /// </summary>
        [SerializeField] private new ElementType Type = ElementType.Image;

        /// <summary>
        /// Normalises a content struct and stores it. Sprites are decoded first, unless
        /// defferedImage is true, in which case LoadImage must be called later before
        /// IsLoadingCompleted can become true.
        /// </summary>
        public ElementImage(ElementImage.ContentType content, bool defferedImage = false)
        {
            if (!defferedImage)
            {
                switch (content.Type)
                {
                    case ImageType.SingleImage:
                        CreateImageSprite(ref content);
                        break;

                    case ImageType.Video:
                    case ImageType.WebVideo:
                        CreateVideoThumbnailSprite(ref content);
                        break;

                    default:
                        break;
                }
            }

            // These run after sprite creation. For example, a null ImageBytes first logs the
            // empty-bytes warning and only then becomes ZeroBytes, so the stored struct never
            // holds these strings or arrays as null.
            Algorithm.AvoidNull(ref content.Caption, "");
            Algorithm.AvoidNull(ref content.ImageBytes, Algorithm.ZeroBytes);
            Algorithm.AvoidNull(ref content.ImagePathForDebug, "");
            Algorithm.AvoidNull(ref content.VideoThumbnailBytes, Algorithm.ZeroBytes);
            Algorithm.AvoidNull(ref content.ContentState, new State());
            Algorithm.AvoidNull(ref content.VideoRelativePath, "");
            Algorithm.AvoidNull(ref content.VideoAbsolutePath, "");
            Algorithm.AvoidNull(ref content.VideoUrl, "");
            Algorithm.AvoidNull(ref content.VideoId, "");
            Algorithm.AvoidNull(ref content.LinkedURL, "");
            // A missing or empty ImageGuid gets a fresh one from ImageCacheManager, so every
            // constructed image element carries a GUID.
            Algorithm.AvoidNullOrEmpty(ref content.ImageGuid, ImageCacheManager.CreateGuid());

            CommonContentType.CreateBackgroundImageSprite(ref content.Common);
            CommonContentType.AvoidNull(ref content.Common);

            // Assigning through the setter normalises both video paths and clones the common
            // state.
            this.Content = content;
        }

        // getter methods
        public override ElementType GetElementType()
            => this.Type;

        /// <summary>
        /// Resolves the relative video path against the document's folder. For example, document
        /// "/docs/a.bf" with relative "media/v.mp4" gives "/docs/media/v.mp4", returned as a full
        /// path if that file exists. In every other case the stored absolute path is returned.
        /// </summary>
        public string GetVideoPath(string documentPath)
        {
            // The whitespace check also covers empty input, so a blank document path falls back to
            // the absolute path.
            if (String.IsNullOrEmpty(documentPath) || String.IsNullOrWhiteSpace(documentPath))
                return Content.VideoAbsolutePath;

            try
            {
                string documentDir = System.IO.Path.GetDirectoryName(documentPath);
                if (!String.IsNullOrEmpty(this.Content.VideoRelativePath))
                {
                    // Combine File Paths
                    string combinedPath = System.IO.Path.Combine(documentDir, this.Content.VideoRelativePath);
                    // A relative path is used only when it points at an existing file.
                    if (File.Exists(combinedPath))
                        return System.IO.Path.GetFullPath(combinedPath);
                }
                else
                {
                    return Content.VideoAbsolutePath;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return Content.VideoAbsolutePath;
            }

            // Reached when a relative path is set but the combined file does not exist.
            return Content.VideoAbsolutePath;
        }

        public string GetVideoPath()
        {
            // Uses the FilePath of the scene's MainController. GameObject.Find returns null when
            // no such object exists, and the chained call then throws.
            string filePath = GameObject.Find("MainController").GetComponent<MainController>().FilePath;

            return GetVideoPath(filePath);
        }

        /// <summary>
        /// Content returns a struct copy, so the edited copy must be assigned back for the change
        /// to stick. The same pattern is used by SetFileLength and SetElementGuid.
        /// </summary>
        public void SetDuration(long durationMilisec)
        {
            var currentContent = this.Content;
            currentContent.VideoDurationMilisec = durationMilisec;
            this.Content = currentContent;
        }

        public void SetFileLength(long length)
        {
            var currentContent = this.Content;
            currentContent.VideoFileByteLength = length;
            this.Content = currentContent;
        }

        public void SetElementGuid(string newGuid)
        {
            var currentContent = this.Content;
            currentContent.ImageGuid = newGuid;
            this.Content = currentContent;
        }

        /// <summary>
        /// Returns a new element instead of mutating this one. ContentState is copied by reference,
        /// so the new element shares this element's expand flag. An existing picture sprite is also
        /// carried over, so it is not decoded again.
        /// </summary>
        public override Element SetCommonContent(CommonContentType commonContent)
        {
            var newContent = this.Content;
            newContent.Common = commonContent;

            return new ElementImage(newContent);
        }

        public override string ToString()
        {
            // Sizes print as 0x0 when the matching sprite has not been created.
            var lines = new List<string>
            {
                "ElementImage",
                $"Type: {this.Content.Type}",
                $"Caption: {this.Content.Caption}",
                $"Clip: {this.Content.Clip}",
                $"Height: {this.Content.Height}",
                $"Alignment: {this.Content.CropPosition}",
                $"LinkToURL: {this.Content.LinkToURL}",
                $"LinkedURL: {this.Content.LinkedURL}",
                $"ImageFormat: {IO.File.GetImageFormat(Content.ImageBytes)}",
                $"Image Bytes Length: {this.Content.ImageBytes?.Length ?? 0}",
                $"Image Size: {(Content.ImageSprite == null ? 0f : Content.ImageSprite.rect.width)}x{(Content.ImageSprite == null ? 0f : Content.ImageSprite.rect.height)}",
                $"ImagePathForDebug: {this.Content.ImagePathForDebug}",
                $"ImageGuid: {this.Content.ImageGuid}",
                $"VideoThumbnailFormat: {IO.File.GetImageFormat(Content.VideoThumbnailBytes)}",
                $"VideoRelativePath: {this.Content.VideoRelativePath}",
                $"VideoAbsolutePath: {this.Content.VideoAbsolutePath}",
                $"VideoDurationMilisec: {this.Content.VideoDurationMilisec}",
                $"VideoFileLength: {this.Content.VideoFileByteLength}bytes",
                $"Video Thumb Length: {this.Content.VideoThumbnailBytes?.Length ?? 0}",
                $"Video Thumb Size: {(Content.VideoThumbnailSprite == null ? 0f : Content.VideoThumbnailSprite.rect.width)}x{(Content.VideoThumbnailSprite == null ? 0f : Content.VideoThumbnailSprite.rect.height)}",
            };
            lines.AddRange(this.CommonStringLines);

            return String.Join("\n", lines.ToArray());
        }

        // public methods 
        public void LoadImage()
        {
            // Creates the sprite that deferred construction skipped. The sprite creators work on a
            // local copy passed by ref, which is then written back.
            var currentContent = this.Content;
            switch (this.Content.Type)
            {
                case ImageType.SingleImage:
                    CreateImageSprite(ref currentContent);
                    break;

                case ImageType.Video:
                case ImageType.WebVideo:
                    CreateVideoThumbnailSprite(ref currentContent);
                    break;

                default:
                    break; // Currently, nothing to do.
            }
            this.Content = currentContent;
        }

        /// <summary>
        /// Decodes ImageBytes into ImageSprite. Empty bytes only log a warning, and an existing
        /// sprite is kept as is, so repeat calls do no extra work.
        /// </summary>
        static void CreateImageSprite(ref ElementImage.ContentType content)
        {
            if (content.ImageBytes == null || content.ImageBytes.Length < 1)
            {
                Debug.LogWarning("[ElementImage] Content.ImageBytes is empty.");
                return;
            }
            try
            {
                if (content.ImageSprite != null)
                    return;

                // The wrapper returned by IO.File.LoadImage is disposed once the sprite has been
                // built from it.
                using (var tex = IO.File.LoadImage(content.ImageBytes))
                {
                    var sprite = tex.ToSprite(true);
                    ImageConversion.EncodeToPNG(tex.Texture2D);
                    content.ImageSprite = sprite;
                }
            }
            catch (System.Exception e)
            {
                // A decode failure is logged but not rethrown. ImageSprite stays null, so
                // IsLoadingCompleted remains false.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Decodes VideoThumbnailBytes into VideoThumbnailSprite, with the same empty-input warning
        /// and exception logging as CreateImageSprite.
        /// </summary>
        static void CreateVideoThumbnailSprite(ref ElementImage.ContentType content)
        {
            if (content.VideoThumbnailBytes == null || content.VideoThumbnailBytes.Length < 1)
            {
                Debug.LogWarning("[ElementImage] Content.ImageBytes is empty.");
                return;
            }
            try
            {
                if (content.ImageSprite != null)
                    return;

                using (var tex = IO.File.LoadImage(content.VideoThumbnailBytes))
                {
                    var sprite = tex.ToSprite(true);
                    content.VideoThumbnailSprite = sprite;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Fills the serialized-only fields before JSON export. Raw byte arrays and sprites are
        /// NonSerialized, so images survive export only as the Base64 strings written here.
        /// </summary>
        public override void PrepareSerialize(JsonSerializationOptions options)
        {
            base.PrepareSerialize(options);
            if (options.HasFlag(JsonSerializationOptions.EmbedImage))
            {
                var currentContent = Content;
                // Convert.ToBase64String throws on null. The constructor replaces null arrays with
                // ZeroBytes, which encode to an empty string.
                currentContent.ImageBytesBase64 = Convert.ToBase64String(currentContent.ImageBytes);
                currentContent.VideoThumbnailBytesBase64 = Convert.ToBase64String(currentContent.VideoThumbnailBytes);
                this.Content = currentContent;
            }
            try
            {
                // Needs both a GUID and an absolute path to be set. The file itself is then
                // located through GetVideoPath, which may resolve the relative path instead.
                if (!String.IsNullOrEmpty(Content.ImageGuid) && !String.IsNullOrEmpty(Content.VideoAbsolutePath))
                {
                    var videoFile = new FileInfo(GetVideoPath());
                    if (videoFile.Exists)
                    {
                        var currentContent = Content;
                        // The export name is the GUID plus the source file's extension. For
                        // example, GUID "abc" and a video "clip.mp4" give "abc.mp4".
                        currentContent.ExportVideoPath = Content.ImageGuid + videoFile.Extension;
                        this.Content = currentContent;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

        }

        /// <summary>
        /// Width divided by height of the decoded picture. ImageSprite must already exist,
        /// otherwise this throws NullReferenceException. Example: 1920x1080 gives about 1.78.
        /// </summary>
        public float GetImageRatio()
        {
            var rect = Content.ImageSprite.rect;
            return rect.width / rect.height;
        }

        public float GetThumbnailRatio()
        {
            var rect = Content.VideoThumbnailSprite.rect;
            return rect.width / rect.height;
        }

        /// <summary>
        /// Only the caption counts as displayable text for an image element.
        /// </summary>
        public override IEnumerable<String> DisplayStrings()
        {
            yield return this.Content.Caption;
        }

        /// <summary>
        /// Image bytes and thumbnail bytes are compared element by element first. Everything else
        /// is then compared with sprites, the byte arrays and the runtime expand state excluded.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (System.Object.ReferenceEquals(this, obj)) return true;
            if (!(obj is ElementImage)) return false;

            var this_st = this.Content;
            var obj_st = (obj as ElementImage).Content;
            // SequenceEqual needs both arrays non-null, which the constructor guarantees.
            if (!obj_st.ImageBytes.SequenceEqual(this_st.ImageBytes)) return false;
            if (!obj_st.VideoThumbnailBytes.SequenceEqual(this_st.VideoThumbnailBytes)) return false;

            // compare the remaining fields without binary data, sprites and runtime state
            this_st.ImageBytes = null;
            // These are struct copies, so nulling the fields here leaves both elements' stored
            // content untouched.
            obj_st.ImageBytes = null;
            this_st.ImageSprite = null;
            obj_st.ImageSprite = null;
            this_st.VideoThumbnailBytes = null;
            obj_st.VideoThumbnailBytes = null;
            this_st.VideoThumbnailSprite = null;
            obj_st.VideoThumbnailSprite = null;
            this_st.ContentState = null;
            obj_st.ContentState = null;
            // The struct's default Equals compares the remaining fields one by one. Strings such
            // as Caption and the video paths are compared by value.
            if (!obj_st.Equals(this_st)) return false;

            return true;
        }

        /// <summary>
        /// Every instance returns the same hash, so equal elements always hash alike no matter
        /// which fields Equals compares. In hashed collections, Equals does all the work of telling
        /// elements apart.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }

        /// <summary>
        /// Gives the copy a fresh State so the two elements do not share an expand flag, then
        /// copies the current flag value across.
        /// </summary>
        public override Element Clone()
        {
            var newContent = this.Content;
            newContent.ContentState = new State();

            return new ElementImage(newContent) { IsExpand = this.IsExpand };
        }

        // static methods
        public static ElementImage LoadAsStandardImageFromPath(string filePath)
        {
            // File.ReadAllBytes throws if the file cannot be read. Nothing is caught here.
            var image = new ElementImage(new ContentType
            {
                Common = Element.CommonDefault(),
                Type = ImageType.SingleImage,
                ImageBytes = System.IO.File.ReadAllBytes(filePath),
                Caption = "",
                Clip = ClipMode.Fill,
                Height = HightType.High,
                ImagePathForDebug = "",
                CropPosition = AlignmentMode.CenterMiddle
            });

            // Landscape pictures start expanded. For example, 1920x1080 gives about 1.78, so true,
            // while a square picture gives exactly 1 and stays collapsed. If decoding failed,
            // GetImageRatio throws here.
            image.IsExpand = image.GetImageRatio() > 1f;

            return image;
        }

        public static ElementImage LoadAsStandardImageFromBytes(byte[] bytes)
        {
            // Rejects byte arrays whose format IO.File cannot identify before any decoding is
            // attempted.
            if (IO.File.GetImageFormat(bytes) == IO.File.ImageFormat.Unknown)
                throw new System.Exception("This byte array is not supported format.");

            var image = new ElementImage(new ContentType
            {
                Common = Element.CommonDefault(),
                Type = ImageType.SingleImage,
                ImageBytes = bytes,
                Caption = "",
                Clip = ClipMode.Fill,
                Height = HightType.High,
                ImagePathForDebug = "",
                CropPosition = AlignmentMode.CenterMiddle
            });

            image.IsExpand = image.GetImageRatio() > 1f;

            return image;
        }

        /// <summary>
        /// Without storeDefaultImage, ImageBytes is null. The constructor then logs the empty-bytes
        /// warning, sets ZeroBytes and generates a GUID itself, so the element has no sprite.
        /// </summary>
        static ElementImage DefaultSingleImage(bool storeDefaultImage = false)
        {
            var content = new ContentType
            {
                Common = Element.CommonDefault(),
                Type = ImageType.SingleImage,
                Clip = ClipMode.Fill,
                Height = HightType.High,
                ImagePathForDebug = "",
                CropPosition = AlignmentMode.CenterMiddle
            };

            // Fills the placeholder with a randomly chosen preset picture and gives it its own
            // GUID.
            if (storeDefaultImage)
            {
                content.ImageBytes = PresetAsset.GetPresetImageBytesRandom();
                content.ImageGuid = ImageCacheManager.CreateGuid();
            }

            // Single images start collapsed, unlike the two video defaults.
            return new ElementImage(content) { IsExpand = false };
        }

        static ElementImage DefaultVideo()
        {
            // No thumbnail bytes are given, so construction logs a warning and the element starts
            // with no thumbnail sprite, empty paths and zero duration.
            var video = new ElementImage(new ContentType
            {
                Common = Element.CommonDefault(),
                Type = ImageType.Video,
                Clip = ClipMode.Fill,
                Height = HightType.High,
                ImagePathForDebug = "",
                VideoRelativePath = "",
                VideoAbsolutePath = "",
                VideoDurationMilisec = 0L,
                CropPosition = AlignmentMode.CenterMiddle
            });

            video.IsExpand = true;

            return video;
        }

        static ElementImage DefaultWebVideo()
        {
            // A web video with no service, URL or ID chosen yet. Like the local video default, it
            // starts expanded.
            var video = new ElementImage(new ContentType
            {
                Common = Element.CommonDefault(),
                Type = ImageType.WebVideo,
                Clip = ClipMode.Fill,
                Height = HightType.High,
                VideoService = WebVideoService.None,
                VideoId = "",
                VideoUrl = "",
                CropPosition = AlignmentMode.CenterMiddle
            });

            video.IsExpand = true;

            return video;
        }

        /// <summary>
        /// Dispatches to the per-kind factory. storeDefault only affects single images, and any
        /// other ImageType throws.
        /// </summary>
        public static ElementImage Default(ImageType imageType, bool storeDefault = false)
        {
            switch (imageType)
            {
                case ImageType.SingleImage:
                    return DefaultSingleImage(storeDefault);
                case ImageType.Video:
                    return DefaultVideo();
                case ImageType.WebVideo:
                    return DefaultWebVideo();
                default:
                    throw new System.Exception("[ElementImage::Default] Invalid ImageType.");
            }
        }

        /// <summary>
        /// Drops the large byte arrays, including the common background bytes. Sprites and all
        /// other fields are left in place.
        /// </summary>
        public override void Dispose()
        {
            ElementContent.Common.BackgroundImageBytes = null;
            ElementContent.ImageBytes = null;
            ElementContent.VideoThumbnailBytes = null;
        }

        /// <summary>
        /// Copied by value wherever it is read. Fields marked NonSerialized exist only at runtime
        /// and are rebuilt or refilled after loading.
        /// </summary>
        [Serializable]
        public struct ContentType
        {
            [SerializeField] public CommonContentType Common;
            /// <summary>
            /// Runtime-only holder of the expand flag. Equals ignores it.
            /// </summary>
            [NonSerialized] public State ContentState;

            [SerializeField] public ImageType Type;
            [SerializeField] public string Caption;
            [SerializeField] public ClipMode Clip;
            [SerializeField] public HightType Height;
            [SerializeField] public string ImageGuid;
            [SerializeField] public bool LinkToURL;
            [SerializeField] public string LinkedURL;
            [SerializeField] public AlignmentMode CropPosition;

            // For Image
            [SerializeField] public string ImageBytesBase64;
            /// <summary>
            /// The serialized form of these bytes is ImageBytesBase64, which PrepareSerialize
            /// writes.
            /// </summary>
            [NonSerialized] public byte[] ImageBytes;
            [NonSerialized] public Sprite ImageSprite; // Do not serialize


            // For Video
            [SerializeField] public string VideoThumbnailBytesBase64;
            [SerializeField] public long VideoDurationMilisec;
            [SerializeField] public long VideoFileByteLength;
            /// <summary>
            /// Neither video path is serialized. On export, the video is referred to through
            /// ExportVideoPath.
            /// </summary>
            [NonSerialized] public string VideoRelativePath;
            [NonSerialized] public string VideoAbsolutePath;
            [NonSerialized] public Sprite VideoThumbnailSprite;
            [NonSerialized] public byte[] VideoThumbnailBytes;
            /// <summary>
            /// GUID plus file extension, set by PrepareSerialize only when the video file exists.
            /// </summary>
            [SerializeField] public string ExportVideoPath;


            // For Web Video
            [SerializeField] public WebVideoService VideoService;
            [SerializeField] public string VideoUrl;
            [SerializeField] public string VideoId;

            // Debug
            [NonSerialized] public string ImagePathForDebug;

            /// <summary>
            /// Example: 90500 milliseconds gives 00:01:30.5.
            /// </summary>
            public TimeSpan VideoDuration => TimeSpan.FromMilliseconds(VideoDurationMilisec);
        }

        /// <summary>
        /// A class rather than a struct, so assigning IsExpand through a copy of ContentType still
        /// changes the shared object.
        /// </summary>
        public class State
        {
            public bool IsExpand;
        }
    }
}

namespace BreakFast {
    /// <summary>
    /// Bundles a thumbnail, a list of elements and a category. All three are set only in the
    /// constructor.
    /// </summary>
    public class ElementPreset
    {
        /// <summary>
        /// Bit flags, so categories can be combined. For example, Title | Image has the value 1 | 4
        /// = 5.
        /// </summary>
        [Flags]
        public enum PresetCategory
        {
            None = (0),
            Title = (1 << 0),
            Introduction = (1 << 1),
            Image = (1 << 2),
            Portfolio = (1 << 3),
            Document = (1 << 4),
            Custom = (1 << 5)
        }

        public byte[] ThumbnailImageBytes
        {
            get;
            private set;
        }

        public Element[] Elements
        {
            get;
            private set;
        }

        public PresetCategory Category
        {
            get;
            private set;
        }

        /// <summary>
        /// The arrays are stored exactly as passed in, so later changes the caller makes to them
        /// are visible here.
        /// </summary>
        public ElementPreset(byte[] thumbnailImageBytes, Element[] elements, PresetCategory category)
        {
            this.ThumbnailImageBytes = thumbnailImageBytes;
            this.Elements = elements;
            this.Category = category;
        }
    }
}

namespace BreakFast
{
    /// <summary>
    /// Text element with a main text and a caption. Pending edits are kept apart from the committed
    /// content.
    /// </summary>
    [Serializable]
    public class ElementText : Element
    {
        [SerializeField] private ElementText.ContentType ElementContent;
        /// <summary>
        /// Working copies of the text and caption. They are not part of Content, and Equals and
        /// Clone ignore them.
        /// </summary>
        public string EdittingText { get; set; }
        public string EdittingCaption { get; set; }

        public new ElementText.ContentType Content
        {
            get
            {
                return this.ElementContent;
            }
            // Clones Common.State so this element does not share state with the struct copy it was
            // built from.
            private set
            {
                ElementContent = value;
                this.ElementContent.Common.State = value.Common.State.Clone();
            }
        }

        public override CommonContentType CommonContent
        {
            get { return this.ElementContent.Common; }
        }

        [SerializeField] private new ElementType Type = ElementType.Text;

        /// <summary>
        /// Replaces null text, caption and URL with empty strings, then starts the editing buffers
        /// from the committed values.
        /// </summary>
        public ElementText(ElementText.ContentType content)
        {
            Algorithm.AvoidNull(ref content.Caption, "");
            Algorithm.AvoidNull(ref content.ContentText, "");
            Algorithm.AvoidNull(ref content.LinkedURL, "");

            CommonContentType.CreateBackgroundImageSprite(ref content.Common);
            CommonContentType.AvoidNull(ref content.Common);

            this.Content = content;
            this.EdittingText = Content.ContentText;
            this.EdittingCaption = Content.Caption;
        }

        // getter methods
        public override ElementType GetElementType()
            => this.Type;

        /// <summary>
        /// Builds a new element, so its editing buffers are reset to the committed text.
        /// </summary>
        public override Element SetCommonContent(CommonContentType commonContent)
        {
            var newContent = this.Content;
            newContent.Common = commonContent;

            return new ElementText(newContent);
        }

        /// <summary>
        /// Discards unsaved edits by copying the committed text and caption back into the buffers.
        /// </summary>
        public void ResetMutable()
        {
            this.EdittingText = Content.ContentText;
            this.EdittingCaption = Content.Caption;
        }

        // public methods

        public override string ToString()
        {
            var lines = new List<string>
            {
                "ElementText",
                $"ContentText: {this.Content.ContentText}",
                $"ContentTextBullet: {this.Content.ContentTextBullet}",
                $"Caption: {this.Content.Caption}",
                $"CaptionBullet: {this.Content.CaptionBullet}",
                $"TextSize: {this.Content.TextSize}",
                $"TextAlignment: {this.Content.TextAlignment}",
                $"TextVerticalAlignment: {this.Content.TextVerticalAlignment}",
                $"TextHeight: {this.Content.TextHeight}",
                $"LinkToURL: {this.Content.LinkToURL}",
                this.Content.LinkedURL == null ? "LinkedURL: (null)" : $"LinkedURL: {this.Content.LinkedURL}",
            };
            lines.AddRange(this.CommonStringLines);

            return String.Join("\n", lines.ToArray());
        }

        /// <summary>
        /// Yields the body text first, then the caption.
        /// </summary>
        public override IEnumerable<String> DisplayStrings()
        {
            yield return this.Content.ContentText;
            yield return this.Content.Caption;
        }

        /// <summary>
        /// Compares the whole content struct. Editing buffers are not part of it, so elements with
        /// different unsaved edits can still be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (System.Object.ReferenceEquals(this, obj)) return true;
            if (!(obj is ElementText)) return false;

            var this_st = this.Content;
            var obj_st = (obj as ElementText).Content;
            // The struct's default Equals compares each field in turn, strings by value.
            if (!obj_st.Equals(this_st)) return false;

            return true;
        }

        // mendatory to override every override object is it has override Equals
        public override int GetHashCode()
        {
            // Constant hash, which stays consistent with Equals no matter what the content holds.
            return 1;
        }

        // must override for the object clone
        public override Element Clone()
            => new ElementText(this.Content);

        /// <summary>
        /// Text has no media of its own. With EmbedImage set, only the common background image is
        /// encoded.
        /// </summary>
        public override void PrepareSerialize(JsonSerializationOptions options)
        {
            base.PrepareSerialize(options);
            if (options.HasFlag(JsonSerializationOptions.EmbedImage))
            {
                var commonContent = CommonContent;
                var base64 = Convert.ToBase64String(commonContent.BackgroundImageBytes);
                commonContent.BackgroundImageBase64 = base64;
                // Written straight into the backing field, so the Content setter and its state
                // cloning are not run.
                this.ElementContent.Common = commonContent;
            }
        }

        /// <summary>
        /// Only the background bytes are released, since text content holds no other binary data.
        /// </summary>
        public override void Dispose()
        {
            ElementContent.Common.BackgroundImageBytes = null;
        }

        // nested type
        [Serializable]
        public struct ContentType
        {
            /// <summary>
            /// Every field here is serialized, the common content included.
            /// </summary>
            [SerializeField] public string ContentText;
            [SerializeField] public TextBulletMode ContentTextBullet;
            [SerializeField] public string Caption;
            [SerializeField] public TextBulletMode CaptionBullet;
            [SerializeField] public TextSizeMode TextSize;
            [SerializeField] public TextAlignmentMode TextAlignment;
            [SerializeField] public TextVerticalAlignmentMode TextVerticalAlignment;
            [SerializeField] public HightType TextHeight;
            [SerializeField] public bool LinkToURL;
            [SerializeField] public string LinkedURL;
            [SerializeField] public ElementFontType ContentTextFontType;
            [SerializeField] public ElementFontType CaptionFontType;

            [SerializeField] public CommonContentType Common;
        }

        // factory methods
        public static ElementText Default() => new ElementText(new ContentType
        {
            Common = Element.CommonDefault(),
            ContentText = "New Text",
            ContentTextBullet = TextBulletMode.None,
            Caption = "",
            CaptionBullet = TextBulletMode.None,
            TextAlignment = TextAlignmentMode.Left,
            TextVerticalAlignment = TextVerticalAlignmentMode.Center,
            TextSize = TextSizeMode.Regular,
            TextHeight = HightType.Medium,
            LinkToURL = false,
            LinkedURL = "",
        });
    }
}
