using UnityEngine;
using UnityEngine.SceneManagement;

// What the start scene holds and where the game's files are: the host's part, shared by the Player and the tests.
public static class StartScene
{
    // the start scene is built again whenever it is loaded (Restart does)
    static StartScene()
    {
        UnityEngine.SceneManagement.SceneManager.buildScenes.Add(Startup.ms_SceneStartup);
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += delegate (Scene scene, LoadSceneMode mode) { if (scene.name == Startup.ms_SceneStartup) Build(); };
    }

    public static void UsePaths(string data)
    {
        Application.dataPath = data;
        Application.streamingAssetsPath = data + "/StreamingAssets";
        Application.persistentDataPath = data + "/Persistent";
        Application.platform = RuntimePlatform.WindowsPlayer;
    }

    // game_main with the boot class; its NGUI root holds the loading screen (background, status line, version, title)
    // and its camera (it sees 720 UI units from top to bottom); it also holds the UI's animation styles, kept across level loads
    public static void Build()
    {
        GameObject main = new GameObject("game_main");
        GameObject ui = Child(main, "ui_root");
        ui.AddComponent<UIRoot>();
        Camera uiCam = Child(ui, "camera").AddComponent<Camera>();
        uiCam.orthographic = true;
        uiCam.orthographicSize = 1;
        uiCam.nearClipPlane = -10;
        uiCam.farClipPlane = 10;
        uiCam.gameObject.AddComponent<UICamera>();
        GameObject loading = Child(ui, "start_loading");
        Child(loading, "bg").AddComponent<UITexture>();
        Child(Child(loading, "anchor_b"), "txt").AddComponent<UILabel>();
        Child(Child(loading, "anchor_t_l"), "vers").AddComponent<UILabel>();
        Child(loading, "title");
        main.AddComponent<Startup>();
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        GameObject mask = Child(ui, "mask_ui_camera");
        mask.layer = LayerMask.NameToLayer("UI");
        mask.AddComponent<Camera>().enabled = false;
        Child(mask, "mask_ui_panel").AddComponent<UIPanel>();
        Object.Instantiate(Resources.Load<GameObject>("anim_style_node"), main.transform).name = "anim_style_node";
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
