/*
 * Connects Lua scripts and the SDK layer in both directions. Lua calls the functions registered in
 * ManualRegister. Each handler reads its string arguments from stack index 2 upward, forwards them
 * unchanged to SdkManager.Instance and returns 0, so Lua gets no values back. Result methods such
 * as InitFinish and LoginFinish run the other way. Each one looks up a function with its own name
 * on this object's Lua table and calls it as a method, passing the object plus the result strings.
 * Logging is controlled only by OutPutSDKLog, and token and app key values are replaced with "***"
 * before they are printed.
 */
using UniLua;
using Game.Common;
using UnityEngine;
using Engine.Sdk;

public class LuaSdkManager : LuaSingleton<LuaSdkManager>
{
    /// <summary>
    /// True only in an Android debug build, so other platforms and release builds print none of
    /// this class's SDK traces, even though each trace uses Debug.LogError.
    /// </summary>
    public static bool OutPutSDKLog
    {
        get
        {
            return Application.platform == RuntimePlatform.Android && Debug.isDebugBuild;
        }
    }

    /// <summary>
    /// The base registration runs first. Then each of the 13 Lua-visible names is bound to the
    /// static handler of the same suffix below.
    /// </summary>
    protected override void ManualRegister()
    {
        base.ManualRegister();
        base.AddFunction("OKSDKInit", Lua_OKSDKInit);
        base.AddFunction("OKSDKLogin", Lua_OKSDKLogin);
        base.AddFunction("OKSDKCreateRole", Lua_OKSDKCreateRole);
        base.AddFunction("OKSDKEnterGame", Lua_OKSDKEnterGame);
        base.AddFunction("OKSDKLogout", Lua_OKSDKLogout);
        base.AddFunction("OKSDKUserCenter", Lua_OKSDKUserCenter);
        base.AddFunction("OKSDKEnterBBS", Lua_OKSDKEnterBBS);
        base.AddFunction("OKSDKLevelUp", Lua_OKSDKLevelUp);
        base.AddFunction("OKSDKExit", Lua_OKSDKExit);
        base.AddFunction("OKSDKPay", Lua_OKSDKPay);
        base.AddFunction("OKSDKGM", Lua_OKSDKGM);
        base.AddFunction("OKSDKBindAccount", Lua_OKSDKBindAccount);
        base.AddFunction("OKSDKShare", Lua_OKSDKShare);
    }

    /// <summary>
    /// Stack index 1 is not read. Game id, app key, channel and channel package name come from
    /// indices 2 to 5, in the order the Lua caller passes them. The app key is masked in the trace.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKInit(System.IntPtr nPtr)
    {
        string gameId = _Lua.ToString(2);
        string appKey = _Lua.ToString(3);
        string packageChannel = _Lua.ToString(4);
        string channelPackageName = _Lua.ToString(5);
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKInit {0}, {1}, {2}, {3},", gameId, "***", packageChannel, channelPackageName));
        }
        SdkManager.Instance.Init(gameId, appKey, packageChannel, channelPackageName);
        return 0;
    }

    /// <summary>
    /// Reads six strings from indices 2 to 7 and passes them in the same order. The token at index
    /// 3 is masked in the trace.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKGM(System.IntPtr nPtr)
    {
        string Id = _Lua.ToString(2);
        string Token = _Lua.ToString(3);
        string Sid = _Lua.ToString(4);
        string leve1 = _Lua.ToString(5);
        string channel = _Lua.ToString(6);
        string channelPackageName = _Lua.ToString(7);
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKGM {0}, {1}, {2}, {3}, {4}, {5},", Id, "***", Sid, leve1, channel, channelPackageName));
        }
        SdkManager.Instance.GM(Id, Token, Sid, leve1, channel, channelPackageName);
        return 0;
    }

    /// <summary>
    /// Server address at index 2 and user-center URL at index 3 go straight to SdkManager.Login. No
    /// result is pushed back to Lua.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKLogin(System.IntPtr nPtr)
    {
        string serverAddr = _Lua.ToString(2);
        string userCenterUrl = _Lua.ToString(3);
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKLogin {0}, {1}", serverAddr, userCenterUrl));
        }
        SdkManager.Instance.Login(serverAddr, userCenterUrl);
        return 0;
    }

    /// <summary>
    /// Six strings at indices 2 to 7 are forwarded in this order. Role level and level stay
    /// separate arguments, so a Lua caller must supply both in the right positions.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKCreateRole(System.IntPtr nPtr)
    {
        string roldId = _Lua.ToString(2);
        string roleName = _Lua.ToString(3);
        string roleLevel = _Lua.ToString(4);
        string level = _Lua.ToString(5);
        string serverId = _Lua.ToString(6);
        string serverName = _Lua.ToString(7);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKCreateRole {0}, {1}, {2}, {3}, {4}, {5},",
                roldId, roleName, roleLevel, level, serverId, serverName));
        }

        SdkManager.Instance.CreateRole(roldId, roleName, roleLevel, level, serverId, serverName);
        return 0;
    }

    /// <summary>
    /// Eleven strings at indices 2 to 12 are forwarded unchanged to EnertGame. Numeric and flag
    /// values such as vip level, pay and isTest are passed as strings; none is converted here.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKEnterGame(System.IntPtr nPtr)
    {
        string roleId = _Lua.ToString(2);
        string roleName = _Lua.ToString(3);
        string roleLevel = _Lua.ToString(4);
        string vipLevel = _Lua.ToString(5);
        string gameUid = _Lua.ToString(6);
        string serverId = _Lua.ToString(7);
        string serverName = _Lua.ToString(8);
        string callBackUrl = _Lua.ToString(9);
        string pay = _Lua.ToString(10);
        string level = _Lua.ToString(11);
        string isTest = _Lua.ToString(12);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKEnterGame {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10},",
                roleId, roleName, roleLevel, vipLevel, gameUid, serverId, serverName, callBackUrl, pay, level, isTest));
        }

        SdkManager.Instance.EnertGame(roleId, roleName, roleLevel, vipLevel, gameUid, serverId, serverName, callBackUrl, pay, level, isTest);
        return 0;
    }

    /// <summary>
    /// The token at index 2 is forwarded as is. The trace prints only "***" in its place.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKLogout(System.IntPtr nPtr)
    {
        string token = _Lua.ToString(2);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKLogout {0},", "***"));
        }

        SdkManager.Instance.Logout(token);
        return 0;
    }

    /// <summary>
    /// Only the URL at index 3 reaches SdkManager.UserCenter.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKUserCenter(System.IntPtr nPtr)
    {
        string token = _Lua.ToString(2);
        string userCenterUrl = _Lua.ToString(3);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKUserCenter {0}, {1},", "***", userCenterUrl));
        }

        SdkManager.Instance.UserCenter(userCenterUrl);
        return 0;
    }

    /// <summary>
    /// A single URL at index 2 is forwarded to EnterBBS.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKEnterBBS(System.IntPtr nPtr)
    {
        string bbsUrl = _Lua.ToString(2);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKEnterBBS {0},", bbsUrl));
        }

        SdkManager.Instance.EnterBBS(bbsUrl);
        return 0;
    }

    /// <summary>
    /// Level at index 2 and URL at index 3 are forwarded. Only the level appears in the trace.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKLevelUp(System.IntPtr nPtr)
    {
        string leve = _Lua.ToString(2);
        string upLevUrl = _Lua.ToString(3);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("---------Lua_SKSDKLevelUp {0}", leve));
        }

        SdkManager.Instance.LevelUp(leve, upLevUrl);
        return 0;
    }

    /// <summary>
    /// Takes no arguments from Lua and simply calls SdkManager.Exit.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKExit(System.IntPtr nPtr)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKExit"));
        }

        SdkManager.Instance.Exit();
        return 0;
    }

    /// <summary>
    /// Eight strings at indices 2 to 9 are forwarded in order. Amount and trade serial stay
    /// strings, so any parsing or validation happens beyond this bridge.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKPay(System.IntPtr nPtr)
    {
        string leve = _Lua.ToString(2);
        string serverId = _Lua.ToString(3);
        string productId = _Lua.ToString(4);
        string amount = _Lua.ToString(5);
        string gameUid = _Lua.ToString(6);
        string tradeRequestUrl = _Lua.ToString(7);
        string exProductInfo = _Lua.ToString(8);
        string cpTradeSn = _Lua.ToString(9);

        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKPay {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7},",
                leve, serverId, productId, amount, gameUid, tradeRequestUrl, exProductInfo, cpTradeSn));
        }

        SdkManager.Instance.Pay(leve, serverId, productId, amount, gameUid, tradeRequestUrl, exProductInfo, cpTradeSn);
        return 0;
    }

    /// <summary>
    /// The bind URL at index 2 is forwarded to BindAccount.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKBindAccount(System.IntPtr nPtr)
    {
        string bindUrl = _Lua.ToString(2);
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKBindAccount {0}", bindUrl));
        }
        SdkManager.Instance.BindAccount(bindUrl);
        return 0;
    }

    /// <summary>
    /// Title, content, image URL and link at indices 2 to 5 are forwarded to SdkManager.Share.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
    private static int Lua_OKSDKShare(System.IntPtr nPtr)
    {
        string title = _Lua.ToString(2);
        string content = _Lua.ToString(3);
        string imageUrl = _Lua.ToString(4);
        string url = _Lua.ToString(5);
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------Lua_OKSDKShare {0}, {1}, {2}, {3}", title, content, imageUrl, url));
        }
        SdkManager.Instance.Share(title, content, imageUrl, url);
        return 0;
    }

    /// <summary>
    /// Delivers the init result into Lua by calling this object's Lua method InitFinish. The stack
    /// goes [self] after PushThis, [self, "InitFinish"] after the key push, then [self, fn] after
    /// GetTable(-2) swaps the key for its value.
    /// </summary>
    public void InitFinish(string code, string isMusic, string hasLogoutUI, string hasExitUI, string hasUserCenter, string hasBBS, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------InitFinish {0}, {1}, {2}, {3}, {4}, {5}, {6}", code, isMusic, hasLogoutUI, hasExitUI, hasUserCenter, hasBBS, msg));
        }

        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("InitFinish");
        state.GetTable(-2);
        // When no function is found, Pop(2) removes both the object and the looked-up value, so
        // the stack is left as it was on entry.
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogError("not found onInitFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        // The object is copied on top as the implicit self, so the argument count is 1 + 7 strings
        // = 8.
        state.PushValue(-2);
        state.PushString(code);
        state.PushString(isMusic);
        state.PushString(hasLogoutUI);
        state.PushString(hasExitUI);
        state.PushString(hasUserCenter);
        state.PushString(hasBBS);
        state.PushString(msg);

        // PCall consumes fn and its 8 arguments. On success only [self] remains. On failure the
        // error message sits above it and is logged and popped. In both cases the final Pop(1)
        // removes self.
        if (state.PCall(8, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }
        state.Pop(1);
    }

    /// <summary>
    /// Same lookup-and-call pattern as InitFinish, with 6 arguments: self plus five strings. The
    /// token is masked in the trace, and a missing handler is only a warning.
    /// </summary>
    public void LoginFinish(string code, string uid, string token, string userType, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------LoginFinish {0}, {1}, {2}, {3}, {4}", code, uid, "***", userType, msg));
        }

        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("LoginFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onLoginFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(uid);
        state.PushString(token);
        state.PushString(userType);
        state.PushString(msg);

        if (state.PCall(6, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua LogoutFinish with 3 arguments: self, code and msg.
    /// </summary>
    public void LogoutFinish(string code, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------LogoutFinish {0}, {1}", code, msg));
        }

        var state = LibCore.GetLuaContex().Lua;


        PushThis();
        state.PushString("LogoutFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onLogoutFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(msg);

        // Either way only self is left after this block, and the Pop below removes it.
        if (state.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }
        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua PayFinish with 4 arguments: self, code, amount and msg. The amount stays a string.
    /// </summary>
    public void PayFinish(string code, string amount, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------PayFinish {0}, {1}", code, amount, msg));

        }

        var state = LibCore.GetLuaContex().Lua;


        PushThis();
        state.PushString("PayFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onPayFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(amount);
        state.PushString(msg);

        if (state.PCall(4, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua ExitFinish with self, code and msg, which is 3 arguments.
    /// </summary>
    public void ExitFinish(string code, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------ExitFinish {0}, {1}", code, msg));
        }

        var state = LibCore.GetLuaContex().Lua;


        PushThis();
        state.PushString("ExitFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onExitFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(msg);

        if (state.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua SwitchAccountFinish with 5 arguments: self, code, userId, token and msg. The token
    /// is masked in the trace.
    /// </summary>
    public void SwitchAccountFinish(string code, string userId, string token, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------SwitchAccountFinish {0}, {1}, {2}, {3}", code, userId, "***", msg));
        }

        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("SwitchAccountFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onSwitchAccountFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(userId);
        state.PushString(token);
        state.PushString(msg);

        if (state.PCall(5, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua CheckFinish with self, code and msg.
    /// </summary>
    public void CheckFinish(string code, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------CheckFinish {0}, {1}", code, msg));
        }

        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("CheckFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onCheckFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(msg);

        if (state.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua BindFinish with self, code and msg, which is 3 arguments.
    /// </summary>
    public void BindFinish(string code, string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------BindFinish {0}, {1}", code, msg));
        }
        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("BindFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found onBindFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);
        state.PushString(msg);

        if (state.PCall(3, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }

    /// <summary>
    /// Calls Lua ShareFinish with just self and code, so PCall is given 2.
    /// </summary>
    public void ShareFinish(string code)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("-------ShareFinish {0}", code));
        }
        var state = LibCore.GetLuaContex().Lua;

        PushThis();
        state.PushString("ShareFinish");
        state.GetTable(-2);
        if (state.Type(-1) != LuaType.Function)
        {
            Debug.LogWarning("not found ShareFinish function in lua script. ");
            state.Pop(2);
            return;
        }

        state.PushValue(-2);
        state.PushString(code);

        if (state.PCall(2, 0, 0) != ThreadStatus.LUA_OK)
        {
            Debug.LogError(state.ToString(-1));
            state.Pop(1);
        }

        state.Pop(1);
    }
}
