// Stand-in for UnityEngine.Rendering.AsyncGPUReadback: a readback that is done at once and gives
// blank (opaque black) pixels of the source's size, 4 bytes a pixel.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src)
        {
            return new AsyncGPUReadbackRequest(src.width, src.height);
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        readonly int m_Width;
        readonly int m_Height;

        internal AsyncGPUReadbackRequest(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public bool done => true;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            int byteCount = m_Width * m_Height * 4;
            var items = new T[byteCount / Unsafe.SizeOf<T>()];
            Span<byte> bytes = MemoryMarshal.AsBytes(items.AsSpan());
            for (int i = 3; i < bytes.Length; i += 4)
                bytes[i] = 255;
            return new NativeArray<T>(items, Allocator.Temp);
        }
    }
}
