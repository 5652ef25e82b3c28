// Stand-in for UnityEngine.RenderTexture: a render target. Nothing is rendered, so it holds no pixels;
// reading it back gives blank (opaque black) pixels of its size.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
        BGRA32 = 20
    }

    public class RenderTexture : Texture
    {
        int m_Width;
        int m_Height;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        public static RenderTexture active { get; set; }

        public override int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public override int height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public RenderTextureFormat format { get; set; }
    }
}
