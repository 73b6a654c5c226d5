// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent and its listeners), written for this
// project from its callers in src/. Listeners added by the host stand for the inspector's wiring and
// are carried into copies made by Instantiate, retargeted to the copy where they point inside it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        /// <summary>
        /// This also clears listeners the host added for inspector wiring, unlike Unity, where
        /// persistent listeners stay.
        /// </summary>
        public void RemoveAllListeners() => listeners.Clear();

        protected void Add(Delegate listener) => listeners.Add(listener);

        protected void Remove(Delegate listener) => listeners.Remove(listener);

        protected void Raise(params object[] args)
        {
            foreach (Delegate listener in listeners.ToList())
            {
                // A throwing listener is logged and the rest still run here; in Unity the
                // exception leaves Invoke.
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        internal UnityEventBase CloneWith(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = new List<Delegate>();
            foreach (Delegate d in listeners)
                copy.listeners.Add(d.Target is Object target && map.TryGetValue(target, out object mapped)
                    ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method)
                    : d);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Raise();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Raise(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Raise(arg0, arg1);
    }
}
