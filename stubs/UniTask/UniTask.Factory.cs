// Stand-in for UniTask's static factory (UniTask.Yield, Delay, DelayFrame, WaitUntil, SwitchToMainThread,
// SwitchToThreadPool, Run, Create, WhenAll, WaitForEndOfFrame) over the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        static UniTask Canceled(CancellationToken token)
        {
            var source = new UniTaskSource();
            source.TrySetCanceled(token);
            return new UniTask(source);
        }

        // Runs `step` at the timing each frame until it says done; cancellation is checked first each time.
        static UniTask OnLoop(PlayerLoopTiming timing, CancellationToken token, Func<bool> step)
        {
            if (token.IsCancellationRequested) return Canceled(token);
            var source = new UniTaskSource();
            PlayerLoopHelper.AddAction(timing, () =>
            {
                if (token.IsCancellationRequested)
                {
                    source.TrySetCanceled(token);
                    return false;
                }
                bool done;
                try
                {
                    done = step();
                }
                catch (Exception e)
                {
                    source.TrySetException(e);
                    return false;
                }
                if (!done) return true;
                source.TrySetResult();
                return false;
            });
            return new UniTask(source);
        }

        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask Yield(PlayerLoopTiming timing) => Yield(timing, CancellationToken.None);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) => OnLoop(timing, cancellationToken, () => true);

        // Completes at the timing once `delayFrameCount` frames after this one have passed.
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int initialFrame = Time.frameCount;
            int frames = 0;
            return OnLoop(delayTiming, cancellationToken, () =>
            {
                if (frames == 0)
                {
                    if (delayFrameCount <= 0) return true;
                    if (Time.frameCount == initialFrame) return false;
                }
                return ++frames >= delayFrameCount;
            });
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        }

        // Game time (Time.deltaTime) by default, unscaled time when ignoreTimeScale; counted from the next frame.
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // A negative delay is accepted here and not checked. For example, -0.5 seconds waits
            // out the current frame and then completes on the next one, because any added delta is
            // at least -0.5. UniTask instead throws ArgumentOutOfRangeException for a negative
            // delayTimeSpan, and the millisecond overload above reaches this same path.
            float seconds = (float)delayTimeSpan.TotalSeconds;
            int initialFrame = Time.frameCount;
            float elapsed = 0f;
            return OnLoop(delayTiming, cancellationToken, () =>
            {
                if (elapsed == 0f && Time.frameCount == initialFrame) return false;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= seconds;
            });
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return OnLoop(timing, cancellationToken, predicate);
        }

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
        {
            return Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            return new SwitchToMainThreadAwaitable(cancellationToken);
        }

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;

        // Runs the function on the thread pool; with configureAwait it ends back on the main thread.
        public static async UniTask Run(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await SwitchToThreadPool();
            if (configureAwait)
            {
                try
                {
                    await action();
                }
                finally
                {
                    await Yield();
                }
            }
            else
            {
                await action();
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        public static UniTask Create(Func<UniTask> factory) => factory();

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        // Completes when every task has; the first failure or cancellation ends it at once.
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var list = tasks.ToArray();
            if (list.Length == 0) return default;
            var source = new UniTaskSource();
            int remaining = list.Length;
            foreach (var task in list)
            {
                var awaiter = task.GetAwaiter();
                Action finish = () =>
                {
                    try
                    {
                        awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        source.TrySetException(e);
                        return;
                    }
                    if (Interlocked.Decrement(ref remaining) == 0)
                        source.TrySetResult();
                };
                if (awaiter.IsCompleted) finish();
                else awaiter.OnCompleted(finish);
            }
            return new UniTask(source);
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        readonly CancellationToken m_Token;

        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            m_Token = cancellationToken;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_Token);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly CancellationToken m_Token;

            public Awaiter(CancellationToken cancellationToken)
            {
                m_Token = cancellationToken;
            }

            // Already on the main thread: continue synchronously.
            public bool IsCompleted => EngineLoop.IsMainThread;

            public void GetResult() => m_Token.ThrowIfCancellationRequested();

            public void OnCompleted(Action continuation) => EngineLoop.Context.Post(_ => continuation(), null);

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());

            public void UnsafeOnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
        }
    }
}
