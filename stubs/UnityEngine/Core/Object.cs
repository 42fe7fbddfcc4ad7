// Stand-in for Unity's Object (UnityEngine): identity, destroyed-as-null, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextId;
        /// <summary>
        /// Every object draws the next positive ID from one shared counter, clones included, while
        /// Unity gives objects created at runtime negative instance IDs.
        /// </summary>
        int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        internal string m_Name = "";
        public string name
        {
            get { return this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_Destroyed); }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        internal virtual void OnCloned() { }

        // ---- destruction ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, whereas Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.Internal_Destroy(true);
            else if (obj is Component c) c.Internal_DestroyComponent();
            else obj.m_Destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- instantiation ----
        public static Object Instantiate(Object original) { return Clone(original, null, false, default, default); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, default, default, false);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3 pos, Quaternion rot, bool setPose = false)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if ((object)srcGo == null)
            {
                // MemberwiseClone shares every reference-type field, such as lists and arrays,
                // with the original, while Unity's Instantiate copies the serialized data into new
                // containers.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = ++s_NextId;
                copy.m_Destroyed = false;
                copy.m_Name = original.m_Name + "(Clone)";
                copy.OnCloned();
                return copy;
            }
            var map = Instantiator.CloneTree(srcGo);
            GameObject root = (GameObject)map[srcGo];
            root.m_Name = srcGo.m_Name + "(Clone)";
            Transform t = root.transform;
            GameObject.s_Building++;
            try
            {
                if (parent != null && worldStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                if (parent != null) t.SetParent(parent, worldStays);
                if (setPose) { t.position = pos; t.rotation = rot; }
            }
            finally { GameObject.s_Building--; }
            if (!EngineHost.s_Loading && root.activeInHierarchy) GameObject.Activate(root);
            return (Object)map[original];
        }

        // ---- lookup ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = FindObjectsOfType(typeof(T));
            var r = new T[found.Length];
            for (int i = 0; i < r.Length; i++) r[i] = (T)found[i];
            return r;
        }
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
