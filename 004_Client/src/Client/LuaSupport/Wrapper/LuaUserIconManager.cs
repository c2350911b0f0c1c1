/*
 * Exposes the head-image SDK features of UserIconManager to Lua as four registered functions, and
 * routes each SDK completion back into a Lua function. Each wrapper reads its arguments from stack
 * slot 2 onward and keeps the Lua callback as a registry reference in one of three fields. It then
 * installs a C# delegate on UserIconManager that calls that Lua function once. The delegate
 * releases the reference and clears itself before the call. ManualUnRegister releases any
 * references still held.
 */
using System;
using Engine.Sdk;
using UnityEngine;

using UniLua;

public class LuaUserIconManager : LuaSingleton<LuaUserIconManager>
{
    /// <summary>
    /// Pseudo-index passed to RawGetI so the lookup reads the Lua registry, where the bound
    /// callbacks are stored.
    /// </summary>
    private const int LUA_REGISTRYINDEX = -10000;

    protected override void ManualRegister()
    {
        base.ManualRegister();
        
        AddFunction("SDKStartUploadHeadImage", Lua_SDKStartUploadHeadImage);
		AddFunction("SDKDeleteHeadImage", Lua_SDKDeleteHeadImage);
		AddFunction("SDKInit", Lua_SDKInit);
        AddFunction("SDKonSelectPhotoActivityFinish", Lua_SDKonSelectPhotoActivityFinish);
    }

    protected override void ManualUnRegister()
    {
		// Releases callbacks that were bound but never fired, so their registry entries are not
		// kept after unregistering.
		LuaBase.UnBind(ref m_pfnOnSelectPhoto);
		LuaBase.UnBind(ref m_pfnOnDeletePhoto);
		LuaBase.UnBind(ref m_pfnOnSelectActivityFinish);
        base.ManualUnRegister();
    }
    protected override void ExtraRefLua()
    {
        base.ExtraRefLua();
    }

    public override void UnrefLua()
    {
        base.UnrefLua();
    }

	/// <summary>
	/// Registry references for pending Lua callbacks; each wrapper checks for a value above zero
	/// before it installs the matching C# delegate.
	/// </summary>
	private int m_pfnOnSelectPhoto = 0;
	private int m_pfnOnDeletePhoto = 0;
	private int m_pfnOnSelectActivityFinish = 0;

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SDKInit(IntPtr L)
	{
		// Takes no Lua arguments; it only forwards to UserIconManager.
		UserIconManager.Instance.Init();
		return 0;	
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SDKonSelectPhotoActivityFinish(IntPtr L)
	{
		LuaUserIconManager self = LuaUserIconManager.instance;
		// The callback is taken from slot 2, and nothing else is read from the stack.
		LuaBase.Bind(ref self.m_pfnOnSelectActivityFinish, 2);
		
		if (self.m_pfnOnSelectActivityFinish > 0) {
			// One-shot delegate: RawGetI pushes the Lua function first, so it stays on the stack
			// after the reference is released and the delegate cleared. A later SDK event
			// therefore finds no callback.
			UserIconManager.Instance.onSelectPhotoActivityFinishCb = (string msg) => {
				LuaBase._Lua.RawGetI(LUA_REGISTRYINDEX, self.m_pfnOnSelectActivityFinish);
				LuaBase.UnBind(ref self.m_pfnOnSelectActivityFinish);
				UserIconManager.Instance.onSelectPhotoActivityFinishCb = null;
				
				LuaBase._Lua.PushString(msg);
				// One argument and no results; on failure the error message is logged and popped
				// so the stack stays balanced.
				if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK) {
					Debug.LogError(LuaBase._Lua.ToString(-1));
					LuaBase._Lua.Pop(1);
				}
			};
		} else {
			// Clears any delegate from an earlier call, so the SDK result is not sent to a stale
			// Lua function.
			UserIconManager.Instance.onSelectPhotoActivityFinishCb = null;
		}

		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SDKDeleteHeadImage(IntPtr L)
	{
		LuaUserIconManager self = LuaUserIconManager.instance;
		string fileName = LuaBase._Lua.L_CheckString(2);
		// The callback is bound before SDKDeleteHeadImage runs, so a completion arriving during
		// that call already finds the delegate.
		LuaBase.Bind(ref self.m_pfnOnDeletePhoto, 3);

		if (self.m_pfnOnDeletePhoto > 0) {
			UserIconManager.Instance.onDeletePhotoFinishCb = (string fileNameBack) => {
				LuaBase._Lua.RawGetI(LUA_REGISTRYINDEX, self.m_pfnOnDeletePhoto);
				LuaBase.UnBind(ref self.m_pfnOnDeletePhoto);
				UserIconManager.Instance.onDeletePhotoFinishCb = null;

				LuaBase._Lua.PushString(fileNameBack);
				if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK) {
					Debug.LogError(LuaBase._Lua.ToString(-1));
					LuaBase._Lua.Pop(1);
				}
			};
		} else {
			UserIconManager.Instance.onDeletePhotoFinishCb = null;
		}

		UserIconManager.Instance.SDKDeleteHeadImage(fileName);

		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
	static int Lua_SDKStartUploadHeadImage(IntPtr L)
	{
		LuaUserIconManager self = LuaUserIconManager.instance;
		// Arguments: slot 2 is the camera flag, slot 3 the required file name, and slot 4 the
		// optional completion function.
		bool useCamera = LuaBase._Lua.ToBoolean(2);
		string fileName = LuaBase._Lua.L_CheckString(3);
		LuaBase.Bind(ref self.m_pfnOnSelectPhoto, 4);
		
		if (self.m_pfnOnSelectPhoto > 0) {
			UserIconManager.Instance.onSelectPhotoFinishCb = (string fileNameBack) => {
				LuaBase._Lua.RawGetI(LUA_REGISTRYINDEX, self.m_pfnOnSelectPhoto);
				LuaBase.UnBind(ref self.m_pfnOnSelectPhoto);
				UserIconManager.Instance.onSelectPhotoFinishCb = null;

				LuaBase._Lua.PushString(fileNameBack);
				if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK) {
					Debug.LogError(LuaBase._Lua.ToString(-1));
					LuaBase._Lua.Pop(1);
				}
			};
		} else {
			UserIconManager.Instance.onSelectPhotoFinishCb = null;
		}
	
		// Starts the SDK flow only after the callback is wired, which is the same order the delete
		// wrapper uses.
		UserIconManager.Instance.SDKStartUploadHeadImage(useCamera, fileName);

		return 0;	
	}
}
