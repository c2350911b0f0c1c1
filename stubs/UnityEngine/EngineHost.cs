// The frame loop of the Unity stand-in: the one class the host (Player or a test) drives. Each Step() is one frame in
// Unity's order; Time advances only by FixedStep, so runs are repeatable. Also keeps the registry of live objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static float FixedStep = 1f / 30f;
        public static bool QuitRequested { get; private set; }
        public static event Action BeforeOnGUI, AfterOnGUI;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_pending = new List<KeyValuePair<Object, float>>();

        public static IEnumerable<GameObject> RootObjects => RootList();
        internal static List<GameObject> RootList() => s_objects.FindAll(g => g.transform.m_parent is null);

        public static void Step()
        {
            Time.Advance(FixedStep);
            foreach (var b in s_behaviours.ToArray())
                if (b.m_on && !b.m_started && !b.m_destroyed)
                {
                    b.m_started = true;
                    if (Messages.Send(b, "Start") is IEnumerator e && !b.m_destroyed && b.gameObject.activeInHierarchy) b.StartCoroutine(e);
                }
            // FixedUpdate runs exactly once per Step here, whereas Unity runs it zero or more
            // times a frame to keep pace with its fixed timestep.
            Pass("FixedUpdate");
            Pass("Update");
            Coroutine.Pass(false);
            MonoBehaviour.RunInvokes();
            Pass("LateUpdate");
            Raise(BeforeOnGUI);
            Pass("OnGUI");
            Raise(AfterOnGUI);
            Coroutine.Pass(true);
            for (int guard = 0; guard < 16; guard++)
            {
                var due = s_pending.FindAll(p => Time.time >= p.Value);
                if (due.Count == 0) break;
                s_pending.RemoveAll(p => Time.time >= p.Value);
                foreach (var p in due) DestroyNow(p.Key);
            }
            if (s_quitAsked && !QuitRequested)
            {
                QuitRequested = true;
                // Only OnApplicationQuit is sent and every object stays alive, whereas Unity goes
                // on to destroy all objects, sending OnDisable and OnDestroy.
                foreach (var b in s_behaviours.ToArray()) if (!b.m_destroyed) Messages.Send(b, "OnApplicationQuit");
            }
        }

        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !QuitRequested) { Step(); n++; }
            return n;
        }

        public static void Reset()
        {
            foreach (var g in RootList()) DestroyNow(g);
            s_objects.Clear(); s_behaviours.Clear(); s_pending.Clear();
            Coroutine.s_all.Clear(); MonoBehaviour.ClearInvokes();
            // Random is reseeded with 0 on each Reset, so values repeat between runs, unlike
            // Unity, which seeds it differently at each start.
            Time.Reset(); PlayerPrefs.ResetCache(); Random.InitState(0);
            QuitRequested = s_quitAsked = false;
        }

        // What SceneManager.LoadScene does to the running scene: every root not marked DontDestroyOnLoad goes.
        public static void DestroyAllExceptDontDestroyOnLoad()
        {
            foreach (var g in RootList()) if (!g.m_dontDestroy) DestroyNow(g);
            Time.s_levelStart = Time.time;
        }

        static void Pass(string message)
        {
            foreach (var b in s_behaviours.ToArray())
                if (b.m_on && b.m_started && !b.m_destroyed) Messages.Send(b, message);
        }

        static void Raise(Action a)
        {
            try { a?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // as the engine does, the quit takes effect at the end of the frame that asked for it
        static bool s_quitAsked;
        internal static void RequestQuit() { s_quitAsked = true; }

        internal static void MarkDestroy(Object obj, float t) => s_pending.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.m_destroying) return;
            switch (obj)
            {
                case GameObject go:
                    go.m_destroying = true;
                    if (go.activeInHierarchy) go.Deactivate();
                    SendOnDestroy(go);
                    var t = go.transform;
                    t.m_parent?.m_children.Remove(t);
                    t.m_parent = null;
                    Kill(go);
                    s_objects.RemoveAll(g => g.m_destroyed);
                    s_behaviours.RemoveAll(b => b.m_destroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c.m_destroying = true;
                    c.SetOn(false);
                    if (c.m_awoken) Messages.Send(c, "OnDestroy");
                    c.m_gameObject.m_components.Remove(c);
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); s_behaviours.Remove(mb); }
                    break;
                default:
                    obj.m_destroying = true;
                    Messages.Send(obj, "OnDisable");
                    Messages.Send(obj, "OnDestroy");
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void SendOnDestroy(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c.m_awoken && !c.m_destroyed) { c.m_destroying = true; Messages.Send(c, "OnDestroy"); }
            foreach (var t in go.transform.m_children.ToArray()) { t.gameObject.m_destroying = true; SendOnDestroy(t.gameObject); }
        }

        static void Kill(GameObject go)
        {
            go.m_destroyed = true;
            foreach (var c in go.m_components)
            {
                c.m_destroyed = true;
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            }
            foreach (var t in go.transform.m_children) Kill(t.gameObject);
        }
    }
}
