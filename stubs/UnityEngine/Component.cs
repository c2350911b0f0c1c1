// Stand-in for Unity's Component, Behaviour and MonoBehaviour (lifecycle messages by reflection, coroutines, Invoke)
// and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // A yielded object that keeps its coroutine waiting while keepWaiting is true (WWW, AsyncOperation, ...).
    public interface IStandInYield { bool keepWaiting { get; } }

    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken, m_on, m_started;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject?.name; set => m_gameObject.name = value; }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        /// <summary>
        /// An undefined tag simply compares false here, whereas Unity reports an error for a tag
        /// that is not defined in its tag list.
        /// </summary>
        public bool CompareTag(string t) => m_gameObject.tag == t;
        internal virtual bool EnabledFlag => true;

        internal void WakeAndEnable()
        {
            if (!m_awoken) { m_awoken = true; Messages.Send(this, "Awake"); }
            if (!m_destroyed && EnabledFlag && m_gameObject.activeInHierarchy) SetOn(true);
        }
        internal void SetOn(bool on)
        {
            if (m_on == on) return;
            m_on = on;
            Messages.Send(this, on ? "OnEnable" : "OnDisable");
        }

        /// <summary>
        /// A destroyed component yields null, default or an empty array from the lookups below,
        /// whereas Unity throws a MissingReferenceException when a destroyed component is used.
        /// </summary>
        GameObject Live => m_destroyed ? null : m_gameObject;
        public Component GetComponent(Type type) => Live?.GetComponent(type);
        public T GetComponent<T>() => Live is null ? default : Live.GetComponent<T>();
        public Component GetComponent(string type) => Live?.GetComponent(type);
        public Component[] GetComponents(Type type) => Live?.GetComponents(type) ?? new Component[0];
        public T[] GetComponents<T>() => Live?.GetComponents<T>() ?? new T[0];
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component GetComponentInChildren(Type type) => Live?.GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Live?.GetComponentInChildren(type, includeInactive);
        public T GetComponentInChildren<T>() => Live is null ? default : Live.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Live is null ? default : Live.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Live?.GetComponentsInChildren(type, includeInactive) ?? new Component[0];
        public T[] GetComponentsInChildren<T>() => Live?.GetComponentsInChildren<T>(false) ?? new T[0];
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Live?.GetComponentsInChildren<T>(includeInactive) ?? new T[0];
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component GetComponentInParent(Type type) => Live?.GetComponentInParent(type);
        public T GetComponentInParent<T>() => Live is null ? default : Live.GetComponentInParent<T>();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Live?.GetComponentsInParent(type, includeInactive) ?? new Component[0];
        public T[] GetComponentsInParent<T>() => Live?.GetComponentsInParent<T>(false) ?? new T[0];
        public T[] GetComponentsInParent<T>(bool includeInactive) => Live?.GetComponentsInParent<T>(includeInactive) ?? new T[0];

        public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName) => m_gameObject.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => m_gameObject.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_gameObject.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object value) => m_gameObject.BroadcastMessage(methodName, value);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal override bool EnabledFlag => m_enabled;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_awoken && !m_destroyed && m_gameObject.activeInHierarchy) SetOn(value);
            }
        }
        public bool isActiveAndEnabled => m_on && !m_destroyed;
    }

    public partial class MonoBehaviour : Behaviour
    {
        sealed class Invocation { public MonoBehaviour owner; public string name; public float at, repeat; }
        static readonly List<Invocation> s_invokes = new List<Invocation>();

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.FindForArg(GetType(), methodName, value);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var e = Messages.Call(this, m, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
            return e == null ? null : StartCoroutine(e, methodName);
        }
        Coroutine StartCoroutine(IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{m_gameObject?.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = this, m_root = routine, m_name = name };
            c.m_stack.Push(routine);
            Coroutine.s_all.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Coroutine.s_all.ToArray()) if (c.m_owner == this && c.m_root == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in Coroutine.s_all.ToArray()) if (c.m_owner == this && c.m_name == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in Coroutine.s_all.ToArray()) if (c.m_owner == this) c.Stop(); }

        public void Invoke(string methodName, float time) => s_invokes.Add(new Invocation { owner = this, name = methodName, at = Time.time + time, repeat = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => s_invokes.Add(new Invocation { owner = this, name = methodName, at = Time.time + time, repeat = Math.Max(repeatRate, 0) });
        public void CancelInvoke() => s_invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => s_invokes.RemoveAll(i => i.owner == this && i.name == methodName);
        public bool IsInvoking() => s_invokes.Exists(i => i.owner == this);
        public bool IsInvoking(string methodName) => s_invokes.Exists(i => i.owner == this && i.name == methodName);

        internal static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i)) continue;
                if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
                if (!i.owner.m_gameObject.activeInHierarchy || Time.time < i.at) continue;
                if (i.repeat < 0) s_invokes.Remove(i); else i.at += i.repeat;
                var m = Messages.Find(i.owner.GetType(), i.name);
                if (m == null) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.name} couldn't be called.");
                else Messages.Call(i.owner, m, null);
            }
        }
        internal static void ClearInvokes() => s_invokes.Clear();
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator, IStandInYield
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_p;
        public WaitUntil(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => !m_p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_p;
        public WaitWhile(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => m_p();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_name;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        enum Wait { Frame, Seconds, EndOfFrame, Routine, Poll }
        Wait m_wait; float m_until; int m_frame; object m_on;
        internal bool m_done;

        internal Coroutine() { }
        internal void Stop() { m_done = true; s_all.Remove(this); }

        internal void Advance()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0)
                {
                    Stop();
                    foreach (var w in s_all.ToArray()) if (w.m_wait == Wait.Routine && w.m_on == this && !w.m_done) w.Advance();
                    return;
                }
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                var y = top.Current;
                m_frame = Time.frameCount; m_on = y;
                switch (y)
                {
                    case WaitForSeconds w: m_wait = Wait.Seconds; m_until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                    case Coroutine _: m_wait = Wait.Routine; return;
                    case IStandInYield _: m_wait = Wait.Poll; return;
                    case IEnumerator e: m_stack.Push(e); continue;
                    // WaitForFixedUpdate, null and any other value yielded land here and resume on
                    // the next frame, whereas Unity resumes WaitForFixedUpdate only after the next
                    // physics step.
                    default: m_wait = Wait.Frame; return;
                }
            }
        }

        bool Ready(bool endOfFrame)
        {
            if (endOfFrame) return m_wait == Wait.EndOfFrame;
            switch (m_wait)
            {
                case Wait.Frame: return Time.frameCount > m_frame;
                case Wait.Seconds: return Time.frameCount > m_frame && Time.time >= m_until;
                case Wait.Routine: return ((Coroutine)m_on).m_done;
                case Wait.Poll: return Time.frameCount > m_frame && !((IStandInYield)m_on).keepWaiting;
                default: return false;
            }
        }

        internal static void Pass(bool endOfFrame)
        {
            foreach (var c in s_all.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy) { c.Stop(); continue; }
                bool ready;
                try { ready = c.Ready(endOfFrame); }
                catch (Exception e) { Debug.LogException(e); c.Stop(); continue; }
                if (ready) c.Advance();
            }
        }
    }

    // Finds and calls engine messages (Awake, Update, SendMessage targets...) by name on scripts, private ones too.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_noArg = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_all = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool Scripted(Type t) => t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object);

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_noArg.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && Scripted(t); t = t.BaseType) m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
            return s_noArg[(type, name)] = m;
        }

        static MethodInfo[] All(Type type, string name)
        {
            if (s_all.TryGetValue((type, name), out var a)) return a;
            var l = new List<MethodInfo>();
            for (var t = type; Scripted(t); t = t.BaseType)
                foreach (var m in t.GetMethods(Flags)) if (m.Name == name && m.GetParameters().Length <= 1) l.Add(m);
            return s_all[(type, name)] = l.ToArray();
        }

        internal static MethodInfo FindForArg(Type type, string name, object value)
        {
            MethodInfo none = null, one = null;
            foreach (var m in All(type, name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) none = none ?? m;
                else if (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value)) one = one ?? m;
            }
            return value == null ? none ?? one : one ?? none;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static object Send(Object target, string name)
        {
            if (!(target is MonoBehaviour || target is ScriptableObject)) return null;
            var m = Find(target.GetType(), name);
            return m == null ? null : Call(target, m, null);
        }

        internal static bool SendWithArg(MonoBehaviour mb, string name, object value)
        {
            var m = FindForArg(mb.GetType(), name, value);
            if (m == null) return false;
            Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }
    }
}
