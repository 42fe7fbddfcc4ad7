// Stand-in for Unity's Animator (UnityEngine): a parameter store (bool/float/int/trigger) keyed by name hash.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        bool m_Initialized;
        RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Values.Clear(); m_Triggers.Clear(); }
        }
        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller != null && m_Controller.parameters != null ? (AnimatorControllerParameter[])m_Controller.parameters.Clone() : new AnimatorControllerParameter[0]; }
        }
        public bool isInitialized
        {
            get { if (!m_Initialized && enabled && gameObject != null && gameObject.activeInHierarchy) m_Initialized = true; return m_Initialized; }
        }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        float Get(int id)
        {
            float v;
            if (m_Values.TryGetValue(id, out v)) return v;
            foreach (var p in parameters)
                if (p.nameHash == id) return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : (p.defaultBool ? 1f : 0f);
            return 0f;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        /// <summary>
        /// This and the other setters store a value for any hash, even one no parameter has, unlike
        /// Unity, which warns that the parameter does not exist and keeps nothing.
        /// </summary>
        public void SetBool(int id, bool value) { m_Values[id] = value ? 1f : 0f; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Triggers.Contains(id) || Get(id) != 0f; }
        public void SetFloat(int id, float value) { m_Values[id] = value; }
        public void SetInteger(int id, int value) { m_Values[id] = value; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A trigger stays set, since this stub never clears it, while Unity resets a trigger once
        /// a transition consumes it.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
    }
}
