// Stand-in for Unity's rendering (textures, materials, shaders, meshes, renderers, Camera, Screen, SystemInfo, settings):
// state only, nothing is drawn; Camera projections and texture sizes are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7, DefaultHDR = 9 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum LightType { Spot, Directional, Point, Area }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount { get; protected set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }
        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
        }

        // Reads the size from a PNG or JPEG header; other data gives Unity's 8x8 error texture.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // The image is never decoded. Pixels are dropped, so GetPixel afterwards reads a zero
            // colour everywhere, whereas Unity fills the texture with the decoded image.
            pixels = null;
            int w = 0, h = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { w = BE(data, 16, 4); h = BE(data, 20, 4); }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
                {
                    int m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = BE(data, i + 5, 2); w = BE(data, i + 7, 2); break; }
                    i += 2 + BE(data, i + 2, 2);
                }
            bool ok = w > 0 && h > 0;
            width = ok ? w : 8; height = ok ? h : 8;
            if (mipmapCount > 1) mipmapCount = 1 + (int)Math.Log2(Math.Max(width, height));
            return ok;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[at + i]; return v; }

        Color[] Pixels => pixels ??= new Color[width * height];
        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here, whatever wrapMode is. Unity
        /// clamps or repeats according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Does nothing: pixels set by SetPixel or SetPixels are read back directly, and there is
        /// no GPU copy to upload to as in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // A real RGBA PNG of the texture's pixels.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++) { Color32 c = GetPixel(x, y); z.Write(new[] { c.r, c.g, c.b, c.a }); }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10 });
            var hdr = new byte[13];
            Put(hdr, 0, width); Put(hdr, 4, height); hdr[8] = 8; hdr[9] = 6;
            Chunk(png, "IHDR", hdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void Put(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Put(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Put(b, 8 + data.Length, (int)~crc);
            s.Write(b);
        }
    }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        bool created;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// Only sets a flag; no GPU memory is allocated, unlike Unity.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
        public void MarkRestoreExpected() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            var i = pool.FindIndex(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
            if (i < 0) return new RenderTexture(width, height, depthBuffer, format);
            var t = pool[i]; pool.RemoveAt(i); return t;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && !pool.Contains(temp)) pool.Add(temp); }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        internal HashSet<string> properties = new HashSet<string>();
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;
        public static Shader Find(string name)
        {
            // Any name yields a shader, created on first request and reused after. Unity returns
            // null for a shader it cannot find.
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
        static T Global<T>(string name) => globals.TryGetValue(name, out var v) && v is T t ? t : default;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => Global<float>(name);
        public static void SetGlobalColor(string name, Color value) => globals[name] = (Vector4)value;
        public static Color GetGlobalColor(string name) => Global<Vector4>(name);
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static Vector4 GetGlobalVector(string name) => Global<Vector4>(name);
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static Texture GetGlobalTexture(string name) => Global<Texture>(name);
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();
        int queue = -1;
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; CopyPropertiesFromMaterial(source); name = source.name; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public bool HasProperty(string name) => props.ContainsKey(name) || shader != null && shader.properties.Contains(name);
        T Get<T>(string name) => props.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInt(string name, int value) => props[name] = (float)value;
        public int GetInt(string name) => (int)Get<float>(name);
        public void SetColor(string name, Color value) => props[name] = (Vector4)value;
        public Color GetColor(string name) => Get<Vector4>(name);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set => keywords = new HashSet<string>(value); }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// Activates nothing and always reports success.
        /// </summary>
        public bool SetPass(int pass) => true;
        public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<string, object>(mat.props); keywords = new HashSet<string>(mat.keywords); queue = mat.queue; }
        internal override Object CloneObject() { var m = (Material)base.CloneObject(); m.CopyPropertiesFromMaterial(this); return m; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
        /// <summary>
        /// Setting triangles leaves bounds unchanged here, so RecalculateBounds must be called.
        /// Unity recalculates the bounds when the triangle array is assigned.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public int vertexCount => verts.Length;
        public void Clear(bool keepVertexLayout = true) { verts = norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0]; tris = new int[0]; bounds = default; }
        public void MarkDynamic() { }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        bool owned;
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                if (!owned) { sharedMesh = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh); owned = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; owned = true; }
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instanced = false; } }
        public Material material { get { var m = materials; return m.Length > 0 ? m[0] : null; } set => sharedMaterial = value; }
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null) { var n = Instantiate(shared[i]); n.name = shared[i].name + " (Instance)"; shared[i] = n; }
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // True while some enabled camera that renders this layer has the bounds inside its view.
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                var b = bounds;
                foreach (var c in Camera.allCameras)
                    if ((c.cullingMask & (1 << gameObject.layer)) != 0 && c.Sees(b)) return true;
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? Collider.Box(transform, f.sharedMesh.bounds.center, f.sharedMesh.bounds.size) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Bounds? local;
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get => local ?? (sharedMesh != null ? sharedMesh.bounds : default); set => local = value; }
        public override Bounds bounds { get { var l = localBounds; return Collider.Box(transform, l.center, l.size); } }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies no pixels: only the active render target changes to dest, whereas Unity draws
        /// source into dest through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => RenderTexture.active = dest;
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) => RenderTexture.active = dest;
    }

    /// <summary>
    /// Every call records and draws nothing.
    /// </summary>
    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = UnityEngine.Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public sealed class Camera : Behaviour
    {
        float? fixedAspect;
        public float fieldOfView { get; set; } = 60;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; }
        public bool hdr { get => allowHDR; set => allowHDR = value; }
        public float aspect { get => fixedAspect ?? (pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1); set => fixedAspect = value; }
        public void ResetAspect() => fixedAspect = null;
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                var r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        /// <summary>
        /// Draws nothing, and targetTexture receives no image.
        /// </summary>
        public void Render() { }

        public static Camera[] allCameras => Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);
        public static Camera main => Array.Find(allCameras, c => c.CompareTag("MainCamera"));

        // camera space: x right, y up, z forward (the transform's scale is not used)
        Vector3 ToCam(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);
        Vector3 FromCam(Vector3 p) => transform.position + transform.rotation * p;
        Vector2 HalfExtents(float z) { float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(h * aspect, h); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = ToCam(position); var e = HalfExtents(c.z);
            return new Vector3(0.5f + 0.5f * c.x / e.x, 0.5f + 0.5f * c.y / e.y, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var e = HalfExtents(position.z);
            return FromCam(new Vector3((position.x * 2 - 1) * e.x, (position.y * 2 - 1) * e.y, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) { var r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position) { var r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            var o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Does the world box reach into the view volume (tested against the frustum's six planes)?
        internal bool Sees(Bounds b)
        {
            var n = new Vector3[4]; var f = new Vector3[4];
            for (int i = 0; i < 4; i++)
            {
                n[i] = ViewportToWorldPoint(new Vector3(i & 1, i >> 1, nearClipPlane));
                f[i] = ViewportToWorldPoint(new Vector3(i & 1, i >> 1, farClipPlane));
            }
            var planes = new[] { new Plane(n[0], n[2], n[1]), new Plane(f[0], f[1], f[2]), new Plane(n[0], f[0], n[2]),
                                 new Plane(n[1], n[3], f[1]), new Plane(n[0], n[1], f[0]), new Plane(n[2], f[2], n[3]) };
            var ctr = (n[0] + f[3]) * 0.5f;
            foreach (var p in planes)
            {
                var q = p.GetSide(ctr) ? p : new Plane(-p.normal, -p.distance);
                var v = b.center; var e = b.extents; var nn = q.normal;
                if (q.GetDistanceToPoint(v) + Mathf.Abs(nn.x) * e.x + Mathf.Abs(nn.y) * e.y + Mathf.Abs(nn.z) * e.z < 0) return false;
            }
            return true;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    // width/height are the host's to set (default 1280x720), as is SetResolution.
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool fullScreen { get; set; }
        public static float dpi { get; set; } = 96;
        public static int sleepTimeout { get; set; } = -2;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// A single entry, the current size at 60 Hz, instead of every mode the display supports as
        /// in Unity.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class SystemInfo
    {
        static string cpu(string key)
        {
            try { foreach (var l in File.ReadLines("/proc/cpuinfo")) if (l.StartsWith(key)) return l.Substring(l.IndexOf(':') + 1).Trim(); } catch (IOException) { }
            return null;
        }
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static string processorType => cpu("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Reads the first "cpu MHz" line of /proc/cpuinfo, so it is available only on Linux.
        /// Elsewhere the read fails with an IOException and the value is 0.
        /// </summary>
        public static int processorFrequency => (int)double.Parse(cpu("cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Total memory available to the .NET garbage collector, in MiB. This can be less than the
        /// installed RAM that Unity reports when a memory limit applies to the process.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        /// <summary>
        /// The graphics values are fixed, not queried from a GPU as in Unity.
        /// </summary>
        public static string graphicsDeviceName => "Stand-in Graphics Device";
        public static int graphicsMemorySize => 1024;
        public static int graphicsShaderLevel => 50;
    }

    public static class QualitySettings
    {
        static int level = 5;
        /// <summary>
        /// A fixed list of six levels. Unity takes the levels from the project's quality settings.
        /// </summary>
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1);
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapFar { get => lightmapColor; set => lightmapColor = value; }
        public Texture2D lightmapNear { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; }
        public bool dynamic { get; set; } = true;
        public Material material { get; set; }
        /// <summary>
        /// Renders no glyphs into any texture.
        /// </summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }
}
