// Stand-in for Unity's Component and Behaviour (UnityEngine): parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return (object)m_GameObject == null ? null : m_GameObject.transform; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }

        internal void Internal_DestroyComponent()
        {
            if (m_Destroyed) return;
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (this is MonoBehaviour mb)
            {
                if (mb.m_OnEnabled) { mb.m_OnEnabled = false; mb.Internal_Send("OnDisable"); }
                mb.StopAllCoroutines();
                if (mb.m_Awoken) mb.Internal_Send("OnDestroy");
            }
            m_Destroyed = true;
            if ((object)m_GameObject != null) m_GameObject.m_Components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !m_Destroyed && (object)m_GameObject != null)
                {
                    if (value && !mb.m_OnEnabled && mb.m_Awoken && m_GameObject.activeInHierarchy) { mb.m_OnEnabled = true; mb.Internal_Send("OnEnable"); }
                    else if (!value && mb.m_OnEnabled) { mb.m_OnEnabled = false; mb.Internal_Send("OnDisable"); }
                }
            }
        }
    }
}
