// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction) and, for the scene
// loader in host/, UnityEditor.Events.UnityEventTools: the way a scene's inspector-bound
// ("persistent") calls are put on an event. Persistent calls run first, then the listeners added
// from code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A call bound in the scene: the target object and its method (kept as a delegate bound to
        // it). A copy made by Instantiate points the target at the copy's object, and the call is
        // then bound to that.
        [Serializable]
        internal sealed class PersistentCall
        {
            public Object target;
            public Delegate method;

            public Delegate Bound()
            {
                if (target is not null && !ReferenceEquals(method.Target, target))
                    method = Delegate.CreateDelegate(method.GetType(), target, method.Method);
                return method;
            }
        }

        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        // Listeners added from code are not part of the scene: a copy made by Instantiate starts
        // without them, as in Unity.
        [NonSerialized] List<Delegate> _listeners;
        List<Delegate> Listeners => _listeners ??= new List<Delegate>();

        public int GetPersistentEventCount() => persistentCalls.Count;
        public string GetPersistentMethodName(int index) => persistentCalls[index].method.Method.Name;

        public void RemoveAllListeners() => _listeners?.Clear();

        protected void AddDelegate(Delegate d) { if (d != null) Listeners.Add(d); }
        protected void RemoveDelegate(Delegate d) => _listeners?.Remove(d);

        internal void AddPersistent(Delegate method) =>
            persistentCalls.Add(new PersistentCall { target = method.Target as Object, method = method });

        // The persistent calls, then the runtime listeners; all are taken before any runs, so a
        // listener may add or remove listeners while it runs.
        protected List<Delegate> Calls()
        {
            var calls = new List<Delegate>();
            foreach (var call in persistentCalls) calls.Add(call.Bound());
            if (_listeners != null) calls.AddRange(_listeners);
            return calls;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var d in Calls()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>Puts a scene's inspector-bound calls on an event (the host's scene loader uses this).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
            => unityEvent.AddPersistent(call);

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
            => unityEvent.AddPersistent(call);
    }
}
