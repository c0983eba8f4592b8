// Stand-in for Unity's UnityEngine.Events (UnityEvent family, UnityAction) (the Unity engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // Listeners are runtime only; persistent (inspector) calls don't exist here.
    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;

        private protected void AddDelegate(Delegate d)
        {
            if (d == null) return;
            (listeners ??= new List<Delegate>()).Add(d);
        }

        private protected void RemoveDelegate(Delegate d)
        {
            if (listeners == null) return;
            // Only the last matching registration is removed. Unity's RemoveListener removes every
            // registration with the same target and method.
            int i = listeners.LastIndexOf(d);
            if (i >= 0) listeners.RemoveAt(i);
        }

        public void RemoveAllListeners() => listeners?.Clear();

        // Snapshot so listeners may add/remove while invoked.
        private protected Delegate[] GetListeners() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke()
        {
            foreach (var d in GetListeners()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 a0)
        {
            foreach (var d in GetListeners()) ((UnityAction<T0>)d)(a0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 a0, T1 a1)
        {
            foreach (var d in GetListeners()) ((UnityAction<T0, T1>)d)(a0, a1);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 a0, T1 a1, T2 a2)
        {
            foreach (var d in GetListeners()) ((UnityAction<T0, T1, T2>)d)(a0, a1, a2);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);
        public void Invoke(T0 a0, T1 a1, T2 a2, T3 a3)
        {
            foreach (var d in GetListeners()) ((UnityAction<T0, T1, T2, T3>)d)(a0, a1, a2, a3);
        }
    }
}
