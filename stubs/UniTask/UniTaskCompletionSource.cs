// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource and UniTaskCompletionSource<T>: a UniTask
// completed by hand (from any thread).
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        readonly UniTaskSource m_Source = new UniTaskSource();

        public UniTask Task => new UniTask(m_Source);

        public bool TrySetResult() => m_Source.TrySetResult();

        public bool TrySetException(Exception exception) => m_Source.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => m_Source.TrySetCanceled(cancellationToken);
    }

    public class UniTaskCompletionSource<T>
    {
        readonly UniTaskSource<T> m_Source = new UniTaskSource<T>();

        public UniTask<T> Task => new UniTask<T>(m_Source);

        public bool TrySetResult(T result) => m_Source.TrySetResult(result);

        public bool TrySetException(Exception exception) => m_Source.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => m_Source.TrySetCanceled(cancellationToken);
    }
}
