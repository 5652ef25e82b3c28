// Stand-in for Cysharp.Threading.Tasks.UniTask, UniTask<T> and UniTaskVoid: awaitable results of async
// methods, completed by the engine stand-in's player loop, by other tasks or by completion sources.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        readonly UniTaskSource m_Source;

        internal UniTask(UniTaskSource source)
        {
            m_Source = source;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_Source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskSource m_Source;

            internal Awaiter(UniTaskSource source)
            {
                m_Source = source;
            }

            public bool IsCompleted => m_Source == null || m_Source.IsCompleted;

            public void GetResult() => m_Source?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (m_Source == null) continuation();
                else m_Source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly UniTaskSource<T> m_Source;

        internal UniTask(UniTaskSource<T> source)
        {
            m_Source = source;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_Source);

        public UniTask AsUniTask() => new UniTask(m_Source);

        public static implicit operator UniTask(UniTask<T> self) => self.AsUniTask();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskSource<T> m_Source;

            internal Awaiter(UniTaskSource<T> source)
            {
                m_Source = source;
            }

            public bool IsCompleted => m_Source == null || m_Source.IsCompleted;

            public T GetResult() => m_Source == null ? default : m_Source.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (m_Source == null) continuation();
                else m_Source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // The return type of fire-and-forget async methods; exceptions they throw are logged.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
