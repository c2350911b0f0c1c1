// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event): nothing is drawn. Each OnGUI pass
// records what it would draw in GUI.drawn (kind, rect, text); the host answers buttons with GUI.PressNext(text) (a Button
// with that text returns true once in the next pass), types with Input.SetInputString (the first TextArea drawn in that
// frame takes the characters) and feeds events with Event.Enqueue (one becomes Event.current per pass).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal.textColor = other.normal.textColor; fontSize = other.fontSize; alignment = other.alignment; fontStyle = other.fontStyle; wordWrap = other.wordWrap; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle { wordWrap = true };
    }

    public sealed class GUILayoutOption { }

    public sealed class Event
    {
        static readonly Queue<Event> queue = new Queue<Event>();
        EventType raw;
        bool used;
        static Event s_current;
        public static Event current { get { GUI.Hook(); return s_current; } set => s_current = value; }
        public EventType rawType => raw;
        public EventType type { get => used ? EventType.Used : raw; set { raw = value; used = false; } }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public void Use() => used = true;
        // host: the event the next OnGUI pass sees as Event.current
        public static void Enqueue(Event e) { GUI.Hook(); queue.Enqueue(e); }
        internal static void Next() => s_current = queue.Count > 0 ? queue.Dequeue() : new Event { type = EventType.Repaint };
    }

    public static class GUI
    {
        public static readonly List<(string kind, Rect rect, string text)> drawn = new List<(string, Rect, string)>();
        static readonly List<string> pending = new List<string>(), presses = new List<string>();
        static GUISkin s_skin;
        static string typed;

        static GUI()
        {
            EngineHost.BeforeOnGUI += () => { drawn.Clear(); presses.Clear(); presses.AddRange(pending); pending.Clear(); typed = Input.inputString; Event.Next(); };
            EngineHost.AfterOnGUI += () => { presses.Clear(); typed = null; Event.current = null; };
            Event.Next();
        }
        internal static void Hook() { }
        // host: a Button drawn with this text in the next OnGUI pass returns true once
        public static void PressNext(string text) => pending.Add(text);

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get => s_skin ??= ScriptableObject.CreateInstance<GUISkin>(); set => s_skin = value; }

        internal static void Draw(string kind, Rect r, string text) => drawn.Add((kind, r, text));
        public static void Label(Rect position, string text) => Draw("Label", position, text);
        public static void Label(Rect position, string text, GUIStyle style) => Draw("Label", position, text);
        public static void Box(Rect position, string text) => Draw("Box", position, text);
        public static string TextArea(Rect position, string text)
        {
            // the frame's typed characters reach the first one drawn, as the focused one; '\b' erases one
            foreach (char c in typed ?? "") text = c != '\b' ? text + c : text.Substring(0, System.Math.Max(0, text.Length - 1));
            typed = null;
            Draw("TextArea", position, text);
            return text;
        }
        public static bool Button(Rect position, string text)
        {
            Draw("Button", position, text);
            return presses.Remove(text);
        }
    }

    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options) => GUI.Draw("BeginVertical", default, null);
        public static void EndVertical() => GUI.Draw("EndVertical", default, null);
        public static void Space(float pixels) => GUI.Draw("Space", new Rect(0, 0, 0, pixels), null);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw("Label", default, text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw("Label", default, text);
    }
}
