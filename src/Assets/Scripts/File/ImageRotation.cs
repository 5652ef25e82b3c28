/*
 * Returns a new texture rotated counterclockwise by whole quarter turns, copying pixels one by one
 * into a buffer sized for the swapped dimensions. The source texture is left unchanged.
 */
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// テクスチャの回転 (Exif の Orientation の補正など)
    /// </summary>
    public static class ImageRotation
    {
        /// <summary>
        /// 反時計回りに 90 度 x quarterTurns 回した新しいテクスチャを返す (texture はそのまま)
        /// </summary>
        public static Texture2D Rotate(Texture2D texture, int quarterTurns)
        {
            // Normalizes any count into 0 to 3. For example, -1 becomes 3 and 5 becomes 1.
            var turns = ((quarterTurns % 4) + 4) % 4;
            var width = texture.width;
            var height = texture.height;
            var src = texture.GetPixels32();

            // An odd number of turns swaps width and height.
            var rotatedWidth = turns % 2 == 0 ? width : height;
            var rotatedHeight = turns % 2 == 0 ? height : width;
            var dst = new Color32[src.Length];

            // 座標は左下原点 (GetPixels の並び)
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int dx, dy;
                    switch (turns)
                    {
                        // One quarter turn maps (x, y) to (height-1-y, x). In a 3×2 texture, pixel
                        // (2,0) goes to (1,2), which is index 5 of the 2-wide result.
                        case 1: dx = height - 1 - y; dy = x; break;
                        case 2: dx = width - 1 - x; dy = height - 1 - y; break;
                        case 3: dx = y; dy = width - 1 - x; break;
                        default: dx = x; dy = y; break;
                    }
                    // The destination index uses the rotated width as its row stride.
                    dst[dy * rotatedWidth + dx] = src[y * width + x];
                }
            }

            var rotated = new Texture2D(rotatedWidth, rotatedHeight, texture.format, false);
            rotated.SetPixels32(dst);
            rotated.Apply();
            return rotated;
        }
    }
}
