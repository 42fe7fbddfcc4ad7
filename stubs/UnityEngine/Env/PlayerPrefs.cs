// Stand-in for Unity's PlayerPrefs (UnityEngine): typed key/value store persisted to <persistentDataPath>/PlayerPrefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;

        static string FilePath { get { return Path.Combine(HostSettings.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path) { s_Values = Load(path); s_LoadedFrom = path; }
                return s_Values;
            }
        }

        static Dictionary<string, object> Load(string path)
        {
            var d = new Dictionary<string, object>();
            if (!File.Exists(path)) return d;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                if (p[0] == "i") d[k] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") d[k] = float.Parse(v, CultureInfo.InvariantCulture);
                else d[k] = v;
            }
            return d;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                var sb = new StringBuilder();
                foreach (var kv in Values)
                {
                    string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(t).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Each set rewrites the whole file through Save straight away, and DeleteKey and DeleteAll
        /// do the same. Unity keeps changes in memory and writes them to disk only on Save or when
        /// the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Save(); } }
        static T Get<T>(string key, T def) { lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is T t ? t : def; } }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
    }
}
