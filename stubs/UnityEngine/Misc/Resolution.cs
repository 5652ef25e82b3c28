// Stand-in for UnityEngine.Resolution: a screen size, as src/ builds one (width and height).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }
}
