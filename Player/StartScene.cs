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

    public static void Build()
    {
        new GameObject("game_main").AddComponent<Startup>();
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        Object.Instantiate(Resources.Load<GameObject>("anim_style_node")).name = "anim_style_node";
    }
}
