// Stand-in for UnityEngine.Texture, the base of every texture, and the texture enums that src/ names.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture()
        {
        }

        /// <summary>
        /// Always 0, unlike Unity, which gives the real size.
        /// </summary>
        public virtual int width
        {
            get => 0;
            set => throw new NotImplementedException();
        }

        public virtual int height
        {
            get => 0;
            set => throw new NotImplementedException();
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }
}
