// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> _listeners = new List<Delegate>();

        internal void Add(Delegate call) { if (call != null) _listeners.Add(call); }
        /// <summary>
        /// Drops only the last matching registration; Unity's RemoveListener drops every listener
        /// with the same target and method.
        /// </summary>
        internal void Remove(Delegate call) { int i = _listeners.LastIndexOf(call); if (i >= 0) _listeners.RemoveAt(i); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        /// <summary>Listeners as they were when Invoke began; ones added during the call run next time.</summary>
        internal Delegate[] Snapshot() { return _listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}
