/*
 * Exposes the engine's effect manager to Lua scripts. ManualRegister publishes each Lua_ handler
 * under a script-visible name. Handlers that take arguments read them from Lua stack index 2
 * upward, convert them to Unity types and forward the call to the EffectManager singleton. Effect
 * GameObjects go back to Lua through a LuaObject component, which is added the first time an
 * object is handed out. Lua callbacks are held as integer handles: the ones passed to Fix, Attach,
 * Move, Accelerate and Follow run once when the engine finishes and are then released, while the
 * preload callback stays in a shared field until ManualUnRegister.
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

public class LuaEffectManager : LuaSingleton<LuaEffectManager>
{
    /// <summary>
    /// Handle of the Lua function given to the latest Preload call that passed one.
    /// Call_PreloadCallback treats a value of 0 or below as no callback.
    /// </summary>
    private int m_pfnEffectLoaded;

    /// <summary>
    /// Each name given to AddFunction is the one scripts call. The handler it maps to must keep the
    /// stack layout documented on it.
    /// </summary>
    protected override void ManualRegister()
    {
        base.ManualRegister();

        AddFunction("Preload", Lua_Preload);
        AddFunction("PlayEffect", Lua_PlayEffect);
        AddFunction("StopEffectByInstanceId", Lua_StopEffectByInstanceId);
        AddFunction("StopEffect", Lua_StopEffect);
        AddFunction("StopAllEffects", Lua_StopAllEffects);
        AddFunction("GetEffect", Lua_GetEffect);
        AddFunction("Fix", Lua_Fix);
        AddFunction("Attach", Lua_Attach);
        AddFunction("Move", Lua_Move);
        AddFunction("Accelerate", Lua_Accelerate);
        AddFunction("Follow", Lua_Follow);
    }

    /// <summary>
    /// Releases the preload callback handle before the base unregistration, so that a loaded-effect
    /// notification arriving later finds no function to call.
    /// </summary>
    protected override void ManualUnRegister()
    {
        LuaBase.UnBind(ref m_pfnEffectLoaded);
        base.ManualUnRegister();
    }

    /// <summary>
    /// Expected arguments: an optional function at index 2, a count at index 3, then that many
    /// effect names. Index 2 is consumed even when it is not a function, so the count is always
    /// read from index 3. For example, (fn, 2, "a", "b") binds fn and preloads "a" and "b". A count
    /// of 0 or less preloads nothing. Returns no values to Lua.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Preload(IntPtr nPtr)
    {
        int idx = 1;

        Action<int, string> preloadCallback = null;
        // The pre-increment moves idx to 2 before the type check. Later reads keep advancing idx
        // by one slot each.
        if (_Lua.Type(++idx) == LuaType.LUA_TFUNCTION)
        {
            // Binding overwrites the shared handle, so only the most recently supplied function is
            // notified, including for preloads started earlier.
            LuaBase.Bind(ref LuaSingleton<LuaEffectManager>.instance.m_pfnEffectLoaded, idx);
            preloadCallback = (preloadCount, name) =>
            {
                LuaSingleton<LuaEffectManager>.instance.Call_PreloadCallback(preloadCount, name);
            };
        }

        int count = (int)_Lua.ToInteger(++idx);
        string[] names = null;
        if (count > 0)
        {
            names = new string[count];
            for (int i = 0; i < count; ++i)
            {
                names[i] = _Lua.ToString(++idx);
            }
        }

        if (names != null)
        {
            SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Preload(names, 2005, preloadCallback);
        }

        return 0;
    }

    /// <summary>
    /// Invoked by the engine for each loaded effect. It pushes the bound function followed by
    /// preloadCount and name, and runs it in protected mode. Any Lua error is logged and its
    /// message popped, so the stack stays balanced.
    /// </summary>
    private void Call_PreloadCallback(int preloadCount, string name)
    {
        if (m_pfnEffectLoaded > 0)
        {
            var lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, m_pfnEffectLoaded); lua.PushInteger(preloadCount); lua.PushString(name);
            if (lua.PCall(2, 0, 0) != 0) { UnityEngine.Debug.LogError(lua.ToString(-1)); lua.Pop(1); }

        }
    }

    /// <summary>
    /// Plays the effect named at index 2 and always returns one value: the effect's LuaObject, or
    /// nil if the name is empty or the engine returns no object.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PlayEffect(IntPtr nPtr)
    {
        string name = _Lua.ToString(2);
        if (string.IsNullOrEmpty(name))
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_PlayEffect(), name is null or empty!");
            _Lua.PushNil(); return 1;
        }

        GameObject go = SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.PlayEffect(name);
        if (go != null)
        {
            LuaObject luaObj = go.GetComponent<LuaObject>();
            // The first time an object reaches Lua it gets a LuaObject component. Later calls
            // reuse that component, so Lua always receives the same wrapper for a given effect.
            if (luaObj == null)
            {
                luaObj = go.AddComponent<LuaObject>();
                luaObj.RefLua(0);
            }
            luaObj.PushThis();
        }
        else
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_PlayEffect(), don't get effect!");
            _Lua.PushNil();
        }

        return 1;
    }

    /// <summary>
    /// Stops the effect whose instance id is at index 2. Lua receives nothing back, and a failed
    /// stop is only logged.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_StopEffectByInstanceId(IntPtr nPtr)
    {
        int instanceId = (int)_Lua.ToInteger(2);

        bool ret = SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.StopEffect(instanceId);
        if (!ret)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_StopEffect(), StopEffect failed!");
        }

        return 0;
    }

    /// <summary>
    /// Unlike StopEffectByInstanceId, this takes the LuaObject wrapper at index 2. It does nothing
    /// if that argument is not a LuaObject.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_StopEffect(IntPtr nPtr)
    {
        LuaObject luaObj = LuaObject.GetLuaObject(_Lua, 2);
        if (luaObj != null)
        {
            GameObject go = luaObj.gameObject;
            SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.StopEffect(go);
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_StopAllEffects(IntPtr nPtr)
    {
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.StopAllEffects();

        return 0;
    }

    /// <summary>
    /// Looks up an effect by the instance id at index 2 and returns its LuaObject, or nil if none
    /// is found. It uses the same wrapping step as PlayEffect.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetEffect(IntPtr nPtr)
    {
        int instanceId = (int)_Lua.ToInteger(2);
        GameObject go = SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.GetEffect(instanceId);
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

        return 1;
    }

    /// <summary>
    /// Arguments: effect object (2), radianX (3), offset x/y/z (4–6), optional finish function (7).
    /// Missing numbers read as 0. If a function is given but cannot be bound (handle -1), the call
    /// returns without applying Fix at all.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Fix(IntPtr nPtr)
    {
        LuaObject luaObj = LuaObject.GetLuaObject(_Lua, 2);
        if (luaObj == null)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Fix(), LuaObject is null!");
            return 0;
        }

        float radianX = (float)_Lua.ToNumber(3);
        float offsetX = (float)_Lua.ToNumber(4);
        float offsetY = (float)_Lua.ToNumber(5);
        float offsetZ = (float)_Lua.ToNumber(6);

        Vector3 offset = new Vector3(offsetX, offsetY, offsetZ);

        Action cbFnish = null;
        if (_Lua.Type(7) == LuaType.LUA_TFUNCTION)
        {
            int callback = LuaBase.Bind(7);
            if (callback == -1)
            {
                return 0;
            }
            // The finish callback runs once: it calls the bound function in protected mode, logs
            // any error, then unbinds the handle. A second invocation would find no function.
            cbFnish = () =>
            {
                _Lua.RawGetI(-10000, callback);
                if (_Lua.PCall(0, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
                LuaBase.UnBind(ref callback);
            };
        }

        GameObject go = luaObj.gameObject;
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Fix(go.transform, radianX, offset, Quaternion.identity, cbFnish);

        return 0;
    }

    /// <summary>
    /// Arguments: source object (2), target object (3), duration (4), function (5). Unlike Fix, the
    /// callback is required here; without it the attach is not started.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Attach(IntPtr nPtr)
    {
        LuaObject luaObjSource = LuaObject.GetLuaObject(_Lua, 2);
        LuaObject luaObjTarget = LuaObject.GetLuaObject(_Lua, 3);
        if (luaObjSource == null || luaObjTarget == null)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Attach(), LuaObject is null!");
            return 0;
        }

        float duration = (float)_Lua.ToNumber(4);

        if (_Lua.Type(5) != LuaType.LUA_TFUNCTION)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Attach(), call back is not function!");
            return 0;
        }

        // Bind returns -1 when it cannot store the function. In that case the operation is skipped
        // rather than run without notification.
        int callback = LuaBase.Bind(5);
        if (callback == -1)
        {
            return 0;
        }
        Action cbShowFish = () =>
        {
            _Lua.RawGetI(-10000, callback);
            if (_Lua.PCall(0, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
            LuaBase.UnBind(ref callback);
        };

        GameObject goSource = luaObjSource.gameObject;
        GameObject goTarget = luaObjTarget.gameObject;
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Attach(goSource.transform, goTarget.transform, duration, cbShowFish);

        return 0;
    }

    /// <summary>
    /// Arguments: object (2), start position x/y/z (3–5), end position x/y/z (6–8), duration (9),
    /// moveSpeed (10), required callback (11). For example, (obj, 0,0,0, 10,0,0, 2, 5, fn) moves
    /// from the origin to (10,0,0) with duration 2 and speed 5.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Move(IntPtr nPtr)
    {
        LuaObject luaObj = LuaObject.GetLuaObject(_Lua, 2);
        if (luaObj == null)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Move(), LuaObject is null!");
            return 0;
        }

        float x, y, z;
        x = (float)_Lua.ToNumber(3);
        y = (float)_Lua.ToNumber(4);
        z = (float)_Lua.ToNumber(5);
        Vector3 startPos = new Vector3(x, y, z);

        x = (float)_Lua.ToNumber(6);
        y = (float)_Lua.ToNumber(7);
        z = (float)_Lua.ToNumber(8);
        Vector3 endPos = new Vector3(x, y, z);

        float duration = (float)_Lua.ToNumber(9);
        float moveSpeed = (float)_Lua.ToNumber(10);

        if (_Lua.Type(11) != LuaType.LUA_TFUNCTION)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Move(), call back is not function!");
            return 0;
        }

        int callback = LuaBase.Bind(11);
        if (callback == -1)
        {
            return 0;
        }
        Action cbShowFish = () =>
        {
            _Lua.RawGetI(-10000, callback);
            if (_Lua.PCall(0, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
            LuaBase.UnBind(ref callback);
        };

        GameObject go = luaObj.gameObject;
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Move(go.transform, startPos, endPos, duration, moveSpeed, cbShowFish);

        return 0;
    }

    /// <summary>
    /// Arguments: object (2), start x/y/z (3–5), initial speed vector (6–8), acceleration vector
    /// (9–11), duration (12), required callback (13). The x, y and z locals are reused for each
    /// vector in turn.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Accelerate(IntPtr nPtr)
    {
        LuaObject luaObj = LuaObject.GetLuaObject(_Lua, 2);
        if (luaObj == null)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Accelerate(), LuaObject is null!");
            return 0;
        }

        float x, y, z;
        x = (float)_Lua.ToNumber(3);
        y = (float)_Lua.ToNumber(4);
        z = (float)_Lua.ToNumber(5);
        Vector3 startPos = new Vector3(x, y, z);

        x = (float)_Lua.ToNumber(6);
        y = (float)_Lua.ToNumber(7);
        z = (float)_Lua.ToNumber(8);
        Vector3 moveSpeed = new Vector3(x, y, z);

        x = (float)_Lua.ToNumber(9);
        y = (float)_Lua.ToNumber(10);
        z = (float)_Lua.ToNumber(11);
        Vector3 acceleration = new Vector3(x, y, z);

        float duration = (float)_Lua.ToNumber(12);

        if (_Lua.Type(13) != LuaType.LUA_TFUNCTION)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Accelerate(), call back is not function!");
            return 0;
        }

        int callback = LuaBase.Bind(13);
        if (callback == -1)
        {
            return 0;
        }
        Action cbShowFish = () =>
        {
            _Lua.RawGetI(-10000, callback);
            if (_Lua.PCall(0, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
            LuaBase.UnBind(ref callback);
        };

        GameObject go = luaObj.gameObject;
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Accelerate(go.transform, startPos, moveSpeed, acceleration, duration, cbShowFish);

        return 0;
    }

    /// <summary>
    /// Arguments: source (2), target (3), offset x/y/z (4–6), duration (7), required callback (8).
    /// Both objects must be LuaObjects, or nothing happens.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_Follow(IntPtr nPtr)
    {
        LuaObject luaObjSource = LuaObject.GetLuaObject(_Lua, 2);
        LuaObject luaObjTarget = LuaObject.GetLuaObject(_Lua, 3);
        if (luaObjSource == null || luaObjTarget == null)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Follow(), LuaObject is null!");
            return 0;
        }

        float offsetX, offsetY, offsetZ;
        offsetX = (float)_Lua.ToNumber(4);
        offsetY = (float)_Lua.ToNumber(5);
        offsetZ = (float)_Lua.ToNumber(6);
        Vector3 offset = new Vector3(offsetX, offsetY, offsetZ);

        float duration = (float)_Lua.ToNumber(7);

        if (_Lua.Type(8) != LuaType.LUA_TFUNCTION)
        {
            UnityEngine.Debug.Log("@ EffectManager.Lua_Follow(), call back is not function!");
            return 0;
        }

        int callback = LuaBase.Bind(8);
        if (callback == -1)
        {
            return 0;
        }
        Action cbShowFish = () =>
        {
            _Lua.RawGetI(-10000, callback);
            if (_Lua.PCall(0, 0, 0) != 0) { UnityEngine.Debug.LogError(_Lua.ToString(-1)); _Lua.Pop(1); }
            LuaBase.UnBind(ref callback);
        };

        GameObject goSource = luaObjSource.gameObject;
        GameObject goTarget = luaObjTarget.gameObject;
        SingletonMonoBehaviour<Engine.Effect.EffectManager>.Instance.Follow(goSource.transform, goTarget.transform, offset, duration, cbShowFish);

        return 0;
    }
}
