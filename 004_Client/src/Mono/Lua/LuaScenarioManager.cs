/*
 * Lets Lua scripts play, end, resume, suspend and preload sequencers through ScenarioManager. Play
 * and preload take a path and a Lua function. The function is bound to an integer handle, and the
 * C# completion delegate later fetches it from the registry by that handle, calls it in protected
 * mode, and then releases the handle.
 */
using UnityEngine;
using System;
using WellFired;
using UniLua;

public class LuaScenarioManager : LuaSingleton<LuaScenarioManager>
{
    /// <summary>
    /// This is the table index that RawGetI reads with the handle from LuaBase.Bind, pushing the
    /// stored callback back onto the stack.
    /// </summary>
    private const int RegistryIndex = -10000;

    protected override void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("PlaySequencer", Lua_PlaySequencer);
        AddFunction("EndSequencer", Lua_EndSequencer);
        AddFunction("ResumeSequencer", Lua_ResumeSequencer);
        AddFunction("SuspendSequencer", Lua_SuspendSequencer);
        AddFunction("PreloadSequencer", Lua_PreloadSequencer);
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    //播放剧情序列
    static int Lua_PlaySequencer(IntPtr nPtr)
    {
        string szPath = LuaBase._Lua.ToString(2);
        // An empty path, a non-function third argument or a failed bind (-1) all return 0 without
        // raising an error, so the script gets no signal and its callback never runs.
        if (string.IsNullOrEmpty(szPath))
        {
            return 0;
        }

        if (LuaBase._Lua.Type(3) != LuaType.LUA_TFUNCTION)
        {
            return 0;
        }

        var hCallback = LuaBase.Bind(3);
        if (hCallback == -1)
        {
            return 0;
        }

        // The lambda captures hCallback and runs only when ScenarioManager invokes it. UnBind
        // receives the captured variable by ref, so the binding is released only after that call.
        Singleton<ScenarioManager>.Instance.PlaySequencer(szPath, () =>
            {
                LuaBase._Lua.RawGetI(RegistryIndex, hCallback);
                // The callback is called with no arguments and no results. On failure the error
                // message is left on the stack, so it is logged and then popped to keep the stack
                // balanced.
                if (LuaBase._Lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError(LuaBase._Lua.ToString(-1));
                    LuaBase._Lua.Pop(1);
                }
                LuaBase.UnBind(ref hCallback);
            });
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    //立即结束剧情
    static int Lua_EndSequencer(IntPtr nPtr)
    {
        Singleton<ScenarioManager>.Instance.EndSequencer();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    //继续播放剧情
    static int Lua_ResumeSequencer(IntPtr nPtr)
    {
        Singleton<ScenarioManager>.Instance.Resume();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    //暂停播放剧情
    static int Lua_SuspendSequencer(IntPtr nPtr)
    {
        Singleton<ScenarioManager>.Instance.Suspend();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    //预加载剧情
    static int Lua_PreloadSequencer(IntPtr nPtr)
    {
        string szPath = LuaBase._Lua.ToString(2);
        if (string.IsNullOrEmpty(szPath))
        {
            return 0;
        }

        if (LuaBase._Lua.Type(3) != LuaType.LUA_TFUNCTION)
        {
            return 0;
        }

        // This follows the same bind, call and release sequence as Lua_PlaySequencer; only the
        // ScenarioManager entry point differs.
        var hCallback = LuaBase.Bind(3);
        if (hCallback == -1)
        {
            return 0;
        }

        Singleton<ScenarioManager>.Instance.PreloadSequencer(szPath, () =>
        {
            LuaBase._Lua.RawGetI(RegistryIndex, hCallback);
            if (LuaBase._Lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }
            LuaBase.UnBind(ref hCallback);
        });
        return 0;
    }
}
