// Stands in for Unity's WWW and AssetBundle.
//
// WWW does real HTTP with System.Net.Http on a background task: isDone turns true in a later frame; error is null
// on success, else "<status code> <reason>" or the exception message; text, bytes and responseHeaders hold the answer.
// With post data it sends a POST (Content-Type application/x-www-form-urlencoded unless the headers say otherwise).
//
// WWW.LoadFromCacheOrDownload(url, version, crc) keeps downloads in <data folder>/Cache, one file per url (query
// left out) and version, and downloads only when that file is missing. When crc is not 0 it must equal the
// CRC-32 (IEEE, as in zip) of the whole downloaded file, else error is "CRC Mismatch" and nothing is cached.
//
// AssetBundle format: a zip file. Each entry is an asset named by its path without extension, matched
// case-insensitively by full path or by file name (e.g. entry "Spreadsheets/Buildings.txt" answers
// LoadAsset("Buildings") and LoadAsset("Spreadsheets/Buildings")). Text entries (.txt .xml .json .bytes .csv
// or no extension) load as TextAsset, images as Texture2D (size only), audio as AudioClip, any other as TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] m_bytes;
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();
        AssetBundle m_bundle;
        bool m_bundleTried;
        string m_cacheFile;
        uint m_crc;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Task.Run(() => Fetch(postData, headers));
        }
        WWW(string url, string cacheFile, uint crc)
        {
            this.url = url;
            m_cacheFile = cacheFile;
            m_crc = crc;
            if (File.Exists(cacheFile))
                task = Task.Run(() => { m_bytes = File.ReadAllBytes(cacheFile); });
            else
                task = Task.Run(() => Fetch(null, null));
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                string contentType = "application/x-www-form-urlencoded";
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using (HttpResponseMessage resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    m_headers = hs;
                    m_bytes = body;
                    if (!resp.IsSuccessStatusCode) { m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase; return; }
                }
                if (m_cacheFile != null)
                {
                    if (m_crc != 0 && Crc32.Compute(m_bytes) != m_crc) { m_error = "CRC Mismatch"; return; }
                    File.WriteAllBytes(m_cacheFile, m_bytes);
                }
            }
            catch (Exception e)
            {
                m_error = (e.InnerException ?? e).Message;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_error : null; } }
        public byte[] bytes { get { return isDone && m_bytes != null ? m_bytes : new byte[0]; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>The downloaded bytes opened as an AssetBundle (null while loading, on error, or when not a bundle).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || m_error != null) return null;
                if (!m_bundleTried) { m_bundleTried = true; m_bundle = AssetBundle.LoadFromMemory(m_bytes); if (m_bundle == null) Debug.LogError("The asset bundle '" + url + "' can't be loaded."); }
                return m_bundle;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0u); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            string key = url.Split('?')[0];
            string hash = BitConverter.ToString(SHA1.HashData(Encoding.UTF8.GetBytes(key))).Replace("-", "").ToLowerInvariant();
            string file = Path.Combine(Application.temporaryCachePath, hash + "_" + version + ".bundle");
            return new WWW(url, file, crc);
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
        public void Dispose() { }
    }

    public class AssetBundle : Object
    {
        Dictionary<string, byte[]> entries;   // entry path (with extension) -> content
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                Dictionary<string, byte[]> e = new Dictionary<string, byte[]>();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (Stream s = entry.Open()) { MemoryStream m = new MemoryStream(); s.CopyTo(m); e[entry.FullName] = m.ToArray(); }
                    }
                return new AssetBundle { entries = e };
            }
            catch (InvalidDataException) { return null; }
        }
        public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null; }

        string Find(string name)
        {
            if (entries == null || name == null) return null;
            name = name.Replace('\\', '/');
            foreach (string k in entries.Keys)
            {
                string noExt = Path.ChangeExtension(k, null);
                if (string.Equals(k, name, StringComparison.OrdinalIgnoreCase) || string.Equals(noExt, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase))
                    return k;
            }
            return null;
        }

        public bool Contains(string name) { return Find(name) != null; }
        public string[] GetAllAssetNames() { return entries == null ? new string[0] : entries.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name)
        {
            string k = Find(name);
            if (k == null) return null;
            Object o;
            if (loaded.TryGetValue(k, out o)) return o;
            string ext = Path.GetExtension(k).ToLowerInvariant();
            byte[] data = entries[k];
            if (new[] { ".png", ".jpg", ".jpeg" }.Contains(ext)) { Texture2D t = new Texture2D(1, 1); t.LoadImage(data); o = t; }
            else if (new[] { ".wav", ".ogg", ".mp3" }.Contains(ext)) o = new AudioClip();
            else o = new TextAsset(data);
            o.name = Path.GetFileNameWithoutExtension(k);
            loaded[k] = o;
            return o;
        }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name) as T; }
        public Object LoadAsset(string name, Type type) { Object o = LoadAsset(name); return o != null && type.IsInstanceOfType(o) ? o : null; }

        /// <summary>Closes the bundle; with true, also destroys the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) DestroyImmediate(o);
            loaded.Clear();
            entries = null;
            m_destroyed = true;
        }
    }
}
