/*
 * Defines the abstract base for document elements and the CommonContentType struct of settings
 * every element exposes: color, animation, scroll, group layout, background image and video. The
 * Set helpers copy CommonContent, change one field and hand the copy to the subclass's
 * SetCommonContent, which may return a new element, so callers must use the returned value.
 * CommonContentType also resolves the video file relative to the open document. Through Unity's
 * serialization callback, it records an export file name for the video before the content is
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BreakFast
{
    [Serializable]
    public abstract class Element : IJsonSerializationHandler,IDisposable
    {
        /// <summary>
        /// Held by reference inside the content struct, so copies of the struct share one
        /// GroupState unless Clone is called.
        /// </summary>
        [Serializable]
        public class GroupState
        {
            [SerializeField] public bool IsExpand;

            public GroupState Clone()
            { 
                return new GroupState 
                { 
                    IsExpand = this.IsExpand,
                };
            }
        }

        [Serializable]
        public struct CommonContentType : IEquatable<CommonContentType>, ISerializationCallbackReceiver
        {
            [SerializeField] public ElementColorType ElementColor;
            [SerializeField] public AnimationMode AnimationModeValue;
            [SerializeField] public ScrollMode ScrollModeValue;
            [SerializeField] public bool OverLayFilter;
            [SerializeField] public ElementLayoutType ElementLayout;
            [SerializeField] public GridLayoutType GridLayout;
            [SerializeField] public FrameLayoutType FrameLayout;
            [SerializeField] public ElementColorType GroupColor;
            [SerializeField] public VerticalAlignType VerticalAlign;

            /// <summary>
            /// The sprite, the raw background bytes and both video paths are marked NonSerialized,
            /// so Unity's serializer does not write them with the rest of the content.
            /// </summary>
            [NonSerialized] public Sprite BackgroundImageSprite;
            [NonSerialized] public byte[] BackgroundImageBytes;
            [SerializeField] public ImageType BackgroundContentType;
            [SerializeField] public string BackgroundImageBase64;
            [SerializeField] public string BackgroundImageGuid;
            [SerializeField] public bool BackgroundImageBlur;
            [SerializeField] public bool BackgroundImageTextColorInverse;

            [SerializeField] public long VideoDurationMilisec;
            [SerializeField] public long VideoFileByteLength;
            [NonSerialized] public string VideoRelativePath;
            [NonSerialized] public string VideoAbsolutePath;
            [SerializeField] public string ExportVideoPath;

            [SerializeField] public string PresenterText;
            [SerializeField] public GroupState State;

            /// <summary>
            /// Returns ElementColor as is; GroupColor plays no part.
            /// </summary>
            public ElementColorType GetFinalColor()
            {
                return this.ElementColor;
            }

            /// <summary>
            /// Copies the group-level fields from this value onto common. Common is a struct copy,
            /// but its State is the caller's GroupState object, so IsExpand is written into that
            /// shared object.
            /// </summary>
            public CommonContentType GroupValueApplyTo(CommonContentType common)
            {
                common.GroupColor       = this.GroupColor;
                common.ElementLayout    = this.ElementLayout;
                common.GridLayout       = this.GridLayout;
                common.FrameLayout      = this.FrameLayout;
                common.VerticalAlign    = this.VerticalAlign;
                common.State.IsExpand   = this.State.IsExpand;
                return common;
            }

            public string GroupHashString()
            {
                // Joins the group fields as integers with no separator, then IsExpand as True or
                // False; for example, layouts 0, 1 and 2, color 3, align 1 and expanded give
                // 01231True.
                return $"{(int)this.ElementLayout}{(int)this.GridLayout}{(int)this.FrameLayout}{(int)this.GroupColor}{(int)this.VerticalAlign}{this.State.IsExpand}";
            }

            #region Equality Members

            /// <summary>
            /// Compares settings and background identifiers only; the byte array, sprite, content
            /// type, video fields and group state do not affect equality.
            /// </summary>
            public bool Equals(CommonContentType other)
            {
                return this.ElementColor == other.ElementColor &&
                    this.OverLayFilter == other.OverLayFilter &&
                    this.AnimationModeValue == other.AnimationModeValue &&
                    this.ScrollModeValue == other.ScrollModeValue &&
                    this.ElementLayout == other.ElementLayout &&
                    this.GridLayout == other.GridLayout &&
                    this.FrameLayout == other.FrameLayout &&
                    this.GroupColor == other.GroupColor &&
                    this.VerticalAlign == other.VerticalAlign &&
                    this.BackgroundImageBase64 == other.BackgroundImageBase64 &&
                    this.BackgroundImageGuid == other.BackgroundImageGuid &&
                    this.BackgroundImageBlur == other.BackgroundImageBlur &&
                    this.BackgroundImageTextColorInverse == other.BackgroundImageTextColorInverse &&
                    this.PresenterText == other.PresenterText;
            }

            public override bool Equals(object obj)
            {
                return this.Equals((CommonContentType)obj);
            }

            public override int GetHashCode()
            {
                // A constant hash means any two values that Equals treats as equal also hash
                // alike.
                return 1;
            }
            #endregion

            /// <summary>
            /// Nullである値を設定する
            /// </summary>
            public static void AvoidNull(ref CommonContentType content)
            {
                Algorithm.AvoidNull(ref content.VideoRelativePath, "");
                Algorithm.AvoidNull(ref content.VideoAbsolutePath, "");
                Algorithm.AvoidNull(ref content.BackgroundImageBase64, "");
                // Empty values replace nulls so that later code can read lengths and compare
                // strings; the group State is not filled here.
                Algorithm.AvoidNull(ref content.BackgroundImageBytes, Algorithm.ZeroBytes);
                Algorithm.AvoidNull(ref content.PresenterText, "");

                // Background bytes without a guid get a fresh one from ImageCacheManager; an
                // existing guid is kept.
                if (string.IsNullOrEmpty(content.BackgroundImageGuid) && content.BackgroundImageBytes.Length > 0)
                {
                    content.BackgroundImageGuid = ImageCacheManager.CreateGuid();
                }
            }

            public static void CreateBackgroundImageSprite(ref CommonContentType content)
            {
                try
                {
                    // Builds a sprite only when there are bytes and none is loaded yet; failures
                    // are logged and leave the sprite as it was.
                    if(content.BackgroundImageBytes != null)
                    {
                        if (content.BackgroundImageBytes.Length >= 1)
                        {
                            // ロード済み
                            if (content.BackgroundImageSprite != null)
                            {
                                return;
                            }

                            // The loaded texture is disposed when this block ends, after ToSprite
                            // has used it.
                            using var tex = BreakFast.IO.File.LoadImage(content.BackgroundImageBytes);
                            content.BackgroundImageSprite = tex.ToSprite(true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            public string GetVideoPath()
            {
                // Takes the document path from the MainController found in the scene.
                var documentPath = GameObject.FindObjectOfType<MainController>().FilePath;
                return GetVideoPath(documentPath);
            }

            public string GetVideoPath(string documentPath)
            {
                // A null or blank document path leaves no folder to resolve against, so the stored
                // absolute path is used.
                if (string.IsNullOrEmpty(documentPath) || string.IsNullOrWhiteSpace(documentPath))
                    return VideoAbsolutePath;

                try
                {
                    var documentDir = Path.GetDirectoryName(documentPath);
                    if (!string.IsNullOrEmpty(VideoRelativePath))
                    {
                        // For example, document /docs/talk.bf with relative path media/clip.mp4
                        // resolves to /docs/media/clip.mp4 if that file exists; if it does not,
                        // the absolute path is returned instead.
                        var videoPath = Path.Combine(documentDir, VideoRelativePath);
                        if (System.IO.File.Exists(videoPath))
                        {
                            return Path.GetFullPath(videoPath);
                        }
                    }
                    else
                    {
                        return VideoAbsolutePath;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return VideoAbsolutePath;
                }
                return VideoAbsolutePath;
            }



            #region for compatible
            /// <summary>
            /// Unity invokes this through ISerializationCallbackReceiver just before the struct is
            /// serialized.
            /// </summary>
            public void OnBeforeSerialize()
            {
                try
                {
                    // Only content with both a background guid and an absolute video path gets an
                    // export name.
                    if (!string.IsNullOrEmpty(BackgroundImageGuid)
                        && !string.IsNullOrEmpty(this.VideoAbsolutePath))
                    {
                        // GetVideoPath() looks up MainController in the scene, so this step
                        // depends on one being present when serialization runs.
                        var file = new FileInfo(this.GetVideoPath());
                        if (file.Exists)
                        {
                            // The export name is the guid plus the video's extension, such as
                            // .mp4, so it reuses the background image identifier.
                            this.ExportVideoPath = this.BackgroundImageGuid + file.Extension;
                        }
                    }
                }
                catch(Exception e)
                {
                    // Any failure is logged and serialization continues with the previous
                    // ExportVideoPath.
                    Debug.LogException(e);
                }
            }


            public void OnAfterDeserialize()
            {
                // なし
            }

            #endregion
        }

        #region Contents>Common Data
        public abstract CommonContentType CommonContent { get; }
        /// <summary>
        /// Implementations receive a whole struct, so a caller that changes one field should start
        /// from CommonContent, as the Set helpers do.
        /// </summary>
        public abstract Element SetCommonContent(CommonContentType commonContent);

        /// <summary>
        /// Each Set helper works on a copy of CommonContent and returns SetCommonContent's result;
        /// ElementEmbed returns a new element, while ElementSeparator returns itself unchanged.
        /// </summary>
        public Element SetElementColor(ElementColorType elementColor)
        {
            var common = this.CommonContent;
            common.ElementColor = elementColor;
            return this.SetCommonContent(common);
        }

        public Element SetElementLayout(ElementLayoutType elementLayout)
        {
            var common = this.CommonContent;
            common.ElementLayout = elementLayout;
            return this.SetCommonContent(common);
        }

        public Element SetElementAnimation(AnimationMode animationMode)
        {
            var common = this.CommonContent;
            common.AnimationModeValue = animationMode;
            return this.SetCommonContent(common);
        }

        public Element SetElementScroll(ScrollMode scrollMode)
        {
            var common = this.CommonContent;
            common.ScrollModeValue = scrollMode;
            return this.SetCommonContent(common);
        }

        /// <summary>
        /// True for separators, which expose a default CommonContent and ignore SetCommonContent.
        /// </summary>
        public bool IsSeparator
        {
            get => this.GetElementType() == ElementType.Separator;
        }

        public ElementColorType ElementColor
        {
            get => this.CommonContent.ElementColor;
        }

        public ElementLayoutType ElementLayout
        {
            get => this.CommonContent.ElementLayout;
        }

        public ScrollMode ScrollMode
        {
            get => this.CommonContent.ScrollModeValue;
        }

        public AnimationMode AnimationMode
        {
            get => this.CommonContent.AnimationModeValue;
        }

        /// <summary>
        /// Lines marked g are the group fields, the same ones GroupValueApplyTo copies;
        /// BackgroundImageBytes must be non-null for its length line.
        /// </summary>
        public List<string> CommonStringLines
        {
            get
            {
                var common = this.CommonContent;
                return new List<string>()
                {
                    $"ElementColor: {common.ElementColor}",
                    $"OverLayFilter: {common.OverLayFilter}",
                    $"AnimationMode: {common.AnimationModeValue}",
                    $"ScrollModeValue: {common.ScrollModeValue}",
                    $"g ElementLayout: {common.ElementLayout}",
                    $"g GridLayout: {common.GridLayout}",
                    $"g FrameLayout: {common.FrameLayout}",
                    $"g GroupColor: {common.GroupColor}",
                    $"g VerticalAlign: {common.VerticalAlign}",
                    $"BackgroundImageGuid: {common.BackgroundImageGuid}",
                    $"BackgroundImageBytes: {common.BackgroundImageBytes.Length} bytes",
                    $"BackgroundImageBlur: {common.BackgroundImageBlur}",
                    $"BackgroundImageTextColorInverse: {common.BackgroundImageTextColorInverse}",
                    $"VideoAbsolutePath: {common.VideoAbsolutePath}",
                    $"VideoRelativePath: {common.VideoRelativePath}",
                };
            }
        }

        /// <summary>
        /// Group defaults start expanded with no group color; byte and path fields start empty
        /// rather than null.
        /// </summary>
        public static CommonContentType CommonDefault()
        {
            return new CommonContentType()
            {
                ElementColor = ElementColorType.Plain,
                AnimationModeValue = AnimationMode.None,
                ScrollModeValue = ScrollMode.On,
                OverLayFilter = false,
                ElementLayout = ElementLayoutType.Vertical,
                GridLayout = GridLayoutType.Tile2,
                FrameLayout = FrameLayoutType.StepLeft,
                GroupColor = ElementColorType.None,
                VerticalAlign = VerticalAlignType.Middle,
                State = new GroupState{IsExpand = true},

                BackgroundImageGuid = string.Empty,
                BackgroundImageBytes = Algorithm.ZeroBytes,
                BackgroundImageBlur = false,
                BackgroundImageTextColorInverse = false,

                VideoRelativePath = string.Empty,
                VideoAbsolutePath = string.Empty,
                VideoDurationMilisec = 0,
                VideoFileByteLength = 0,
                ExportVideoPath = string.Empty,

                PresenterText = string.Empty,
            };
        }
        #endregion

        /// <summary>
        /// Yields nothing unless a subclass overrides it.
        /// </summary>
        public virtual IEnumerable<string> DisplayStrings()
        {
            yield break;
        }

        /// <summary>
        /// Empty in the base; subclasses can override it to prepare data before JSON serialization.
        /// </summary>
        public virtual void PrepareSerialize(JsonSerializationOptions options)
        {
        }

        /// <summary>
        /// The base returns this same instance; subclasses that own content, such as ElementEmbed,
        /// override it to build a copy.
        /// </summary>
        public virtual Element Clone()
        {
            return this;
        }

        /// <summary>
        /// Unity's overloaded null check also skips objects that are already destroyed.
        /// </summary>
        public static void DisposeObject(UnityEngine.Object obj)
        {
            if(obj != null)
            {
                GameObject.Destroy(obj);
            }
        }

        public abstract ElementType GetElementType();

        public abstract void Dispose();
    }
}
