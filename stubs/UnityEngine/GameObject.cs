// Stand-in for Unity's GameObject: components, activation with Awake/OnEnable/OnDisable, Find, tags, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true, m_dontDestroy, m_isAsset;
        internal string m_name;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool active)
        {
            m_name = name; m_activeSelf = active;
            m_transform = new Transform();
            AttachRaw(m_transform);
            EngineHost.s_objects.Add(this);
        }

        public override string name { get => m_name; set => m_name = value; }
        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored as the layer in this stub; Unity reports an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Only the strings are compared here, so a tag that is not defined simply gives false;
        /// Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        public bool isStatic { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get { for (var t = m_transform; t != null; t = t.m_parent) if (!t.gameObject.m_activeSelf || t.gameObject.m_isAsset) return false; return !m_destroyed; }
        }

        // A loaded asset (a prefab): outside the scene, never awoken or found; Instantiate brings clones into the scene.
        // Children parented under it before their components are added stay asleep too.
        internal static GameObject CreateAsset(string name)
        {
            var go = new GameObject(name, true) { m_isAsset = true };
            EngineHost.s_objects.Remove(go);
            return go;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed || m_destroying) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) { if (now) Activate(); else Deactivate(); }
        }

        internal void Activate()
        {
            foreach (var c in m_components.ToArray())
            {
                if (c.m_destroyed || !activeInHierarchy) return;
                c.WakeAndEnable();
            }
            foreach (var t in m_transform.m_children.ToArray())
                if (t.gameObject.m_activeSelf && activeInHierarchy) t.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (var c in m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                c.SetOn(false);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var t in m_transform.m_children.ToArray())
                if (t.gameObject.m_activeSelf) t.gameObject.Deactivate();
        }

        internal void AttachRaw(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.s_behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // A destroyed GameObject gives null here and in the lookups below; Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_destroyed) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) is null) AddComponent(rt);
            // An abstract type makes Activator.CreateInstance throw here, whereas Unity logs an
            // error and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            // as the engine's serializer does, a serialized field of a [Serializable] class is never null
            for (var t = type; t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false)
                        && f.FieldType.Assembly != typeof(object).Assembly && f.FieldType.GetConstructor(Type.EmptyTypes) != null && f.GetValue(c) == null)
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
            AttachRaw(c);
            if (activeInHierarchy) c.WakeAndEnable();
            return c;
        }

        public Component GetComponent(Type type)
        {
            if (m_destroyed) return null;
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            if (m_destroyed) return null;
            foreach (var c in m_components) if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public Component[] GetComponents(Type type) { var r = new List<Component>(); Collect(type, r, false, true, true); return r.ToArray(); }
        public T[] GetComponents<T>() => Convert<T>(GetComponents(typeof(T)));
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) { var r = new List<Component>(); Collect(type, r, true, includeInactive, false); return r.Count > 0 ? r[0] : null; }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { var r = new List<Component>(); Collect(type, r, true, includeInactive, true); return r.ToArray(); }
        public T[] GetComponentsInChildren<T>() => Convert<T>(GetComponentsInChildren(typeof(T), false));
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Convert<T>(GetComponentsInChildren(typeof(T), includeInactive));
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component GetComponentInParent(Type type) { var a = GetComponentsInParent(type, false); return a.Length > 0 ? a[0] : null; }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var r = new List<Component>();
            if (m_destroyed) return r.ToArray();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.Collect(type, r, false, true, true);
            return r.ToArray();
        }
        public T[] GetComponentsInParent<T>() => Convert<T>(GetComponentsInParent(typeof(T), false));
        public T[] GetComponentsInParent<T>(bool includeInactive) => Convert<T>(GetComponentsInParent(typeof(T), includeInactive));

        static T[] Convert<T>(Component[] a) { var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

        bool Collect(Type type, List<Component> r, bool children, bool includeInactive, bool all)
        {
            if (m_destroyed || (!includeInactive && !activeInHierarchy)) return false;
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) { r.Add(c); if (!all) return true; }
            if (children)
                foreach (var t in m_transform.m_children)
                    if (t.gameObject.Collect(type, r, true, includeInactive, all) && !all) return true;
            return r.Count > 0;
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            var path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in EngineHost.s_objects.ToArray())
            {
                if (go.m_name != first || !go.activeInHierarchy || (rooted && go.m_transform.m_parent != null)) continue;
                if (slash < 0) return go;
                var t = go.m_transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
        /// <summary>
        /// A tag that is not defined gives an empty array here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.s_objects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (var t = m_transform; t != null; t = t.m_parent) any |= t.gameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object value) => BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }
        bool Broadcast(string methodName, object value)
        {
            bool any = Deliver(methodName, value);
            foreach (var t in m_transform.m_children.ToArray()) any |= t.gameObject.Broadcast(methodName, value);
            return any;
        }
        bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool any = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && Messages.SendWithArg(mb, methodName, value)) any = true;
            return any;
        }
    }
}
