// Stands in for Unity's Resources and TextAsset: assets are files in a Resources folder, addressed by path
// without extension (e.g. "UI/MainUI" is Resources/UI/MainUI.xml). Path parts match case-insensitively.
//
// Where the folder is: env var UNITY_RESOURCES_DIR, else Resources/ beside the executing program
// (AppContext.BaseDirectory), else ./Resources; every one of these that exists is searched, in that order.
//
// What a file loads as (by extension):
//   .txt .xml .json .bytes .csv .html .yaml, or no extension  -> TextAsset (text and bytes)
//   .png .jpg .jpeg .tga .psd .gif .bmp                         -> Texture2D (PNG size read from its header)
//   .wav .ogg .mp3 .aif .aiff                                   -> AudioClip (blank: nothing plays)
//   .mat                                                        -> Material (first line: shader name, optional)
//   .prefab                                                     -> GameObject prefab, one line each ('#' starts a comment):
//        a component type to add, e.g. "Camera" or "ThumbnailCamera" (UnityEngine or game type, by name);
//        or "Type.property = value" to set a property/field of that component, e.g. "Camera.orthographic = true",
//        "Camera.targetTexture = 256 256 24" (a RenderTexture: width height depth), "Transform.localScale = 1 1 1";
//        values: bool, number, enum name, string, "x y [z]" vectors, "r g b [a]" colours;
//        or "child NAME": an empty child object of that name (the parts a model's code finds by name).
//   .placeholder (usually empty) or any other extension         -> a blank object: the type named on its first
//       line if any (GameObject, AudioClip, Texture2D, Material, TextAsset, ...), else by folder: Audio/ -> AudioClip,
//       Atlases/ or Textures/ -> Texture2D, Materials/ or _GC/ -> Material, Effects/ -> a particle effect prefab (a
//       ParticleSystem and its Renderer), anything else -> GameObject prefab.
// A typed load (Load<T>, Load(path, type)) of a file that loads as another type returns a blank T.
// A missing file loads as null. Loaded assets are cached per path until UnloadAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        string m_text;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) { m_text = text ?? ""; m_bytes = Encoding.UTF8.GetBytes(m_text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public string text
        {
            get
            {
                if (m_text == null)
                {
                    int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                    m_text = Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
                }
                return m_text;
            }
        }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] TextExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", "" };
        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp" };
        static readonly string[] AudioExt = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The Resources folders searched, in order.</summary>
        public static IEnumerable<string> Folders()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_DIR");
            if (!string.IsNullOrEmpty(env) && Directory.Exists(env)) yield return env;
            string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(beside)) yield return beside;
            string cwd = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            if (Directory.Exists(cwd) && Path.GetFullPath(cwd) != Path.GetFullPath(beside)) yield return cwd;
        }

        /// <summary>The file for a resource path (without extension), or null.</summary>
        internal static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (string root in Folders())
            {
                string dir = root;
                for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                    dir = Directory.EnumerateDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) continue;
                string last = parts[parts.Length - 1];
                string[] files = Directory.EnumerateFiles(dir)
                    .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase)
                             || string.Equals(Path.GetFileName(f), last, StringComparison.OrdinalIgnoreCase))
                    .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length == 0) continue;
                // Prefer an exact name match (no extension), then a real asset over a placeholder.
                string exact = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), last, StringComparison.OrdinalIgnoreCase));
                if (exact != null) return exact;
                return files.FirstOrDefault(f => !f.EndsWith(".placeholder", StringComparison.OrdinalIgnoreCase)) ?? files[0];
            }
            return null;
        }

        public static Object Load(string path)
        {
            Object o;
            if (cache.TryGetValue(path, out o) && o != null) return o;
            string file = FindFile(path);
            if (file == null) return null;
            o = LoadFile(file, path, null);
            cache[path] = o;
            return o;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            if (o == null || systemTypeInstance.IsInstanceOfType(o)) return o;
            // A file of another type gives a blank object of the wanted type here, where Unity's
            // typed load returns null.
            return LoadFile(FindFile(path), path, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (string root in Folders())
            {
                string dir = Path.Combine(root, path);
                // A path naming a file rather than a folder gives nothing here, where Unity
                // returns the assets in that file.
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta")) continue;
                    string rel = path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(f);
                    T t = Load(rel, typeof(T)) as T;
                    if (t != null) list.Add(t);
                }
            }
            return list.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entry is dropped here; Unity frees the asset's memory and refuses
            // GameObjects, Components and AssetBundles.
            foreach (string key in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) cache.Remove(key);
        }

        /// <summary>
        /// Nothing is unloaded here and the operation is done at once; Unity unloads unreferenced
        /// assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        static Object LoadFile(string file, string path, Type wanted)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (string.Equals(Path.GetFileName(file), path.Split('/').Last(), StringComparison.OrdinalIgnoreCase)) ext = "";
            string name = Path.GetFileNameWithoutExtension(path.Split('/').Last());
            Object o;
            if (wanted == typeof(TextAsset) || (wanted == null && TextExt.Contains(ext)))
                o = new TextAsset(File.ReadAllBytes(file));
            else if (wanted == null && ImageExt.Contains(ext))
            {
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(File.ReadAllBytes(file));
                o = tex;
            }
            else if (wanted == null && AudioExt.Contains(ext)) o = new AudioClip();
            else if (wanted == null && ext == ".mat")
            {
                string shader = File.ReadLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
                o = new Material(Shader.Find(shader ?? "Standard"));
            }
            else if (wanted == null && ext == ".prefab") o = MakePrefab(name, File.ReadAllLines(file));
            else if (wanted != null) o = wanted == typeof(GameObject) ? MakePrefab(name, ext == ".prefab" ? File.ReadAllLines(file) : new string[0]) : MakeBlank(wanted);
            else o = MakePlaceholder(file, path, name);
            o.name = name;
            return o;
        }

        static Object MakePlaceholder(string file, string path, string name)
        {
            string first = File.ReadLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            Type named = first != null ? FindType(first) : null;
            if (named != null && typeof(Object).IsAssignableFrom(named))
                return named == typeof(GameObject) ? MakePrefab(name, new string[0]) : MakeBlank(named);
            string p = path.Replace('\\', '/');
            if (p.StartsWith("Audio/", StringComparison.OrdinalIgnoreCase)) return new AudioClip();
            if (p.StartsWith("Atlases/", StringComparison.OrdinalIgnoreCase) || p.StartsWith("Textures/", StringComparison.OrdinalIgnoreCase)) return new Texture2D(1, 1);
            if (p.StartsWith("Materials/", StringComparison.OrdinalIgnoreCase) || p.StartsWith("_GC/", StringComparison.OrdinalIgnoreCase)) return new Material(Shader.Find("Standard"));
            if (p.StartsWith("Effects/", StringComparison.OrdinalIgnoreCase)) return MakePrefab(name, new[] { "ParticleSystem", "Renderer" });
            return MakePrefab(name, new string[0]);
        }

        static Object MakeBlank(Type t)
        {
            if (t == typeof(Texture2D)) return new Texture2D(1, 1);
            if (t == typeof(Material)) return new Material(Shader.Find("Standard"));
            if (typeof(Component).IsAssignableFrom(t)) return MakePrefab(t.Name, new string[0]).AddComponent(t);
            return (Object)Activator.CreateInstance(t, true);
        }

        static GameObject MakePrefab(string name, string[] lines)
        {
            GameObject go = new GameObject(name, true);
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("child ")) { new GameObject(line.Substring(6).Trim(), true).transform.SetParent(go.transform); continue; }
                if (line.Contains("=")) { SetPrefabValue(go, line); continue; }
                Type t = FindType(line);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("Resources: unknown component type '" + line + "' in prefab " + name); continue; }
                go.AddComponent(t);
            }
            return go;
        }

        static void SetPrefabValue(GameObject go, string line)
        {
            int eq = line.IndexOf('='), dot = line.LastIndexOf('.', eq);
            string typeName = line.Substring(0, Math.Max(dot, 0)).Trim(), member = line.Substring(dot + 1, eq - dot - 1).Trim(), text = line.Substring(eq + 1).Trim();
            Type t = dot > 0 ? FindType(typeName) : null;
            Component c = t != null ? go.GetComponent(t) : null;
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var prop = c != null ? c.GetType().GetProperty(member, flags) : null;
            var field = c != null && prop == null ? c.GetType().GetField(member, flags) : null;
            Type vt = prop != null ? prop.PropertyType : field != null ? field.FieldType : null;
            if (vt == null) { Debug.LogError("Resources: cannot set '" + line + "' in prefab " + go.name); return; }
            float[] n = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => { float f; return float.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : 0f; }).ToArray();
            object v;
            if (vt == typeof(bool)) v = bool.Parse(text);
            else if (vt == typeof(string)) v = text;
            else if (vt.IsEnum) v = Enum.Parse(vt, text);
            else if (vt == typeof(Vector2)) v = new Vector2(n[0], n[1]);
            else if (vt == typeof(Vector3)) v = new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
            else if (vt == typeof(Color)) v = new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
            else if (vt == typeof(RenderTexture)) v = new RenderTexture((int)n[0], (int)n[1], n.Length > 2 ? (int)n[2] : 0);
            else v = Convert.ChangeType(text, vt, System.Globalization.CultureInfo.InvariantCulture);
            if (prop != null) prop.SetValue(c, v); else field.SetValue(c, v);
        }

        internal static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false) ?? asm.GetType("UnityEngine." + name, false);
                if (t != null) return t;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch { continue; }
                Type t = types.FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            return null;
        }
    }
}
