// Stand-in for UnityEngine.Texture2D: a CPU-side image. Pixels are kept as RGBA bytes, row 0 at the
// bottom as in Unity; the format is what the texture reports and what raw data is read and written in.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        static Texture2D s_WhiteTexture;

        int m_Width;
        int m_Height;
        TextureFormat m_Format;
        byte[] m_Data;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored, so only one level is ever kept, whereas Unity
        /// allocates a full mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            SetBlank(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_WhiteTexture == null)
                {
                    s_WhiteTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    s_WhiteTexture.name = "UnityWhite";
                    s_WhiteTexture.Fill(255, 255, 255, 255);
                }
                return s_WhiteTexture;
            }
        }

        public override int width
        {
            get => m_Width;
            set => throw new NotImplementedException();
        }

        public override int height
        {
            get => m_Height;
            set => throw new NotImplementedException();
        }

        public TextureFormat format => m_Format;

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return new Color(m_Data[i] / 255f, m_Data[i + 1] / 255f, m_Data[i + 2] / 255f, m_Data[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            int i = Index(x, y);
            m_Data[i] = ToByte(color.r);
            m_Data[i + 1] = ToByte(color.g);
            m_Data[i + 2] = ToByte(color.b);
            m_Data[i + 3] = HasAlpha ? ToByte(color.a) : (byte)255;
        }

        public Color[] GetPixels()
        {
            var colors = new Color[m_Width * m_Height];
            for (int p = 0, i = 0; p < colors.Length; p++, i += 4)
                colors[p] = new Color(m_Data[i] / 255f, m_Data[i + 1] / 255f, m_Data[i + 2] / 255f, m_Data[i + 3] / 255f);
            return colors;
        }

        public void SetPixels(Color[] colors)
        {
            int count = CheckedCount(colors?.Length ?? 0);
            for (int p = 0, i = 0; p < count; p++, i += 4)
            {
                m_Data[i] = ToByte(colors[p].r);
                m_Data[i + 1] = ToByte(colors[p].g);
                m_Data[i + 2] = ToByte(colors[p].b);
                m_Data[i + 3] = HasAlpha ? ToByte(colors[p].a) : (byte)255;
            }
        }

        public Color32[] GetPixels32()
        {
            var colors = new Color32[m_Width * m_Height];
            for (int p = 0, i = 0; p < colors.Length; p++, i += 4)
                colors[p] = new Color32(m_Data[i], m_Data[i + 1], m_Data[i + 2], m_Data[i + 3]);
            return colors;
        }

        public void SetPixels32(Color32[] colors)
        {
            int count = CheckedCount(colors?.Length ?? 0);
            for (int p = 0, i = 0; p < count; p++, i += 4)
            {
                m_Data[i] = colors[p].r;
                m_Data[i + 1] = colors[p].g;
                m_Data[i + 2] = colors[p].b;
                m_Data[i + 3] = HasAlpha ? colors[p].a : (byte)255;
            }
        }

        // Reads from RenderTexture.active (or the screen): nothing is ever rendered, so the region
        // becomes opaque black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + h, m_Height); y++)
            {
                for (int x = Math.Max(destX, 0); x < Math.Min(destX + w, m_Width); x++)
                {
                    int i = (y * m_Width + x) * 4;
                    m_Data[i] = 0;
                    m_Data[i + 1] = 0;
                    m_Data[i + 2] = 0;
                    m_Data[i + 3] = 255;
                }
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Nothing to upload: the pixels are the texture.
        }

        public bool Reinitialize(int width, int height)
        {
            SetBlank(width, height);
            return true;
        }

        public bool Resize(int width, int height)
        {
            SetBlank(width, height);
            return true;
        }

        // Raw data is in the texture's format, rows from the bottom up; only the first mip level.
        public byte[] GetRawTextureData()
        {
            int n = m_Width * m_Height;
            int bpp = BytesPerPixel(m_Format);
            var raw = new byte[n * bpp];
            for (int p = 0; p < n; p++)
            {
                int s = p * 4;
                int d = p * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24:
                        raw[d] = m_Data[s];
                        raw[d + 1] = m_Data[s + 1];
                        raw[d + 2] = m_Data[s + 2];
                        break;
                    case TextureFormat.ARGB32:
                        raw[d] = m_Data[s + 3];
                        raw[d + 1] = m_Data[s];
                        raw[d + 2] = m_Data[s + 1];
                        raw[d + 3] = m_Data[s + 2];
                        break;
                    case TextureFormat.BGRA32:
                        raw[d] = m_Data[s + 2];
                        raw[d + 1] = m_Data[s + 1];
                        raw[d + 2] = m_Data[s];
                        raw[d + 3] = m_Data[s + 3];
                        break;
                    default:
                        Buffer.BlockCopy(m_Data, s, raw, d, 4);
                        break;
                }
            }
            return raw;
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            LoadRaw(data);
        }

        public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
        {
            T[] items = data.ToArray();
            LoadRaw(MemoryMarshal.AsBytes(items.AsSpan()));
        }

        void LoadRaw(ReadOnlySpan<byte> raw)
        {
            int n = m_Width * m_Height;
            int bpp = BytesPerPixel(m_Format);
            if (raw.Length < n * bpp)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int p = 0; p < n; p++)
            {
                int s = p * bpp;
                int d = p * 4;
                switch (m_Format)
                {
                    case TextureFormat.RGB24:
                        m_Data[d] = raw[s];
                        m_Data[d + 1] = raw[s + 1];
                        m_Data[d + 2] = raw[s + 2];
                        m_Data[d + 3] = 255;
                        break;
                    case TextureFormat.ARGB32:
                        m_Data[d] = raw[s + 1];
                        m_Data[d + 1] = raw[s + 2];
                        m_Data[d + 2] = raw[s + 3];
                        m_Data[d + 3] = raw[s];
                        break;
                    case TextureFormat.BGRA32:
                        m_Data[d] = raw[s + 2];
                        m_Data[d + 1] = raw[s + 1];
                        m_Data[d + 2] = raw[s];
                        m_Data[d + 3] = raw[s + 3];
                        break;
                    default:
                        m_Data[d] = raw[s];
                        m_Data[d + 1] = raw[s + 1];
                        m_Data[d + 2] = raw[s + 2];
                        m_Data[d + 3] = raw[s + 3];
                        break;
                }
            }
        }

        // ---- used by ImageConversion ----

        // Takes decoded RGBA bytes whose first row is the image's top row.
        internal void SetImage(int width, int height, TextureFormat textureFormat, byte[] rgbaTopDown)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Data = new byte[width * height * 4];
            int stride = width * 4;
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(rgbaTopDown, (height - 1 - y) * stride, m_Data, y * stride, stride);
        }

        // Gives RGBA (or RGB) bytes whose first row is the image's top row.
        internal byte[] GetImageTopDown(int components)
        {
            var result = new byte[m_Width * m_Height * components];
            for (int y = 0; y < m_Height; y++)
            {
                int src = (m_Height - 1 - y) * m_Width * 4;
                int dst = y * m_Width * components;
                for (int x = 0; x < m_Width; x++, src += 4, dst += components)
                {
                    for (int c = 0; c < components; c++)
                        result[dst + c] = m_Data[src + c];
                }
            }
            return result;
        }

        /// <summary>
        /// Only RGB24 counts as having no alpha here, whereas Unity also treats formats such as
        /// RGB565 or R8 as having none; such formats here keep whatever alpha SetPixel is given.
        /// </summary>
        internal bool HasAlpha => m_Format != TextureFormat.RGB24;

        internal void SetBlank(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Data = new byte[width * height * 4];
            if (!HasAlpha)
                Fill(0, 0, 0, 255);
        }

        internal void Fill(byte r, byte g, byte b, byte a)
        {
            for (int i = 0; i < m_Data.Length; i += 4)
            {
                m_Data[i] = r;
                m_Data[i + 1] = g;
                m_Data[i + 2] = b;
                m_Data[i + 3] = a;
            }
        }

        int Index(int x, int y)
        {
            // Out-of-range coordinates repeat, as with the default wrap mode.
            x = ((x % m_Width) + m_Width) % m_Width;
            y = ((y % m_Height) + m_Height) % m_Height;
            return (y * m_Width + x) * 4;
        }

        int CheckedCount(int length)
        {
            int count = m_Width * m_Height;
            if (length < count)
                throw new ArgumentException("Array size must be at least width*height.");
            return count;
        }

        /// <summary>
        /// Every format other than RGB24 counts as four bytes a pixel, so formats such as Alpha8 or
        /// RGBAFloat give and take raw data of a size unlike Unity's.
        /// </summary>
        static int BytesPerPixel(TextureFormat textureFormat) => textureFormat == TextureFormat.RGB24 ? 3 : 4;

        static byte ToByte(float value)
        {
            if (value <= 0f) return 0;
            if (value >= 1f) return 255;
            return (byte)Math.Round(value * 255f);
        }
    }
}
