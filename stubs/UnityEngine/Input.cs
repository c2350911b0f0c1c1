// Stand-in for Unity's Input (keys, mouse, touches, axes): the host or a test sets the state (SetKey, SetMouse, SetTouches,
// SetAxis); a key/button change is seen as Down/Up during the first frame after it was set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static partial class Input
    {
        static readonly Dictionary<KeyCode, (bool down, int frame)> keys = new Dictionary<KeyCode, (bool, int)>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];

        // host API
        public static void SetKey(KeyCode key, bool down)
        {
            if (GetKey(key) != down) keys[key] = (down, Time.frameCount + 1);
        }
        public static void SetMouse(Vector3 position, bool down, int button = 0) { mousePosition = position; SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetTouches(params Touch[] t) => touchList = t;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && k.down;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down && k.frame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out var k) && !k.down && k.frame == Time.frameCount;
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey { get { foreach (var k in keys.Values) if (k.down) return true; return false; } }
        /// <summary>
        /// An axis never set with SetAxis reads 0 here, and a set value comes back as it was set;
        /// Unity throws an ArgumentException for an axis that is not set up in the input settings,
        /// and smooths the value by sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;

        static KeyCode Parse(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name == "up" || name == "down" || name == "left" || name == "right") name += "arrow";
            if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
