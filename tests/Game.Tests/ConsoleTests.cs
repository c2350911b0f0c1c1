/*
 * Tests the GameCore Lua bindings and the in-game console, drawn through GUI stubs. GUI.drawn
 * records each control's kind and text. Press arms a press for a labelled control and runs one
 * frame so the console handles it. The tests cover the data directory, the MD5 call, the platform,
 * the dev tool without game_main, console pages that call Lua overrides, profiler posts to
 * TestServer, and a restart run in a separate player process.
 */
using System.IO;
using Game.Common;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    static bool Drawn(string kind, string text)
    {
        return GUI.drawn.Exists(d => d.kind == kind && d.text == text);
    }

    static void Press(string text)
    {
        GUI.PressNext(text);
        GameStart.Frames(1);
    }

    [Fact]
    public void GameCoreAnswersLua()
    {
        Assert.Equal(GameStart.DataDir + "/StreamingAssets/", GameStart.Eval("GameCore:GetDataDir()"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GameStart.Eval("GameCore:GetMd5('abc')"));
        Assert.Equal(((int)RuntimePlatform.WindowsPlayer).ToString(), GameStart.Eval("GameCore:GetRuntimePlatform()"));
        // without game_main the dev tool only logs; the Lua code after it still runs
        GameObject main = GameObject.Find("game_main");
        // The finally block restores the name even if Do throws.
        main.name = "game_main_away";
        try { GameStart.Do("after = nil; GameCore:DevTool('fps', true); after = 1"); }
        finally { main.name = "game_main"; }
        Assert.Equal("1", GameStart.Eval("after"));
    }

    [Fact]
    public void ShowConsoleOpensTheTreeWhoseNodesReachLua()
    {
        GameStart.Lua.GetTop();
        GameStart.Frames(1);
        // The overrides give the console fixed data. The camp query returns two ids padded with
        // -1, and HP is id × 100, so hero12 shows 1200. One GMCmd entry counts presses and the
        // other raises an error.
        GameStart.Do(@"function CommandManager:ExcuteCommand(cmd, text) gm = cmd .. ':' .. text end
            function CommandManager:GetEntityIdsByCamp(camp) return camp * 10 + 1, camp * 10 + 2, -1, -1, -1, -1, -1 end
            function CommandManager:GetEntityName(id) return 'hero' .. id end
            function CommandManager:GetEntityHP(id) return id * 100 end
            function CommandManager:GetEntityMP(id) return 50 end
            GMCmd = { ['Lua/hello'] = function() hello = (hello or 0) + 1 end, ['Lua/broken'] = function() error('broken') end }");
        // The stack top is recorded so the test can check that the per-frame Lua calls of the
        // battle page leave the stack balanced.
        int top = GameStart.Lua.GetTop();
        GameStart.Do("GameCore:ShowConsole()");
        GameStart.Frames(1);
        Assert.True(Drawn("Button", "<--后退"));

        Press("GM命令");
        Input.SetInputString("additem 1001 5");
        Press("发送");
        // The GM page sends the numeric ECmdType.GM together with the typed text.
        Assert.Equal((int)ECmdType.GM + ":additem 1001 5", GameStart.Eval("gm"));

        Press("Lua=>");
        Press("hello");
        Press("broken");
        // The erroring entry must not stop the console, and hello counts exactly one press.
        Assert.Equal("1", GameStart.Eval("hello"));

        // the battle page asks Lua every frame
        Press("<--后退");
        Press("战斗信息");
        Press("hero12");
        GameStart.Frames(30);
        Assert.True(Drawn("Label", "1200"));
        Assert.Equal(top, GameStart.Lua.GetTop());

        GameStart.Do("GameCore:DevTool('cmd', false)");
        GameStart.Frames(1);
        Assert.False(Drawn("Button", "<--后退"));
        GameStart.Do("CommandManager.ExcuteCommand = nil; CommandManager.GetEntityIdsByCamp = nil; GMCmd = nil");
    }

    // while profiling is on, the records reach the log server every out-time, and once more when it is switched off
    [Fact]
    public void ProfilerRecordsReachTheLogServerEachOutTime()
    {
        GameStart.Do("GameCore:EnableErrorLog(true); GameCore:SetProfilerOutTime(1); GameCore:SetProfilerEnable(true); GameCore:SendProfilerLog('profiled')");
        // Requests sent earlier are drained first, so sent holds only those from these frames.
        TestServer.TakeRequests();
        GameStart.Frames(40);
        string[] sent = TestServer.TakeRequests();
        GameStart.Do("GameCore:SendProfilerLog('last'); GameCore:SetProfilerEnable(false)");
        GameStart.Frames(1);
        string[] last = TestServer.TakeRequests();
        // Settings are restored before the asserts, so a failing assert does not leak profiling
        // into other tests.
        GameStart.Do("GameCore:EnableErrorLog(false); GameCore:SetProfilerOutTime(1800)");
        Assert.Single(sent, r => r.StartsWith("POST /error_log") && r.Contains("<Engine.Common.LogRecord>: <") && r.Contains(">:profiled "));
        // The last post carries only the new record, not the one already sent.
        Assert.Single(last, r => r.Contains(">:last ") && !r.Contains("profiled"));
    }

    // Restart takes every part down, so it runs in a Player of its own (answered by this run's update server); a
    // snippet at the start loads the level holding Restart and names the snippet the second start runs, which spawns an asset
    // (the first start's resource layer is released with its roots)
    [Fact]
    public void RestartDestroysTheRunningObjectsAndBootsAgain()
    {
        string data = GameStart.PlayerData("RestartData");
        // This script is the snippet the second boot runs. It reports whether the old GameCore's
        // _ref became false, then spawns an asset and quits.
        File.WriteAllText(data + "/StreamingAssets/restart_back.lua", @"LuaNormalSpawnManager:CreateWithCallback('test_box', 2001,
            function(name, box) print('boot 2, old GameCore released: ' .. tostring(rawget(oldCore, '_ref') == false) .. ', new one: '
            .. GameCore:GetMd5('abc') .. ', spawned: ' .. tostring(box ~= nil)); GameCore:Quit() end)");
        // The first boot keeps its GameCore, stores the snippet name under the prefs key
        // s2.dofile, and loads the level holding Restart.
        string output = GameStart.RunPlayer(data, @"print('boot 1'); oldCore = GameCore
            LuaPlayerPrefs:SetString('s2.dofile', 'restart_back.lua')
            LuaSceneManager:LoadLevel('restart', '', '', '', function() end)");
        int boot1 = output.IndexOf("boot 1"), restart = output.IndexOf("Restart Awake");
        int boot2 = output.IndexOf("boot 2, old GameCore released: true, new one: 900150983cd24fb0d6963f7d28e17f72, spawned: true");
        // The order must be first boot, then Restart's Awake, then the second boot.
        Assert.True(boot1 >= 0 && restart > boot1 && boot2 > restart, output);
        Assert.Contains("Restart Destroy", output);
        Assert.EndsWith("frames, quit", output.TrimEnd());
    }
}
