/*
 * Lets Lua scripts drive the shared CameraManager: sight and zoom, FOV, orthographic mode, path
 * following, camera animations, shake, render textures and a few display settings. Each static
 * callback reads its arguments from the Lua stack starting at index 2, calls
 * CameraManager.Instance, and returns how many values it pushed. The one piece of instance state
 * is m_pfnCamLoaded, a bound Lua function set by PreloadCamPath. Call_PreloadCallback invokes it
 * once per preload notification, and ManualUnRegister releases it before base unregistration.
 */
using System;
using UnityEngine;
using UniLua;
using Game.CameraCT;
using Game.Common;

public class LuaCameraManager : LuaSingleton<LuaCameraManager>
{
    /// <summary>
    /// Holds the bound preload-callback function; 0 means nothing is bound, which
    /// Call_PreloadCallback checks before calling.
    /// </summary>
    private int m_pfnCamLoaded;

    protected override void ManualRegister()
    {
        base.ManualRegister();
        AddFunction("Init", Lua_Init);
        AddFunction("Final", Lua_Final);
        AddFunction("ThirdFollow", Lua_ThirdFollow);
        AddFunction("ChangeCameraSight", Lua_ChangeCameraSight);
        AddFunction("ChangeCameraZoom", Lua_ChangeCameraZoom);
        AddFunction("SetSight", Lua_SetSight);
        AddFunction("SetSightByFloat", Lua_SetSightByFloat);
        AddFunction("GetSight", Lua_GetSight);
        AddFunction("TweenSight", Lua_TweenSight);
        AddFunction("RoundTweenSight", Lua_RoundTweenSight);
        AddFunction("FixAt", Lua_FixAt);
        AddFunction("PreloadCamPath", Lua_PreloadCamPath);
        AddFunction("PlayCameraAnimation", Lua_PlayCameraAnimation);
        AddFunction("SetFovAccSpeed", Lua_SetFovAccSpeed);
        AddFunction("GetBaseFOV", Lua_GetBaseFOV);
        AddFunction("SetBaseFOV", Lua_SetBaseFOV);
        AddFunction("SetFOV", Lua_SetFOV);
        AddFunction("SetAnimFOV", Lua_SetAnimFoV);
        AddFunction("GetLuaRT", Lua_GetLuaRT);
        AddFunction("ReleaseLuaRT", Lua_ReleaseLuaRT);
        AddFunction("IsMaxLuaRT", Lua_IsMaxLuaRT);
        AddFunction("SetMaxRT", Lua_SetMaxRT);
        AddFunction("SetCameraLookerState", Lua_SetCameraLookerState);
        AddFunction("SetPlayForward", Lua_SetPlayForward);
        AddFunction("SetCameraToggle", Lua_SetCameraToggle);
        AddFunction("SetOrthographic", Lua_SetOrthographic);
        AddFunction("GetOrthographic", Lua_GetOrthographic);
        AddFunction("SetOrthographicSize", Lua_SetOrthographicSize);
        AddFunction("SetLocation", Lua_SetLocation);
        AddFunction("SetCameraShakeData", Lua_SetCameraShakeData);
        AddFunction("SetCullingMask", Lua_SetCullingMask);
        AddFunction("SetDepth", Lua_SetDepth);
        AddFunction("SetBackground", Lua_SetBackground);
        AddFunction("SetCamTrackForceClamp", Lua_SetCamTrackForceClamp);
    }

    protected override void ManualUnRegister()
    {
        // Releases the bound preload callback before the base teardown, so no reference to the Lua
        // function outlives this registration.
        UnBind(ref m_pfnCamLoaded);
        base.ManualUnRegister();
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetCameraShakeData(System.IntPtr nPtr)
    {
        // Copies the table argument to the top of the stack, so every later -1/-2 index is
        // relative to it. Each loop iteration pushes one element and pops it, and the final Pop
        // removes the copy, leaving the stack as it was.
        _Lua.PushValue(2);
        int cnt = _Lua.Len(-1);
        CameraShakeComponent.CameraShakeData[] datas = new CameraShakeComponent.CameraShakeData[cnt];
        for (int i = 0; i < cnt; ++i)
        {
            CameraShakeComponent.CameraShakeData data = new CameraShakeComponent.CameraShakeData();
            // Lua arrays are 1-based, so element i+1 fills slot i. An empty table gives a
            // zero-length array, which is still passed on.
            _Lua.RawGetI(-1, i + 1);
            _Lua.PushString("amplitude");
            // GetTable replaces the pushed key with the field's value from the element at -2. A
            // missing field reads as 0 through ToNumber.
            _Lua.GetTable(-2);
            data.amplitude = (float)_Lua.ToNumber(-1);
            _Lua.Pop(1);
            _Lua.PushString("cycle");
            _Lua.GetTable(-2);
            data.cycle = (float)_Lua.ToNumber(-1);
            _Lua.Pop(1);
            _Lua.PushString("cycleCount");
            _Lua.GetTable(-2);
            data.cycleCount = (float)_Lua.ToNumber(-1);
            _Lua.Pop(1);
            _Lua.PushString("ampAcceleration");
            _Lua.GetTable(-2);
            data.ampAcceleration = (float)_Lua.ToNumber(-1);
            _Lua.Pop(1);
            datas[i] = data;
            _Lua.Pop(1);
        }
        _Lua.Pop(1);
        CameraManager.Instance.SetCameraShakeData(datas);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetLocation(System.IntPtr nPtr)
    {
        float tx = (float)_Lua.ToNumber(2);
        float ty = (float)_Lua.ToNumber(3);
        float tz = (float)_Lua.ToNumber(4);
        float rx = (float)_Lua.ToNumber(5);
        float ry = (float)_Lua.ToNumber(6);
        float rz = (float)_Lua.ToNumber(7);
        // The rotation arguments are Euler angles in degrees, converted to a Quaternion.
        CameraManager.Instance.SetAbsoluteLocation(new Vector3(tx, ty, tz), Quaternion.Euler(new Vector3(rx, ry, rz)));
        return 0;
    }
	
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_Init(System.IntPtr nPtr)
    {
        CameraManager.Instance.Init();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_Final(System.IntPtr nPtr)
    {
        CameraManager.Instance.Final();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_ThirdFollow(IntPtr nPtr)
    {
        LuaObject luaTransform = LuaObject.GetLuaObject(_Lua, 2);

        // A nil or unrecognized object makes the call do nothing.
        if (luaTransform == null) return 0;

        CameraManager.Instance.ThirdFollow(luaTransform.transform);

        return 0;
	}
	
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_ChangeCameraSight(System.IntPtr nPtr)
    {
        float x = (float)_Lua.ToNumber(2);
        float y = (float)_Lua.ToNumber(3);
        float direct = (float)_Lua.ToNumber(4);
        float time = (float)_Lua.ToNumber(5);
        CameraManager.Instance.ChangeCameraSight(x, y, direct, time);
        return 0;
    }
	
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_ChangeCameraZoom(System.IntPtr nPtr)
    {
        float distFactor = (float)_Lua.ToNumber(2);
        CameraManager.Instance.ChangeCameraZoom(distFactor);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_FixAt(System.IntPtr nPtr)
    {
        int index = 1;
        // The pre-increment walks arguments 2, 3 and 4. The check calls raise a Lua error if path
        // is not a string or mode is not a number, whereas a missing transform is passed on as
        // null.
        LuaObject luaTransform = LuaObject.GetLuaObject(_Lua, ++index);
        string path = _Lua.L_CheckString(++index);
        int mode = (int)_Lua.L_CheckNumber(++index);

        // The numeric mode is cast directly to the enum without any range check.
        CameraManager.Instance.FixPathByFile(luaTransform != null ? luaTransform.transform : null, path, (CameraRoadByFile.RoadMode)mode);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PreloadCamPath(System.IntPtr nPtr)
    {
        int index = 1;
        // Index 1 holds the receiver, so this must be called with method syntax on the registered
        // object. Otherwise the call returns without doing anything.
        LuaCameraManager self = GetLuaObject(_Lua, index) as LuaCameraManager;
        if(self == null)
            return 0;

        System.Action<int, string> preloadCallback = null;
        // The callback is optional, but the index still advances past slot 2, so the path count is
        // always read from slot 3.
        if (_Lua.Type(++index) == LuaType.LUA_TFUNCTION)
        {
            // The closure reads self.m_pfnCamLoaded when it runs, so it calls whatever function is
            // bound at that moment.
            Bind(ref self.m_pfnCamLoaded, index);
            preloadCallback = (int preloadCount, string resName) =>
            {
                self.Call_PreloadCallback(self.m_pfnCamLoaded, preloadCount, resName);
            };
        }
        
        string[] paths = null;
        // Arguments are the count followed by that many strings. For example, count 2 reads paths
        // from slots 4 and 5. A count of 0 or less skips the preload entirely, though a passed
        // callback has already been bound.
        int length = _Lua.ToInteger(++index);
        if(length > 0)
        {
            paths = new string[length];
            for(int i = 0; i < length; ++i)
            {
                paths[i] = _Lua.ToString(++index);
            }
        }
        if(paths != null)
        {
            CameraManager.Instance.PreloadCamPath(paths, preloadCallback);
        }
        return 0;
    }
    
    private void Call_PreloadCallback(int pfn, int preloadCount, string resName)
    {
        if (pfn != 0)
        {
            // Pushes onto the Lua state held by LibCore's context rather than the _Lua used by the
            // callbacks.
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(-10000, pfn);
            lua.PushInteger(preloadCount);
            lua.PushString(resName);
            // Calls the function with two arguments and no results. On failure the error message
            // is left on the stack, so it is logged and then popped to keep the stack balanced.
            if (lua.PCall(2, 0, 0) != 0)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetSightByFloat(System.IntPtr nPtr)
    {
        double sight = _Lua.ToNumber(2);
        // Passes the sight as a float, unlike SetSight, which truncates to an index.
        CameraManager.Instance.SetSight((float)sight);
        return 0;
    }	

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetSight(System.IntPtr nPtr)
    {
        double sight = _Lua.ToNumber(2);
        // Truncates toward zero, so 2.7 selects index 2.
        CameraManager.Instance.SetSightByIndex((int)sight);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_GetSight(System.IntPtr nPtr)
    {
        float sight = CameraManager.Instance.GetSight();
        _Lua.PushNumber(sight);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_TweenSight(System.IntPtr nPtr)
    {
        // Sight is truncated to an integer, as in SetSight; the time stays fractional.
        int sight = (int)_Lua.ToNumber(2);
        float time = (float)_Lua.ToNumber(3);
        CameraManager.Instance.TweenSight(sight, time);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_RoundTweenSight(System.IntPtr nPtr)
    {
        // Uses the same truncation as TweenSight before calling RoundTweenSight.
        int sight = (int)_Lua.ToNumber(2);
        float time = (float)_Lua.ToNumber(3);
        CameraManager.Instance.RoundTweenSight(sight, time);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_PlayCameraAnimation(System.IntPtr nPtr)
    {
		string name = _Lua.ToString(2);
		// An empty name or a missing object only logs a warning and skips the animation.
		if (String.IsNullOrEmpty(name)) {
			GameLog.LogWarning ("@ name is null or empty!");
			return 0;
		}
		LuaObject luaTransform = LuaObject.GetLuaObject(_Lua, 3);
		if (luaTransform == null) 
        {
            GameLog.LogWarning("@ param LuaObject is null!");
            return 0;
		}
		float tweenTime = (float)_Lua.ToNumber(4);

		// The last two arguments are always 0 and false; scripts cannot set them through this
		// binding.
		CameraManager.Instance.PlayCameraAnimation(name, luaTransform.transform, tweenTime, 0, false);

        return 0;
    } 

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetFovAccSpeed(System.IntPtr nPtr)
    {
        float fov_acc_speed = (float)_Lua.ToNumber(2);
		CameraManager.Instance.FovAccSpeed = fov_acc_speed;
        return 0;
    }
	
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_GetBaseFOV(System.IntPtr nPtr)
    {
        // Reads the FoV property as the base value that SetBaseFOV sets.
        float fov = CameraManager.Instance.FoV;
        _Lua.PushNumber(fov);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetBaseFOV(System.IntPtr nPtr)
    {
        float fov = (float)_Lua.ToNumber(2);
        CameraManager.Instance.SetBaseFOV(fov);
        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetOrthographic(System.IntPtr nPtr)
    {
		bool active = _Lua.ToBoolean (2);
		CameraManager.Instance.SetOrthographic (active);
        return 0;
    }

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	private static int Lua_GetOrthographic(System.IntPtr nPtr)
	{
		_Lua.PushBoolean(CameraManager.Instance.GetOrthorgraphic());
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetOrthographicSize(System.IntPtr nPtr)
    {
        float size = (float)_Lua.ToNumber(2);
		CameraManager.Instance.SetOrthographicSize (size);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetFOV(System.IntPtr nPtr)
    {
        float fov = (float)_Lua.ToNumber(2);
        float fovTime = (float)_Lua.ToNumber(3);
        float fovHoldTime = (float)_Lua.ToNumber(4);
        // A missing fifth argument reads as false under Lua truthiness.
        bool immediate = _Lua.ToBoolean(5);
		CameraManager.Instance.SetFOV(fov, fovTime, fovHoldTime, immediate);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetAnimFoV(System.IntPtr nPtr)
    {
		float fov = (float)_Lua.ToNumber(2);
		CameraManager.Instance.SetAniFOV(fov);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_GetLuaRT(System.IntPtr nPtr)
    {
        LuaObject luaObject = LuaObject.GetLuaObject(_Lua, 2);
        // Pushes nil rather than returning 0, so the caller always receives exactly one result.
        if (luaObject == null) { _Lua.PushNil(); return 1; }

        Vector3 pos = Vector3.zero;
        Vector3 rot = Vector3.zero;
        pos.x = (float)_Lua.ToNumber(3);
        pos.y = (float)_Lua.ToNumber(4);
        pos.z = (float)_Lua.ToNumber(5);
        rot.x = (float)_Lua.ToNumber(6);
        rot.y = (float)_Lua.ToNumber(7);
        rot.z = (float)_Lua.ToNumber(8);
        float dist = (float)_Lua.ToNumber(9);
        int priority = _Lua.ToInteger(10);
		// Width and height are required integers, and the check calls raise a Lua error otherwise.
		// The optional numeric arguments before them fall back to 0.
		int rtWidth = _Lua.L_CheckInteger(11);
		int rtHeight = _Lua.L_CheckInteger(12);
        LuaRenderTexture rt = CameraManager.Instance.GetLuaRT(luaObject.transform, pos, rot, dist, priority, rtWidth, rtHeight);
        // CameraManager may return no texture, so Lua receives either the texture object or nil.
        if (rt != null)
        {
            rt.PushThis();
        }
        else
        {
            _Lua.PushNil();
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_ReleaseLuaRT(System.IntPtr nPtr)
    {
        // Anything other than a LuaRenderTexture fails the cast and is ignored.
        LuaRenderTexture rt = LuaBase.GetLuaObject(_Lua, 2) as LuaRenderTexture;
        if (rt == null) return 0;

        CameraManager.Instance.ReleaseLuaRT(rt);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_IsMaxLuaRT(System.IntPtr nPtr)
    {
        bool ret = CameraManager.Instance.IsMaxLuaRT();
        _Lua.PushBoolean(ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetMaxRT(System.IntPtr nPtr)
    {
		// Raises a Lua error unless the count is an integer.
		int count = _Lua.L_CheckInteger(2);
        CameraManager.Instance.SetMaxRTCount(count);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetCameraLookerState(System.IntPtr nPtr)
    {
        bool state = _Lua.ToBoolean(2);
        CameraManager.Instance.SetCameraLookerState(state);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetPlayForward(System.IntPtr nPtr)
    {
        bool state = _Lua.ToBoolean(2);
        CameraManager.Instance.SetPlayForward(state);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetCameraToggle(System.IntPtr nPtr)
    {
        bool state = _Lua.ToBoolean(2);
        CameraManager.Instance.SetCameraToggle(state);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetCullingMask(System.IntPtr nPtr)
    {
        // The integer is passed on unchanged as the culling mask.
        int cullingMask = _Lua.ToInteger(2);
        CameraManager.Instance.SetCullingMask(cullingMask);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetDepth(System.IntPtr nPtr)
    {
        int depth = _Lua.ToInteger(2);
        CameraManager.Instance.SetDepth(depth);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetBackground(System.IntPtr nPtr)
    {
        float r = (float)_Lua.ToNumber(2);
        float g = (float)_Lua.ToNumber(3);
        float b = (float)_Lua.ToNumber(4);
        // Each component falls back to 0 if missing, so omitting alpha gives a fully transparent
        // colour.
        float a = (float)_Lua.ToNumber(5);
        CameraManager.Instance.SetBackground(new Color(r, g, b, a));
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_SetCamTrackForceClamp(System.IntPtr nPtr)
    {
        bool isClamp = _Lua.ToBoolean(2);
        // Sets a static flag on CameraTrack directly instead of going through CameraManager, so it
        // affects every CameraTrack.
        CameraTrack.ForceWarpModeClamp = isClamp;
        return 0;
    }

}
