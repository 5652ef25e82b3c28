// Stand-in for UnityEngine.Graphics and UnityEngine.GL: GPU work, which cannot be had, so these do nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        // A GPU-side copy: the destination's pixels as the CPU sees them are not changed.
        public static bool ConvertTexture(Texture src, Texture dst) => true;
    }

    public static class GL
    {
        public const int TRIANGLES = 4;

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f)
        {
        }
    }
}
