// Stand-in for Unity's MonoBehaviour (UnityEngine): script messages by reflection and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_OnEnabled, m_Started;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out var m)) return m;
                for (var x = type; m == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
                    foreach (var mi in x.GetMethods(Inst))
                        if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
                s_Methods[key] = m;
                return m;
            }
        }

        internal void Internal_Send(string name, params object[] args)
        {
            var m = FindMethod(GetType(), name, args.Length);
            if (m != null) Call(m, args);
        }
        object Call(MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(this, args);
                if (r is IEnumerator e && m_GameObject != null && !m_Destroyed) StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException ex) { EngineHost.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { EngineHost.LogException(ex); }
            return null;
        }
        internal bool Internal_SendMessage(string name, object value)
        {
            var m1 = FindMethod(GetType(), name, 1);
            var m0 = FindMethod(GetType(), name, 0);
            if (m1 != null && value != null && m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)) { Call(m1, new[] { value }); return true; }
            if (m0 != null) { Call(m0, new object[0]); return true; }
            if (m1 != null)
            {
                Debug.LogError("Failed to call function " + name + " of class " + GetType().Name + (value == null
                    ? ". Calling function " + name + " with no parameters but the function requires 1."
                    : ". Calling function " + name + " with a " + value.GetType().Name + " argument but the function requires a " + m1.GetParameters()[0].ParameterType.Name + "."));
                return true;
            }
            return false;
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("routine is null"); return null; }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            EngineHost.s_Coroutines.Add(co);
            co.Resume();
            return co;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) co.Stop();
        }
    }
}
