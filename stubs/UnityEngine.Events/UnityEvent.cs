// Stand-in for Unity events (UnityEngine.Events): UnityAction delegates and UnityEvent lists of listeners that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> l = new List<UnityAction>();
        public override void RemoveAllListeners() => l.Clear();
        public void Invoke() { foreach (var a in l.ToArray()) a(); }
        internal UnityEvent Copy() => new UnityEvent { l = new List<UnityAction>(l) };
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> l = new List<UnityAction<T0>>();
        public override void RemoveAllListeners() => l.Clear();
        public void Invoke(T0 a0) { foreach (var a in l.ToArray()) a(a0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> l = new List<UnityAction<T0, T1>>();
        public override void RemoveAllListeners() => l.Clear();
        public void Invoke(T0 a0, T1 a1) { foreach (var a in l.ToArray()) a(a0, a1); }
    }
}
