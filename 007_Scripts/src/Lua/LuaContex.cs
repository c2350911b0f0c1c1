using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UniLua;

// The running Lua state as LibCore hands it out, with the script root and the Lua log.
public class LuaContex
{
    private Action<int, string> m_Log;

    public LuaContex(Action<int, string> log, ILuaState lua)
    {
        m_Log = log;
        Lua = lua;
    }

    public ILuaState Lua { get; private set; }
    public string RootPath { get { return PluginTool.Instance.RootPath; } }
    public string ScriptPath { get { return PluginTool.Instance.ScriptRoot; } }

    // bracket LuaBase.RefLua filling a table; nothing here needs its list of GCHandles
    public void BegTableFunction(List<GCHandle> list) { }
    public void EndTableFunction(List<GCHandle> list) { }

    public bool DoFile(string file)
    {
        IntPtr L = Lua.GetLuaPtr();
        if (LuaAPI.luaL_loadfile(L, file) == 0 && Lua.PCall(0, 0, 0) == ThreadStatus.LUA_OK)
        {
            return true;
        }
        m_Log(1, Lua.ToString(-1));
        Lua.Pop(1);
        return false;
    }

    public void GarbagCollect() { Lua.GC(LuaAPI.LuaGCOptions.LUA_GCCOLLECT, 0); }
    public int GetUsedMemory() { return Lua.GC(LuaAPI.LuaGCOptions.LUA_GCCOUNT, 0); }

    public void Fianl()
    {
        Lua.Final();
    }
}
