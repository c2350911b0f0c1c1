/*
 * Tests the bridge between C# and the shared Lua state that GameStart.Lua exposes. Scripts run
 * through Do, and their results come back as strings through Global. Two small components register
 * their own Lua functions so that calls from Lua can be checked. The LK pack tests write to the
 * script pack under PluginTool's root path and read entries back both from C# and through require.
 * Some tests launch a separate player with RunPlayer and check its printed output.
 */
using static GameStart;
using System;
using System.IO;
using System.Text;
using UniLua;
using UnityEngine;
using Xunit;

// a component with one Lua function of its own
public class LuaTestDial : LuaObject
{
    /// <summary>
    /// Scale multiplies its argument by this; the first test sets it to 3, so dial:Scale(5) gives
    /// 15.
    /// </summary>
    public double Factor = 1;

    /// <summary>
    /// The base registration runs before Scale is added; dial:GetName() in the test is not added
    /// here, so it relies on what the base registers.
    /// </summary>
    protected override void ManualRegister()
    {
        base.ManualRegister();
        AddFunction("Scale", Lua_Scale);
    }

    /// <summary>
    /// A colon call from Lua puts the object at stack index 1 and the number at 2; the product is
    /// pushed as the single result, and all stack access goes through _Lua.
    /// </summary>
    static int Lua_Scale(IntPtr l)
    {
        LuaTestDial self = (LuaTestDial)GetLuaObject(_Lua, 1);
        _Lua.PushNumber(self.Factor * _Lua.L_CheckNumber(2));
        return 1;
    }
}

public class LuaTestCounter : LuaSingleton<LuaTestCounter>
{
    /// <summary>
    /// A running sum that persists across calls on the singleton, so Add(2) then Add(5) answers 7.
    /// </summary>
    int m_Total;

    protected override void ManualRegister()
    {
        base.ManualRegister();
        AddFunction("Add", Lua_Add);
    }

    static int Lua_Add(IntPtr l)
    {
        LuaTestCounter self = (LuaTestCounter)GetLuaObject(_Lua, 1);
        self.m_Total += _Lua.L_CheckInteger(2);
        _Lua.PushInteger(self.m_Total);
        return 1;
    }
}

public class LuaTests
{
    static ILuaState Lua { get { return GameStart.Lua; } }

    /// <summary>
    /// Pushes the global, reads it as a string and pops it again, so the stack is left as it was; a
    /// number such as 15 reads back as "15".
    /// </summary>
    internal static string Global(string name)
    {
        Lua.GetGlobal(name);
        string value = Lua.ToString(-1);
        Lua.Pop(1);
        return value;
    }

    static string ScriptPack
    {
        // The pack's data file, data.lk, lives in this directory.
        get { return Path.Combine(PluginTool.Instance.RootPath, LibCore.LUA_SCRIPT_PATH); }
    }

    [Fact]
    public void LuaObjectFunctionsAreCalledFromLua()
    {
        ILuaState lua = Lua;
        LuaTestDial dial = new GameObject("dial").AddComponent<LuaTestDial>();
        dial.Factor = 3;
        GameObject knob = new GameObject("knob");
        knob.transform.SetParent(dial.transform);
        knob.AddComponent<LuaObject>();
        // PushThis puts the component on the stack and SetGlobal pops it into the global "dial".
        dial.PushThis();
        lua.SetGlobal("dial");

        // dial.knob reaches the child GameObject by its name, and that child carries a LuaObject
        // of its own.
        Do("scaled = dial:Scale(5); name = dial:GetName(); child = dial.knob:GetName()");

        Assert.Equal("15", Global("scaled"));
        Assert.Equal("dial", Global("name"));
        Assert.Equal("knob", Global("child"));
    }

    // a C# function called from inside a coroutine reads its arguments from, and answers on, the coroutine's stack
    [Fact]
    public void CSharpFunctionCalledInACoroutineWorksOnItsStack()
    {
        // The lambda reads its argument from, and pushes onto, the state it is handed, not the
        // main Lua state.
        Lua.PushCSharpFunction(l => { l.PushInteger(l.ToInteger(1) * 2); return 1; });
        Lua.SetGlobal("twice");

        Do("doubled = coroutine.wrap(function(n) return twice(n) end)(21)");

        Assert.Equal("42", Global("doubled"));
    }

    // a script asks an object at the scene root (GameCore's) for its parent
    [Fact]
    public void ARootObjectHasNoParent()
    {
        // RunPlayer starts a separate player on that data directory with the given script and
        // returns what it printed.
        string output = GameStart.RunPlayer(GameStart.PlayerData("RootParent"), "print('parent ' .. tostring(GameCore:GetParent())); GameCore:Quit()");
        Assert.Contains("parent nil", output);
    }

    [Fact]
    public void ManagerIsCalledByItsGlobalName()
    {
        ILuaState lua = Lua;
        // The manager becomes the Lua global "Counter", so scripts call it without any lookup.
        LuaUtil.RegisterManager("Counter", LuaTestCounter.Instance);

        Do("Counter:Add(2); total = Counter:Add(5)");

        Assert.Equal("7", Global("total"));
        // Both calls leave nothing behind on the main stack.
        Assert.Equal(0, lua.GetTop());
    }

    [Fact]
    public void ScriptInsertedIntoPackIsReadBackAndRequired()
    {
        Lua.GetTop();
        LKFileSystemMgr.Init(false);
        Assert.True(LKFileSystemMgr.InsertData(ScriptPack, "tests/greet.lua", Encoding.UTF8.GetBytes("return { text = 'old' }")));
        // The second insert under the same key replaces the first, so 'hello' is read back.
        Assert.True(LKFileSystemMgr.InsertData(ScriptPack, "tests/greet.lua", Encoding.UTF8.GetBytes("return { text = 'hello' }")));
        // The key carries a Script/ prefix, yet require('tests.deep') below still finds it.
        Assert.True(LKFileSystemMgr.InsertData(ScriptPack, "Script/tests/deep.lua", Encoding.UTF8.GetBytes("return 42")));
        // Flush writes the pack to data.lk, which is read raw just below.
        Assert.True(LKFileSystemMgr.Flush(ScriptPack));

        IntPtr pack = LKFileSystemMgr.GetLKFile(ScriptPack);
        Assert.Equal("return { text = 'hello' }", LKFileSystemMgr.GetDataAsString(pack, "tests/greet.lua"));
        byte[] data = File.ReadAllBytes(Path.Combine(ScriptPack, "data.lk"));
        int offset = LKFileSystemMgr.GetDataOffset(pack, "tests/greet.lua");
        // 25 is the byte length of "return { text = 'hello' }", so the raw file holds the entry's
        // text at the reported offset.
        Assert.Equal("return { text = 'hello' }", Encoding.UTF8.GetString(data, offset, 25));

        Do("greet = require('tests.greet').text; deep = require('tests.deep')");
        Assert.Equal("hello", Global("greet"));
        Assert.Equal("42", Global("deep"));
    }

    // a script inserted from Lua is required at the next start, though only the pack system was closed (no flush)
    [Fact]
    public void ScriptInsertedFromLuaIsRequiredAtTheNextStart()
    {
        string data = GameStart.PlayerData("LKData");
        File.WriteAllText(data + "/StreamingAssets/greet_src.lua", "return { text = 'from the last run' }");
        // The first run inserts the source file into the pack and closes the pack system without
        // calling Flush.
        GameStart.RunPlayer(data, @"local dir = GameCore:GetDataDir(); GameCore:InitLKFileManager(false)
            GameCore:InsertLKFile(dir .. 'LKFile/Script', 'tests/greet_next.lua', dir .. 'greet_src.lua')
            GameCore:FinalLKFileManager(); GameCore:Quit()");
        // The second run starts fresh and requires the module inserted by the first.
        string output = GameStart.RunPlayer(data, "print('required ' .. require('tests.greet_next').text); GameCore:Quit()");
        Assert.Contains("required from the last run", output);
    }

    [Fact]
    public void MissingKeyReadsBackEmpty()
    {
        Lua.GetTop();
        IntPtr pack = LKFileSystemMgr.LKFileExAddSystem(ScriptPack);

        // A missing key gives null data, an offset of -1 and null from the manager instance.
        Assert.Null(LKFileSystemMgr.GetData(pack, "tests/none.lua"));
        Assert.Equal(-1, LKFileSystemMgr.GetDataOffset(pack, "tests/none.lua"));
        Assert.Null(LKFileSystemMgr.Instance.GetData("tests/none.lua"));
        // pcall catches require's error, so the script goes on; ok is turned into a string to read
        // it back.
        Do("ok, err = pcall(require, 'tests.none'); ok = tostring(ok)");
        Assert.Equal("false", Global("ok"));
        Assert.Contains("no LK entry 'tests/none.lua'", Global("err"));
    }

    [Fact]
    public void DoFileReportsAScriptErrorAndKeepsTheStack()
    {
        ILuaState lua = Lua;
        string dir = Path.Combine(Application.dataPath, "dofile");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "good.lua"), "dofileResult = 6 * 7");
        File.WriteAllText(Path.Combine(dir, "bad.lua"), "dofileResult = = 1");
        int top = lua.GetTop();

        Assert.True(LibCore.GetLuaContex().DoFile(Path.Combine(dir, "good.lua")));
        // bad.lua holds a syntax error, so DoFile returns false.
        Assert.False(LibCore.GetLuaContex().DoFile(Path.Combine(dir, "bad.lua")));

        // The value still comes from good.lua because bad.lua never ran.
        Assert.Equal("42", Global("dofileResult"));
        // Both DoFile calls, the failing one included, leave the stack at its starting height.
        Assert.Equal(top, lua.GetTop());
    }
}
