// Stand-in for UnityEngine.Events: UnityAction, UnityEventBase and UnityEvent with 0 to 3 arguments.
// Persistent (prefab-wired) listeners live in a serialized list so Instantiate copies and remaps them;
// runtime listeners are not serialized, so a clone starts with none, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // One prefab-wired listener: a method of a target object, called by name.
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        // A fixed argument set in the prefab (Unity's argument cache): the method takes it instead of the
        // event's arguments. m_Mode: 0 = none, 1 = int, 2 = float, 3 = string, 4 = bool.
        [SerializeField] internal int m_Mode;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        /// <summary>
        /// Unity's PersistentListenerMode numbers its modes differently (0 event-defined, 1 void, 2
        /// object, 3 int, 4 float, 5 string, 6 bool), so these m_Mode values do not line up with
        /// Unity's serialized data.
        /// </summary>
        internal object Argument => m_Mode switch
        {
            1 => m_IntArgument,
            2 => m_FloatArgument,
            3 => m_StringArgument,
            4 => m_BoolArgument,
            _ => null
        };
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Stand-in only: the prefab loader wires a listener as the Inspector would.
        internal void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        // Stand-in only: a listener with a fixed argument (int, float, string or bool).
        internal void AddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = methodName };
            // Only int, float, string and bool are kept. Unity's argument cache can also hold an
            // Object argument. Here any other value, null included, leaves mode 0, so the call
            // receives the event's own arguments.
            switch (argument)
            {
                case int i: call.m_Mode = 1; call.m_IntArgument = i; break;
                case float f: call.m_Mode = 2; call.m_FloatArgument = f; break;
                case string s: call.m_Mode = 3; call.m_StringArgument = s; break;
                case bool b: call.m_Mode = 4; call.m_BoolArgument = b; break;
            }
            m_PersistentCalls.Add(call);
        }

        public abstract void RemoveAllListeners();

        // Calls each persistent listener: the method by name on its target, with the event's arguments
        // when it takes them, or with none.
        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null || string.IsNullOrEmpty(call.m_MethodName)) continue;
                var fixedArgs = call.m_Mode != 0 ? new[] { call.Argument } : null;
                var method = FindMethod(call.m_Target.GetType(), call.m_MethodName, fixedArgs ?? args);
                if (method == null)
                {
                    Debug.LogWarning($"UnityEvent: no method {call.m_MethodName} on {call.m_Target}");
                    continue;
                }
                var parameters = method.GetParameters();
                object[] pass = parameters.Length == 0 ? null : fixedArgs ?? args;
                try
                {
                    method.Invoke(call.m_Target, pass);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            MethodInfo noArgs = null;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        noArgs ??= m;
                        continue;
                    }
                    if (ps.Length != args.Length) continue;
                    bool fits = true;
                    for (int i = 0; i < ps.Length; i++)
                    {
                        if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) fits = false;
                    }
                    if (fits) return m;
                }
            }
            return noArgs;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);

        /// <summary>
        /// List.Remove drops only the first equal delegate, here and in the other arities, so a
        /// listener added twice still fires once. Unity's RemoveListener removes every runtime
        /// listener with that target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var call in m_Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in m_Calls.ToArray())
                call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => m_Calls.Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (var call in m_Calls.ToArray())
                call(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0, T1, T2>> m_Calls = new List<UnityAction<T0, T1, T2>>();

        public void AddListener(UnityAction<T0, T1, T2> call) => m_Calls.Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(new object[] { arg0, arg1, arg2 });
            foreach (var call in m_Calls.ToArray())
                call(arg0, arg1, arg2);
        }
    }
}
