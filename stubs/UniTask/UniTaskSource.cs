// Stand-in for UniTask's internal promise core (IUniTaskSource / UniTaskCompletionSourceCore): a result
// that completes once, then runs the awaiting continuations.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    internal class UniTaskSource
    {
        readonly object m_Lock = new object();
        int m_Status;
        ExceptionDispatchInfo m_Error;
        Action m_Continuation;
        ErrorHolder m_Unobserved;

        public bool IsCompleted => Volatile.Read(ref m_Status) != 0;

        protected bool TryComplete(UniTaskStatus status, Exception error, Action store = null)
        {
            Action continuation;
            lock (m_Lock)
            {
                if (m_Status != 0) return false;
                store?.Invoke();
                if (error != null) m_Error = ExceptionDispatchInfo.Capture(error);
                if (status == UniTaskStatus.Faulted) m_Unobserved = new ErrorHolder(error);
                m_Status = (int)status;
                continuation = m_Continuation;
                m_Continuation = null;
            }
            continuation?.Invoke();
            return true;
        }

        public bool TrySetResult() => TryComplete(UniTaskStatus.Succeeded, null);

        public bool TrySetException(Exception error)
        {
            if (error is OperationCanceledException canceled)
                return TryComplete(UniTaskStatus.Canceled, canceled);
            return TryComplete(UniTaskStatus.Faulted, error);
        }

        public bool TrySetCanceled(CancellationToken token = default) => TryComplete(UniTaskStatus.Canceled, new OperationCanceledException(token));

        // Registers a continuation. One registered from the main thread comes back to the main thread when
        // the source completes elsewhere; otherwise it runs on the thread that completes the source.
        public void OnCompleted(Action continuation)
        {
            var run = continuation;
            // UniTask's own completion core does not capture the main thread like this; its
            // continuations run on whichever thread completes the source.
            if (EngineLoop.IsMainThread)
            {
                run = () =>
                {
                    if (EngineLoop.IsMainThread || EngineLoop.Context == null) continuation();
                    else EngineLoop.Context.Post(_ => continuation(), null);
                };
            }
            lock (m_Lock)
            {
                if (m_Status == 0)
                {
                    m_Continuation += run;
                    return;
                }
            }
            run();
        }

        public void GetResult()
        {
            if (m_Unobserved != null)
            {
                GC.SuppressFinalize(m_Unobserved);
                m_Unobserved = null;
            }
            switch ((UniTaskStatus)Volatile.Read(ref m_Status))
            {
                case UniTaskStatus.Succeeded:
                    return;
                case UniTaskStatus.Faulted:
                case UniTaskStatus.Canceled:
                    m_Error.Throw();
                    return;
                default:
                    throw new InvalidOperationException("The UniTask has not completed yet.");
            }
        }
    }

    // Reports an exception that nobody took from its task by the time the task is collected, as UniTask does.
    internal sealed class ErrorHolder
    {
        readonly Exception m_Error;

        internal ErrorHolder(Exception error)
        {
            m_Error = error;
        }

        ~ErrorHolder()
        {
            UniTaskScheduler.PublishUnobservedTaskException(m_Error);
        }
    }

    internal sealed class UniTaskSource<T> : UniTaskSource
    {
        T m_Result;

        public bool TrySetResult(T result)
        {
            return TryComplete(UniTaskStatus.Succeeded, null, () => m_Result = result);
        }

        public new T GetResult()
        {
            base.GetResult();
            return m_Result;
        }
    }
}
