/*
 * Exposes scene loading and scene settings to Lua. Each registered function checks that argument 1
 * is this manager (except SetSceneVisible and GetToSName), then calls SceneManager.Instance. Lua
 * completion callbacks are saved as registry references and run later from the delegate
 * SceneManager invokes. Plain loads put their references in a static FIFO queue that completions
 * drain oldest first. Additive loads capture their own reference in the closure. SetTimeOfScene
 * keeps its reference in an instance field that unregistering also releases.
 */
using System;
using System.Collections.Generic;
using Game.Common;
using Object = UnityEngine.Object;
using UniLua;
using UnityEngine;


public class LuaSceneManager : LuaSingleton<LuaSceneManager>
{
    /// <summary>
    /// Used as the table index for L_Ref, RawGetI and L_Unref, so callback references are stored in
    /// and read from the same table.
    /// </summary>
    private const int LUA_REGISTRYINDEX = -10000;

    /// <summary>
    /// Registry reference to the pending SetTimeOfScene callback. Zero means none is held, because
    /// Call_LoadLevelCallback skips zero and resets the field to zero after calling.
    /// </summary>
    private int m_pfnSetTos;

    /// <summary>
    /// Static and single-valued: a later call replaces the earlier callback. It runs when a queued
    /// load reference no longer resolves to a function.
    /// </summary>
    public static void SetExceptionCallback(Action callback)
    {
        m_ExceptionCallback = callback;
    }

    protected override void ManualRegister()
    {
        base.ManualRegister();

        base.AddFunction("LoadLevel", Lua_LoadLevel);
        base.AddFunction("LoadLevelAdditive", Lua_LoadLevelAdditive);
        base.AddFunction("DestroyLevelAdditive", Lua_DestroyLevelAdditive);
        base.AddFunction("SetSceneVisible", Lua_SetSceneVisible);
        base.AddFunction("SetMaxExistSubScene", Lua_SetMaxExistSubScene);
        base.AddFunction("SetTimeOfScene", Lua_SetTimeOfScene);
        base.AddFunction("GetToSName", Lua_GetToSName);
        base.AddFunction("SetManualActive", Lua_SetManualActive);
    }

    /// <summary>
    /// Releases the SetTimeOfScene callback reference before the base unregistration.
    /// </summary>
    protected override void ManualUnRegister()
    {
        UnBind(ref m_pfnSetTos);
        base.ManualUnRegister();
    }


    /// <summary>
    /// L_CheckInteger raises a Lua error for a non-numeric argument 2, so the call never reaches
    /// SceneManager in that case.
    /// </summary>
    [MonoPInvokeCallback(typeof (LuaAPI.lua_CFunction))]
    static private int Lua_SetMaxExistSubScene(System.IntPtr l)
    {
        var self = GetLuaObject(_Lua, 1) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }

        var num = _Lua.L_CheckInteger(2);
        SceneManager.Instance.SetMaxExistSubScene(num);

        return 0;
    }

    /// <summary>
    /// The path is required. The active flag goes through ToBoolean, so nil or an omitted argument
    /// means false.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static private int Lua_SetManualActive(System.IntPtr l)
    {
        var self = GetLuaObject(_Lua, 1) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }

        var path = _Lua.L_CheckString(2);
        var active = _Lua.ToBoolean(3);
        SceneManager.Instance.SetManualActive(path,active);

        return 0;
    }

    #region AsyncLoadLevel
    static private System.Action m_ExceptionCallback;

    /// <summary>
    /// Static, so all LoadLevel requests share one queue. It is created on the first enqueue.
    /// </summary>
    static private Queue<int> m_LoadTaskFunc;






    //将加载回调的引用加入队列
    private static bool EnqueueLoadTaskFunc(int pfn)
    {
        if (m_LoadTaskFunc == null)
            m_LoadTaskFunc = new Queue<int>();

        m_LoadTaskFunc.Enqueue(pfn);

        return true;
    }

    //取出最早加入的加载回调引用,没有则返回-1
    private static int DeQueueLoadTaskFunc()
    {
        // A queue that was never created is treated the same as an empty one.
        if (m_LoadTaskFunc == null)
            return -1;

        if (m_LoadTaskFunc.Count == 0)
            return -1;

        return m_LoadTaskFunc.Dequeue();
    }



    /// <summary>
    /// Expected arguments: self, path (required), root name, asset type tag, asset name tag, then
    /// the callback at index 6. Because i is pre-incremented from 0, these map to indices 1 through
    /// 6.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static private int Lua_LoadLevel(System.IntPtr l)
    {

		int i = 0;
		LuaSceneManager self = GetLuaObject(_Lua, ++i) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }

		string path = _Lua.L_CheckString(++i);
		string rootName = _Lua.ToString(++i);
	    string assetTypeTag = _Lua.ToString(++i);
	    string assetNameTag = _Lua.ToString(++i);



        if (_Lua.Type(++i) != LuaType.Function)
        {
            GameLog.LogError("Call loadlevel failed,target type  is not function.");
            return 0;
		}


        // L_Ref pops and stores whatever is on top of the stack. The callback must therefore be
        // the last argument, so with exactly six arguments the function at index 6 is the one
        // stored.
        var pfn = _Lua.L_Ref(LUA_REGISTRYINDEX);
        if (!EnqueueLoadTaskFunc(pfn))
        {
            Debug.LogError("GameCore:LoadLevel exception,can't enqueue a task to que!");
            return 0;
        }

        // The completion delegate dequeues the oldest reference rather than the one created in
        // this call. Callbacks therefore pair with completions in request order: loads A then B
        // give A's callback to the first completion. The value SceneManager.LoadLevel returns
        // becomes the Lua result count.
        return SceneManager.Instance.LoadLevel(path, rootName, assetTypeTag, assetNameTag, delegate
        {
            int nTopPfn = DeQueueLoadTaskFunc();
            if (nTopPfn == -1)
            {
                Debug.LogError("GameCore:LoadLevel exception,can't get a value from top,contract jdoe.");
                return;
            }

            self.Call_LoadLevelCallback(ref nTopPfn, "");
        });
    }

    /// <summary>
    /// 场景创建完毕调用此函数
    /// </summary>
    /// <param name="pfnLoaded"></param>
    /// <param name="szError"></param>
    private void Call_LoadLevelCallback(ref int pfnLoaded, string szError = "")
    {
        // A zero reference does nothing. Otherwise the registry value is fetched. If it is not a
        // function, the reference is released, zeroed and the exception callback runs. If it is,
        // the error text (nil when null) is passed as its single argument. The reference is then
        // unreferenced and the caller's variable set to 0 through ref, so it cannot be released
        // twice.
        try
        {
            if (pfnLoaded != 0)
            {
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(LUA_REGISTRYINDEX, pfnLoaded);
                if (lua.Type(-1) != LuaType.Function)
                {
                    Debug.LogError("@GameCore:Call_LoadLevelCallback exception!" + lua.Type(-1));
                    lua.Pop(1);
                    lua.L_Unref(LUA_REGISTRYINDEX, pfnLoaded);
                    pfnLoaded = 0;

                    if (m_ExceptionCallback != null)
                        m_ExceptionCallback();
                    return;
                }

                if (szError == null)
                {
                    lua.PushNil();
                }
                else
                {
                    lua.PushString(szError);
                }
                if (lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError("GameCore:Call_LoadLevelCallback --------------------------------- " + _Lua.ToString(-1));
                    lua.Pop(1);
                }

                lua.L_Unref(LUA_REGISTRYINDEX, pfnLoaded);
                pfnLoaded = 0;
            }
        }
        catch (System.Exception e)
        {
            GameLog.LogError(string.Format("GameCore:Call_LoadLevelCallback hit Exception {0}", e.ToString()));
        }
    }

    /// <summary>
    /// Passes the level root to Lua as a LuaObject, attaching one with RefLua(0) when the root has
    /// none. Nil is passed when rootName is empty or the root is null. The reference is not
    /// released here; the caller unbinds it afterwards.
    /// </summary>
    private void Call_LoadLevelAdditiveCallback(int pfnLoaded, string rootName, GameObject levelRoot)
    {
        try
        {
            if (pfnLoaded != 0)
            {
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(LUA_REGISTRYINDEX, pfnLoaded);

                if (string.IsNullOrEmpty(rootName))
                {
                    lua.PushNil();
                }
                else if (levelRoot != null)
                {
                    LuaObject luaObj = levelRoot.GetComponent<LuaObject>();
                    if (luaObj == null)
                    {
                        luaObj = levelRoot.AddComponent<LuaObject>();
                        luaObj.RefLua(0);
                    }
                    luaObj.PushThis();
                }
                else
                {
                    lua.PushNil();
                }

                if (lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }
        catch (System.Exception e)
        {
            GameLog.LogError(string.Format("GameCore:Call_LoadLevelCallback hit Exception {0}", e.ToString()));
        }
    }


    /// <summary>
    /// Path, root name and a callback at index 4 are required. An empty path or root name returns
    /// silently. Bind(4) creates a reference captured by this load's closure, so concurrent
    /// additive loads each keep their own callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_LoadLevelAdditive(System.IntPtr l)
    {
        var self = GetLuaObject(_Lua, 1) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }
        string path = _Lua.L_CheckString(2);
        string rootName = _Lua.L_CheckString(3);
        if (string.IsNullOrEmpty(path))
        {
            return 0;
        }
        if (string.IsNullOrEmpty(rootName))
        {
            return 0;
        }

        if (_Lua.Type(4) != LuaType.Function)
        {
            Debug.LogWarning("Call loadleveladditive failed.");
            return 0;
        }
        int pfnLoaded = Bind(4);


        SceneManager.Instance.LoadLevelAdditive(path, delegate(GameObject subRoot)
        {
            self.Call_LoadLevelAdditiveCallback(pfnLoaded, rootName, subRoot);
            // Released only after the Lua callback has run, so each reference lives exactly as
            // long as its pending load.
            UnBind(ref pfnLoaded);
        });

        return 0;
    }
    /// <summary>
    /// Argument 2 must be a LuaObject, such as the root handed to an additive-load callback,
    /// because its GameObject is what gets unloaded. The asset-unload flag at index 3 is optional
    /// and defaults to false when omitted.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_DestroyLevelAdditive(System.IntPtr l)
    {
        var self = GetLuaObject(_Lua, 1) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }
        LuaObject obj = LuaObject.GetLuaObject(_Lua, 2);
        if (obj == null)
        {
            Debug.LogWarning("@ GameCore:Lua_DestroyLevelAdditive(), param is not LuaObject!");
            return 0;
        }
        var bUnloadUnUsedAssets = false;
        if (_Lua.GetTop() >= 3)
        {
            bUnloadUnUsedAssets = _Lua.ToBoolean(3);
        }

        SceneManager.Instance.UnloadLevelAdditive(obj.gameObject, bUnloadUnUsedAssets);

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static private int Lua_SetSceneVisible(System.IntPtr l)
    {
        // Argument 1 is not checked here, and index 2 is read directly.
        var bVisible = _Lua.ToBoolean(2);
        SceneManager.Instance.SetVisible(bVisible);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static private int Lua_SetTimeOfScene(System.IntPtr l)
    {
        var self = GetLuaObject(_Lua, 1) as LuaSceneManager;
        if (self == null)
        {
            return 0;
        }
        // Starting i at 1 puts the level name at index 2 and the callback at index 3, which is the
        // index Bind receives.
        int i = 1;
        var abLevelname = _Lua.L_CheckString(++i);
        if (_Lua.Type(++i) != LuaType.Function)
        {
            GameLog.LogError("Lua_SetTimeOfScene Call loadlevel failed,target type  is not function.");
            return 0;
        }



        Bind(ref self.m_pfnSetTos, i);
        SceneManager.Instance.SetTimeOfScene(abLevelname, delegate
        {
            // Called without an error string, so the Lua callback receives "". The stored
            // reference is released and zeroed inside the call.
            self.Call_LoadLevelCallback(ref self.m_pfnSetTos);
        });

        return 0;
    }


    [MonoPInvokeCallback(typeof (LuaAPI.lua_CFunction))]
    static private int Lua_GetToSName(System.IntPtr l)
    {
        // Pushes one string and returns 1 so Lua receives it as the result.
        _Lua.PushString(SceneManager.Instance.ToSName);
        return 1;
    }

    #endregion

}
