// Stand-in for Unity's Debug (console), Time (advanced only by EngineHost's fixed step), Application (settings the
// host gives), PlayerPrefs (a text file under persistentDataPath) and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public static partial class Debug
    {
        public static bool isDebugBuild { get; set; }
        [ThreadStatic] static bool s_inCallback;
        static readonly object s_lock = new object();
        internal static void Write(LogType type, object message, string stack = "")
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            lock (s_lock) Console.Out.WriteLine(prefix + text + (type == LogType.Exception && stack.Length > 0 ? "\n" + stack : ""));
            if (s_inCallback) return;
            s_inCallback = true;
            try { Application.RaiseLog(text, stack, type); }
            catch (Exception e) { lock (s_lock) Console.Out.WriteLine("Error: " + e); }
            finally { s_inCallback = false; }
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().FullName + ": " + e.Message, e.StackTrace ?? "");
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
        /// <summary>
        /// Draws nothing, whereas Unity shows the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public static partial class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad => time - s_levelStart;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Returns the raw deltaTime, while Unity returns a smoothed average of recent frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        internal static float s_levelStart;
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step; deltaTime = step * timeScale;
            unscaledTime += step; realtimeSinceStartup += step; time += deltaTime;
        }
        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = s_levelStart = 0;
            frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f;
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
        static string s_dataPath = Directory.GetCurrentDirectory().Replace('\\', '/');
        static string s_persistent, s_streaming, s_temp;
        public static string dataPath { get => s_dataPath; set => s_dataPath = value; }
        public static string persistentDataPath { get => s_persistent ?? s_dataPath + "/Persistent"; set => s_persistent = value; }
        public static string streamingAssetsPath { get => s_streaming ?? s_dataPath + "/StreamingAssets"; set => s_streaming = value; }
        public static string temporaryCachePath { get => s_temp ?? s_dataPath + "/Temp"; set => s_temp = value; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Fixed values: the code always sees itself as a built player in play mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.game.client";
        public static string bundleIdentifier { get => identifier; set => identifier = value; }
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Only logs the address, whereas Unity opens it in the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() { if (QuitWanted()) EngineHost.RequestQuit(); }
    }

    public static partial class PlayerPrefs
    {
        static readonly Dictionary<string, KeyValuePair<char, string>> s_values = new Dictionary<string, KeyValuePair<char, string>>();
        static string s_loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, KeyValuePair<char, string>> Values
        {
            get
            {
                var path = FilePath;
                if (s_loadedFrom == path) return s_values;
                s_values.Clear(); s_loadedFrom = path;
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        var p = line.Split('\t');
                        if (p.Length == 3 && p[0].Length == 1) s_values[Unescape(p[1])] = new KeyValuePair<char, string>(p[0][0], Unescape(p[2]));
                    }
                return s_values;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c); }
                else b.Append(c);
            }
            return b.ToString();
        }
        /// <summary>
        /// Every Set rewrites the whole file at once. Unity keeps changes in memory until Save or
        /// application quit.
        /// </summary>
        static void Set(string key, char type, string value) { Values[key] = new KeyValuePair<char, string>(type, value); Save(); }
        static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v.Key == type ? v.Value : null;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static int GetInt(string key, int defaultValue = 0) { var s = Get(key, 'i'); return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture); }
        public static float GetFloat(string key, float defaultValue = 0) { var s = Get(key, 'f'); return s == null ? defaultValue : float.Parse(s, CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            var path = FilePath; var v = Values;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var b = new StringBuilder();
            foreach (var kv in v) b.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            File.WriteAllText(path + ".tmp", b.ToString(), new UTF8Encoding(false));
            File.Move(path + ".tmp", path, true);
        }
        internal static void ResetCache() { s_values.Clear(); s_loadedFrom = null; }
    }
}
