/*
 * Lets Lua create and destroy pooled objects through ObjSpawnManager. Creation is asynchronous:
 * the Lua function passed in is bound to a handle, then called once with the resource name and the
 * object's LuaObject, or nil, when the spawn completes, and the handle is released. Destroy takes
 * the LuaObject wrapper and hands its GameObject back to the spawn manager.
 */
using Engine.Resource;
using System;
using UniLua;
using UnityEngine;

public class LuaNormalSpawnManager : LuaSingleton<LuaNormalSpawnManager>
{
    protected override void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("CreateWithCallback", Lua_CreateWithCallback);
        AddFunction("Destory", Lua_Destory);
    }

    /// <summary>
    /// Arguments: resource path (2), resource type integer (3), function (4). An empty path, a
    /// non-function callback or a failed bind stops the call before anything is spawned. Returns no
    /// values; the result arrives only through the callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_CreateWithCallback(IntPtr nPtr)
    {
        string path = _Lua.ToString(2);
        if (string.IsNullOrEmpty(path))
        {
            UnityEngine.Debug.LogWarning("@ LuaNormalSpawnManager.Lua_CreateWithCallback(), string is null or empty!");
            return 0;
        }

        int resType = (int)_Lua.ToInteger(3);

        if (_Lua.Type(4) != LuaType.LUA_TFUNCTION)
        {
            UnityEngine.Debug.LogWarning("@ LuaNormalSpawnManager.Lua_CreateWithCallback(), index 3 type is not function!");
            return 0;
        }

        int callback = LuaBase.Bind(4);
        if (callback == -1)
        {
            return 0;
        }

        // The completion lambda pushes the function, the handle's name and the object (or nil),
        // then calls the function with those two arguments. It unbinds afterward, so each callback
        // fires at most once.
        SingletonMonoBehaviour<ObjSpawnManager>.Instance.CreateObject(ResHandle.CreateResHandle(path, resType, 0), (handle, baseObj) =>
        {
            _Lua.RawGetI(-10000, callback);
            _Lua.PushString(handle.Name);

            GameObject go = baseObj as GameObject;
            if (go != null)
            {
                LuaObject luaObj = go.GetComponent<LuaObject>();
                if (luaObj == null)
                {
                    luaObj = go.AddComponent<LuaObject>();
                    luaObj.RefLua(0);
                }
                luaObj.PushThis();
            }
            else
            {
                _Lua.PushNil();
            }

            if (_Lua.PCall(2, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
            LuaBase.UnBind(ref callback);
        });

        return 0;
    }

    /// <summary>
    /// Returns the object in the LuaObject at index 2 to ObjSpawnManager, passing false as its
    /// second argument. Non-LuaObject arguments are only logged.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Destory(IntPtr nPtr)
    {
        LuaObject luaObj = LuaObject.GetLuaObject(_Lua, 2);
        if (luaObj == null)
        {
            UnityEngine.Debug.LogWarning("@ LuaNormalSpawnManager.Lua_Destory(), param is not LuaObject!");
            return 0;
        }

        SingletonMonoBehaviour<ObjSpawnManager>.Instance.DestoryObject(luaObj.gameObject, false);

        return 0;
    }
}
