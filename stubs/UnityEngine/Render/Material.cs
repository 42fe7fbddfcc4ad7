// Stand-in for Unity's Material and Shader (UnityEngine): named property store and keywords, shaders found by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal readonly HashSet<string> m_Properties = new HashSet<string>();
        public int renderQueue { get; internal set; } = 2000;

        Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // An unknown name creates and caches a new shader, so any non-null name gives a shader
            // here, unlike Unity, which returns null when no shader of that name exists.
            if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader(name);
            return s;
        }
        // Host side: declares the properties a named shader has (what Material.HasProperty answers for it).
        public static Shader Declare(string name, params string[] properties)
        {
            Shader s = Find(name);
            foreach (var p in properties) s.m_Properties.Add(p);
            return s;
        }
    }

    public partial class Material : Object
    {
        Shader m_Shader;
        int m_RenderQueue = -1;
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
        HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { m_Shader = shader; name = ""; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            m_Shader = source.m_Shader;
            CopyPropertiesFromMaterial(source);
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_RenderQueue = mat.m_RenderQueue;
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(mat.m_Vectors);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_Matrices = new Dictionary<string, Matrix4x4>(mat.m_Matrices);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
        }
        internal override void OnCloned() { base.OnCloned(); CopyPropertiesFromMaterial(this); }

        public bool HasProperty(string name)
        {
            if (name == null) return false;
            // Also true for any name set on this material through a setter, even when the shader
            // never declared it, whereas Unity answers from the shader's properties.
            return m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name)
                || m_Matrices.ContainsKey(name) || (m_Shader != null && m_Shader.m_Properties.Contains(name));
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }
        public Vector4 GetVector(string name) { Vector4 v; return m_Vectors.TryGetValue(name, out v) ? v : default(Vector4); }
        public void SetColor(string name, Color value) { m_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }
        public Color GetColor(string name) { Vector4 v = GetVector(name); return new Color(v.x, v.y, v.z, v.w); }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
        public void SetMatrix(string name, Matrix4x4 value) { m_Matrices[name] = value; }
        public Matrix4x4 GetMatrix(string name) { Matrix4x4 m; return m_Matrices.TryGetValue(name, out m) ? m : default(Matrix4x4); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public string[] shaderKeywords
        {
            get { var a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
            set { m_Keywords = new HashSet<string>(value ?? new string[0]); }
        }
    }
}
