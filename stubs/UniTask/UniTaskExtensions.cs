// Stand-in for Cysharp.Threading.Tasks.UniTaskExtensions: Forget (unhandled exceptions logged or handed
// to a handler), ContinueWith, Timeout.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            Action observe = () =>
            {
                try
                {
                    awaiter.GetResult();
                }
                catch (Exception e)
                {
                    UniTaskScheduler.PublishUnobservedTaskException(e);
                }
            };
            if (awaiter.IsCompleted) observe();
            else awaiter.OnCompleted(observe);
        }

        public static void Forget(this UniTask task, Action<Exception> exceptionHandler, bool handleExceptionOnMainThread = true)
        {
            if (exceptionHandler == null)
            {
                task.Forget();
                return;
            }
            ForgetWithHandler(task, exceptionHandler, handleExceptionOnMainThread).Forget();
        }

        public static void Forget<T>(this UniTask<T> task) => task.AsUniTask().Forget();

        public static void Forget<T>(this UniTask<T> task, Action<Exception> exceptionHandler, bool handleExceptionOnMainThread = true)
        {
            task.AsUniTask().Forget(exceptionHandler, handleExceptionOnMainThread);
        }

        static async UniTaskVoid ForgetWithHandler(UniTask task, Action<Exception> exceptionHandler, bool handleExceptionOnMainThread)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                try
                {
                    if (handleExceptionOnMainThread)
                        await UniTask.SwitchToMainThread();
                    exceptionHandler(e);
                }
                catch (Exception e2)
                {
                    UniTaskScheduler.PublishUnobservedTaskException(e2);
                }
            }
        }

        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }

        // Throws TimeoutException when the task has not finished after the given game time.
        public static async UniTask<T> Timeout<T>(this UniTask<T> task, TimeSpan timeout, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update)
        {
            var timer = new CancellationTokenSource();
            var delay = UniTask.Delay(timeout, false, timeoutCheckTiming, timer.Token);
            var winner = new UniTaskCompletionSource<bool>();
            var taskAwaiter = task.GetAwaiter();
            var delayAwaiter = delay.GetAwaiter();
            if (taskAwaiter.IsCompleted) winner.TrySetResult(true);
            else taskAwaiter.OnCompleted(() => winner.TrySetResult(true));
            delayAwaiter.OnCompleted(() => winner.TrySetResult(false));
            bool finished = await winner.Task;
            timer.Cancel();
            if (!finished) throw new TimeoutException("Exceed Timeout:" + timeout);
            return taskAwaiter.GetResult();
        }
    }
}
