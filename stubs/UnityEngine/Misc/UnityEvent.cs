// Stand-in of the Unity engine API: UnityEvent with 0-4 arguments and the UnityAction delegates (only what the toolkit calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>A call wired in the Inspector: target object and method name (serialized, so Instantiate copies and remaps it).</summary>
    [Serializable]
    class PersistentCall
    {
        [SerializeField] public Object target;
        [SerializeField] public string methodName;
    }

    /// <summary>Runtime listeners, and persistent (Inspector) calls that the host's part wires with AddPersistentListener.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;
        [SerializeField] List<PersistentCall> m_PersistentCalls;

        List<PersistentCall> Persistent => m_PersistentCalls ??= new List<PersistentCall>();

        /// <summary>Stand-in only: wires a call as the Inspector does; on Invoke it runs before the runtime listeners,
        /// with the event's arguments when the method takes them.</summary>
        public void AddPersistentListener(Object target, string methodName) => Persistent.Add(new PersistentCall { target = target, methodName = methodName });

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in Persistent.ToArray())
            {
                if (!call.target) continue;
                var method = call.target.GetType().GetMethod(call.methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                method?.Invoke(call.target, method.GetParameters().Length == 0 ? null : args);
            }
        }

        List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }
        protected void RemoveCall(Delegate call) => Calls.RemoveAll(d => d.Equals(call));
        /// <summary>The listeners at the time of the call: one added or removed during Invoke takes effect next time.</summary>
        protected Delegate[] Snapshot() => Calls.ToArray();

        public void RemoveAllListeners() => Calls.Clear();
        public int GetPersistentEventCount() => Persistent.Count;
        public Object GetPersistentTarget(int index) => Persistent[index].target;
        public string GetPersistentMethodName(int index) => Persistent[index].methodName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { InvokePersistent(); foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(arg0, arg1, arg2, arg3); foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3); }
    }
}
