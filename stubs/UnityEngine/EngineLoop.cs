// Stand-in for the engine's player loop, and the stand-in-only API that drives it (Boot, LoadScene,
// RunUntilQuit, RunFrames, RunUntil). One main thread runs the frames; a SynchronizationContext brings
// `await` back to it. Each frame: input and time, FixedUpdate, Start, Update, coroutines, posted tasks,
// LateUpdate, canvases and OnGUI, end-of-frame coroutines, destroys, and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        // The points of a frame where code from outside (UniTask's runners) can hook in, in frame order.
        public enum Phase
        {
            Initialization,
            LastInitialization,
            EarlyUpdate,
            LastEarlyUpdate,
            FixedUpdate,
            LastFixedUpdate,
            PreUpdate,
            LastPreUpdate,
            Update,
            LastUpdate,
            PreLateUpdate,
            LastPreLateUpdate,
            PostLateUpdate,
            LastPostLateUpdate,
            TimeUpdate,
            LastTimeUpdate
        }

        sealed class State
        {
            internal bool Awoken;
            internal bool Enabled;
            internal bool Started;
        }

        sealed class Timer
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal Action Action;
            internal float Due;
            internal float Repeat;
        }

        static readonly Dictionary<Component, State> s_States = new Dictionary<Component, State>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Timer> s_Timers = new List<Timer>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<object> s_Deferred = new List<object>();
        static readonly Dictionary<RectTransform, Vector2> s_RectSizes = new Dictionary<RectTransform, Vector2>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Func<bool>>[] s_PhaseActions = Enumerable.Range(0, 16).Select(_ => new List<Func<bool>>()).ToArray();
        static readonly object s_PhaseLock = new object();

        static Assembly[] s_Assemblies = Array.Empty<Assembly>();
        static int s_DeferDepth;
        static bool s_QuitRequested;
        static bool s_CancelQuit;
        static bool s_HasQuit;

        public static Thread MainThread { get; private set; }

        public static UnitySynchronizationContext Context { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        public static bool HasQuit => s_HasQuit;

        // When true (the default), frames are paced to Application.targetFrameRate (60 when unset).
        public static bool RealTimePacing { get; set; } = true;

        // ---- Driving ----

        // Starts the engine on this thread and runs the [RuntimeInitializeOnLoadMethod] methods of the
        // given assemblies that come before the scene loads.
        public static void Boot(params Assembly[] assemblies)
        {
            s_Assemblies = assemblies;
            s_HasQuit = false;
            s_QuitRequested = false;
            TakeThread();
            Time.Reset();
            Debug.OpenLogFile();
            RunInitializeMethods(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializeMethods(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
        }

        // Builds the scene as the host loads it: Awake and OnEnable run once every object the build makes
        // exists and has its fields set; then the [RuntimeInitializeOnLoadMethod] methods after scene load.
        public static void LoadScene(Action build)
        {
            TakeThread();
            using (DeferAwake())
            {
                build();
            }
            RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void RunUntilQuit()
        {
            TakeThread();
            while (!s_HasQuit)
                Frame();
        }

        public static void RunFrames(int count)
        {
            TakeThread();
            for (int i = 0; i < count && !s_HasQuit; i++)
                Frame();
        }

        // Runs frames until the condition holds; false when the time ran out or the program quit first.
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 30)
        {
            TakeThread();
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (s_HasQuit || DateTime.UtcNow > deadline) return false;
                Frame();
            }
            return true;
        }

        // Destroys every object of the scene and forgets the loop's state, so that another scene can boot in
        // the same process (the tests do this).
        public static void Shutdown()
        {
            TakeThread();
            foreach (var go in GameObject.SceneObjects())
            {
                if (go.IsAlive && go.transform.parent == null)
                    go.DestroyNow();
            }
            s_States.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_Timers.Clear();
            s_PendingDestroy.Clear();
            s_Deferred.Clear();
            s_RectSizes.Clear();
            lock (s_PhaseLock)
            {
                foreach (var list in s_PhaseActions) list.Clear();
            }
            s_DeferDepth = 0;
            s_QuitRequested = false;
            s_HasQuit = true;
            PlayerPrefs.Flush();
        }

        static void TakeThread()
        {
            if (MainThread == Thread.CurrentThread && SynchronizationContext.Current == Context && Context != null) return;
            MainThread = Thread.CurrentThread;
            Context ??= new UnitySynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        static void RunInitializeMethods(RuntimeInitializeLoadType type)
        {
            foreach (var assembly in s_Assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute == null || attribute.loadType != type || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        Call(() => m.Invoke(null, null));
                    }
                }
            }
        }

        // ---- Hooks for code running in the loop (UniTask) ----

        // Calls the action every frame at the given phase until it returns false. Any thread may add.
        public static void AddPhaseAction(Phase phase, Func<bool> action)
        {
            lock (s_PhaseLock)
                s_PhaseActions[(int)phase].Add(action);
        }

        static void RunPhase(Phase phase)
        {
            List<Func<bool>> actions;
            lock (s_PhaseLock)
            {
                var list = s_PhaseActions[(int)phase];
                if (list.Count == 0) return;
                actions = new List<Func<bool>>(list);
                list.Clear();
            }
            var keep = new List<Func<bool>>();
            foreach (var action in actions)
            {
                bool again = false;
                Call(() => again = action());
                if (again) keep.Add(action);
            }
            if (keep.Count == 0) return;
            lock (s_PhaseLock)
                s_PhaseActions[(int)phase].InsertRange(0, keep);
        }

        // ---- The frame ----

        static void Frame()
        {
            var frameStart = DateTime.UtcNow;

            RunPhase(Phase.Initialization);
            RunPhase(Phase.LastInitialization);

            RunPhase(Phase.EarlyUpdate);
            Time.BeginFrame();
            Input.BeginFrame();
            RunPhase(Phase.LastEarlyUpdate);

            RunPhase(Phase.FixedUpdate);
            // FixedUpdate runs exactly once per frame in this stub, unlike Unity, which runs it
            // zero or more times per frame at the fixed timestep; WaitForFixedUpdate coroutines
            // are resumed at the same point.
            ForEachStarted("FixedUpdate");
            ResumeCoroutines(c => c.m_Waiting is WaitForFixedUpdate);
            RunPhase(Phase.LastFixedUpdate);

            RunPhase(Phase.PreUpdate);
            RunPhase(Phase.LastPreUpdate);

            RunPhase(Phase.Update);
            RunPendingStarts();
            ForEachStarted("Update");
            Context.ExecuteTasks();
            RunTimers();
            ResumeCoroutines(c => !(c.m_Waiting is WaitForEndOfFrame) && !(c.m_Waiting is WaitForFixedUpdate));
            RunPhase(Phase.LastUpdate);
            DestroyPending();

            RunPhase(Phase.PreLateUpdate);
            ForEachStarted("LateUpdate");
            RunPhase(Phase.LastPreLateUpdate);

            RunPhase(Phase.PostLateUpdate);
            NotifyRectSizes();
            Canvas.RenderCanvases();
            RunOnGUI();
            ResumeCoroutines(c => c.m_Waiting is WaitForEndOfFrame);
            RunPhase(Phase.LastPostLateUpdate);
            DestroyPending();

            RunPhase(Phase.TimeUpdate);
            RunPhase(Phase.LastTimeUpdate);

            if (s_QuitRequested)
                Quit();

            if (RealTimePacing && !s_HasQuit)
            {
                // When targetFrameRate is unset, frames are held to 60 per second, unlike Unity's
                // desktop player, which by default runs as fast as it can.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                var wait = TimeSpan.FromSeconds(1.0 / fps) - (DateTime.UtcNow - frameStart);
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void RunPendingStarts()
        {
            var pending = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (var b in pending)
            {
                if (!b.IsAlive || !s_States.TryGetValue(b, out var state) || !state.Enabled || state.Started) continue;
                state.Started = true;
                var method = FindMethod(b.GetType(), "Start");
                if (method == null) continue;
                Call(() =>
                {
                    var result = method.Invoke(b, null);
                    if (result is IEnumerator routine)
                        StartCoroutine(b, routine);
                });
            }
        }

        static void ForEachStarted(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (!b.IsAlive || !s_States.TryGetValue(b, out var state) || !state.Enabled || !state.Started) continue;
                var method = FindMethod(b.GetType(), message);
                if (method != null)
                    Call(() => method.Invoke(b, null));
            }
        }

        static void NotifyRectSizes()
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (!b.IsAlive || !(b.transform is RectTransform rt) || !s_States.TryGetValue(b, out var state) || !state.Enabled) continue;
                var method = FindMethod(b.GetType(), "OnRectTransformDimensionsChange");
                if (method == null) continue;
                var size = rt.rect.size;
                if (s_RectSizes.TryGetValue(rt, out var old) && old == size) continue;
                bool first = !s_RectSizes.ContainsKey(rt);
                s_RectSizes[rt] = size;
                if (!first)
                    Call(() => method.Invoke(b, null));
            }
        }

        static partial void RunOnGUIPhase(MonoBehaviour[] behaviours);

        static void RunOnGUI()
        {
            var withOnGUI = s_Behaviours.Where(b => b.IsAlive && s_States.TryGetValue(b, out var s) && s.Enabled && s.Started && FindMethod(b.GetType(), "OnGUI") != null).ToArray();
            RunOnGUIPhase(withOnGUI);
        }

        // Calls OnGUI on each behaviour (the IMGUI stand-in sets the current event around this).
        internal static void CallOnGUI(MonoBehaviour b)
        {
            var method = FindMethod(b.GetType(), "OnGUI");
            if (method != null && b.IsAlive)
                Call(() => method.Invoke(b, null));
        }

        // ---- Quit ----

        internal static void RequestQuit()
        {
            s_QuitRequested = true;
        }

        internal static void CancelQuit()
        {
            s_CancelQuit = true;
        }

        static void Quit()
        {
            s_QuitRequested = false;
            s_CancelQuit = false;
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.IsAlive && b.gameObject.activeInHierarchy)
                    InvokeMessage(b, "OnApplicationQuit", null);
            }
            if (s_CancelQuit || !Application.AllowQuit())
            {
                s_CancelQuit = false;
                return;
            }
            Application.RaiseQuitting();
            PlayerPrefs.Flush();
            foreach (var go in GameObject.SceneObjects())
            {
                if (go.IsAlive && go.transform.parent == null)
                    go.DestroyNow();
            }
            s_HasQuit = true;
            Debug.CloseLogFile();
        }

        // ---- Lifecycle ----

        sealed class DeferScope : IDisposable
        {
            bool m_Disposed;

            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                if (--s_DeferDepth > 0) return;
                var deferred = s_Deferred.ToArray();
                s_Deferred.Clear();
                foreach (var item in deferred)
                {
                    if (item is Component c) ActivateIfInScene(c);
                    else if (item is GameObject go && go.IsAlive && go.InScene && go.activeInHierarchy) ActivateHierarchy(go);
                }
            }
        }

        // Within the scope, Awake and OnEnable of added components wait until the scope ends.
        public static IDisposable DeferAwake()
        {
            s_DeferDepth++;
            return new DeferScope();
        }

        internal static bool IsAwake(Behaviour b) => s_States.TryGetValue(b, out var state) && state.Enabled;

        internal static void OnComponentAdded(Component c)
        {
            if (s_DeferDepth > 0)
            {
                s_Deferred.Add(c);
                return;
            }
            ActivateIfInScene(c);
        }

        static void ActivateIfInScene(Component c)
        {
            var go = c.gameObject;
            if (c.IsAlive && go != null && go.InScene && go.activeInHierarchy)
                Activate(c);
        }

        internal static void OnEnteredScene(GameObject root)
        {
            if (s_DeferDepth > 0)
            {
                s_Deferred.Add(root);
                return;
            }
            ActivateHierarchy(root);
        }

        static void ActivateHierarchy(GameObject go)
        {
            foreach (var c in go.ComponentList.ToArray())
                Activate(c);
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf && child.IsAlive)
                    ActivateHierarchy(child.gameObject);
            }
        }

        static void DeactivateHierarchy(GameObject go)
        {
            foreach (var c in go.ComponentList.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) StopCoroutine(mb, _ => true);
            }
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    DeactivateHierarchy(child.gameObject);
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (!go.InScene) return;
            if (active)
            {
                if (s_DeferDepth > 0) s_Deferred.Add(go);
                else ActivateHierarchy(go);
            }
            else
            {
                DeactivateHierarchy(go);
            }
        }

        static void Activate(Component c)
        {
            if (!c.IsAlive) return;
            if (!s_States.TryGetValue(c, out var state))
                s_States[c] = state = new State();
            if (!state.Awoken)
            {
                state.Awoken = true;
                if (c is MonoBehaviour mb)
                {
                    s_Behaviours.Add(mb);
                    InvokeMessage(mb, "Awake", null);
                }
            }
            if (c.IsAlive && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy)
                Enable(b);
        }

        static void Enable(Behaviour b)
        {
            var state = s_States[b];
            if (state.Enabled) return;
            state.Enabled = true;
            if (b is MonoBehaviour mb)
            {
                InvokeMessage(mb, "OnEnable", null);
                if (!state.Started && !s_PendingStart.Contains(mb))
                    s_PendingStart.Add(mb);
            }
        }

        static void Disable(Behaviour b)
        {
            if (!s_States.TryGetValue(b, out var state) || !state.Enabled) return;
            state.Enabled = false;
            if (b is MonoBehaviour mb)
                InvokeMessage(mb, "OnDisable", null);
        }

        internal static void DisableForDestroy(Behaviour b) => Disable(b);

        internal static void OnBehaviourEnabledChanged(Behaviour b, bool value)
        {
            if (!s_States.TryGetValue(b, out var state) || !state.Awoken) return;
            if (!b.gameObject.activeInHierarchy) return;
            if (value) Enable(b);
            else Disable(b);
        }

        internal static void OnChildrenChanged(Transform parent)
        {
            if (parent == null || !parent.IsAlive) return;
            foreach (var c in parent.gameObject.ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && s_States.TryGetValue(mb, out var state) && state.Enabled)
                    InvokeMessage(mb, "OnTransformChildrenChanged", null);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj))
                s_PendingDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var obj in pending)
                {
                    if (obj.IsAlive)
                        Call(obj.DestroyNow);
                }
            }
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (!c.IsAlive) return;
            if (c is Behaviour b && wasActive) Disable(b);
            if (c is MonoBehaviour mb)
            {
                StopCoroutine(mb, _ => true);
                CancelInvoke(mb, null);
                if (s_States.TryGetValue(mb, out var state) && state.Awoken)
                    InvokeMessage(mb, "OnDestroy", null);
                s_Behaviours.Remove(mb);
                s_PendingStart.Remove(mb);
            }
            s_States.Remove(c);
            if (c is RectTransform rt) s_RectSizes.Remove(rt);
            c.m_Destroyed = true;
        }

        internal static void DestroyComponentNow(Component c)
        {
            var go = c.gameObject;
            DestroyComponent(c, go != null && go.activeInHierarchy);
            go?.RemoveComponent(c);
        }

        // ---- Messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters);
                }
                return s_Methods[(type, name)] = found;
            }
        }

        // Calls a message method on a behaviour, logging what it throws; false when it has none.
        internal static bool InvokeMessage(MonoBehaviour b, string name, object argument)
        {
            var method = FindMethod(b.GetType(), name);
            if (method == null) return false;
            var parameters = method.GetParameters().Length == 0 ? null : new[] { argument };
            Call(() =>
            {
                var result = method.Invoke(b, parameters);
                // Any message that returns an IEnumerator is started as a coroutine here,
                // including Awake and OnEnable; Unity does not allow either of those to be a
                // coroutine.
                if (result is IEnumerator routine && b.IsAlive && b.gameObject.activeInHierarchy)
                    StartCoroutine(b, routine);
            });
            return true;
        }

        // Sends a message with an argument to every active behaviour (OnApplicationFocus and the like).
        public static void Broadcast(string message, object argument)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.IsAlive && s_States.TryGetValue(b, out var state) && state.Enabled)
                    InvokeMessage(b, message, argument);
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == owner && !c.m_Done && which(c))
                    Finish(c);
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (!c.m_Owner.IsAlive)
                {
                    Finish(c);
                    return;
                }
                var top = c.m_Stack.Peek();
                bool moved = false;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is Coroutine))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Waiting = current;
                c.m_YieldFrame = Time.frameCount;
                c.m_YieldTime = Time.time;
                return;
            }
        }

        static bool IsReady(Coroutine c)
        {
            switch (c.m_Waiting)
            {
                case WaitForSeconds w:
                    return Time.time >= c.m_YieldTime + w.m_Seconds;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForEndOfFrame _:
                    return true;
                default:
                    return Time.frameCount > c.m_YieldFrame;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> kind)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done || !kind(c) || !IsReady(c)) continue;
                c.m_Waiting = null;
                Step(c);
            }
        }

        // ---- Invoke and timers ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_Timers.Add(new Timer { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });
        }

        // Runs the action on the main thread after the given seconds of game time.
        internal static void After(float seconds, Action action)
        {
            s_Timers.Add(new Timer { Action = action, Due = Time.time + seconds, Repeat = -1f });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Timers.RemoveAll(t => t.Owner == owner && (method == null || t.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Timers.Any(t => t.Owner == owner && t.Method == method);

        static void RunTimers()
        {
            foreach (var timer in s_Timers.ToArray())
            {
                if (Time.time < timer.Due) continue;
                if (timer.Repeat > 0f) timer.Due += timer.Repeat;
                else s_Timers.Remove(timer);
                if (timer.Action != null)
                {
                    Call(timer.Action);
                }
                else if (timer.Owner.IsAlive)
                {
                    var method = FindMethod(timer.Owner.GetType(), timer.Method);
                    if (method != null) Call(() => method.Invoke(timer.Owner, null));
                }
                else
                {
                    s_Timers.Remove(timer);
                }
            }
        }
    }

    // The engine's SynchronizationContext: posted callbacks run on the main thread once a frame.
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> m_Queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
                m_Queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (EngineLoop.IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void ExecuteTasks()
        {
            (SendOrPostCallback callback, object state)[] items;
            lock (m_Queue)
            {
                items = m_Queue.ToArray();
                m_Queue.Clear();
            }
            foreach (var (callback, state) in items)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
