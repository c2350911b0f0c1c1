/*
 * Exposes startup-scene operations to Lua scripts. ManualRegister maps Lua-visible names to static
 * handlers, and each handler reads its arguments from the Lua stack starting at index 2, forwards
 * them to StartManager, CustomHttpManager, UIStartmanager, GameConfig or Startup, and pushes any
 * result back. Requests that finish later take a Lua function argument, bind it to an integer
 * handle kept in one of six static fields, and call it once with the result string or integer when
 * the C# delegate fires, then unbind it. Because the handle fields are static and shared, a second
 * request of the same kind replaces the pending function, and UnrefLua unbinds all six.
 */
using System;
using UnityEngine;
using UniLua;
using Game.Common;

public class LuaStartManager : LuaSingleton<LuaStartManager>
{
    /// <summary>
    /// Handles for Lua functions bound by the asynchronous handlers, where -1 means nothing is
    /// bound. Every handler checks for -1 before rebinding and again inside its completion
    /// delegate; UnBind receives each field by reference.
    /// </summary>
    private static int hActivityCallback = -1;
    private static int hFinishCallback = -1;
    private static int hServerListCallback = -1;
    /// <summary>
    /// Despite its name, this handle is bound and released only by Lua_RequestActivationMainThread.
    /// </summary>
    private static int hGetRolesInfoCallback = -1;
    private static int hSendGMQuestionCallback = -1;
    private static int hGetGMQuestionCallback = -1;

    /// <summary>
    /// Adds each Lua-visible name after the base registrations. The string passed to AddFunction is
    /// the name Lua code calls, and each one here equals its handler's name without the Lua_
    /// prefix.
    /// </summary>
    protected override void ManualRegister()
    {
        base.ManualRegister();
        
        base.AddFunction("ShowStartUI", Lua_ShowStartUI);
        base.AddFunction("HideStartUI", Lua_HideStartUI);
        base.AddFunction("SetStartLabelText", Lua_SetStartLabelText);
        base.AddFunction("GetStartConstText", Lua_GetStartConstText);

        base.AddFunction("RequestActivation", Lua_RequestActivation);
        base.AddFunction("RequestActivationMainThread", Lua_RequestActivationMainThread);
        base.AddFunction("SetActivityDelegate", Lua_SetActivityDelegate);
        base.AddFunction("SendGMQuestions", Lua_SendGMQuestions);
        base.AddFunction("GetGMQuestions", Lua_GetGMQuestions);

        base.AddFunction("GetAppVersion", Lua_GetAppVersion);
        base.AddFunction("GetPlatDiffValue", Lua_GetPlatDiffValue);
        base.AddFunction("CustomSendMessage", Lua_CustomSendMessage);
        base.AddFunction("RequestUpVersionInfo", Lua_RequestUpVersionInfo);
        base.AddFunction("RequestServerlist", Lua_RequestServerlist);
        base.AddFunction("GetUIInputUrl", Lua_GetUIInputUrl);
        base.AddFunction("GetActivityUrl", Lua_GetActivityUrl);

        base.AddFunction("GetBindPhoneCodeUrlPrefix", Lua_GetBindPhoneCodeUrlPrefix);
        base.AddFunction("GetBindPhoneRequestUrlPrefix", Lua_GetBindPhoneRequestUrlPrefix);
        base.AddFunction("GetRolesInfoUrlPrefix", Lua_GetRolesInfoUrlPrefix);
        base.AddFunction("GetLogServerUrl", Lua_GetLogServerUrl);

        base.AddFunction("DestroyTexture", Lua_DestroyTexture);

        base.AddFunction("SetPlatformFlag", Lua_SetPlatformFlag);
        base.AddFunction("DeleteTempDir", Lua_DeleteTempDir);
        base.AddFunction("ClearVersionFile", Lua_ClearVersionFile);
        base.AddFunction("ModVersionFile", Lua_ModVersionFile);

        base.AddFunction("GetGameConfigValue", Lua_GetGameConfigValue);
        base.AddFunction("IsOpenCrasheye", Lua_IsOpenCrasheye);
        base.AddFunction("OpenCommentUrl", Lua_OpenCommentUrl);
        base.AddFunction("GetCurrentPlatformType", Lua_GetCurrentPlatformType);
    }
    #region 启动场景方法

    /// <summary>
    /// Every handler follows the lua_CFunction contract: the int it returns is the number of values
    /// it pushed, so 0 gives Lua no return value and 1 returns the single pushed value.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ShowStartUI(IntPtr nPtr)
    {
        // Shows the start UI with an empty string argument; Lua cannot pass one through this call.
        StartManager.Instance.ShowUI("");
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_HideStartUI(IntPtr nPtr)
    {
        StartManager.Instance.HideUI();
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetStartLabelText(IntPtr nPtr)
    {
        // Stack index 1 is never read by any handler here; the first Lua argument used is always
        // at index 2.
        string label = LuaBase._Lua.ToString(2);
        StartManager.Instance.SetLabelText(label);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetStartConstText(IntPtr nPtr)
    {
        string key = LuaBase._Lua.ToString(2);
        string text = StartManager.Instance.GetConstText(key);
        // The looked-up text is pushed and 1 is returned, so it becomes the call's single return
        // value in Lua.
        LuaBase._Lua.PushString(text);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetAppVersion(IntPtr nPtr)
    {
        string verion = StartManager.Instance.AppVersion;
        LuaBase._Lua.PushString(verion);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetPlatDiffValue(IntPtr nPtr)
    {
        // The key is fixed to "usertype", so the Lua caller cannot choose which platform value it
        // gets.
        string value = StartManager.Instance.GetPlatDiffValue("usertype");
        LuaBase._Lua.PushString(value);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RequestActivation(IntPtr nPtr)
    {
        string activityData = LuaBase._Lua.ToString(2);
        string code = LuaBase._Lua.ToString(3);
        // Takes no callback, unlike RequestActivationMainThread, so Lua gets nothing back from
        // this call directly.
        CustomHttpManager.Instance.RequestActivation(activityData, code);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SendGMQuestions(IntPtr nPtr)
    {
        string questionData = LuaBase._Lua.ToString(2);
        // If argument 3 is not a function, the error is logged and the request is never sent.
        if (LuaBase._Lua.Type(3) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaUpgradeManager.SetUpgradeDelegate(), progress callback is not function!");
            return 0;
        }
        // Unbinds a function still pending from an earlier call before binding the new one;
        // otherwise the old handle would be overwritten and never released.
        if (hSendGMQuestionCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hSendGMQuestionCallback);
        }

        // Bind stores the function at stack index 3 and returns the integer handle that the
        // completion delegate later looks up.
        hSendGMQuestionCallback = LuaBase.Bind(3);

        // The delegate reads the static field when it runs, not a captured copy. If another
        // SendGMQuestions call ran in between, the newer function receives this result, and the
        // later completion finds -1 and only logs.
        CustomHttpManager.Instance.WWWSendRequest(questionData, delegate(string resultCode) 
        {
            // -1 here means the function was already unbound, by UnrefLua or an earlier
            // completion, so the result is dropped with a log.
            if (hSendGMQuestionCallback == -1)
            {
                Debug.LogError(string.Format("CustomHttpManager callback function[hSendGMQuestionCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                return;
            }            
            // Pushes the function bound under the handle; a non-function value is popped so the
            // stack stays balanced before returning.
            LuaBase._Lua.RawGetI(-10000, hSendGMQuestionCallback);
            if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                LuaBase._Lua.Pop(1);
                Debug.LogError("CustomHttpManager callback [hSendGMQuestionCallback] is not function!");
                return;
            }
           
            LuaBase._Lua.PushString(resultCode);
            // Calls with one argument, no results and no message handler. On failure the error
            // message is left on top of the stack, so it is logged and popped.
            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }
            // Unbinds whether the call succeeded or failed, so each bound function runs at most
            // once.
            LuaBase.UnBind(ref hSendGMQuestionCallback);//回调中注销
        });
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetGMQuestions(IntPtr nPtr)
    {
        // Same flow as Lua_SendGMQuestions, but with its own handle field, so one request of each
        // kind can be pending at the same time without replacing the other.
        string questionData = LuaBase._Lua.ToString(2);
        if (LuaBase._Lua.Type(3) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaUpgradeManager.SetUpgradeDelegate(), progress callback is not function!");
            return 0;
        }
        if (hGetGMQuestionCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hGetGMQuestionCallback);
        }

        hGetGMQuestionCallback = LuaBase.Bind(3);

        CustomHttpManager.Instance.WWWSendRequest(questionData, delegate(string resultCode)
        {
            if (hGetGMQuestionCallback == -1)
            {
                Debug.LogError(string.Format("CustomHttpManager callback function[hGetGMQuestionCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                return;
            }
            LuaBase._Lua.RawGetI(-10000, hGetGMQuestionCallback);
            if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                LuaBase._Lua.Pop(1);
                Debug.LogError("CustomHttpManager callback [hGetGMQuestionCallback] is not function!");
                return;
            }

            LuaBase._Lua.PushString(resultCode);
            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }
            LuaBase.UnBind(ref hGetGMQuestionCallback);//回调中注销
        });
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RequestActivationMainThread(IntPtr nPtr)
    {
        string activityData = LuaBase._Lua.ToString(2);
        string code = LuaBase._Lua.ToString(3);
        // Arguments 2 and 3 are data, so the callback is expected at index 4; the request is
        // skipped if it is not a function.
        if (LuaBase._Lua.Type(4) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaUpgradeManager.SetUpgradeDelegate(), progress callback is not function!");
            return 0;
        }
        if (hGetRolesInfoCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hGetRolesInfoCallback);
        }

        hGetRolesInfoCallback = LuaBase.Bind(4);

        // CustomHttpManager receives both strings plus the delegate, which forwards the result
        // string to the Lua function bound at index 4.
        CustomHttpManager.Instance.RequestActivationMainThread(activityData, code, delegate(string resultCode)
        {
            if (hGetRolesInfoCallback == -1)
            {
                Debug.LogError(string.Format("CustomHttpManager callback function[hGetRolesInfoCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                return;
            }

            LuaBase._Lua.RawGetI(-10000, hGetRolesInfoCallback);
            if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                LuaBase._Lua.Pop(1);
                Debug.LogError("CustomHttpManager callback [hGetRolesInfoCallback] is not function!");
                return;
            }

            LuaBase._Lua.PushString(resultCode);
            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }

            LuaBase.UnBind(ref hGetRolesInfoCallback);//回调中注销
        });

        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetActivityDelegate(IntPtr nPtr)
    {
        // The only argument is the callback at index 2; nothing is sent here, the delegate is only
        // installed on CustomHttpManager.
        if (LuaBase._Lua.Type(2) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaUpgradeManager.SetUpgradeDelegate(), progress callback is not function!");
            return 0;
        }
        if (hActivityCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hActivityCallback);
        }

        hActivityCallback = LuaBase.Bind(2);

        // The delegate unbinds its function after the first call. If CustomHttpManager fires it
        // again, it finds -1 and only logs, so Lua must call SetActivityDelegate again to receive
        // each further result.
        CustomHttpManager.Instance.SetActivityDelegate(delegate(string resultCode)
        {
            if (hActivityCallback == -1)
            {
                Debug.LogError(string.Format("CustomHttpManager callback function[hActivityCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                return;
            }
            LuaBase._Lua.RawGetI(-10000, hActivityCallback);
            if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
            {
                LuaBase._Lua.Pop(1);
                Debug.LogError(string.Format("CustomHttpManager callback function[hActivityCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                return;
            }

            LuaBase._Lua.PushString(resultCode);

            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }

            LuaBase.UnBind(ref hActivityCallback);//回调中注销

        });
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_CustomSendMessage(IntPtr nPtr)
    {
        // Argument 2 names a GameObject and argument 3 names a method to invoke on it.
        string sMessName = LuaBase._Lua.ToString(2);
        string sMessCode = LuaBase._Lua.ToString(3);

        // Before dispatching, the two names are passed to the Lua global warn.
        LuaBase._Lua.GetGlobal("warn");
        if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("not found main function in lua script. can't start game.");
            LuaBase._Lua.Pop(1);
        }
        // For example, name "UIRoot" and code "OnStart" produce the single string
        // "UIRoot------OnStart".
        LuaBase._Lua.PushString(string.Format("{0}------{1}",sMessName,sMessCode));
        if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(LuaBase._Lua.ToString(-1));
            LuaBase._Lua.Pop(1);
        }

        // GameObject.Find matches by name and returns null when nothing matches, in which case the
        // error is logged and no message is sent.
        GameObject goObj = GameObject.Find(sMessName);
        if (null == goObj)
        {
            Debug.LogError(string.Format("@ LuaStartManager:CustomSendMessage() error, cannot find obj named:{0}", sMessName));
            return 0;
        }
        // Unity's SendMessage invokes the method named by the code string on the scripts attached
        // to the found object.
        goObj.SendMessage(sMessCode);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RequestUpVersionInfo(IntPtr nPtr)
    {
        // Same bind-once pattern as the HTTP handlers, but the callback comes from StartManager
        // and its result is an int.
        if (LuaBase._Lua.Type(2) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaStartManager.RequestUpVersionFile(), finish callback is not function!");
            return 0;
        }
        if (hFinishCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hFinishCallback);
        }

        hFinishCallback = LuaBase.Bind(2);

        StartManager.Instance.RequestUpVersionInfo(delegate(int resultCode)
            {
                if (hFinishCallback == -1)
                {
                    Debug.LogError(string.Format("CustomHttpManager callback function[hFinishCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                    return;
                }
                LuaBase._Lua.RawGetI(-10000, hFinishCallback);
                if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
                {
                    Debug.LogError(string.Format("CustomHttpManager callback function[hFinishCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));                    LuaBase._Lua.Pop(1);
                    return;
                }
            
                // The result code is pushed with PushInteger, so the Lua callback gets a number
                // rather than a string.
                LuaBase._Lua.PushInteger(resultCode);
            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }

            LuaBase.UnBind(ref hFinishCallback);//回调中注销
            });
            return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_RequestServerlist(IntPtr nPtr)
    {
         if (LuaBase._Lua.Type(2) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogError("@ LuaStartManager.RequestUpVersionFile(), finish callback is not function!");
            return 0;
        }
        if (hServerListCallback != -1)
        {
            //释放之前注册的回调
            LuaBase.UnBind(ref hServerListCallback);
        }

        hServerListCallback = LuaBase.Bind(2);

        // Mirrors Lua_RequestUpVersionInfo with its own handle field, so a version request and a
        // server-list request can be pending together.
        StartManager.Instance.RequestServerlist(delegate(int resultCode)
            {
                if (hServerListCallback == -1)
                {
                    Debug.LogError(string.Format("CustomHttpManager callback function[hServerListCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                    return;
                }
                LuaBase._Lua.RawGetI(-10000, hServerListCallback);
                if (LuaBase._Lua.Type(-1) != LuaType.LUA_TFUNCTION)
                {
                    Debug.LogError(string.Format("CustomHttpManager callback function[hServerListCallback] has been finalized,but you are still trying to access it,code = {0}", resultCode));
                    LuaBase._Lua.Pop(1);
                    return;
                }
            
                LuaBase._Lua.PushInteger(resultCode);
            if (LuaBase._Lua.PCall(1, 0, 0) != ThreadStatus.LUA_OK)
            {
                Debug.LogError(LuaBase._Lua.ToString(-1));
                LuaBase._Lua.Pop(1);
            }

            LuaBase.UnBind(ref hServerListCallback);//回调中注销
            });
            return 0;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetUIInputUrl(IntPtr nPtr)
    {
        // Like the other URL getters below, it takes no arguments and returns one string from
        // StartManager.
        string url = StartManager.Instance.GetUIInputUrl();
        LuaBase._Lua.PushString(url);
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetActivityUrl(IntPtr nPtr)
    {
        string url = StartManager.Instance.GetActivityUrl();
        LuaBase._Lua.PushString(url);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetBindPhoneCodeUrlPrefix(IntPtr nPtr)
    {
        string url = StartManager.Instance.GetBindPhoneCodeUrlPrefix();
        LuaBase._Lua.PushString(url);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetBindPhoneRequestUrlPrefix(IntPtr nPtr)
    {
        string url = StartManager.Instance.GetBindPhoneRequestUrlPrefix();
        LuaBase._Lua.PushString(url);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetRolesInfoUrlPrefix(IntPtr nPtr)
    {
        string url = StartManager.Instance.GetRolesInfoUrlPrefix();
        LuaBase._Lua.PushString(url);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetLogServerUrl(IntPtr nPtr)
    {
        string url = StartManager.Instance.GetLogServerUrl();
        LuaBase._Lua.PushString(url);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_DestroyTexture(IntPtr nPtr)
    {
        // Calls UIStartmanager, a separate singleton from StartManager.
        UIStartmanager.Instance.DestroyTexture();
        return 0;
    }
   
    /// <summary>
    /// Unbinds all six callback handles. Any completion that arrives afterward finds -1 in its
    /// guard and logs instead of calling into Lua.
    /// </summary>
    public override void UnrefLua()
    {
        LuaBase.UnBind(ref hActivityCallback);
        LuaBase.UnBind(ref hFinishCallback);
        LuaBase.UnBind(ref hGetRolesInfoCallback);
        LuaBase.UnBind(ref hServerListCallback);
        LuaBase.UnBind(ref hSendGMQuestionCallback);
        LuaBase.UnBind(ref hGetGMQuestionCallback);

        // Runs only after this class's handles have been released.
        base.UnrefLua();

    }
    #endregion

    #region 启动时修改平台版本文件方法
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_SetPlatformFlag(IntPtr nPtr)
    {
        // Lua's tointeger conversion applies to argument 2, so a value that is not a number
        // arrives as 0.
        int type = LuaBase._Lua.ToInteger(2);
        StartManager.Instance.SetPlatformFlag(type);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetCurrentPlatformType(IntPtr nPtr)
    {
        // Cast to int so Lua receives a plain number.
        LuaBase._Lua.PushInteger((int)StartManager.Instance.GetCurrentPlatformType());
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_DeleteTempDir(IntPtr nPtr)
    {
        StartManager.Instance.DeleteTempDir();
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ClearVersionFile(IntPtr nPtr)
    {
        StartManager.Instance.ModVersionFile("0.0.0.0");
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_ModVersionFile(IntPtr nPtr)
    {
        // The version string from argument 2 is passed through unchecked.
        string sVersion = LuaBase._Lua.ToString(2);
        StartManager.Instance.ModVersionFile(sVersion);
        return 0;
    }
    #endregion

    #region lua使用游戏配置表 cs没有使用

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_GetGameConfigValue(IntPtr nPtr)
    {
        string m_strKey = LuaBase._Lua.ToString(2);
        // The initializer never reaches Lua, because the out parameter below must always assign
        // m_strValue.
        string m_strValue = "";

        // The bool result of TryGetConfig is ignored; whatever TryGetConfig writes to the out
        // parameter is what Lua receives.
        GameConfig.TryGetConfig(m_strKey, out m_strValue);

        LuaBase._Lua.PushString(m_strValue);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_IsOpenCrasheye(IntPtr nPtr)
    {
        // Uses Lua truthiness: nil or false give false, and any other value gives true.
        bool nIsOpenCrashEye = LuaBase._Lua.ToBoolean(2);
        Startup.IsOpenCrasheye = nIsOpenCrashEye;
        return 0;
    }
    #endregion
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    static int Lua_OpenCommentUrl(IntPtr nPtr)
    {
        // Takes no arguments and returns nothing to Lua.
        StartManager.Instance.OpenCommentUrl();
        return 0;
    }
}
