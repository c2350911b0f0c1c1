/*
 * Runs the SDK bridge the way the Player starts. StartGame writes a Lua snippet, names it in the
 * s2.dofile preference, rebuilds game_main, and waits until the key is gone. The snippets override
 * LuaSdkManager or LuaUserIconManager callbacks and store what they receive in globals, which the
 * tests read after EngineHost.Run. Two tests instead feed raw JSON answers through
 * OKSdk.UnitySendMessage.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SdkTests
{
    // the start as the Player makes it (game_main with Startup), with a snippet run through the s2.dofile hook
    static void StartGame(string snippet)
    {
        GameStart.Lua.GetTop();
        File.WriteAllText(PluginTool.Instance.RootPath + "sdk_test.lua", snippet);
        PlayerPrefs.SetString("s2.dofile", "sdk_test.lua");
        GameObject old = GameObject.Find("game_main");
        // DestroyImmediate removes the old game_main now rather than at frame end, so the rebuild
        // does not meet it.
        if (old != null) Object.DestroyImmediate(old);
        StartScene.Build();
        // The wait ends once the start has deleted the s2.dofile key.
        Assert.True(GameStart.RunUntil(() => !PlayerPrefs.HasKey("s2.dofile")));
    }

    [Fact]
    public void SignInPayAndShareAnswerLua()
    {
        // Each callback starts the next call, chaining init, login, pay and share within one
        // snippet.
        StartGame(@"
            function LuaSdkManager:InitFinish(code) initCode = code; self:OKSDKLogin('127.0.0.1:9000', 'http://127.0.0.1/uc') end
            function LuaSdkManager:LoginFinish(code, uid, token, userType, msg)
                login = table.concat({code, uid, userType}, ',')
                loginToken = token
                self:OKSDKPay('1', 's1', 'gem_60', '6', uid, 'http://127.0.0.1/trade', '60 gems', 'sn-1')
            end
            function LuaSdkManager:PayFinish(code, amount) pay = code .. ',' .. amount; self:OKSDKShare('t', 'c', 'i', 'http://s') end
            function LuaSdkManager:ShareFinish(msg) share = msg end
            LuaSdkManager:OKSDKInit('1001', 'app-key', 'official', 'com.example.game')");
        EngineHost.Run(6);

        Assert.Equal("0", LuaTests.Global("initCode"));
        Assert.Equal("0,test_1001,test", LuaTests.Global("login"));
        // The token must be 32 characters long.
        Assert.Equal(32, LuaTests.Global("loginToken").Length);
        Assert.Equal("1,6", LuaTests.Global("pay"));
        Assert.Contains("\"code\":\"1\"", LuaTests.Global("share"));
        // A stack top of 0 shows the callbacks left the Lua stack balanced.
        Assert.Equal(0, GameStart.Lua.GetTop());
    }

    [Fact]
    public void HeadImageUploadCallsBack()
    {
        StartGame(@"
            LuaUserIconManager:SDKInit()
            LuaUserIconManager:SDKonSelectPhotoActivityFinish(function(msg) picked = msg end)
            LuaUserIconManager:SDKStartUploadHeadImage(true, 'head_1.png', function(file) uploaded = file end)");
        EngineHost.Run(2);

        Assert.Equal("head_1.png", LuaTests.Global("picked"));
        Assert.Equal("head_1.png", LuaTests.Global("uploaded"));
    }

    [Fact]
    public void AnswerWithoutAccountFieldsGivesEmptyOnes()
    {
        // Concatenating nil raises a Lua error, so "1||" shows that the missing uid and userType
        // arrive as empty strings.
        StartGame("function LuaSdkManager:LoginFinish(code, uid, token, userType) failedLogin = code .. '|' .. uid .. '|' .. userType end");
        OKSdk.UnitySendMessage("game_main", "onLoginFinish", "{\"code\":\"1\",\"msg\":\"cancelled\"}");
        EngineHost.Run(2);

        Assert.Equal("1||", LuaTests.Global("failedLogin"));
    }

    [Fact]
    public void MalformedAnswerIsLoggedAndNotPassedOn()
    {
        StartGame("badLogin = 'none'; function LuaSdkManager:LoginFinish(code) badLogin = code end");
        var logged = GameStart.Logged(() =>
        {
            // The JSON stops after userId; the last logged exception must be a FormatException,
            // and LoginFinish must not run.
            OKSdk.UnitySendMessage("game_main", "onLoginFinish", "{\"code\":\"0\",\"userId\":");
            EngineHost.Run(2);
        }, LogType.Exception);

        Assert.StartsWith("System.FormatException", logged[logged.Count - 1]);
        Assert.Equal("none", LuaTests.Global("badLogin"));
    }
}
