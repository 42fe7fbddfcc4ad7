// Stand-in for Unity's Instantiate copy (UnityEngine): deep copy of a GameObject hierarchy with reference re-pointing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Instantiator
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        internal static Dictionary<object, object> CloneTree(GameObject src)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            MakeObjects(src, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            var rootT = ((GameObject)map[src]).transform;
            rootT.m_Parent = null;
            return map;
        }

        static void MakeObjects(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.m_Name, true);
            go.tag = src.tag; go.layer = src.layer; go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var child in src.transform.m_Children.ToArray()) MakeObjects(child.gameObject, map, pairs);
        }

        static List<FieldInfo> FieldsOf(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out var list)) return list;
                list = new List<FieldInfo>();
                // Every instance field counts, private ones without SerializeField too, unless
                // NonSerialized or a delegate; Unity's Instantiate copies only serialized fields,
                // leaving the rest at the values the constructor gives them.
                for (var x = t; x != null && x != typeof(Object) && x != typeof(Component) && x != typeof(MonoBehaviour) && x != typeof(object); x = x.BaseType)
                    foreach (var f in x.GetFields(Inst))
                    {
                        if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        list.Add(f);
                    }
                s_Fields[t] = list;
                return list;
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in FieldsOf(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static Delegate Repoint(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var one in d.GetInvocationList())
            {
                var nd = one.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(one.GetType(), m, one.Method) : one;
                r = Delegate.Combine(r, nd);
            }
            return r;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (v is Delegate d) return Repoint(d, map);
            if (t.IsValueType || v is string || v is Type) return v;
            // The map keeps shared and cyclic references shared in the copy; Unity serializes
            // plain classes inline, so shared objects become separate copies.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                Type et = t.GetElementType();
                if (!et.IsValueType && et != typeof(string) && a.Rank == 1)
                    for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            // Serializable framework types such as Dictionary are shared with the original, not
            // copied; Unity does not serialize them at all.
            if (t.IsSerializable && !t.IsArray && t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Microsoft."))) return v;
            if (t.IsSerializable)
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }
}
