// Stand-in for Unity's coroutine types (UnityEngine): Coroutine, yield instructions, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_Running;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_EndOfFrame;
        internal List<Coroutine> m_Waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Root = routine; m_Stack.Push(routine); }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            m_Owner.m_Coroutines.Remove(this);
            EngineHost.s_Coroutines.Remove(this);
        }
        void Finish()
        {
            Stop();
            if (m_Waiters == null) return;
            var w = m_Waiters; m_Waiters = null;
            foreach (var c in w) if (!c.m_Done && c.m_Wait == this) c.Resume();
        }

        // true when the thing this coroutine waits on is satisfied (checked once per frame after Update)
        internal bool Ready()
        {
            if (m_Done || m_Running || m_EndOfFrame) return false;
            if (Time.frameCount < m_WaitFrame) return false;
            object w = m_Wait;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds s: return Time.time >= m_WaitUntil;
                case Coroutine c: return c.m_Done;
                case AsyncOperation a: return a.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
            }
            // Any other yielded object is polled through a public bool isDone property if it has
            // one, else resumed next frame; Unity looks for no such property and resumes next
            // frame.
            var p = w.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.PropertyType == typeof(bool)) return (bool)p.GetValue(w);
            return true;
        }

        internal void Resume()
        {
            if (m_Done || m_Running) return;
            m_Running = true;
            m_EndOfFrame = false;
            m_Wait = null;
            try
            {
                while (true)
                {
                    if (m_Done) return;
                    if (m_Owner.m_Destroyed) { Stop(); return; }
                    var top = m_Stack.Peek();
                    bool more;
                    try { more = top.MoveNext(); }
                    catch (Exception ex) { EngineHost.LogException(ex); Stop(); return; }
                    if (m_Done) return;
                    if (!more)
                    {
                        m_Stack.Pop();
                        if (m_Stack.Count == 0) { m_Running = false; Finish(); return; }
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator e && !(y is CustomYieldInstruction)) { m_Stack.Push(e); continue; }
                    m_Wait = y;
                    m_WaitFrame = Time.frameCount + 1;
                    if (y is WaitForSeconds s) m_WaitUntil = Time.time + s.m_Seconds;
                    else if (y is WaitForEndOfFrame) m_EndOfFrame = true;
                    else if (y is Coroutine c)
                    {
                        if (c.m_Done) { m_Wait = null; }
                        else (c.m_Waiters ?? (c.m_Waiters = new List<Coroutine>())).Add(this);
                    }
                    return;
                }
            }
            finally { m_Running = false; }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        public virtual bool isDone { get { return m_IsDone; } }
        public virtual float progress { get { return m_IsDone ? 1f : m_Progress; } }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
