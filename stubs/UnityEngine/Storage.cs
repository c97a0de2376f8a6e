// Stands in for Unity's PlayerPrefs: typed keys kept in <data folder>/PlayerPrefs.txt (the data folder is
// Application.persistentDataPath: env var UNITY_DATA_DIR, else ./data). The file is written on every change.
// One line per key: type letter (i/f/s), tab, key, tab, value; backslash escapes \\, \t, \n, \r.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// No code in this stub ever throws PlayerPrefsException, and the file has no size cap, unlike
    /// Unity, which raises this exception when saving would exceed the allotted preference storage
    /// space.
    /// </summary>
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string m) : base(m) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file;

        static Dictionary<string, object> Values
        {
            get
            {
                string f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (values == null || file != f)
                {
                    file = f;
                    values = new Dictionary<string, object>();
                    if (File.Exists(f))
                        foreach (string line in File.ReadAllLines(f, Encoding.UTF8))
                        {
                            string[] p = line.Split('\t');
                            if (p.Length != 3) continue;
                            string key = Unescape(p[1]), v = Unescape(p[2]);
                            if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                            else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                            else values[key] = v;
                        }
                }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        static void Write()
        {
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, b.ToString(), new UTF8Encoding(false));
            File.Move(tmp, file, true);
        }

        static readonly object sync = new object();
        static void Set(string key, object value) { lock (sync) { Values[key] = value; Write(); } }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue) { object v; lock (sync) Values.TryGetValue(key, out v); return v is int ? (int)v : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key, float defaultValue) { object v; lock (sync) Values.TryGetValue(key, out v); return v is float ? (float)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key, string defaultValue) { object v; lock (sync) Values.TryGetValue(key, out v); return v is string ? (string)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static bool HasKey(string key) { lock (sync) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (sync) if (Values.Remove(key)) Write(); }
        public static void DeleteAll() { lock (sync) { Values.Clear(); Write(); } }
        public static void Save() { lock (sync) if (Values != null) Write(); }
    }
}
