// Stand-in for UnityEngine.ImageConversion: PNG/JPEG decoding into a Texture2D (StbImageSharp) and
// encoding a Texture2D to PNG/JPEG (StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Like the player, reads PNG and JPEG only. A PNG becomes RGBA32, a JPEG RGB24. Data that does
        // not decode returns false and leaves an 8x8 texture.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            TextureFormat textureFormat;
            if (IsPng(data))
                textureFormat = TextureFormat.RGBA32;
            else if (IsJpeg(data))
                textureFormat = TextureFormat.RGB24;
            else
                return Fail(tex);

            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return Fail(tex);
            }
            if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0)
                return Fail(tex);

            // markNonReadable is ignored here and the texture keeps its pixels readable. Unity
            // drops the CPU copy and makes the texture unreadable when it is true.
            tex.SetImage(image.Width, image.Height, textureFormat, image.Data);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));
            bool alpha = tex.HasAlpha;
            var pixels = tex.GetImageTopDown(alpha ? 4 : 3);
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(pixels, tex.width, tex.height,
                alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));
            quality = Math.Clamp(quality, 1, 100);
            var pixels = tex.GetImageTopDown(3);
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }

        static bool Fail(Texture2D tex)
        {
            tex.SetBlank(8, 8);
            return false;
        }

        static bool IsPng(byte[] data) =>
            data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47
            && data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A;

        static bool IsJpeg(byte[] data) => data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
    }
}
