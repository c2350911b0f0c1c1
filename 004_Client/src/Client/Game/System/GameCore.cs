/*
 * Game-wide singleton component that exposes engine, resource, profiling, file-system and platform
 * services to Lua scripts. ManualRegister binds each Lua-visible name to a static callback, and
 * those callbacks read their arguments from the shared _Lua stack, where index 1 holds the calling
 * GameCore object and real arguments start at index 2. Instance state is limited to throttle
 * timestamps for garbage collection and the profiler's on/off and flush bookkeeping, which
 * LateUpdate checks every frame. Resource clean-up and Lua memory collection are triggered from
 * Lua, and each throttles itself with its own timestamp.
 */
using UnityEngine;
using System;
using UniLua;
using Game.Common;
using Engine;
using Engine.Audio;
using Engine.Effect;
using Engine.PlatExt;
using Game.Avatar;
using Engine.SimpleAI;
using Engine.Resource;
using Engine.Common;
using Game;

public class GameCore : LuaObject
{
	private string m_AppVersion = string.Empty;
    public float LuaGCInterval = 150; //unit: seconds
    /// <summary>
    /// Time.time of the last throttled Lua GC; starting at 0 means the first collection can run
    /// only once Time.time exceeds LuaGCInterval.
    /// </summary>
    private float m_LastCollectLuaTime = 0.0f;
    /// <summary>
    /// Time.time of the last Resources.UnloadUnusedAssets call made by CollectMemory.
    /// </summary>
    private float m_LastCollectTime = 0.0f;
    /// <summary>
    /// Lua binding handle that UnrefLua releases.
    /// </summary>
    private int m_pfnPlayMovie;
    /// <summary>
    /// Seconds between profiler flushes while profiling is on: 30 * 60 = 1800 s, changeable from
    /// Lua through SetProfilerOutTime.
    /// </summary>
    public static float ms_ProfilerOutTime = 30 * 60;
    private bool m_Profiling = false;
    private float m_LastProfilerOutTime = 0.0f;
	public static Action<String, String, LogType> ms_PushLogPackageFun = null;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Keeps this object alive across scene loads so the registered Lua functions stay valid
        // for the whole session.
        GameObject.DontDestroyOnLoad(this.gameObject);
        TimeControl.BaseScale = 1;
    }

    public override void UnrefLua()
    {
        // Releases this class's own binding before the base class drops the rest of its Lua
        // references.
        UnBind(ref m_pfnPlayMovie);
        base.UnrefLua();
    }
    #region lateupdate
    void LateUpdate()
    { 
        // while profiling is on, every ms_ProfilerOutTime seconds (and once when it is switched off) the records go to the log server
        if (EngineProfiler.Enable != m_Profiling || (m_Profiling && Time.realtimeSinceStartup - m_LastProfilerOutTime >= ms_ProfilerOutTime))
        {
            if (m_Profiling)
            {
                EngineProfiler.Output(StartManager.Instance.DefaultNetLog);
            }
            // Tracking the new state here means a switch from off to on outputs nothing, and a
            // switch from on to off flushes exactly once, in the branch above.
            m_Profiling = EngineProfiler.Enable;
            // Restarting the timer on each switch measures the interval from that switch: if
            // profiling is enabled at t=100, the first flush comes at t=1900 with the default 1800
            // s.
            m_LastProfilerOutTime = Time.realtimeSinceStartup;
        }
    }
    #endregion

    [Obsolete("Use LuaCommandManager.Call_EnterBattleInstead.")]
    public void EnterBattle(int battleID)
    {
        try
        {
            UniLua.ILuaState lua = LibCore.GetLuaContex().Lua;

            // Stack: [self]; GetTable(-2) then swaps the pushed key for self.EnterBattle, giving
            // [self, func].
            PushThis();

            lua.PushString("EnterBattle");
            lua.GetTable(-2);

            if (!lua.IsFunction(-1))
            {
                UnityEngine.Debug.LogWarning("not found main function in lua script. can't start game.");
                // Removes both the non-function value and self so the stack is left as it was
                // found.
                lua.Pop(2);
                return;
            }

            // Copies self as the first argument, giving [self, func, self, battleID]; PCall(2, 0,
            // 0) consumes func and both arguments.
            lua.PushValue(-2);
            lua.PushInteger(battleID);

            if (lua.PCall(2, 0, 0) != 0)
            {
                // On failure PCall leaves the error message above self; it is popped here and self
                // is popped right after.
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }

            lua.Pop(1);
        }
        catch (System.Exception ex)
        {
            GameLog.LogError(string.Format("GameCore:EnterBattle hit Exception {0}", ex.ToString()));
        }
    }

    public void CollectMemory()
    {
        // Runs at most once per 100 s of Time.time; calls made within that window do nothing.
        if (Time.time - m_LastCollectTime > 100.0f)
        {
            m_LastCollectTime = Time.time;
            Resources.UnloadUnusedAssets();
        }
    }
    
    static void LuaMemoryCollect()
    {
        // Times one full Lua collection and logs memory before and after, in kilobytes, so its
        // cost and gain show in both the game log and the profiler log.
        Timer.BeginWatch();      
        int nPreMem = LibCore.GetLuaContex().GetUsedMemory();        
        LibCore.GetLuaContex().GarbagCollect();
        int nCurMem = LibCore.GetLuaContex().GetUsedMemory();
        double cost = Timer.StopWatch();
        string log = string.Format("Collect Lua Memory Use {0} ms(mobile x7 lower than pc), Pre Mem {1}kb , Cur Mem {2}kb", cost, nPreMem, nCurMem);
        GameLog.Log(log);  
        EngineProfiler.AddLog(log);   
    }

    private void RefLuaRecurisve(LuaObject pParent)
    {
        try
        {
            // Depth-first walk: each child without a LuaObject gets a new one referenced with
            // RefLua(0), and the walk then descends into that child, so the whole subtree ends up
            // covered.
            for (int i = 0; i < pParent.transform.childCount; i++)
            {
                Transform child = pParent.transform.GetChild(i); 
                LuaObject comp = child.GetComponent<LuaObject>();
                if(comp == null)
                {
                    comp = child.gameObject.AddComponent<LuaObject>();
                    comp.RefLua(0);
                } 
                RefLuaRecurisve(comp);
            }
        }
        catch (System.Exception ex)
        {
            GameLog.LogError(string.Format("GameCore:EnterBattle hit Exception {0}", ex.ToString()));
        }
    }

    public void ClearResources()
    {
        try
        {
            // Managers are cleared in sequence inside one try, so an exception from one skips
            // every manager after it.
            BetterListConfig.Clear();
            AvatarSpawnManager.Instance.UnloadUnused();
            AudioManager.Instance.UnloadUnused();
            EffectSpawmManager.Instance.UnloadUnused();
        }
        catch (System.Exception ex)
        {
            Debug.Log("GameCore::ClearResources hit Exception " + ex.ToString());
        }
    }

    
    public string GetIdfaInfo ()
    {
        return PluginTool.Instance.GetIdfaInfo();
    }

    public void UnloadResources(bool unloadCore = false)
    {
        try
        {
            // Pooled objects and assets are released before ResourceManager and
            // Resources.UnloadUnusedAssets, so that anything they were still holding can be freed
            // in the same pass.
            ObjSpawnManager.Instance.UnloadUnused();
            AssetSpawnManager.Instance.UnloadUnused();
            ResourceManager.Instance.UnloadUnused(unloadCore);
            Resources.UnloadUnusedAssets();
        }
        catch (System.Exception ex)
        {
            Debug.Log("GameCore::UnloadResources hit Exception " + ex.ToString());
        }
    }

    public static void OutputResource()
    {
    }

    protected override void ManualRegister()
    {
        // Each string is the name Lua scripts call on this object; renaming one breaks every
        // script that uses the old name.
        base.ManualRegister();
        AddFunction("SetTimeScale", Lua_SetTimeScale);
        AddFunction("GetRealtimeSinceStartup", Lua_GetRealtimeSinceStartup);
        AddFunction("RefLuaRecurisve", Lua_RefLuaRecurisve);
        AddFunction("Quit", Lua_Quit);
        AddFunction("DoNguiPrint", Lua_DoNguiPrint);
        AddFunction("ShowConsole", Lua_ShowConsole);
        AddFunction("SetAutoNguiPrint", Lua_SetAutoNguiPrint);
        AddFunction("SetMetaEnable", Lua_SetMetaEnable);
        AddFunction("ClearResource", Lua_ClearResource);
        AddFunction("UnloadResource", Lua_UnloadResource);        
        AddFunction("LuaMemoryCollect", Lua_LuaMemoryCollect);
        AddFunction("NetworkReachability", Lua_NetworkReachability);
        AddFunction("GetRandomSafePos", Lua_GetRandomSafePos);
        AddFunction("IsSafePos", Lua_IsSafePos);
        AddFunction("GetRuntimePlatform", Lua_GetRuntimePlatform);
        AddFunction("SetResouresPath", Lua_SetResouresPath);
        AddFunction("GetResouresPath", Lua_GetResouresPath);
        AddFunction("SetAssetBundleLoadCount", Lua_SetAssetBundleLoadCount);
        AddFunction("SetResFrameLoadCount", Lua_SetResFrameLoadCount);       
        AddFunction("ContainRes", Lua_ContainRes);       
        AddFunction("PreloadUITextures", Lua_PreloadUITextures);
        AddFunction("GetIdfaInfo", Lua_GetIdfaInfo);
        AddFunction("GetDataDir", Lua_GetDataDir);
        AddFunction("GetBundleIdentifier", Lua_GetBundleIdentifier);
        AddFunction("GetDeviceName", Lua_GetDeviceName);
        AddFunction("GetOS", Lua_GetOS);
        AddFunction("SetStaticProperty", Lua_SetStaticProperty);
        AddFunction("SetProfilerEnable", Lua_SetProfilerEnable);
        AddFunction("SendProfilerLog", Lua_SendProfilerLog);
        AddFunction("OnLoadingBegin", Lua_OnLoadingBegin);
        AddFunction("OnLoadingEnd", Lua_OnLoadingEnd);
        AddFunction("SetProfilerOutTime", Lua_SetProfilerOutTime);
        AddFunction("InitLKFileManager", Lua_InitLKFileManager);
        AddFunction("FinalLKFileManager", Lua_FinalLKFileManager);
        AddFunction("InsertLKFile", Lua_InsertLKFile);
        AddFunction("InsertUpdateLKFiles", Lua_InsertUpdateLKFiles);
        AddFunction("SetMaxLogErrorCount", Lua_SetMaxLogErrorCount);
        AddFunction("EnableErrorLog", Lua_EnableErrorLog);
        AddFunction("GetMd5", Lua_GetMd5);
        AddFunction("InitTransMap", Lua_InitTransMap);
        AddFunction("DevTool", DevTool);
        AddFunction("OpenUrl", Lua_OpenUrl);
        AddFunction("ShowCancelAndOther", Lua_ShowCancelAndOther);
        AddFunction("ShowCancelAndOtherEx", Lua_ShowCancelAndOtherEx);
    }
    
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int DevTool(IntPtr l)
    {
        // Argument 2 selects the command and argument 3 is its boolean switch; unknown command
        // names do nothing and still return no values.
        string cmdNameStr = _Lua.L_CheckString(2);

        if (cmdNameStr == "lua")
        {
            var obj = GameObject.Find("game_main");
            if (obj == null)
            {
                Debug.LogError("@ GameCore:DevTool() error, cannot find obj named: game_main");
                return 0;
            }

            var data = _Lua.ToBoolean(3);
            // The "lua" and "fps" commands forward the flag by SendMessage to the object named
            // game_main, so that object must be in the scene.
            obj.SendMessage("SetLuaProfiler", data);
        }
        else if (cmdNameStr == "fps")
        {
            var obj = GameObject.Find("game_main");
            if (obj == null)
            {
                Debug.LogError("@ GameCore:DevTool() error, cannot find obj named: game_main");
                return 0;
            }

            var data = _Lua.ToBoolean(3);
            obj.SendMessage("SetFpsActive", data);
        }
        else if (cmdNameStr == "cmd")
        {
            var data = _Lua.ToBoolean(3);
            // The "cmd" command sets the in-game console's visibility directly, unlike
            // ShowConsole, which toggles it.
            SingletonMonoBehaviour<GameConsole>.Instance.Enable = data;
        }
        else if (cmdNameStr == "error")
        {            
            IntPtr nBefore = new System.IntPtr(0x49b43abc);
            LKFileSystemMgr.GetData(nBefore, "");
        }
     
        return 0;
    }   
    
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_EnableErrorLog(IntPtr l)
    {
        bool bEnable = true;
        // Reads the top of the stack rather than a fixed index: when called with no argument the
        // top is self, not a boolean, so logging is enabled.
        if (_Lua.Type(-1) == LuaType.Boolean)
        {
            bEnable = _Lua.ToBoolean(-1);
        }
        NetLog.EnableLog = bEnable;
        return 0;
    }
    
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetMaxLogErrorCount(IntPtr l)
    {
        int nFailureCount = 10;
        // Defaults to 10 when the top of the stack is not a number; fractional values are
        // truncated by the int cast, so 3.7 becomes 3.
        if (_Lua.Type(-1) == LuaType.Number)
        {
            nFailureCount = (int)_Lua.ToNumber(-1);
        }
        NetLog.MaxFailureCount = nFailureCount;
        return 0;
    }    
    
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetTimeScale(IntPtr l)
    {
        // L_CheckNumber raises a Lua error if argument 2 is not a number, so an invalid call never
        // reaches BaseScale.
        float scale = (float)_Lua.L_CheckNumber(2);
        TimeControl.BaseScale = scale;
        return 0;
    }   

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetRealtimeSinceStartup(IntPtr l)
    {
        _Lua.PushNumber(Time.realtimeSinceStartup);
        return 1;
    }   
 
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RefLuaRecurisve(IntPtr l)
    {        
        // Returns with no effect unless argument 1 is a GameCore and argument 2 resolves to a
        // LuaObject.
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        if (self == null)
        {
            return 0;
        }       

        LuaObject pParent = GetLuaObject(_Lua, 2);
        if (pParent != null)
        { 
            self.RefLuaRecurisve(pParent);
        }        

        return 0;
    }    

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_Quit(IntPtr l)
    {
        Application.Quit();
        return 0;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_DoNguiPrint(IntPtr l)
    {
        string str = _Lua.L_CheckString(2);
        NGUIDebug.Log(str);
        return 0;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ShowConsole(IntPtr l)
    {
        // Toggles rather than sets, so two calls restore the original state.
        SingletonMonoBehaviour<GameConsole>.Instance.Enable = !SingletonMonoBehaviour<GameConsole>.Instance.Enable;
        return 0;
    }	
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetAutoNguiPrint(IntPtr l)
    {
        return 0;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetMetaEnable(IntPtr l)
    {
        return 0;
    }    
	
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ClearResource(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        if (self != null)
        {
            self.ClearResources();
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetIdfaInfo(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        string idfa = "";
        if (self != null)
        {            
            // Pushes an empty string when argument 1 is not a GameCore, so Lua always receives a
            // string.
            idfa = self.GetIdfaInfo();

        }
        _Lua.PushString(idfa);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetDataDir(IntPtr nPtr)
    {
   
        string data = PluginTool.Instance.GetDataDir();
        _Lua.PushString(data);
        return 1;
    }
      
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetBundleIdentifier(IntPtr nPtr)
    {      
		string data = Application.bundleIdentifier;
		_Lua.PushString(data);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetDeviceName(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        string sDeviceName = SystemInfo.deviceModel;
        _Lua.PushString(sDeviceName);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetOS(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        string strOS = SystemInfo.operatingSystem;
        _Lua.PushString(strOS);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UnloadResource(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        if (self != null)
        {
            self.UnloadResources();
        }
        return 0;
    }        
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_LuaMemoryCollect(IntPtr l)
    {
        GameCore self = LuaObject.GetLuaObject(_Lua, 1) as GameCore;
        if (self == null)
        {
            return 0;
        }

        // Throttled by LuaGCInterval (150 s by default) on Time.time; calls made within the
        // interval return without collecting.
        if (Time.time - self.m_LastCollectLuaTime > self.LuaGCInterval)
        {
            self.m_LastCollectLuaTime = Time.time;
            LuaMemoryCollect();
        }
        return 0;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_NetworkReachability(IntPtr l)
    {
        // Pushes Unity's NetworkReachability as an integer: 0 for not reachable, 1 for a carrier
        // data network, 2 for a local area network.
        _Lua.PushInteger((int)Application.internetReachability);
        return 1;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_IsSafePos(IntPtr l)
    {
        // ToNumber yields 0 for missing or non-number arguments, so omitted coordinates are
        // treated as 0.
        float x = (float)_Lua.ToNumber(2);
        float y = (float)_Lua.ToNumber(3);
        float z = (float)_Lua.ToNumber(4);

        // A position is reported safe exactly when SimpleWorld does not mark it as blocked.
        bool safe = !SimpleWorld.Instance.IsBlocked(new Vector3(x, y, z));
        _Lua.PushBoolean(safe);
        return 1;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetRandomSafePos(IntPtr l)
    {
        float curX = (float)_Lua.ToNumber(2);
        float curY = (float)_Lua.ToNumber(3);
        float curZ = (float)_Lua.ToNumber(4);
        float range = (float)_Lua.ToNumber(5);
        // Half the scene's side length: with CellSize 2 and 100 cells per side this is 100, so
        // whole-scene candidates fall in [-100, 100] on x and z around the origin.
        float halfSceneOffset = 0.5f * SimpleWorld.Instance.CellSize * SimpleWorld.Instance.m_numberOfSide;

        // Makes up to 30 random attempts. If none is unblocked, the loop ends and the last
        // candidate is returned anyway.
        int maxTmies = 30;
        Vector3 off = Vector3.zero;
        while (maxTmies > 0)
        {
            --maxTmies;
            // A negative range means search the whole scene; otherwise candidates lie within range
            // of (curX, curZ) on each axis.
            if (range < 0.0f)
            {
                off.x = UnityEngine.Random.Range(-halfSceneOffset, halfSceneOffset);
                off.z = UnityEngine.Random.Range(-halfSceneOffset, halfSceneOffset);
            }
            else
            {
                off.x = curX + UnityEngine.Random.Range(-range, range);
                off.z = curZ + UnityEngine.Random.Range(-range, range);
            }

            if (!SimpleWorld.Instance.IsBlocked(off) && (range < 0.0f || (Math.Abs(curX - off.x) <= range && Math.Abs(curZ - off.z) <= range)))
            {
                break;
            }
        }

        // off.y is never assigned, so the y value returned is always 0; the three numbers are the
        // x, y, z results.
        _Lua.PushNumber(off.x);
        _Lua.PushNumber(off.y);
        _Lua.PushNumber(off.z);
        return 3;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetRuntimePlatform(IntPtr l)
    {
        // Pushes Unity's RuntimePlatform enum value as an integer.
        _Lua.PushInteger((int)Application.platform);
        return 1; 
	}
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetResouresPath(IntPtr nPtr)
    {
        // Argument 2 is the loader type and argument 3 is the path stored for that loader.
        int nLoadType = _Lua.ToInteger(2);
        string strPath = _Lua.ToString(3);
        SingletonMonoBehaviour<ResourceManager>.Instance.SetLoaderResPath(nLoadType, strPath);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetResouresPath(IntPtr nPtr)
    {
        int nLoadType = _Lua.ToInteger(2);
        string strPath = SingletonMonoBehaviour<ResourceManager>.Instance.GetLoaderResPath(nLoadType);
        _Lua.PushString(strPath);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetAssetBundleLoadCount(IntPtr nPtr)
    {
        int nCount = _Lua.ToInteger(2);
        AssetBundleLoader.LoadCountPerFrame = nCount;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetResFrameLoadCount(IntPtr nPtr)
    {
        int nCount = _Lua.ToInteger(2);
        ResourceManager.FrameLoad = nCount;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ContainRes(IntPtr nPtr)
    {
        // Argument 2 is the resource name and argument 3 is its numeric type; both go into the
        // handle used for the lookup.
        string strName = _Lua.ToString(2);
        int nType = _Lua.ToInteger(3);
        ResHandle res = ResHandle.CreateResHandle(strName, nType);
        bool bContainer = SingletonMonoBehaviour<ResourceManager>.Instance.ContainRes(res);
        _Lua.PushBoolean(bContainer);
        return 1; 
    }    
    
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_PreloadUITextures(IntPtr nPtr)
    {
        int nIndex = 1;
        // Argument 2 is the count and the names follow it: a count of 2 reads names from indices 3
        // and 4. A count of 0 or less preloads nothing.
        int nCount = _Lua.ToInteger(++nIndex);
        if(nCount > 0)
        {
            for (int i = 0; i < nCount; i++)
            {
                string strName = _Lua.ToString(++nIndex);
                SingletonMonoBehaviour<ResourceManager>.Instance.PreloadUnpackTexture(ResHandle.CreateResHandle(strName, EResType.UITexture));
            }
        }        
        return 0; 
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetStaticProperty(IntPtr nPtr)
    {
        // Arguments 2 to 5 are assembly, class, property and value, all read as strings; the
        // boolean result is returned to Lua, and a warning is logged on failure.
        int nIndex = 2;
        string assemblyName = _Lua.ToString(nIndex++);
        string className = _Lua.ToString(nIndex++);
        string propertyName = _Lua.ToString(nIndex++);
        string val = _Lua.ToString(nIndex++);
        bool bRes = AssemblyHelper.SetStaticProperty(assemblyName, className, propertyName, val);
        if (!bRes)
        {
            Debug.LogWarning(string.Format("GameCore::SetStaticProperty faild {0}, {1}, {2}, {3}", assemblyName, className, propertyName, val));
        }
        _Lua.PushBoolean(bRes);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetProfilerEnable(IntPtr nPtr)
    {
        bool bEnable = _Lua.ToBoolean(2);
        EngineProfiler.Enable = bEnable;      
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SendProfilerLog(IntPtr nPtr)
    {
        string sLog = _Lua.ToString(2);
        EngineProfiler.AddLog(sLog);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_OnLoadingBegin(IntPtr nPtr)
    {
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_OnLoadingEnd(IntPtr nPtr)
    {
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetProfilerOutTime(IntPtr nPtr)
    {
        // Changes the shared interval read by LateUpdate, so the new value applies from its next
        // check.
        ms_ProfilerOutTime = (float)_Lua.ToNumber(2);
        return 0;
    }
	
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_InitLKFileManager(IntPtr l)
    {
        // Argument 2 is passed to LKFileSystemMgr.Init; the result is returned to Lua as a
        // boolean.
        bool bCrypt = _Lua.ToBoolean(2);

        bool bRet = LKFileSystemMgr.Init(bCrypt);
        _Lua.PushBoolean(bRet);
        return 1;
    }
    
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_FinalLKFileManager(IntPtr l)
    {
        bool bRet = LKFileSystemMgr.Final();
        _Lua.PushBoolean(bRet);
        return 1;
    }
    
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_InsertLKFile(IntPtr l)
    {
        // Arguments 2 to 4 are passed unchanged to InsertFile in the same order, and its boolean
        // result is returned.
        string before_file = _Lua.ToString(2);
        string after_file = _Lua.ToString(3);
        string fileSign = _Lua.ToString(4);

        bool bRet = LKFileSystemMgr.InsertFile(before_file, after_file, fileSign);

        _Lua.PushBoolean(bRet);

        return 1;

    }
    
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_InsertUpdateLKFiles(IntPtr l)
    {
        string serverFile = _Lua.ToString(2);
        string clientFile = _Lua.ToString(3);

        // Both names are resolved through GetClientDir before StartManager receives them, so Lua
        // passes names rather than full paths.
        serverFile = PluginTool.Instance.GetClientDir(serverFile);
        clientFile = PluginTool.Instance.GetClientDir(clientFile);
        
        StartManager.Instance.InsertLKFiles(serverFile, clientFile);

        return 0;
    }
    
	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetMd5(IntPtr l)
    {
        // Returns the digest produced by Util.md5 for the string in argument 2.
        string strData = _Lua.ToString(2);

        string md5 = Util.md5(strData);

        _Lua.PushString(md5);

        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_OpenUrl(IntPtr l)
    {
        string strUrl = _Lua.ToString(2);
        Application.OpenURL(strUrl);

        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_InitTransMap(IntPtr l)
    {
        // Passes true to InitTransMap and returns no values.
        AnimationControl.InitTransMap(true);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ShowCancelAndOther(IntPtr l)
    {
        string title = StartManager.Instance.GetConstText("QuitGame");
        string msg = "";
        // Button labels fall back to an empty string if the text lookup returns null; no callbacks
        // are passed, so the dialog takes no action of its own.
        string btn1 = StartManager.Instance.GetConstText("Exit") ?? "";
        string btn2 = StartManager.Instance.GetConstText("Continue") ?? "";
        PluginTool.Instance.ShowCancelAndOther(title, msg, btn1, btn2, null, null);

        return 0;
    }

    static private string CoverToConstText(string str)
    {
        // A leading '@' marks a text key: "@Exit" becomes GetConstText("Exit"). Any other string,
        // and null or empty input, is returned unchanged.
        string result = str;
        if (!string.IsNullOrEmpty(str) && str.Length > 0)
        {
            if (str[0] == '@')
            {
                result = StartManager.Instance.GetConstText(str.Substring(1));
            }
        }
        return result;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ShowCancelAndOtherEx(IntPtr l)
    {
        // Reads six strings from arguments 2 to 7, in this order: title, message, three buttons,
        // banner. Each may be a literal or an '@' text key.
        int nIndex = 1;
        string title = CoverToConstText(_Lua.ToString(++nIndex));
        string msg = CoverToConstText(_Lua.ToString(++nIndex));
        string btn1 = CoverToConstText(_Lua.ToString(++nIndex));
        string btn2 = CoverToConstText(_Lua.ToString(++nIndex));
        string btn3 = CoverToConstText(_Lua.ToString(++nIndex));
        string banner = CoverToConstText(_Lua.ToString(++nIndex));
        PluginTool.Instance.ShowCancelAndOther(title, msg, btn1, btn2, btn3, banner);

        return 0;
    }
}
