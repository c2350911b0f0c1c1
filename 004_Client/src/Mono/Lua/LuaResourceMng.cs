/*
 * Exposes resource loading controls to Lua. ManualRegister maps each Lua-visible name to a static
 * callback. Each callback reads its arguments from Lua stack slots starting at 2, then does one of
 * two things: it stores the value into a static tuning field of a loader or spawn manager, or it
 * builds a handle from a path and type and forwards it to ResourceManager.Instance. Query
 * callbacks push one value and return 1, and the rest return 0. The three unpack-texture callbacks
 * choose a helper loader according to the concrete type of the active loader.
 */
using System;
using Engine;
using Engine.Resource;
using Game.Avatar;
using Engine.CALTENO;
using Engine.Effect;
using UniLua;
using UnityEngine;

public class LuaResourcesManager : LuaSingleton<LuaResourcesManager>
{
    protected override  void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("ContainRes", Lua_ContainRes);
        AddFunction("AddResHold", Lua_AddResHold);
        AddFunction("RemoveResHold", Lua_RemoveResHold);
        AddFunction("PreloadRes", Lua_PreloadRes);
        AddFunction("SetUIFrameCreate", Lua_SetUIFrameCreate);
        AddFunction("SetAvatarPreload", Lua_SetAvatarPreload);
        AddFunction("SetEffectFrameCreate", Lua_SetEffectFrameCreate);
        AddFunction("SetEffectPreload", Lua_SetEffectPreload);

        AddFunction("SetAssetFrameSpawn", Lua_SetAssetFrameSpawn);
        AddFunction("SetObjFrameSpawn", Lua_SetObjFrameSpawn);
        AddFunction("SetResFrameLoad", Lua_SetResFrameLoad);
        AddFunction("SetABFrameLoad", Lua_SetABFrameLoad);
        AddFunction("SetABUnloadTime", Lua_SetABUnloadTime);
        AddFunction("SetLKFrameLoad", Lua_SetLKFrameLoad);
        AddFunction("SetLKUnloadTime", Lua_SetLKUnloadTime);
        AddFunction("SetNotCatchUnPackTexture", Lua_SetNotCatchUnPackTexture);
        AddFunction("UnloadUnusedUnpackTexture", Lua_UnloadUnusedUnpackTexture);
        AddFunction("ForceUnloadUnpackTexture", Lua_ForceUnloadUnpackTexture);
        AddFunction("UnpackTextureSize", Lua_UnpackTextureSize);
        AddFunction("SetMaxABHold", Lua_SetMaxABHold);
        AddFunction("SetObjSpawnMaxTimePerUpdate", Lua_SetObjSpawnMaxTimePerUpdate);

        AddFunction("ClearCache", Lua_ClearCache);
        AddFunction("ClearCacheAll", Lua_ClearCacheAll);

        // The Lua names and C# names differ here: scripts call SetUnpackWWWCount and
        // SetUnpackUnloadTime, which run Lua_SetMaxWWWCount and Lua_SetWWWUnloadTime.
        AddFunction("SetUnpackWWWCount", Lua_SetMaxWWWCount);
        AddFunction("SetUnpackUnloadTime", Lua_SetWWWUnloadTime);
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetObjSpawnMaxTimePerUpdate(IntPtr l)
    {
        // Unlike the other setters, L_CheckInteger raises a Lua error when argument 2 is not an
        // integer, instead of quietly using a converted value.
        ObjSpawnManager.MaxTimePerUpdate = LuaBase._Lua.L_CheckInteger(2);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ContainRes(IntPtr l)
    {
        // Slot 2 is the resource path and slot 3 the numeric resource type; the hold, preload and
        // force-unload callbacks rebuild their handle from the same two arguments in the same way.
        string resPath = LuaBase._Lua.ToString(2);
        int resType = LuaBase._Lua.ToInteger(3);
        ResHandle handle = ResHandle.CreateResHandle(resPath, resType, 0);
        bool bIsContain = ResourceManager.Instance.ContainRes(handle);
        // The lookup result is the single value returned to Lua, which matches the return count of
        // 1.
        LuaBase._Lua.PushBoolean(bIsContain);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_AddResHold(IntPtr nPtr)
    {
        string resPath = LuaBase._Lua.ToString(2);
        int resType = LuaBase._Lua.ToInteger(3);
        ResHandle handle = ResHandle.CreateResHandle(resPath, resType, 0);
        // Pair this with RemoveResHold using the same path and type, since each call builds its
        // own handle from those arguments.
        ResourceManager.Instance.AddResHold(handle);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RemoveResHold(IntPtr nPtr)
    {
        string resPath = LuaBase._Lua.ToString(2);
        int resType = LuaBase._Lua.ToInteger(3);
        ResHandle handle = ResHandle.CreateResHandle(resPath, resType, 0);
        ResourceManager.Instance.RemoveResHold(handle);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_PreloadRes(IntPtr nPtr)
    {
        string resPath = LuaBase._Lua.ToString(2);
        int resType = LuaBase._Lua.ToInteger(3);
        ResHandle handle = ResHandle.CreateResHandle(resPath, resType, 0);
        // Nothing is pushed back, so the script gets no result or completion signal from this
        // call.
        ResourceManager.Instance.PreloadRes(handle);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetUIFrameCreate(IntPtr nPtr)
    {
        // The integer from slot 2 is written straight into a shared static field with no range
        // check, so it affects every later spawn or load, not just the caller's. A non-numeric
        // argument arrives through ToInteger as 0.
        int nSecond = LuaBase._Lua.ToInteger(2);
        CALTENOSpawner.FrameCreate = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetAvatarPreload(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        AvatarSpawnManager.PreloadPreFrame = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetEffectFrameCreate(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        EffectSpawmManager.FrameLoad = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetEffectPreload(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        EffectSpawmManager.FramePreload = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetAssetFrameSpawn(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        AssetSpawnManager.FrameLoad = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetObjFrameSpawn(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        ObjSpawnManager.FrameLoad = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetResFrameLoad(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        ResourceManager.FrameLoad = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetABFrameLoad(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        // AssetBundleLoader and LKFileLoader each keep their own per-frame count and unload time,
        // and the next four functions set them independently.
        AssetBundleLoader.LoadCountPerFrame = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetABUnloadTime(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        AssetBundleLoader.UnloadTime = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetLKFrameLoad(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        LKFileLoader.LoadCountPerFrame = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetLKUnloadTime(IntPtr nPtr)
    {
        int nSecond = LuaBase._Lua.ToInteger(2);
        LKFileLoader.UnloadTime = nSecond;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetNotCatchUnPackTexture(IntPtr nPtr)
    {
        // ToBoolean follows Lua truthiness: nil and false give false and anything else gives true,
        // so omitting the argument clears the flag.
        bool isNotCatch = LuaBase._Lua.ToBoolean(2);
        ResourceManager.NotCatchUnPackTexture = isNotCatch;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UnloadUnusedUnpackTexture(IntPtr nPtr)
    {
        // The texture helper depends on the active loader. An AssetBundleLoader uses its LKLoader
        // and a ResourceLoader uses its UnpackLoader. For any other loader type, or a null helper,
        // nothing happens.
        BaseLoader loader = ResourceManager.Instance.GetLoader();
        if (loader is AssetBundleLoader)
        {
            LKFileLoader lKLoader = loader.LKLoader;
            if (lKLoader != null)
                lKLoader.UnloadUnused(false);
        }
        else if (loader is ResourceLoader)
        {
            UnpackFileLoader unpackLoader = loader.UnpackLoader;
            if (unpackLoader != null)
                unpackLoader.UnloadUnused(false);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ForceUnloadUnpackTexture(IntPtr nPtr)
    {
        string resPath = LuaBase._Lua.ToString(2);
        int resType = LuaBase._Lua.ToInteger(3);
        // This stays false when no matching loader or helper exists, so Lua then receives false
        // just as for a failed unload.
        bool bIsUnload = false;

        BaseLoader loader = ResourceManager.Instance.GetLoader();
        if (loader is AssetBundleLoader)
        {
            LKFileLoader lKLoader = loader.LKLoader;
            if (lKLoader != null)
                bIsUnload = lKLoader.ForceUnloadTexture(ResHandle.CreateResHandle(resPath, resType, 0));
        }
        else if (loader is ResourceLoader)
        {
            UnpackFileLoader unpackLoader = loader.UnpackLoader;
            if (unpackLoader != null)
                bIsUnload = unpackLoader.ForceUnloadTexture(ResHandle.CreateResHandle(resPath, resType, 0));
        }

        LuaBase._Lua.PushBoolean(bIsUnload);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_UnpackTextureSize(IntPtr nPtr)
    {
        // Slot 2 is passed straight to GetAllTexSize as its flag. nSize stays 0 when no helper
        // applies, so a 0 result can mean either no textures or no helper.
        bool active = LuaBase._Lua.ToBoolean(2);
        int nSize = 0;

        BaseLoader loader = ResourceManager.Instance.GetLoader();
        if (loader is AssetBundleLoader)
        {
            LKFileLoader lKLoader = loader.LKLoader;
            if (lKLoader != null)
                nSize = lKLoader.GetAllTexSize(active);
        }
        else if (loader is ResourceLoader)
        {
            UnpackFileLoader unpackLoader = loader.UnpackLoader;
            if (unpackLoader != null)
                nSize = unpackLoader.GetAllTexSize(active);
        }

        LuaBase._Lua.PushInteger(nSize);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetMaxABHold(IntPtr nPtr)
    {
        int nCount = LuaBase._Lua.ToInteger(2);
        AssetBundleLoader.MaxABHold = nCount;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ClearCache(IntPtr l)
    {
        // L_CheckString raises a Lua error when argument 2 is not a string, so ClearCache only
        // ever receives a string path.
        string relativeUrl = LuaBase._Lua.L_CheckString(2);
        ResourceManager.Instance.ClearCache(relativeUrl);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ClearCacheAll(IntPtr l)
    {
        ResourceManager.Instance.ClearCacheAll();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetMaxWWWCount(IntPtr l)
    {
        int resType = LuaBase._Lua.ToInteger(2);
        int nCount = LuaBase._Lua.ToInteger(3);
        // Slot 2 is cast directly to EResType without validation, so the script must pass the
        // enum's numeric value.
        ResourceManager.Instance.SetMaxWWWCount((EResType)resType, nCount);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetWWWUnloadTime(IntPtr l)
    {
        int resType = LuaBase._Lua.ToInteger(2);
        // Only the time argument is checked. The type in slot 2 still goes through ToInteger, and
        // the double from L_CheckNumber is narrowed to float.
        float unloadtime = (float)LuaBase._Lua.L_CheckNumber(3);
        ResourceManager.Instance.SetWWWUnloadTime((EResType)resType, unloadtime);
        return 0;
    }
}
