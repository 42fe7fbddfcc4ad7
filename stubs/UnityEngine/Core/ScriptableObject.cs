// Stand-in for Unity's ScriptableObject (UnityEngine): data objects created in memory.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            foreach (var msg in new[] { "Awake", "OnEnable" })
                for (var x = type; x != null && x != typeof(ScriptableObject); x = x.BaseType)
                {
                    var m = x.GetMethod(msg, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    try { m.Invoke(so, null); } catch (System.Reflection.TargetInvocationException ex) { EngineHost.LogException(ex.InnerException); }
                    break;
                }
            return so;
        }
    }
}
