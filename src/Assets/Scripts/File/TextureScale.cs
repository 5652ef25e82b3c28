/*
 * Resizes a texture in place with bilinear filtering. Each destination pixel maps back to a source
 * position, blends its four nearest source pixels, and the texture is then reinitialized at the
 * new size.
 */
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// テクスチャの拡大縮小
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// バイリニア補間で texture を width x height にする (texture 自体を書き換える)
        /// </summary>
        public static void Bilinear(Texture2D texture, int width, int height)
        {
            // Non-positive sizes and unchanged sizes return with the texture untouched.
            if (width < 1 || height < 1 || (texture.width == width && texture.height == height))
            {
                return;
            }

            var srcWidth = texture.width;
            var srcHeight = texture.height;
            var src = texture.GetPixels();
            var dst = new Color[width * height];

            // ピクセルの中心どうしを対応させる
            var scaleX = (float)srcWidth / width;
            var scaleY = (float)srcHeight / height;

            for (int y = 0; y < height; y++)
            {
                // Pixel centers are aligned. When shrinking 4 px to 2 px, destination x=0 samples
                // source 0.5, halfway between pixels 0 and 1. When enlarging, positions outside
                // the source are clamped to the edge.
                var sy = Mathf.Clamp((y + 0.5f) * scaleY - 0.5f, 0f, srcHeight - 1);
                var y0 = (int)sy;
                // At the last row or column the neighbour is clamped to the same pixel, so the
                // blend reads only that pixel.
                var y1 = Mathf.Min(y0 + 1, srcHeight - 1);
                var ty = sy - y0;

                for (int x = 0; x < width; x++)
                {
                    var sx = Mathf.Clamp((x + 0.5f) * scaleX - 0.5f, 0f, srcWidth - 1);
                    var x0 = (int)sx;
                    var x1 = Mathf.Min(x0 + 1, srcWidth - 1);
                    var tx = sx - x0;

                    var bottom = Color.LerpUnclamped(src[y0 * srcWidth + x0], src[y0 * srcWidth + x1], tx);
                    var top = Color.LerpUnclamped(src[y1 * srcWidth + x0], src[y1 * srcWidth + x1], tx);
                    dst[y * width + x] = Color.LerpUnclamped(bottom, top, ty);
                }
            }

            // The pixels are read before Reinitialize changes the size, which is why src is filled
            // first.
            texture.Reinitialize(width, height);
            texture.SetPixels(dst);
            texture.Apply();
        }
    }
}
