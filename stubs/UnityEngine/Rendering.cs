// Stands in for Unity's rendering types: Mesh, MeshFilter, Renderer, Material, Shader, Texture, Texture2D,
// RenderTexture, Camera, ParticleSystem, Animator, Animation, AnimationCurve. Nothing is drawn: they hold their data.
// Cameras do real projection maths (WorldToScreenPoint / ScreenToWorldPoint); Camera.Render sends
// OnPreRender/OnPostRender to the scripts on the camera's object. Texture2D keeps real pixels and encodes PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here reaches a GPU. Materials keep named properties in dictionaries, one per kind,
    /// and meshes keep plain arrays. MeshFilter and Renderer copy the shared mesh or first material
    /// on the first read of mesh or material, then mark it owned so later reads return that same
    /// copy. Texture2D stores one Color per pixel with row 0 at the bottom, and converts to and
    /// from PNG with ZLibStream and the Crc32 class. Camera point conversions go through the
    /// object's transform and pixelRect, and Render only records the colour that ReadPixels later
    /// copies.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>Every name finds a shader (nothing is compiled); the same name gives the same object.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // Unity's Shader.Find returns null when no shader has the name. Here any non-null name
            // creates and caches one, so a mistyped name goes unnoticed.
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        /// <summary>
        /// Fixed at true in this stub; in Unity the answer depends on the graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public void SetColor(string n, Color c) { colors[n] = c; }
        public Color GetColor(string n) { Color c; return colors.TryGetValue(n, out c) ? c : Color.white; }
        public void SetFloat(string n, float v) { floats[n] = v; }
        public float GetFloat(string n) { float v; return floats.TryGetValue(n, out v) ? v : 0f; }
        public void SetInt(string n, int v) { floats[n] = v; }
        public int GetInt(string n) { return (int)GetFloat(n); }
        public void SetVector(string n, Vector4 v) { vectors[n] = v; }
        public Vector4 GetVector(string n) { Vector4 v; return vectors.TryGetValue(n, out v) ? v : Vector4.zero; }
        public void SetTexture(string n, Texture t) { textures[n] = t; }
        public Texture GetTexture(string n) { Texture t; return textures.TryGetValue(n, out t) ? t : null; }
        public void SetTextureOffset(string n, Vector2 v) { offsets[n] = v; }
        public Vector2 GetTextureOffset(string n) { Vector2 v; return offsets.TryGetValue(n, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string n, Vector2 v) { scales[n] = v; }
        public Vector2 GetTextureScale(string n) { Vector2 v; return scales.TryGetValue(n, out v) ? v : Vector2.one; }
        /// <summary>
        /// In Unity, HasProperty asks the material's shader. Here it is true only for a name set
        /// earlier through a colour, float, int, vector or texture setter, so a fresh material
        /// reports no properties.
        /// </summary>
        public bool HasProperty(string n) { return colors.ContainsKey(n) || floats.ContainsKey(n) || vectors.ContainsKey(n) || textures.ContainsKey(n); }
        public void CopyPropertiesFromMaterial(Material m)
        {
            colors = new Dictionary<string, Color>(m.colors);
            floats = new Dictionary<string, float>(m.floats);
            vectors = new Dictionary<string, Vector4>(m.vectors);
            textures = new Dictionary<string, Texture>(m.textures);
            offsets = new Dictionary<string, Vector2>(m.offsets);
            scales = new Dictionary<string, Vector2>(m.scales);
        }
        internal override Object CloneObject()
        {
            Material m = (Material)base.CloneObject();
            m.CopyPropertiesFromMaterial(this);
            return m;
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These getters hand back the stored arrays themselves, so editing an element changes the
        /// mesh. Unity's vertices, normals, uv, colors and triangles return a fresh copy on each
        /// read.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount { get; set; } = 1;
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void Clear(bool keepVertexLayout) { Clear(); }
        /// <summary>
        /// The submesh index is ignored, so one triangle list serves every submesh; Unity keeps a
        /// separate list per submesh.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh) { triangles = tris; }
        public int[] GetTriangles(int submesh) { return triangles; }
        public void RecalculateBounds() { }
        /// <summary>
        /// Empty in this stub, so normals keep whatever was assigned (an empty array after Clear).
        /// Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
        public void Optimize() { }
        internal override Object CloneObject()
        {
            Mesh m = (Mesh)base.CloneObject();
            m.vertices = (Vector3[])vertices.Clone(); m.normals = (Vector3[])normals.Clone();
            m.uv = (Vector2[])uv.Clone(); m.uv2 = (Vector2[])uv2.Clone();
            m.colors = (Color[])colors.Clone(); m.triangles = (int[])triangles.Clone();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
        /// <summary>As in Unity, reading mesh gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get { if (m_mesh == null) m_mesh = new Mesh(); else if (!ownsMesh) m_mesh = (Mesh)Instantiate(m_mesh); ownsMesh = true; return m_mesh; }
            set { m_mesh = value; ownsMesh = true; }
        }
        bool ownsMesh;
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool ownsMaterial;
        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; ownsMaterial = false; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = (Material[])value.Clone(); ownsMaterial = false; } }
        /// <summary>As in Unity, reading material gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_materials.Length == 0 || m_materials[0] == null) return null;
                if (!ownsMaterial) { m_materials[0] = new Material(m_materials[0]) { name = m_materials[0].name + " (Instance)" }; ownsMaterial = true; }
                return m_materials[0];
            }
            set { sharedMaterial = value; ownsMaterial = true; }
        }
        /// <summary>
        /// Unlike Unity, reading materials makes no per-renderer copies. It returns a copy of the
        /// array that holds the shared materials and leaves ownsMaterial as it was.
        /// </summary>
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
        internal override Object CloneObject()
        {
            Renderer r = (Renderer)base.CloneObject();
            r.m_materials = (Material[])m_materials.Clone();
            r.ownsMaterial = false;
            return r;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = Math.Max(width, 0); h = Math.Max(height, 0);
            this.format = format;
            pixels = new Color[w * h];
        }
        public override int width { get { return w; } set { } }
        public override int height { get { return h; } set { } }
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Fixed at 1 even when the texture is made with mipmap true; a mipmapped Unity texture
        /// counts its whole mip chain.
        /// </summary>
        public int mipmapCount { get { return 1; } }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1);
            return pixels[y * w + x];
        }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { w = width; h = height; pixels = new Color[w * h]; return true; }

        /// <summary>Copies pixels from the active render target. Nothing is rendered, so the target is
        /// the clear colour of the camera that last rendered (black when none).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color fill = Camera.lastRenderedClearColor;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, fill);
        }

        /// <summary>Loads PNG data (8-bit grey, grey+alpha, RGB or RGBA, not interlaced: pixels and size); for other
        /// PNG kinds and JPEG only the size is read and the pixels stay blank (nothing is drawn anyway).</summary>
        public bool LoadImage(byte[] data)
        {
            int iw, ih;
            if (!ImageSize(data, out iw, out ih)) return false;
            w = iw; h = ih;
            pixels = DecodePng(data, w, h) ?? new Color[w * h];
            return true;
        }
        public bool LoadImage(byte[] data, bool markNonReadable) { return LoadImage(data); }

        static Color[] DecodePng(byte[] d, int width, int height)
        {
            if (d.Length < 33 || d[0] != 0x89 || d[1] != 'P') return null;
            int depth = d[24], type = d[25], interlace = d[28];
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || interlace != 0) return null;
            MemoryStream idat = new MemoryStream();
            for (int at = 8; at + 8 <= d.Length;)
            {
                int len = (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];
                string type4 = System.Text.Encoding.ASCII.GetString(d, at + 4, 4);
                if (type4 == "IDAT") idat.Write(d, at + 8, len);
                at += 12 + len;
            }
            idat.Position = 0;
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }
            byte[] prev = new byte[stride], cur = new byte[stride];
            Color[] result = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = height - 1 - row;   // PNG rows go top-down; Unity's row 0 is the bottom
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    float r, g, bl, al = 1f;
                    if (channels <= 2) { r = g = bl = cur[o] / 255f; if (channels == 2) al = cur[o + 1] / 255f; }
                    else { r = cur[o] / 255f; g = cur[o + 1] / 255f; bl = cur[o + 2] / 255f; if (channels == 4) al = cur[o + 3] / 255f; }
                    result[y * width + x] = new Color(r, g, bl, al);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return result;
        }
        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        /// <summary>A real PNG (8-bit RGBA) of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)   // PNG rows go top-down; Unity's row 0 is the bottom
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w); BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>JPEG encoding is not available in this stand-in; the image is returned PNG-encoded.</summary>
        public byte[] EncodeToJPG(int quality) { return EncodeToPNG(); }
        public byte[] EncodeToJPG() { return EncodeToPNG(); }

        static byte ToByte(float f) { return (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255); }
        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4]; BigEndian(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Array.Copy(data, 0, td, 4, data.Length);
            s.Write(td, 0, td.Length);
            byte[] crc = new byte[4]; BigEndian(crc, 0, Crc32.Compute(td));
            s.Write(crc, 0, 4);
        }

        internal override Object CloneObject()
        {
            Texture2D t = (Texture2D)base.CloneObject();
            t.pixels = (Color[])pixels.Clone();
            return t;
        }
    }

    /// <summary>CRC-32 (IEEE 802.3, as zip and PNG use).</summary>
    public static class Crc32
    {
        static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();
        public static uint Compute(byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in data) c = table[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool Create() { return true; }
        public void Release() { }
        public bool IsCreated() { return true; }
    }

    public class Camera : Behaviour
    {
        internal static Color lastRenderedClearColor = Color.black;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }
        /// <summary>Viewport rect in normalized (0..1) coordinates.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool useOcclusionCulling { get; set; } = true;

        float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get { Rect r = rect; return new Rect(r.x * targetWidth, r.y * targetHeight, r.width * targetWidth, r.height * targetHeight); }
            set { rect = new Rect(value.x / targetWidth, value.y / targetHeight, value.width / targetWidth, value.height / targetHeight); }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        /// <summary>Enabled cameras on active objects in the scene, by depth.</summary>
        public static Camera[] allCameras
        {
            get
            {
                return SceneObjects.AllInScene().Where(g => g.activeInHierarchy)
                    .SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).OrderBy(c => c.depth).ToArray();
            }
        }
        public static int allCamerasCount { get { return allCameras.Length; } }
        /// <summary>The first enabled camera tagged "MainCamera"; failing that, the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] all = allCameras;
                return all.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }
        public static Camera current { get; private set; }

        /// <summary>Draws nothing; sends OnPreRender and OnPostRender to the scripts on this camera's object.</summary>
        public void Render()
        {
            Camera prev = current;
            current = this;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>().Where(m => m.enabled)) PlayerLoop.SendMessageTo(mb, "OnPreRender", null);
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox) lastRenderedClearColor = backgroundColor;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>().Where(m => m.enabled)) PlayerLoop.SendMessageTo(mb, "OnPostRender", null);
            current = prev;
        }

        // Camera space: the camera looks along its local +z; x right, y up (scale of the camera's transform ignored).
        Vector3 ToCameraSpace(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCameraSpace(Vector3 local) { return transform.position + transform.rotation * local; }
        float HalfHeightAt(float z) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCameraSpace(position);
            float hh = HalfHeightAt(c.z), hw = hh * aspect;
            if (hh == 0) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / hw * 0.5f + 0.5f, c.y / hh * 0.5f + 0.5f, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            return FromCameraSpace(new Vector3((v.x - 0.5f) * 2f * hw, (v.y - 0.5f) * 2f * hh, v.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0 ? (position.x - p.x) / p.width : 0, p.height != 0 ? (position.y - p.y) / p.height : 0, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) { Rect p = pixelRect; return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z); }
        public Matrix4x4 worldToCameraMatrix
        {
            get { Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1, 1, -1)); return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }
        public Matrix4x4 projectionMatrix
        {
            get
            {
                // The orthographic flag is not read here, so this stub always builds an
                // orthographic matrix from orthographicSize. Unity builds a perspective matrix
                // from fieldOfView for a perspective camera.
                float hh = orthographicSize, hw = hh * aspect;
                return Matrix4x4.Ortho(-hw, hw, -hh, hh, nearClipPlane, farClipPlane);
            }
        }
    }

    public class ParticleSystem : Component
    {
        bool playing = true;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float playbackSpeed { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Fixed at 0 in this stub, and Clear and Emit below do nothing; Unity counts the live
        /// particles.
        /// </summary>
        public int particleCount { get { return 0; } }
        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        public void Play() { playing = true; }
        public void Play(bool withChildren) { Play(); if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { Stop(); if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = false; }
        public void Pause() { playing = false; }
        public void Clear() { }
        public void Emit(int count) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public float playbackTime { get; set; }
        public string currentStateName { get; private set; }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// Layer and normalizedTime are ignored and playbackTime is reset to 0. Unity starts the
        /// state at the given normalized time on the given layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { currentStateName = stateName; playbackTime = 0; }
        public void SetTrigger(string n) { parameters[n] = true; }
        public void ResetTrigger(string n) { parameters.Remove(n); }
        public void SetBool(string n, bool v) { parameters[n] = v; }
        public bool GetBool(string n) { object v; return parameters.TryGetValue(n, out v) && v is bool && (bool)v; }
        public void SetFloat(string n, float v) { parameters[n] = v; }
        public float GetFloat(string n) { object v; return parameters.TryGetValue(n, out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string n, int v) { parameters[n] = v; }
        public int GetInteger(string n) { object v; return parameters.TryGetValue(n, out v) && v is int ? (int)v : 0; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;
        /// <summary>The state of a clip by name (made on first use, as the clips are not in any asset).</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // Unity's indexer gives null for a name with no clip. Here any name creates a
                // state, so Play returns true even for a clip that was never added.
                if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name, wrapMode = wrapMode };
                return s;
            }
        }
        public void AddClip(AnimationClip c, string newName) { this[newName].clip = c; }
        public bool Play() { return clip != null ? Play(clip.name) : states.Count > 0 && Play(states.Keys.First()); }
        public bool Play(string animation) { foreach (AnimationState s in states.Values) s.enabled = false; AnimationState st = this[animation]; st.enabled = true; st.time = 0; return true; }
        public void Stop() { foreach (AnimationState s in states.Values) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { this[name].enabled = false; }
        public bool isPlaying { get { return states.Values.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s; return states.TryGetValue(name, out s) && s.enabled; }
        public System.Collections.IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }
        internal override Object CloneObject()
        {
            Animation a = (Animation)base.CloneObject();
            a.states = new Dictionary<string, AnimationState>();
            return a;
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>A curve through its keys: cubic Hermite between keys using their tangents, clamped outside.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length { get { return keys.Length; } }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
        }
        public int AddKey(float time, float value)
        {
            List<Keyframe> l = keys.ToList();
            l.Add(new Keyframe(time, value));
            keys = l.OrderBy(k => k.time).ToArray();
            return Array.FindIndex(keys, k => k.time == time);
        }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            // Before the first key, and after the last on the next line, the end value is held
            // whatever preWrapMode and postWrapMode say. Unity repeats the curve for Loop or
            // PingPong.
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                     + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
