/*
 * Runs queued actions on the main thread. Any thread may Dispatch into a shared locked queue, and
 * the single persistent instance created by Init drains it in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// Runs the file dialogs' callbacks on the main thread, in Update.
    /// </summary>
    public class FileBrowserDispatcher : MonoBehaviour
    {
        static FileBrowserDispatcher instance;
        static readonly Queue<Action> actions = new Queue<Action>();

        public static void Init()
        {
            // Init is idempotent. The GameObject is kept across scene loads, so the queue keeps
            // being drained.
            if (instance != null)
            {
                return;
            }
            var go = new GameObject(nameof(FileBrowserDispatcher));
            DontDestroyOnLoad(go);
            instance = go.AddComponent<FileBrowserDispatcher>();
        }

        public static void Dispatch(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
            }
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0)
                    {
                        return;
                    }
                    // The queue is locked only to dequeue. Each action runs outside the lock, so
                    // it can Dispatch more work, which is picked up in the same loop.
                    action = actions.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception is logged and the loop continues, so the remaining actions
                    // still run.
                    Debug.LogException(e);
                }
            }
        }
    }
}
