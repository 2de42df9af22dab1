// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (their GameObject, enabled,
// coroutines) and the yield instructions a coroutine may return.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Component
    {
        internal GameObject gameObjectValue;
        // Lifecycle state kept by the player loop.
        internal bool awoken, started, enabledCalled;

        public GameObject gameObject { get => gameObjectValue; internal set => gameObjectValue = value; }
        public Transform transform => gameObjectValue?.transform;
        public string tag { get => gameObjectValue.tag; set => gameObjectValue.tag = value; }

        internal override string GetName() => gameObjectValue != null ? gameObjectValue.name : base.GetName();
        internal override void SetName(string value) { if (gameObjectValue != null) gameObjectValue.name = value; else base.SetName(value); }

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectValue.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectValue.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObjectValue.GetComponentsInParent<T>();
    }

    public partial class Behaviour
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (value) Player.Activate(this); else Player.Deactivate(this, false);
            }
        }

        public bool isActiveAndEnabled => enabledValue && enabledCalled;
    }

    public partial class MonoBehaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObjectValue == null || !gameObjectValue.activeInHierarchy || destroyed)
            {
                Debug.LogError("StartCoroutine on '" + name + "': the object is inactive, so the coroutine does not start.");
                return null;
            }
            return Player.StartCoroutine(this, routine);
        }

        /// <summary>
        /// Only the overload that takes a Coroutine handle exists here. Unity can also stop a
        /// coroutine by its IEnumerator or by method name, and offers StopAllCoroutines.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
    }

    public class YieldInstruction { }

    // Handle on a running coroutine; yielding it waits until it finishes.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool finished;
        // What the coroutine waits for: the update count it yielded at, a clock time, another coroutine.
        internal long yieldStamp;
        internal float resumeAt = float.NegativeInfinity;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal void Stop() { finished = true; stack.Clear(); waitFor = null; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Waits while keepWaiting is true; the coroutine runner polls it once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }
}
