// Stand-in for Cysharp.Threading.Tasks.UnityAsyncExtensions: `await` on the engine's AsyncOperation.
// (Partial, so that other parts, such as the one for UnityWebRequestAsyncOperation, can sit in their own folder.)
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static partial class UnityAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        // Completes when the operation raises `completed` (on the main thread); cancellation ends the wait.
        internal static UniTask ToUniTask(this AsyncOperation asyncOperation, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation.isDone) return default;
            var source = new UniTaskSource();
            if (cancellationToken.CanBeCanceled)
                cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            asyncOperation.completed += _ => source.TrySetResult();
            return new UniTask(source);
        }
    }
}
