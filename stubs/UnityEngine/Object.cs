// Stand-in for Unity's Object (destroyed objects compare equal to null), ScriptableObject and TrackedReference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int s_nextId;
        int m_id = ++s_nextId;
        internal bool m_destroyed, m_destroying;
        string m_name = "";
        public HideFlags hideFlags { get; set; }

        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool Alive(Object o) => !(o is null) && !o.m_destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return !Alive(b);
            if (b is null) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineHost.MarkDestroy(obj, t); }
        public static void DestroyObject(Object obj) => Destroy(obj, 0);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (Alive(go)) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type) { var a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object { var a = FindObjectsOfType(typeof(T)); var r = new T[a.Length]; Array.Copy(a, r, a.Length); return r; }
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in EngineHost.s_objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (var c in go.m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) r.Add(c);
            }
            return r.ToArray();
        }

        // Instantiate: a GameObject (or a component's GameObject) is cloned with its hierarchy; other objects are copied member-wise.
        public static Object Instantiate(Object original) => Clone(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, default);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Clone(original, parent, worldPositionStays, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        internal virtual Object CloneObject()
        {
            var c = (Object)MemberwiseClone();
            c.m_id = ++s_nextId;
            return c;
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                var o = original.CloneObject();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var go = CloneNode(srcGo, map, pairs);
            go.m_name = srcGo.m_name + "(Clone)";
            foreach (var p in pairs)
            {
                CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
                if (p.Key is Behaviour sb) ((Behaviour)p.Value).m_enabled = sb.m_enabled;
            }
            var t = go.transform; var st = srcGo.transform;
            if (pos.HasValue)
            {
                t.SetParent(parent, false);
                t.position = pos.Value; t.rotation = rot;
            }
            else if (parent is null || !worldStays)
            {
                if (parent is null) { t.localPosition = st.position; t.localRotation = st.rotation; }
                t.SetParent(parent, false);
            }
            else
            {
                t.localPosition = st.position; t.localRotation = st.rotation; t.localScale = st.lossyScale;
                t.SetParent(parent, true);
            }
            go.SetActive(srcGo.m_activeSelf);
            return map[original];
        }

        static GameObject CloneNode(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.m_name, false) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            map[src] = go; map[src.transform] = go.transform;
            var st = src.transform;
            go.transform.m_localPosition = st.m_localPosition; go.transform.m_localRotation = st.m_localRotation; go.transform.m_localScale = st.m_localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachRaw(n);
                n.hideFlags = c.hideFlags;
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var ch in st.m_children)
            {
                var cg = CloneNode(ch.gameObject, map, pairs);
                cg.m_activeSelf = ch.gameObject.m_activeSelf;
                cg.transform.m_parent = go.transform;
                go.transform.m_children.Add(cg.transform);
            }
            return go;
        }

        static readonly Assembly s_engine = typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Type t, Dictionary<Object, Object> map, int depth)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
                        && (t.Assembly == s_engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && CopyValue(f.GetValue(src), map, depth, t.Assembly == s_engine, out var v))
                        f.SetValue(dst, v);
        }

        // Unity-like: values, strings, object references (remapped into the clone), arrays/lists (new containers) and
        // the game's [Serializable] classes (deep) are copied; other references keep what the constructor made,
        // except in the stand-in's own components, whose state is shared or (dictionaries) copied.
        static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine, out object r)
        {
            r = v;
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
            if (v is Delegate) return false;
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (v is Array a)
            {
                // An array of rank above one is cloned shallowly here; Unity's serializer does not
                // handle multidimensional arrays, so a Unity clone keeps what the constructor
                // made.
                if (a.Rank != 1) { r = a.Clone(); return true; }
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = a.GetValue(i); n.SetValue(CopyValue(e, map, depth + 1, engine, out var ev) ? ev : e, i); }
                r = n; return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(CopyValue(e, map, depth + 1, engine, out var ev) ? ev : e);
                r = l; return true;
            }
            if (engine && v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, map, depth + 1, engine, out var ev) ? ev : e.Value;
                r = nd; return true;
            }
            // Nesting stops after eight levels in this stub, since each nested class or collection
            // adds one to depth and a game class at depth 8 keeps its constructor value; Unity's
            // serializer allows ten levels.
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && depth < 8)
            {
                var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, t, map, depth + 1);
                r = n; return true;
            }
            return engine;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.name = "";
            Messages.Send(o, "Awake");
            Messages.Send(o, "OnEnable");
            return o;
        }
    }

    public class TrackedReference
    {
        /// <summary>
        /// These compare only .NET references in this stub; Unity's TrackedReference compares the
        /// native pointers it wraps and treats a zero pointer as equal to null.
        /// </summary>
        public static implicit operator bool(TrackedReference r) => !(r is null);
        public static bool operator ==(TrackedReference a, TrackedReference b) => ReferenceEquals(a, b);
        public static bool operator !=(TrackedReference a, TrackedReference b) => !ReferenceEquals(a, b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }
}
