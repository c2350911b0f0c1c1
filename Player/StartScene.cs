using UnityEngine;

// What the start scene holds and where the game's files are: the host's part, shared by the Player and the tests.
public static class StartScene
{
    public static void UsePaths(string data)
    {
        Application.dataPath = data;
        Application.streamingAssetsPath = data + "/StreamingAssets";
        Application.persistentDataPath = data + "/Persistent";
        Application.platform = RuntimePlatform.WindowsPlayer;
    }

    // game_main with the boot class and the NGUI root (its camera sees 720 UI units from top to bottom)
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
        main.AddComponent<Startup>();
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        Object.Instantiate(Resources.Load<GameObject>("anim_style_node")).name = "anim_style_node";
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
