// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction) and, for the scene
// loader in host/, UnityEditor.Events.UnityEventTools: the way a scene's inspector-bound
// ("persistent") calls are put on an event. Persistent calls run first, then the listeners added
// from code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A call bound in the scene: the target object and its method (kept as a delegate bound to
        // it), and the argument the binding gives, if any. A copy made by Instantiate points the
        // target at the copy's object, and the call is then bound to that.
        [Serializable]
        internal sealed class PersistentCall
        {
            public Object target;
            public Delegate method;
            public bool hasArgument;
            public object argument;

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

        internal void AddPersistent(Delegate method, bool hasArgument, object argument)
        {
            persistentCalls.Add(new PersistentCall
            {
                target = method.Target as Object,
                method = method,
                hasArgument = hasArgument,
                argument = argument,
            });
        }

        // Persistent calls run first, then the runtime listeners; both are taken before any runs,
        // so a listener may add or remove listeners while it runs. args are the event's arguments.
        protected Delegate[] RunPersistentCalls(object[] args)
        {
            var calls = persistentCalls.ToArray();
            var listeners = _listeners?.ToArray() ?? Array.Empty<Delegate>();
            foreach (var call in calls)
            {
                var d = call.Bound();
                object[] callArgs = call.hasArgument ? new[] { call.argument }
                    : d.Method.GetParameters().Length == 0 ? Array.Empty<object>() : args;
                d.Method.Invoke(d.Target, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
            }
            return listeners;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var d in RunPersistentCalls(Array.Empty<object>())) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in RunPersistentCalls(new object[] { arg0 })) ((UnityAction<T0>)d)(arg0);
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
            => unityEvent.AddPersistent(call, false, null);

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
            => unityEvent.AddPersistent(call, false, null);

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
            => unityEvent.AddPersistent(call, false, null);

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
            => unityEvent.AddPersistent(call, true, argument);

        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
            => unityEvent.AddPersistent(call, true, argument);

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
            => unityEvent.AddPersistent(call, true, argument);

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
            => unityEvent.AddPersistent(call, true, argument);

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
            => unityEvent.AddPersistent(call, true, argument);
    }
}
