// Stand-in for Cysharp.Threading.Tasks.PlayerLoopTiming: the points of a frame where UniTask resumes,
// the same as the engine stand-in's EngineLoop.Phase.
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        LastInitialization = 1,
        EarlyUpdate = 2,
        LastEarlyUpdate = 3,
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        PreUpdate = 6,
        LastPreUpdate = 7,
        Update = 8,
        LastUpdate = 9,
        PreLateUpdate = 10,
        LastPreLateUpdate = 11,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13,
        TimeUpdate = 14,
        LastTimeUpdate = 15
    }

    internal static class PlayerLoopHelper
    {
        // Calls the action each frame at the timing, on the main thread, until it returns false.
        internal static void AddAction(PlayerLoopTiming timing, System.Func<bool> action)
        {
            EngineLoop.AddPhaseAction((EngineLoop.Phase)(int)timing, action);
        }
    }

    // Where exceptions nobody awaits end up (async UniTaskVoid methods, Forget()): logged, except cancellations.
    internal static class UniTaskScheduler
    {
        internal static void PublishUnobservedTaskException(System.Exception exception)
        {
            if (exception is System.OperationCanceledException) return;
            Debug.LogException(exception);
        }
    }
}
