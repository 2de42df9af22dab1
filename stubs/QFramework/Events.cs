// Replacement for QFramework's events and bindables (QFramework): TypeEventSystem (with the
// ListenerExceptionHandler src/QuestSystem.cs swaps), IUnRegister with
// UnRegisterWhenGameObjectDestroyed, and BindableProperty<T>.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QFramework
{
    public interface IUnRegister
    {
        void UnRegister();
    }

    /// <summary>Runs the given action once when unregistered.</summary>
    public class CustomUnRegister : IUnRegister
    {
        private Action _onUnRegister;
        public CustomUnRegister(Action onUnRegister) { _onUnRegister = onUnRegister; }

        public void UnRegister()
        {
            var action = _onUnRegister;
            _onUnRegister = null;
            action?.Invoke();
        }
    }

    /// <summary>
    /// Listeners keyed by event type. A listener that throws stops the dispatch and the exception
    /// reaches the sender, unless ListenerExceptionHandler is set: then each throwing listener's
    /// exception goes to the handler and the remaining listeners still run.
    /// </summary>
    public class TypeEventSystem
    {
        public static Action<Exception> ListenerExceptionHandler { get; set; }

        private readonly Dictionary<Type, Delegate> _listeners = new Dictionary<Type, Delegate>();

        public void Send<T>() where T : new() => Send(new T());

        public void Send<T>(T e)
        {
            // The delegate is immutable, so listeners added or removed during dispatch take effect
            // from the next Send.
            if (!_listeners.TryGetValue(typeof(T), out var d) || d == null) return;
            var handler = ListenerExceptionHandler;
            if (handler == null)
            {
                ((Action<T>)d)(e);
                return;
            }
            foreach (Action<T> listener in d.GetInvocationList())
            {
                try { listener(e); }
                catch (Exception ex) { handler(ex); }
            }
        }

        public IUnRegister Register<T>(Action<T> onEvent)
        {
            _listeners.TryGetValue(typeof(T), out var d);
            _listeners[typeof(T)] = Delegate.Combine(d, onEvent);
            return new CustomUnRegister(() => UnRegister(onEvent));
        }

        public void UnRegister<T>(Action<T> onEvent)
        {
            if (_listeners.TryGetValue(typeof(T), out var d))
                _listeners[typeof(T)] = Delegate.Remove(d, onEvent);
        }
    }

    /// <summary>Added to a GameObject; unregisters everything it holds when the object is destroyed.</summary>
    public class UnRegisterOnDestroyTrigger : MonoBehaviour
    {
        private readonly HashSet<IUnRegister> _unRegisters = new HashSet<IUnRegister>();

        public void AddUnRegister(IUnRegister unRegister) => _unRegisters.Add(unRegister);

        private void OnDestroy()
        {
            foreach (var unRegister in _unRegisters) unRegister.UnRegister();
            _unRegisters.Clear();
        }
    }

    public static class UnRegisterExtension
    {
        public static IUnRegister UnRegisterWhenGameObjectDestroyed(this IUnRegister self, GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<UnRegisterOnDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<UnRegisterOnDestroyTrigger>();
            trigger.AddUnRegister(self);
            return self;
        }
    }

    /// <summary>A value holder; src only reads and writes Value.</summary>
    public class BindableProperty<T>
    {
        public BindableProperty(T defaultValue) { Value = defaultValue; }

        public T Value { get; set; }
    }
}
