// Stand-in for the Unity engine's UnityEvent family: a list of listeners called in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Keeps the runtime listeners; no inspector-set (persistent) listeners exist here.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not part of the saved object: a copy starts with none.
        [NonSerialized] List<Delegate> listeners;
        List<Delegate> L { get { return listeners ?? (listeners = new List<Delegate>()); } }

        public int GetPersistentEventCount() { return 0; }
        public void RemoveAllListeners() { L.Clear(); }

        protected void Add(Delegate d) { if (d != null) L.Add(d); }
        protected void Remove(Delegate d)
        {
            int i = L.LastIndexOf(d);
            if (i >= 0) L.RemoveAt(i);
        }
        // A copy, so a listener may add or remove listeners while the event runs.
        protected Delegate[] Snapshot() { return L.ToArray(); }
        public override string ToString() { return GetType().Name + " (" + L.Count + " listeners)"; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
