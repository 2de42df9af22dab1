// Stand-in for UnityEngine.Pool's ObjectPool<T>: keeps released objects for reuse, creating new
// ones when none are free; calls the given actions on create/get/release/destroy; with the
// collection check a second release of the same object throws; beyond maxSize released objects
// are destroyed instead of kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        readonly Stack<T> _inactive;
        readonly Func<T> _createFunc;
        readonly Action<T> _actionOnGet, _actionOnRelease, _actionOnDestroy;
        readonly bool _collectionCheck;
        readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _inactive = new Stack<T>(defaultCapacity);
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _inactive.Count == 0 ? _createFunc() : _inactive.Pop();
            _actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck)
                foreach (var e in _inactive)
                    if (ReferenceEquals(e, element))
                        throw new InvalidOperationException("ObjectPool.Release: " + element + " is in the pool already.");
            _actionOnRelease?.Invoke(element);
            if (_inactive.Count < _maxSize) _inactive.Push(element);
            else _actionOnDestroy?.Invoke(element);
        }

        public void Clear()
        {
            if (_actionOnDestroy != null)
                foreach (var e in _inactive) _actionOnDestroy(e);
            _inactive.Clear();
        }
    }
}
