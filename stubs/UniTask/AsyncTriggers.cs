// Stand-in for UniTask's destroy trigger (Cysharp.Threading.Tasks.Triggers.AsyncDestroyTrigger) and
// GetCancellationTokenOnDestroy: a token cancelled when the GameObject is destroyed.
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    // Hidden behaviour added to the GameObject; the engine calls its OnDestroy when the object goes.
    internal sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        bool m_AwakeCalled;
        bool m_Watching;
        CancellationTokenSource m_Source;

        public CancellationToken CancellationToken
        {
            get
            {
                m_Source ??= new CancellationTokenSource();
                // Behaviours on inactive objects never wake, so the engine would not call OnDestroy: watch instead.
                if (!m_AwakeCalled && !m_Watching)
                {
                    m_Watching = true;
                    var self = this;
                    PlayerLoopHelper.AddAction(PlayerLoopTiming.Update, () =>
                    {
                        if (self.m_AwakeCalled) return false;
                        if (self != null) return true;
                        self.Cancel();
                        return false;
                    });
                }
                return m_Source.Token;
            }
        }

        void Awake()
        {
            m_AwakeCalled = true;
        }

        void OnDestroy() => Cancel();

        void Cancel()
        {
            if (m_Source == null || m_Source.IsCancellationRequested) return;
            m_Source.Cancel();
        }
    }
}

namespace Cysharp.Threading.Tasks
{
    public static class AsyncTriggerExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null) return new CancellationToken(true);
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null) return new CancellationToken(true);
            return component.gameObject.GetCancellationTokenOnDestroy();
        }
    }
}
