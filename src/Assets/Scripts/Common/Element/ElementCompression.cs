/*
 * Produces lighter copies of a list of elements: images are downscaled so their longer side fits a
 * limit, and each element of a handled type is rebuilt as a new instance. The helper keeps the
 * source list from construction and owns the copies it returns. Each new Compress or CompressAsync
 * call, and Dispose, disposes and clears the previous copies, so callers must finish with a result
 * before compressing again or disposing. CompressAsync does the same work but switches to the main
 * thread before each image and waits one frame after it.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using BreakFast.IO;
using System.Linq;
using UnityEngine.Assertions;

namespace BreakFast
{
    /// <summary>
    /// 要素を圧縮するためのヘルパークラス
    /// </summary>
    public class ElementCompression : IDisposable
    {
        public ElementCompression(IEnumerable<Element> elements)
        {
            this.originals = elements.ToList();
        }

        // テクスチャーをどのフォーマットで圧縮するか
        private static readonly TextureFormat[] textureFormatsAlphaChannel =
        {
            TextureFormat.ARGB32,
            TextureFormat.RGBA32,
        };

        public IEnumerable<Element> Compress(int imageMaxResolution = 1920)
        {
            // Disposes the copies from any earlier call before building new ones.
            this.Dispose();
            this.compressed = new List<Element>();
            // An element whose type matches no case adds nothing, so the result can have fewer
            // entries than the source.
            foreach (var it in this.originals)
            {
                switch(it.GetElementType())
                {
                    case ElementType.Separator:
                        this.compressed.Add(new ElementSeparator());
                        break;

                    case ElementType.Text:
                        this.compressed.Add(this.CompressElementText(it as ElementText,imageMaxResolution));
                        break;

                    case ElementType.Image:
                        this.compressed.Add(this.CompressElementImage(it as ElementImage, imageMaxResolution));
                        break;
                    case ElementType.Widget:
                        this.compressed.Add(this.CompressElementWidget(it as ElementWidget));
                        break;
                    case ElementType.Embed:
                        this.compressed.Add(this.CompressElementEmbed(it as ElementEmbed));
                        break;

                }
            }

            // Returns the internal list itself, so Dispose clears what the caller holds.
            return this.compressed;
        }

        public async UniTask<IEnumerable<Element>> CompressAsync(CancellationToken token = default, int imageMaxResolution = 1920)
        {
            this.Dispose();
            this.compressed = new List<Element>();
            foreach (var element in this.originals)
            {
                switch (element.GetElementType())
                {
                    case ElementType.Separator:
                        this.compressed.Add(new ElementSeparator());
                        break;

                    case ElementType.Text:
                        this.compressed.Add(this.CompressElementText(element as ElementText, imageMaxResolution));
                        break;

                    case ElementType.Image:
                        // The Unity texture APIs used by CompressImage need the main thread, so
                        // each image switches there first.
                        await UniTask.SwitchToMainThread();
                        this.compressed.Add(this.CompressElementImage(element as ElementImage, imageMaxResolution));
                        // Waiting one frame per image spreads the work across frames; the token is
                        // only observed here, so cancellation takes effect after an image
                        // finishes.
                        await UniTask.DelayFrame(1, cancellationToken: token);
                        break;

                    case ElementType.Widget:
                        this.compressed.Add(this.CompressElementWidget(element as ElementWidget));
                        break;

                    case ElementType.Embed:
                        this.compressed.Add(this.CompressElementEmbed(element as ElementEmbed));
                        break;
                }
            }

            return this.compressed;
        }

        /// <summary>
        /// 指定解像度でダウンサイズ
        /// アスペクト比を保ちながら指定解像度のリミットに合わせた解像度を算出しサイズを変える
        /// </summary>
        public static (int w, int h) Downsize(int max, int width, int height)
        {
            // Scales both sides by max over the longer side; for example, max 1920 with 3840x2160
            // gives ratio 0.5 and 1920x1080, while 1000x500 is returned unchanged.
            var largeSize = Mathf.Max(width, height);
            if (largeSize > max)
            {
                var ratio = max / (float)largeSize;
                var newWidth = Mathf.RoundToInt(ratio * width);
                var newHeight = Mathf.RoundToInt(ratio * height);
                return (newWidth, newHeight);
            }
            return (width, height);
        }

        public static byte[] CompressImage(byte[] imageBytes, int maxResolution)
        {
            // Bytes that are not a recognized image format pass through untouched.
            if(File.GetImageFormat(imageBytes) == File.ImageFormat.Unknown)
            {
                return imageBytes;
            }

            var texture2D = File.LoadImageAsTexture2D(imageBytes);
            // Only images whose longer side exceeds the limit are resized and re-encoded; others
            // keep their original bytes.
            if (Mathf.Max(texture2D.width, texture2D.height) > maxResolution)
            {
                (var width, var height) = Downsize(maxResolution, texture2D.width, texture2D.height);
                TextureScale.Bilinear(texture2D, width, height);
                byte[] bytes = null;
                // ARGB32 and RGBA32 textures are re-encoded as PNG to keep their alpha channel;
                // any other format is encoded as JPG.
                if (textureFormatsAlphaChannel.Contains(texture2D.format))
                {
                    bytes = texture2D.EncodeToPNG();
                }
                else
                {
                    bytes = texture2D.EncodeToJPG();
                }
                // The temporary texture is destroyed on both paths once its bytes are no longer
                // needed.
                GameObject.Destroy(texture2D);
                return bytes;
            }

            GameObject.Destroy(texture2D);
            return imageBytes;
        }

        private Element.CommonContentType CompressBackgroundImage(Element.CommonContentType content, int maxResolution)
        {
            // CommonContentType is a struct, so comp is a copy, and the source content keeps its
            // original byte array.
            var comp = content;
            comp.BackgroundImageBytes = CompressImage(content.BackgroundImageBytes, maxResolution);
            return comp;
        }

        private ElementText CompressElementText(ElementText element, int maxImageResolution)
        {
            var content = element.Content;
            content.Common = this.CompressBackgroundImage(content.Common, maxImageResolution);
            return new ElementText(content);
        }

        private ElementImage CompressElementImage(ElementImage element, int maxResolution)
        {
            var content = element.Content;
            content.Common = this.CompressBackgroundImage(content.Common, maxResolution);
            // The main image and the video thumbnail are each compressed separately, with the same
            // limit.
            content.ImageBytes = CompressImage(content.ImageBytes, maxResolution);
            content.VideoThumbnailBytes = CompressImage(content.VideoThumbnailBytes, maxResolution);
            return new ElementImage(content,false);
        }

        private ElementWidget CompressElementWidget(ElementWidget element)
        {
            // Widget and embed content is passed through as is, background image included; only a
            // new instance is created.
            return new ElementWidget(element.Content);
        }

        private ElementEmbed CompressElementEmbed(ElementEmbed element)
        {
            return new ElementEmbed(element.Content);
        }

        public void Dispose()
        {
            // Does nothing when no copies exist, so repeated calls are harmless.
            if (this.compressed == null)
            {
                return;
            }
            foreach(var it in this.compressed)
            {
                it.Dispose();
            }
            this.compressed.Clear();
            this.compressed = null;
        }

        private List<Element> originals;
        private List<Element> compressed;
    }
}
