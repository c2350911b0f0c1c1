using UnityEngine;
using UniLua;
using Engine.Resource;
using Game.Common;
using Engine.CALTENO;

// The boot class on the start scene's `game_main` object: shows the start screen, installs the data on the first
// start, gets the server info and the update (StartManager), then brings Lua up, hands the managers to Lua,
// runs the entry script and drives what the code expects to be driven each frame.
public class Startup : MonoBehaviour
{
    public static string ms_SceneStartup = "startup";
    public static string ms_EntryScript = "main.lua";
    public static int DefaultScreenWidth;
    public static int DefaultScreenHeight;
    public static int LastScreenWidth;
    public static int LastScreenHeight;
    public static bool IsOpenCrasheye;

    private bool m_FpsActive;
    private float m_Fps;

    void Awake()
    {
        DefaultScreenWidth = Screen.width;
        DefaultScreenHeight = Screen.height;
        gameObject.AddComponent<SdkReceive>();
    }

    void Start()
    {
        StartManager.Instance.Init(transform.Find("ui_root").GetComponent<UIRoot>());
        UIStartmanager.Instance.InitUI();
        StartManager.Instance.ShowUI(null);
        if (StartManager.Instance.CompareSetupVers())
        {
            StartManager.Instance.SetInstallFinishDelegate(OnInstalled);
            StartManager.Instance.InstallBegin();
        }
        else
        {
            AcqServerInfo();
        }
    }

    // the installed LKUpdate/<pack>/ folders go into the LKFile/<pack>/ packs, as an upgrade's do
    void OnInstalled()
    {
        StartManager.Instance.InstallLoad();
        StartManager.Instance.InsertLKFiles(PluginTool.Instance.GetClientDir(PluginTool.ms_LKUpdate), PluginTool.Instance.GetClientDir(PluginTool.ms_LKFile));
        AcqServerInfo();
    }

    void AcqServerInfo()
    {
        StartManager.Instance.SetAcqServerInfoFinishDelegate(Upgrade);
        StartManager.Instance.AcqServerInfoBegin();
    }

    // the game config just fetched applies from now on, as game_def.xml does
    void Upgrade()
    {
        GameConfig.Load();
        StartManager.Instance.SetUpgradeFinishDelegate(StartGame);
        StartManager.Instance.UpgradeBegin();
    }

    // the installed data is in place: the resource layer comes up (its loader reads the packs once), then Lua
    void StartGame()
    {
        ResourceManager.Instance.Init();
        if (!LibCore.Init())
        {
            Debug.LogError("Startup: LibCore.Init failed");
            return;
        }
        // the UI window states live under the scene's NGUI root; the middle-layer panels shown or hidden keep the current
        // state's panel stack
        CALTENOManager.Instance.Init(transform.Find("ui_root").GetComponent<UIRoot>());
        CALTENORoot.ms_ShowCallback = CALTENOManager.Instance.OnPanelShow;
        CALTENORoot.ms_HideCallback = CALTENOManager.Instance.OnPanelHide;
        RegisterManagers();
        gameObject.AddComponent<RuntimeEditor>();
        LuaContex contex = LibCore.GetLuaContex();
        gameObject.AddComponent<GameCore>().PushThis();
        contex.Lua.SetGlobal("GameCore");
        contex.DoFile(contex.RootPath + contex.ScriptPath + ms_EntryScript);
        LibCore.AutoDoFile();
    }

    static void RegisterManagers()
    {
        LuaUtil.RegisterManager("LuaPlayerPrefs", LuaSingleton<LuaPlayerPrefs>.Instance);
        LuaUtil.RegisterManager("LuaSdkManager", LuaSingleton<LuaSdkManager>.Instance);
        LuaUtil.RegisterManager("LuaUserIconManager", LuaSingleton<LuaUserIconManager>.Instance);
        LuaUtil.RegisterManager("LuaNormalSpawnManager", LuaSingleton<LuaNormalSpawnManager>.Instance);
        LuaUtil.RegisterManager("LuaAudioManager", LuaSingleton<LuaAudioManager>.Instance);
        LuaUtil.RegisterManager("LuaEffectManager", LuaSingleton<LuaEffectManager>.Instance);
        LuaUtil.RegisterManager("LuaCameraManager", LuaSingleton<LuaCameraManager>.Instance);
        LuaUtil.RegisterManager("LuaSceneManager", LuaSingleton<LuaSceneManager>.Instance);
        LuaUtil.RegisterManager("LuaStartManager", LuaSingleton<LuaStartManager>.Instance);
        LuaUtil.RegisterManager("LuaInputManager", LuaSingleton<LuaInputManager>.Instance);
        LuaUtil.RegisterManager("LuaResourcesManager", LuaSingleton<LuaResourcesManager>.Instance);
        LuaUtil.RegisterManager("CALTENOManager", LuaSingleton<CALTENOManager>.Instance);
        LuaUtil.RegisterManager("LuaScenarioManager", LuaSingleton<LuaScenarioManager>.Instance);
        LuaUtil.RegisterManager("LuaQualityManager", LuaSingleton<LuaQualityManager>.Instance);
    }

    void Update()
    {
        m_Fps = Time.deltaTime > 0 ? 1f / Time.deltaTime : 0;
        if (LibCore.Inited) LuaSingleton<EntityManager>.Instance.Update(Time.deltaTime);
    }

    void SetLuaProfiler(bool active)
    {
        LuaProfiler profiler = GetComponent<LuaProfiler>();
        if (profiler == null)
        {
            profiler = gameObject.AddComponent<LuaProfiler>();
        }
        profiler.enabled = active;
    }

    void SetFpsActive(bool active)
    {
        m_FpsActive = active;
    }

    void OnGUI()
    {
        if (m_FpsActive)
        {
            GUI.Label(new Rect(0, 0, 120, 20), string.Format("fps {0:0.0}", m_Fps));
        }
    }

    void OnQuitGame(string msg)
    {
        Application.Quit();
    }
}
