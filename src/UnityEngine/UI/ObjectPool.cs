using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Pool of reusable objects: Get takes a released one or makes a new one, Release gives it
    /// back. The optional actions run on each get and release.
    /// </summary>
    internal class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> _stack = new Stack<T>();
        private readonly UnityAction<T> _actionOnGet;
        private readonly UnityAction<T> _actionOnRelease;

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
        }

        public T Get()
        {
            T element;
            if (_stack.Count == 0)
            {
                element = new T();
            }
            else
            {
                element = _stack.Pop();
            }
            if (_actionOnGet != null)
            {
                _actionOnGet(element);
            }
            return element;
        }

        public void Release(T element)
        {
            if (_stack.Count > 0 && ReferenceEquals(_stack.Peek(), element))
            {
                Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
                return;
            }
            if (_actionOnRelease != null)
            {
                _actionOnRelease(element);
            }
            _stack.Push(element);
        }
    }
}
