// Stand-in for Unity's SceneManager: engine scenes are not written. A scene is known when the host lists it in
// SceneManager.buildScenes or a loaded AssetBundle holds it; loading one (Single) empties the world except the
// DontDestroyOnLoad objects, then builds the objects its bundle descriptor lists, if any.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex => SceneManager.buildScenes.IndexOf(name);
        public bool isLoaded => SceneManager.loaded.Contains(name);
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        public static readonly List<string> buildScenes = new List<string>();
        internal static readonly Dictionary<string, JsonElement> bundleScenes = new Dictionary<string, JsonElement>();
        internal static readonly List<string> loaded = new List<string>();

        // the host may build a scene's objects here (engine scenes are not written)
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene { name = loaded.Count > 0 ? loaded[0] : buildScenes.Count > 0 ? buildScenes[0] : "" };

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(buildScenes[sceneBuildIndex], mode);
        /// <summary>
        /// The scene loads at once, inside this call. Unity defers a LoadScene load to the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { if (Known(sceneName)) Load(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
            => Known(sceneName) ? new AsyncOperation(() => Load(sceneName, mode)) : null;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(buildScenes[sceneBuildIndex], mode);

        /// <summary>
        /// Only the name leaves the loaded list, and the scene's objects stay alive. Unity's
        /// UnloadScene destroys them.
        /// </summary>
        public static bool UnloadScene(string sceneName) => loaded.Remove(sceneName);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => loaded.Contains(sceneName) ? new AsyncOperation(() => loaded.Remove(sceneName)) : null;

        static bool Known(string name)
        {
            if (buildScenes.Contains(name) || bundleScenes.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineHost.DestroyAllExceptDontDestroyOnLoad();
                loaded.Clear();
            }
            loaded.Remove(name);
            loaded.Add(name);
            if (bundleScenes.TryGetValue(name, out var d) && d.TryGetProperty("objects", out var objs))
                foreach (var o in objs.EnumerateArray()) AssetFormats.BuildPrefab(o, null).transform.SetParent(null, false);
            sceneLoaded?.Invoke(new Scene { name = name }, mode);
        }
    }
}
