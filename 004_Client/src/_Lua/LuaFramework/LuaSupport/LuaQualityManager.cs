/*
 * Bridges Lua scripts to rendering and device settings. One group of handlers drives the
 * PostEffectManager lifecycle (Init, Final, EnterLevel, LeaveLevel) and its screen blend and
 * per-type toggles. A second group returns device and screen information as multiple Lua return
 * values. The rest write Unity and game quality settings such as resolution, frame rate, fog,
 * camera cull distances, dynamic scene visibility and quality levels. Each handler reads its
 * arguments from stack index 2 and holds no state of its own.
 */
using Game.Common;
using Engine.Effect;
using Engine.PostEffect;
using Game.PostEffect;
using UnityEngine;
using System;
using UniLua;
using UnityEngine.Rendering;
using Engine;
using Engine.Input;
using Engine.Audio;
using Engine.Proxy;
using Engine.Utility;
using Game.UI;
using Game.Input;
using Game.Audio;
using Game.Avatar;
using Game.Skill;
using Engine.PlatformPlugin;


public class LuaQualityManager : LuaSingleton<LuaQualityManager>
{
    protected override void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("InitPostEffect", Lua_InitPostEffect);
        AddFunction("FinalPostEffect", Lua_FinalPostEffect);
        AddFunction("EnterLevel", Lua_EnterLevel);
        AddFunction("LeaveLevel", Lua_LeaveLevel);
        AddFunction("TrigerScreenBlend", Lua_TrigerScreenBlend);
        AddFunction("SetPostEffectState", Lua_SetPostEffectState);

        AddFunction("GetSystemInfo", Lua_GetSystemInfo);
        AddFunction("GetDefaultScreenSize", Lua_GetDefaultScreenSize);
        AddFunction("GetScreemSize", Lua_GetScreemSize);

        AddFunction("SetResolution", Lua_SetResolution);
        AddFunction("SetFrameRate", Lua_SetFrameRate);
        AddFunction("SetFogState", Lua_SetFogState);
        AddFunction("SetCamCullDis", Lua_SetCamCullDis);
        AddFunction("SetSceneDynVisible", Lua_SetSceneDynVisible);
        AddFunction("SetUnityQualityLevel", Lua_SetUnityQualityLevel);
        AddFunction("SetFpsActive", Lua_SetFpsActive);
        AddFunction("SetGameQualityLevel", Lua_SetGameQualityLevel);
    }

    /// <summary>
    /// Passes the camera id (2) and layer (3) to the post-effect manager.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_InitPostEffect(IntPtr nPtr)
    {
        int cameraId = (int)_Lua.ToInteger(2);
        int layer = (int)_Lua.ToInteger(3);
        
        Singleton<PostEffectManager>.Instance.Init(cameraId, layer);

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_FinalPostEffect(IntPtr nPtr)
    {
        Singleton<PostEffectManager>.Instance.Final();

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_EnterLevel(IntPtr nPtr)
    {
        Singleton<PostEffectManager>.Instance.EnterLevel();

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_LeaveLevel(IntPtr nPtr)
    {
        Singleton<PostEffectManager>.Instance.LeaveLevel();

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_TrigerScreenBlend(IntPtr nPtr)
    {
        bool open = _Lua.ToBoolean(2);
        float duration = (float)_Lua.ToNumber(3);

        Singleton<PostEffectManager>.Instance.TrigerScreenBlend(open, duration);

        return 0;
    }

    /// <summary>
    /// The integer at index 2 is cast straight to EPostEffectType, so scripts must use that enum's
    /// numeric values. The boolean at index 3 switches the effect on or off.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetPostEffectState(IntPtr nPtr)
    {
        int effType = (int)_Lua.ToInteger(2);
        bool open = _Lua.ToBoolean(3);

        Singleton<PostEffectManager>.Instance.SetPostEffectState((EPostEffectType)effType, open);

        return 0;
    }

    /// <summary>
    /// Returns nine values in this fixed order: OS, processor type, processor count, system memory,
    /// graphics memory, GPU name, device model, processor frequency and device unique id. Lua
    /// callers must unpack them in that order.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetSystemInfo(IntPtr nPtr)
    {
        string operatingSystem = SystemInfo.operatingSystem;
        string processorType = SystemInfo.processorType;
        int processorCount = SystemInfo.processorCount;
        int systemMemorySize = SystemInfo.systemMemorySize;
        int graphicsMemorySize = SystemInfo.graphicsMemorySize;
        string graphicsDeviceName = SystemInfo.graphicsDeviceName;
        string deviceModel = SystemInfo.deviceModel;
        int processorFrequency = SystemInfo.processorFrequency;
        string deviceId = SystemInfo.deviceUniqueIdentifier;

        _Lua.PushString(operatingSystem);
        _Lua.PushString(processorType);
        _Lua.PushInteger(processorCount);
        _Lua.PushInteger(systemMemorySize);
        _Lua.PushInteger(graphicsMemorySize);
        _Lua.PushString(graphicsDeviceName);
        _Lua.PushString(deviceModel);
        _Lua.PushInteger(processorFrequency);
        _Lua.PushString(deviceId);

        return 9;
    }

    /// <summary>
    /// Returns the current screen width and height as two integers, in contrast to
    /// GetDefaultScreenSize, which reports the values stored in Startup.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetScreemSize(IntPtr nPtr)
    {
        int width = Screen.width;
        int height = Screen.height;

        _Lua.PushInteger(width);
        _Lua.PushInteger(height);

        return 2;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetDefaultScreenSize(IntPtr nPtr)
    {
        _Lua.PushInteger(Startup.DefaultScreenWidth);
        _Lua.PushInteger(Startup.DefaultScreenHeight);

        return 2;
    }

    /// <summary>
    /// Width and height are truncated to integers, so 1280.7 becomes 1280. The resolution is
    /// applied and recorded in Startup only when it differs from the current screen size. A call
    /// that changes only the fullscreen flag therefore has no effect.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetResolution(IntPtr nPtr)
    {
        int width = (int)_Lua.ToNumber(2);
        int height = (int)_Lua.ToNumber(3);
        bool fullscreen = _Lua.ToBoolean(4);
        
        if (width != Screen.width || height != Screen.height)
        {
            Screen.SetResolution(width, height, fullscreen);

            Startup.LastScreenWidth = width;
            Startup.LastScreenHeight = height;

            GameLog.LogMark("LuaQualityManager::Lua_SetResolution " + Screen.width + " " + Screen.height);
        }

        return 0;
    }

    /// <summary>
    /// Sets Application.targetFrameRate from the truncated number at index 2.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetFrameRate(IntPtr nPtr)
    {
        int frame = (int)_Lua.ToNumber(2);
        Application.targetFrameRate = frame;

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetFogState(IntPtr nPtr)
    {
        bool open = _Lua.ToBoolean(2);
        RenderSettings.fog = open;

        return 0;
    }

    /// <summary>
    /// Index 2 holds the number of pairs, followed by layer/distance pairs. For example, (2, 8, 50,
    /// 9, 120) sets layer 8 to 50 and layer 9 to 120. A count of 0 or less changes nothing.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetCamCullDis(IntPtr nPtr)
    {
        int idx = 1;
        int len = _Lua.ToInteger(++idx);
        if (len > 0)
        {
            for (int i = 0; i < len; ++i)
            {
                int layerIndex = _Lua.ToInteger(++idx);
                float distance = (float)_Lua.ToNumber(++idx);
                Game.CameraCT.CameraManager.Instance.SetCullDistances(layerIndex, distance);
            }
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetSceneDynVisible(IntPtr nPtr)
    {
        bool visible = _Lua.ToBoolean(2);
        SceneManager.Instance.SetDynamicVisible(visible);

        return 0;
    }

    /// <summary>
    /// Selects the Unity quality level by its index in the project's quality settings.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetUnityQualityLevel(IntPtr nPtr)
    {
        int level = (int)_Lua.ToNumber(2);

        QualitySettings.SetQualityLevel(level);

        return 0;
    }

    /// <summary>
    /// Casts the number at index 2 to QualityLevelType, so scripts must pass that enum's numeric
    /// values.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetGameQualityLevel(IntPtr nPtr)
    {
        int level = (int)_Lua.ToNumber(2);

        GameQualitySetting.QualityLevel = (QualityLevelType)level;
        return 0;
    }

    /// <summary>
    /// Looks up the scene object named game_main and forwards the flag through SendMessage to its
    /// SetFpsActive method. If the object is not found, an error is logged and nothing is sent.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetFpsActive(IntPtr nPtr)
    {
        bool fpsActive = _Lua.ToBoolean(2);
        GameObject go = GameObject.Find("game_main");
        if(go == null)
        {
            Debug.LogError("@ LuaQualityManager:Lua_SetFpsActive() error, cannot find obj named: game_main");
            return 0;
        }
        go.SendMessage("SetFpsActive", fpsActive);
        return 0;
    }
}
