// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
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
        /// <summary>
        /// Only runtime listeners are held here: unlike Unity's UnityEventBase, this stub keeps no
        /// persistent calls set in the inspector, so nothing serialized is ever invoked.
        /// </summary>
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        internal List<Delegate> Listeners => listeners ?? (listeners = new List<Delegate>());

        internal void Add(Delegate d) => Listeners.Add(d);

        internal void Remove(Delegate d)
        {
            int i = Listeners.LastIndexOf(d);
            if (i >= 0)
                listeners.RemoveAt(i);
        }

        /// <summary>The listeners as they were when the call began (one may add or remove others while it runs).</summary>
        internal Delegate[] Snapshot() => Listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
