// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices), which let
// `async UniTask`, `async UniTask<T>` and `async UniTaskVoid` methods run.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    // Holds the boxed state machine once the method first waits, so that every later wait resumes it.
    internal sealed class StateMachineBox
    {
        internal IAsyncStateMachine StateMachine;
        internal Action MoveNext;

        /// <summary>
        /// Each async call that waits allocates one new box here, whereas UniTask keeps the state
        /// machine in a pooled runner object that goes back to its pool when the method ends.
        /// </summary>
        internal static Action Get<TStateMachine>(ref StateMachineBox box, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (box != null) return box.MoveNext;
            var created = new StateMachineBox();
            // Set before the state machine (holding this builder) is boxed, so the boxed copy shares it.
            box = created;
            created.StateMachine = stateMachine;
            created.MoveNext = created.StateMachine.MoveNext;
            return created.MoveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskSource m_Source;
        StateMachineBox m_Box;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(m_Source ??= new UniTaskSource());

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        /// <summary>
        /// UniTask's builder creates no source when the method ends without having waited, and its
        /// Task then reads as already completed; here a UniTaskSource is created even then, though
        /// the task completes the same way.
        /// </summary>
        public void SetResult()
        {
            m_Source ??= new UniTaskSource();
            m_Source.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            m_Source ??= new UniTaskSource();
            m_Source.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Source ??= new UniTaskSource();
            awaiter.OnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Source ??= new UniTaskSource();
            awaiter.UnsafeOnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskSource<T> m_Source;
        StateMachineBox m_Box;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => new UniTask<T>(m_Source ??= new UniTaskSource<T>());

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        /// <summary>
        /// Likewise, UniTask would hold a result produced without waiting in the builder itself and
        /// return it from Task without creating a source.
        /// </summary>
        public void SetResult(T result)
        {
            m_Source ??= new UniTaskSource<T>();
            m_Source.TrySetResult(result);
        }

        public void SetException(Exception exception)
        {
            m_Source ??= new UniTaskSource<T>();
            m_Source.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Source ??= new UniTaskSource<T>();
            awaiter.OnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            m_Source ??= new UniTaskSource<T>();
            awaiter.UnsafeOnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        StateMachineBox m_Box;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception) => UniTaskScheduler.PublishUnobservedTaskException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineBox.Get(ref m_Box, ref stateMachine));
        }
    }
}
