// Stand-in for the UI's ObjectPool<T> (UnityEngine.UI): reuses released objects (the app's ListPool builds on it).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class ObjectPool<T> where T : new()
    {
        readonly Stack<T> m_Stack = new Stack<T>();
        readonly UnityAction<T> m_ActionOnGet;
        readonly UnityAction<T> m_ActionOnRelease;
        public int countAll { get; private set; }
        public int countInactive { get { return m_Stack.Count; } }

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
        }

        public T Get()
        {
            T element;
            if (m_Stack.Count == 0) { element = new T(); countAll++; }
            else element = m_Stack.Pop();
            if (m_ActionOnGet != null) m_ActionOnGet(element);
            return element;
        }

        public void Release(T element)
        {
            if (m_ActionOnRelease != null) m_ActionOnRelease(element);
            m_Stack.Push(element);
        }
    }
}
