// Stand-in for Unity's asset loading (Resources, TextAsset, AssetBundle, AssetBundleManifest, AsyncOperation, WWW) and
// the plain formats that replace Unity's asset files. All JSON, read with System.Text.Json.
//
// Resources.Load(path) reads <Application.dataPath>/Resources/<path>.<ext> (first file of that name that fits the type):
//   .txt .bytes .xml .csv .json .lua .lk  -> TextAsset (bytes exact, text UTF-8)
//   .png .jpg .jpeg                        -> Texture2D sized from the image header
//   .prefab                                -> GameObject template built from a prefab description
//   .asset                                 -> the object an asset descriptor describes
// Asked for a Component type, a GameObject asset answers with that component. Loaded assets are cached per file.
// Templates live under an inactive DontDestroyOnLoad holder: no Awake/Update, not found by Find/FindObjectsOfType;
// Instantiate gives a live copy.
//
// Prefab description: {"name":"n","active":true,"layer":0,"tag":"Untagged","position":[x,y,z],"rotation":[ex,ey,ez],
//   "scale":[x,y,z],"components":[{"type":"TypeName","enabled":true,"fields":{"member":value,...}}],"children":[...]}
//   "type": short or full type name from any loaded assembly ("Transform" sets fields on the transform).
//   Members: public or [SerializeField] fields, else settable properties; set before any Awake runs.
//   Values: numbers, strings, bools, enums by name or number; [x,y] [x,y,z] [x,y,z,w] for Vector2/3/4, Quaternion (euler
//   when 3), Color (r,g,b[,a]), Color32, Rect (x,y,w,h); arrays/lists of values; {"ref":"child/path"[,"type":"Comp"]}
//   for a GameObject/Transform/component in the same prefab ("" = root); {"asset":"path"} for Resources.Load(path) (a
//   leading "Resources/" is dropped); other objects fill a new [Serializable] class/struct.
//
// Asset descriptor: {"type":"TextAsset","text":"..."} | {"type":"GameObject","prefab":{...}} |
//   {"type":"Material","shader":"Game/x","color":[r,g,b,a],"textures":{"_MainTex":{"asset":"p"}},"floats":{"_X":1},
//   "colors":{"_Y":[r,g,b,a]}} | {"type":"Shader","name":"Game/x"[,"properties":["_MainTex",...]]} |
//   {"type":"AssetBundleManifest","bundles":{"bundle_a":["dep",...],...}} |
//   {"type":"Scene","name":"level1"[,"objects":[prefab descriptions]]} (a scene bundle's content: LoadScene works while
//   the bundle is loaded and builds those objects) |
//   {"type":"<any other Object type>", "member":value,..., "fields":{...}} e.g. {"type":"AudioClip","length":1.5},
//   {"type":"Texture2D","width":64,"height":64}, {"type":"AnimationClip","length":1,"wrapMode":"Loop"}, {"type":"Font",
//   "name":"x"}, a ScriptableObject subclass (members set, then Awake/OnEnable). "name" names the asset (else its file name).
//
// AssetBundle file: {"name":"bundle name","assets":{"asset/path/name.ext": <descriptor>, ...}}, stored raw at `offset`
// in a larger file (exactly one JSON value is read there). LoadAsset finds a key by full path, file name or file name
// without extension, ignoring case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction, IStandInYield
    {
        readonly int frame = Time.frameCount;
        readonly Action onDone;
        bool done;
        internal AsyncOperation(Action onDone = null) { this.onDone = onDone; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored in this stub; Unity uses priority to order queued asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        // completes (a scene load happens) when polled in a frame after the one that started it
        public bool isDone
        {
            get
            {
                if (!done && allowSceneActivation && Time.frameCount > frame) { done = true; onDone?.Invoke(); }
                return done;
            }
        }
        public float progress => isDone ? 1 : Time.frameCount > frame ? 0.9f : 0;
        bool IStandInYield.keepWaiting => !isDone;
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
        public Object asset { get; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text => AssetFormats.Text(data);
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) != name) continue;
                if (!cache.TryGetValue(f, out var o) || o == null)
                {
                    o = AssetFormats.FromFile(f);
                    if (o == null) continue;
                    cache[f] = o;
                }
                var r = AssetFormats.As(o, systemTypeInstance);
                if (r != null) return r;
            }
            return null;
        }
        /// <summary>
        /// Returns an operation that finishes a frame later and frees nothing, unlike Unity, which
        /// unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        /// <summary>
        /// Only removes the cache entries that hold this object, so the next Load of that file
        /// builds a new object; the object itself is not destroyed, whereas Unity frees the asset's
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in new List<string>(cache.Keys)) if (cache[k] == assetToUnload) cache.Remove(k);
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();
        public string[] GetAllAssetBundles() => new List<string>(deps.Keys).ToArray();
        public string[] GetDirectDependencies(string assetBundleName) => deps.TryGetValue(assetBundleName, out var d) ? (string[])d.Clone() : new string[0];
        public string[] GetAllDependencies(string assetBundleName)
        {
            var r = new List<string>();
            var todo = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (todo.Count > 0)
            {
                var b = todo.Pop();
                if (b == assetBundleName || r.Contains(b)) continue;
                r.Add(b);
                foreach (var d in GetDirectDependencies(b)) todo.Push(d);
            }
            return r.ToArray();
        }
    }

    public sealed class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        readonly Dictionary<string, JsonElement> assets = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>();
        readonly List<string> scenes = new List<string>();
        string id;

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        /// <summary>
        /// crc is ignored in this stub, while Unity checks the bundle against a nonzero CRC and
        /// fails to load on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            JsonDocument doc;
            try { doc = AssetFormats.ReadValueAt(path, (long)offset); }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Unable to read header from archive file: " + path + " (" + e.Message + ")");
                return null;
            }
            var root = doc.RootElement;
            var id = root.TryGetProperty("name", out var n) ? n.GetString() : Path.GetFileName(path);
            if (loaded.TryGetValue(id, out var old) && old != null)
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var b = new AssetBundle { id = id, name = id };
            if (root.TryGetProperty("assets", out var a))
                foreach (var p in a.EnumerateObject())
                {
                    b.assets[p.Name] = p.Value;
                    if (AssetFormats.Str(p.Value, "type") == "Scene")
                    {
                        var s = AssetFormats.Str(p.Value, "name") ?? Path.GetFileNameWithoutExtension(p.Name);
                        b.scenes.Add(s);
                        SceneManager.bundleScenes[s] = p.Value;
                    }
                }
            loaded[id] = b;
            return b;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in new List<AssetBundle>(loaded.Values)) if (b != null) b.Unload(unloadAllObjects);
            loaded.Clear();
        }

        string Key(string name)
        {
            if (assets.ContainsKey(name)) return name;
            foreach (var k in assets.Keys)
                if (string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase)) return k;
            foreach (var k in assets.Keys)
                if (string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)) return k;
            return null;
        }
        Object Make(string key)
        {
            if (!made.TryGetValue(key, out var o) || o == null)
                made[key] = o = AssetFormats.FromDescriptor(assets[key], Path.GetFileNameWithoutExtension(key));
            return o;
        }

        public bool Contains(string name) => Key(name) != null;
        public string[] GetAllAssetNames() { var r = new List<string>(); foreach (var k in assets.Keys) r.Add(k.ToLowerInvariant()); return r.ToArray(); }
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            var k = Key(name);
            return k == null ? null : AssetFormats.As(Make(k), type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        /// <summary>
        /// The asset is loaded synchronously when this is called, and the request only reports done
        /// a frame later; Unity loads it in the background.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));
        public Object[] LoadAllAssets()
        {
            var r = new List<Object>();
            foreach (var k in assets.Keys) { var o = Make(k); if (o != null) r.Add(o); }
            return r.ToArray();
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(id);
            foreach (var s in scenes) SceneManager.bundleScenes.Remove(s);
            if (unloadAllLoadedObjects) foreach (var o in made.Values) if (o != null) DestroyImmediate(o);
            made.Clear();
            DestroyImmediate(this);
        }
    }

    // Unity's old WWW for file:// and http(s):// URLs: the download runs in the background and the object is yielded
    // until it is done; reading a result before that waits for it.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<(byte[] data, string error)> task;
        public string url { get; }
        public WWW(string url)
        {
            this.url = url;
            task = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Task.Run(() => ReadFile(Uri.UnescapeDataString(url.Substring(7))))
                : url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? Get(url)
                : Task.FromResult(((byte[])null, "<url> malformed"));
        }
        static (byte[], string) ReadFile(string path)
        {
            try { return (File.ReadAllBytes(path), null); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return (null, "Couldn't open file " + path); }
        }
        static async Task<(byte[], string)> Get(string url)
        {
            try
            {
                using (var r = await http.GetAsync(url))
                {
                    var body = await r.Content.ReadAsByteArrayAsync();
                    return (body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
                }
            }
            catch (HttpRequestException e) { return (null, e.Message); }
        }

        public bool isDone => task.IsCompleted;
        /// <summary>
        /// Only ever 0 or 1 here, while Unity reports the fraction that has been downloaded so far.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public override bool keepWaiting => !isDone;
        public string error => task.Result.error;
        public byte[] bytes => task.Result.data ?? new byte[0];
        public string text => AssetFormats.Text(bytes);
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable => texture;
        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a download still in progress and frees
        /// its data.
        /// </summary>
        public void Dispose() { }
    }

    static class AssetFormats
    {
        static readonly string[] textExt = { ".txt", ".bytes", ".xml", ".csv", ".json", ".lua", ".lk" };
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static GameObject holder;

        internal static string Text(byte[] data) => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
        internal static string Str(JsonElement e, string prop) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        internal static Object As(Object o, Type t)
        {
            if (o == null || t.IsInstanceOfType(o)) return o;
            return o is GameObject go && typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;
        }

        internal static Object FromFile(string file)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            Object o;
            if (Array.IndexOf(textExt, ext) >= 0) o = new TextAsset(File.ReadAllBytes(file));
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") { var t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(file)); o = t; }
            else if (ext == ".prefab" || ext == ".asset")
            {
                using (var doc = JsonDocument.Parse(File.ReadAllBytes(file)))
                    o = ext == ".prefab" ? BuildPrefab(doc.RootElement, null, name) : FromDescriptor(doc.RootElement, name);
            }
            else return null;
            if (o != null && !(o is GameObject)) o.name = name;
            return o;
        }

        // Reads exactly one JSON value that starts at `offset` in the file, whatever follows it.
        internal static JsonDocument ReadValueAt(string path, long offset)
        {
            using (var fs = File.OpenRead(path))
            {
                fs.Position = offset;
                var buf = new byte[4096];
                int len = 0;
                while (true)
                {
                    if (len == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                    int n = fs.Read(buf, len, buf.Length - len);
                    len += n;
                    var reader = new Utf8JsonReader(new ReadOnlySpan<byte>(buf, 0, len), n == 0, default);
                    if (JsonDocument.TryParseValue(ref reader, out var doc)) return doc;
                    if (n == 0) throw new JsonException("incomplete JSON at offset " + offset);
                }
            }
        }

        internal static Object FromDescriptor(JsonElement d, string name)
        {
            var type = Str(d, "type");
            name = Str(d, "name") ?? name;
            Object o;
            switch (type)
            {
                case "GameObject":
                    return BuildPrefab(d.GetProperty("prefab"), null, name);
                case "Scene":
                    return null;
                case "Shader":
                    var sh = Shader.Find(name);
                    if (d.TryGetProperty("properties", out var props)) foreach (var p in props.EnumerateArray()) sh.properties.Add(p.GetString());
                    return sh;
                case "AssetBundleManifest":
                    var m = new AssetBundleManifest();
                    foreach (var b in d.GetProperty("bundles").EnumerateObject()) m.deps[b.Name] = (string[])Convert(b.Value, typeof(string[]), null);
                    o = m;
                    break;
                case "TextAsset":
                    o = new TextAsset(Str(d, "text") ?? "");
                    break;
                case "Material":
                    var mat = new Material(Shader.Find(Str(d, "shader") ?? "Standard"));
                    if (d.TryGetProperty("color", out var c)) mat.color = (Color)Convert(c, typeof(Color), null);
                    if (d.TryGetProperty("textures", out var tx)) foreach (var p in tx.EnumerateObject()) mat.SetTexture(p.Name, (Texture)Convert(p.Value, typeof(Texture), null));
                    if (d.TryGetProperty("floats", out var fl)) foreach (var p in fl.EnumerateObject()) mat.SetFloat(p.Name, p.Value.GetSingle());
                    if (d.TryGetProperty("colors", out var cl)) foreach (var p in cl.EnumerateObject()) mat.SetColor(p.Name, (Color)Convert(p.Value, typeof(Color), null));
                    o = mat;
                    break;
                default:
                    var t = FindType(type);
                    if (t == null) { Debug.LogError("Unknown asset type '" + type + "' in " + name); return null; }
                    o = (Object)Activator.CreateInstance(t, true);
                    foreach (var p in d.EnumerateObject())
                        if (p.Name != "type" && p.Name != "name" && p.Name != "fields") SetMember(o, p.Name, p.Value, null);
                    if (d.TryGetProperty("fields", out var fs)) foreach (var p in fs.EnumerateObject()) SetMember(o, p.Name, p.Value, null);
                    if (o is ScriptableObject) { Messages.Send(o, "Awake"); Messages.Send(o, "OnEnable"); }
                    break;
            }
            o.name = name;
            return o;
        }

        static Transform Holder
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("~StandInAssets");
                    holder.SetActive(false);
                    holder.hideFlags = HideFlags.HideAndDontSave;
                    Object.DontDestroyOnLoad(holder);
                }
                return holder.transform;
            }
        }

        // Builds a prefab description as a template under the inactive holder: every component gets its members before
        // any Awake can run (Awake runs on the live copies that Instantiate makes).
        internal static GameObject BuildPrefab(JsonElement d, Transform parent, string name = null)
        {
            var fields = new List<(Object, JsonElement)>();
            var root = Node(d, parent ?? Holder, fields);
            if (Str(d, "name") == null && name != null) root.name = name;
            foreach (var (c, f) in fields)
                foreach (var p in f.EnumerateObject()) SetMember(c, p.Name, p.Value, root);
            return root;
        }

        static GameObject Node(JsonElement d, Transform parent, List<(Object, JsonElement)> fields)
        {
            var go = new GameObject(Str(d, "name") ?? "GameObject");
            var t = go.transform;
            t.SetParent(parent, false);
            if (d.TryGetProperty("layer", out var v)) go.layer = v.GetInt32();
            if (d.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (d.TryGetProperty("position", out v)) t.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (d.TryGetProperty("rotation", out v)) t.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null);
            if (d.TryGetProperty("scale", out v)) t.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            if (d.TryGetProperty("components", out v))
                foreach (var c in v.EnumerateArray())
                {
                    var type = FindType(Str(c, "type"));
                    if (type == null) { Debug.LogWarning("The referenced script (" + Str(c, "type") + ") on " + go.name + " is missing!"); continue; }
                    var comp = type == typeof(Transform) ? t : go.AddComponent(type);
                    if (c.TryGetProperty("enabled", out var en)) SetMember(comp, "enabled", en, null);
                    if (c.TryGetProperty("fields", out var f)) fields.Add((comp, f));
                }
            if (d.TryGetProperty("children", out v))
                foreach (var c in v.EnumerateArray()) Node(c, t, fields);
            if (d.TryGetProperty("active", out v) && !v.GetBoolean()) go.SetActive(false);
            return go;
        }

        internal static Type FindType(string name)
        {
            if (name == null) return null;
            if (types.TryGetValue(name, out var t)) return t;
            Type byName = null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                foreach (var x in all)
                    if (x != null && typeof(Object).IsAssignableFrom(x))
                    {
                        if (x.FullName == name) return types[name] = x;
                        if (byName == null && x.Name == name) byName = x;
                    }
            }
            if (byName != null) types[name] = byName;
            return byName;
        }

        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void SetMember(object target, string name, JsonElement v, GameObject root)
        {
            var t = target.GetType();
            for (var bt = t; bt != null; bt = bt.BaseType)
            {
                var f = bt.GetField(name, Inst | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) { f.SetValue(target, Convert(v, f.FieldType, root)); return; }
            }
            for (var bt = t; bt != null; bt = bt.BaseType)
            {
                var p = bt.GetProperty(name, Inst | BindingFlags.DeclaredOnly);
                if (p != null && p.GetSetMethod(true) != null) { p.SetValue(target, Convert(v, p.PropertyType, root)); return; }
            }
            Debug.LogWarning(t.Name + " has no field or property '" + name + "'");
        }

        internal static object Convert(JsonElement v, Type t, GameObject root)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.Null:
                    return t.IsValueType ? Activator.CreateInstance(t) : null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return v.GetBoolean();
                case JsonValueKind.String:
                    if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
                    return t == typeof(string) || t == typeof(object) ? v.GetString() : System.Convert.ChangeType(v.GetString(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.Number:
                    if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
                    if (t == typeof(string)) return v.GetRawText();
                    return System.Convert.ChangeType(v.TryGetInt64(out var l) ? (object)l : v.GetDouble(), t == typeof(object) ? typeof(double) : t, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    var n = v.GetArrayLength();
                    if (t.IsArray)
                    {
                        var et = t.GetElementType(); var arr = Array.CreateInstance(et, n); int i = 0;
                        foreach (var e in v.EnumerateArray()) arr.SetValue(Convert(e, et, root), i++);
                        return arr;
                    }
                    if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
                    {
                        var list = (IList)Activator.CreateInstance(t); var et = t.GetGenericArguments()[0];
                        foreach (var e in v.EnumerateArray()) list.Add(Convert(e, et, root));
                        return list;
                    }
                    var a = new float[4];
                    int k = 0;
                    foreach (var e in v.EnumerateArray()) if (k < 4) a[k++] = e.GetSingle();
                    if (t == typeof(Vector2)) return new Vector2(a[0], a[1]);
                    if (t == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
                    if (t == typeof(Vector4)) return new Vector4(a[0], a[1], a[2], a[3]);
                    if (t == typeof(Quaternion)) return n == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(a[0], a[1], a[2], a[3]);
                    if (t == typeof(Color)) return new Color(a[0], a[1], a[2], n > 3 ? a[3] : 1);
                    if (t == typeof(Color32)) return new Color32((byte)a[0], (byte)a[1], (byte)a[2], n > 3 ? (byte)a[3] : (byte)255);
                    if (t == typeof(Rect)) return new Rect(a[0], a[1], a[2], a[3]);
                    break;
                case JsonValueKind.Object:
                    if (v.TryGetProperty("ref", out var r)) return Ref(root, r.GetString(), Str(v, "type"), t);
                    if (v.TryGetProperty("asset", out var s))
                    {
                        var path = s.GetString();
                        if (path.StartsWith("Resources/")) path = path.Substring(10);
                        var o = Resources.Load(path, typeof(Object).IsAssignableFrom(t) ? t : typeof(Object));
                        if (o == null) Debug.LogWarning("Asset not found in Resources: " + path);
                        return o;
                    }
                    var obj = Activator.CreateInstance(t, true);
                    foreach (var p in v.EnumerateObject()) SetMember(obj, p.Name, p.Value, root);
                    return obj;
            }
            throw new FormatException("Can't read " + v.GetRawText() + " as " + t.Name);
        }

        static Object Ref(GameObject root, string path, string typeName, Type t)
        {
            var tr = path == "" ? root.transform : root.transform.Find(path);
            if (tr == null) { Debug.LogWarning("Prefab reference not found: " + path + " in " + root.name); return null; }
            if (typeName != null) return tr.GetComponent(typeName);
            if (typeof(Component).IsAssignableFrom(t)) return tr.GetComponent(t);
            return tr.gameObject;
        }
    }
}
