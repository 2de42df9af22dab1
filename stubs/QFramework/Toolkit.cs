// Replacement for QFramework's toolkit parts src/ uses (QFramework): SimpleObjectPool<T>,
// ActionKit.Delay, and the small extensions (string ToInt/IsNullOrEmpty, DestroySelfGracefully,
// DestroySelfAfterDelayGracefully, Graphic ColorAlpha).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QFramework
{
    /// <summary>Stack of recycled objects; Allocate builds a new one through the factory when empty.</summary>
    public class SimpleObjectPool<T>
    {
        private readonly Stack<T> _cache = new Stack<T>();
        private readonly Func<T> _factory;
        private readonly Action<T> _resetMethod;

        public SimpleObjectPool(Func<T> factoryMethod, Action<T> resetMethod)
        {
            _factory = factoryMethod;
            _resetMethod = resetMethod;
        }

        public int CurCount => _cache.Count;

        public T Allocate() => _cache.Count > 0 ? _cache.Pop() : _factory();

        public bool Recycle(T obj)
        {
            _resetMethod(obj);
            _cache.Push(obj);
            return true;
        }

        public void Clear() => _cache.Clear();
    }

    public static class ActionKit
    {
        public static DelayAction Delay(float seconds, Action onDelayFinish) => new DelayAction(seconds, onDelayFinish);
    }

    /// <summary>Runs its callback once, the given seconds after Start, as a coroutine on the owner.</summary>
    public class DelayAction
    {
        private readonly float _seconds;
        private readonly Action _onFinish;

        public DelayAction(float seconds, Action onFinish)
        {
            _seconds = seconds;
            _onFinish = onFinish;
        }

        // The coroutine belongs to owner, so it stops if owner's GameObject is destroyed first.
        public void Start(MonoBehaviour owner) => owner.StartCoroutine(Run());

        private IEnumerator Run()
        {
            yield return new WaitForSeconds(_seconds);
            _onFinish?.Invoke();
        }
    }

    public static class QFrameworkExtensions
    {
        /// <summary>Parses an integer; text that is not one gives 0.</summary>
        public static int ToInt(this string self) => int.TryParse(self, out var value) ? value : 0;

        public static bool IsNullOrEmpty(this string self) => string.IsNullOrEmpty(self);

        /// <summary>Destroys the object unless it is already gone.</summary>
        public static void DestroySelfGracefully<T>(this T self) where T : UnityEngine.Object
        {
            if (self != null) UnityEngine.Object.Destroy(self);
        }

        public static void DestroySelfAfterDelayGracefully<T>(this T self, float delay) where T : UnityEngine.Object
        {
            if (self != null) UnityEngine.Object.Destroy(self, delay);
        }

        public static T ColorAlpha<T>(this T self, float alpha) where T : Graphic
        {
            var color = self.color;
            color.a = alpha;
            self.color = color;
            return self;
        }
    }
}
