// Stand-in for Unity's GameObject (UnityEngine): components, activation, tags, lookup, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static List<GameObject> s_All = new List<GameObject>();
        internal static int s_Building;
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name;
            var t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            s_All.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool bare) { m_Name = name; s_All.Add(this); }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag; Unity throws when assigning a tag that is not defined
        /// in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// No range check is made; Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// A tag that is not defined simply compares false here; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        // ---- activation ----
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_Destroyed || value == m_ActiveSelf) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Internal_ActiveChanged(was);
        }
        internal void Internal_ActiveChanged(bool wasActiveInHierarchy)
        {
            if (s_Building > 0 || m_Destroyed) return;
            bool now = activeInHierarchy;
            if (now == wasActiveInHierarchy) return;
            if (!now) Deactivate(this);
            else if (!EngineHost.s_Loading) Activate(this);
        }
        internal static void Activate(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (!mb.m_Awoken) { mb.m_Awoken = true; mb.Internal_Send("Awake"); }
                if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && go.activeInHierarchy) { mb.m_OnEnabled = true; mb.Internal_Send("OnEnable"); }
            }
            foreach (var ch in go.transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf) Activate(ch.m_GameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (mb.m_OnEnabled) { mb.m_OnEnabled = false; mb.Internal_Send("OnDisable"); }
                mb.StopAllCoroutines();
            }
            foreach (var ch in go.transform.m_Children.ToArray()) Deactivate(ch.m_GameObject);
        }

        // ---- destruction ----
        internal void Internal_Destroy(bool detach)
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) Deactivate(this);
            DestroyTree(this);
            var t = (Transform)m_Components[0];
            if (detach && t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
        }
        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.m_Awoken && !mb.m_Destroyed) mb.Internal_Send("OnDestroy");
                }
            }
            foreach (var ch in go.transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            s_All.Remove(go);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                var old = (Transform)m_Components[0];
                if (old.GetType() == componentType || !old.GetType().IsAssignableFrom(componentType)) return old;
                var nt = (Transform)Activator.CreateInstance(componentType, true);
                for (var x = typeof(Transform); x != typeof(Component); x = x.BaseType)
                    foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(nt, f.GetValue(old));
                nt.m_GameObject = this;
                m_Components[0] = nt;
                if (nt.m_Parent != null) { int i = nt.m_Parent.m_Children.IndexOf(old); if (i >= 0) nt.m_Parent.m_Children[i] = nt; }
                foreach (var ch in nt.m_Children) ch.m_Parent = nt;
                old.m_Destroyed = true;
                return nt;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && !EngineHost.s_Loading && activeInHierarchy)
            {
                mb.m_Awoken = true;
                mb.Internal_Send("Awake");
                if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && activeInHierarchy) { mb.m_OnEnabled = true; mb.Internal_Send("OnEnable"); }
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
        public Component[] GetComponents(Type type)
        {
            var r = new List<Component>();
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            Collect(this, type, includeInactive, r, true);
            return r.Count > 0 ? r[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            Collect(this, type, includeInactive, r, false);
            return r.ToArray();
        }
        static bool Collect(GameObject go, Type type, bool includeInactive, List<Component> r, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) { r.Add(c); if (first) return true; }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (Collect(ch.m_GameObject, type, includeInactive, r, first) && first) return true;
            return false;
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                var go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        static T[] Cast<T>(Component[] cs)
        {
            var r = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i];
            return r;
        }

        // ---- lookup ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in s_All.ToArray())
            {
                if (!go.activeInHierarchy || go.m_Name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.m_GameObject.m_Name == parts[i];
                }
                if (ok && (!rooted || t.m_Parent == null)) return go;
            }
            return null;
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.Internal_SendMessage(methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
