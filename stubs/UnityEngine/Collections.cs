// Stand-in for Unity.Collections: NativeArray over a managed array, and the leak detection switch.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeLeakDetectionMode
    {
        Disabled = 1,
        Enabled = 2,
        EnabledWithStackTrace = 3
    }

    public static class NativeLeakDetection
    {
        public static NativeLeakDetectionMode Mode { get; set; } = NativeLeakDetectionMode.Enabled;
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        readonly T[] m_Array;

        public NativeArray(T[] array, Allocator allocator)
        {
            m_Array = (T[])array.Clone();
        }

        public NativeArray(int length, Allocator allocator)
        {
            m_Array = new T[length];
        }

        public int Length => m_Array?.Length ?? 0;

        public bool IsCreated => m_Array != null;

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }

        public T[] ToArray() => (T[])m_Array.Clone();

        /// <summary>
        /// Does nothing in this stub, so the array stays usable; in Unity, Dispose frees the memory
        /// and later access throws.
        /// </summary>
        public void Dispose() { }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_Array).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
