/*
 * Sets up and shuts down one shared Lua runtime held entirely in static fields. Init asks the
 * native core library for a Lua state, wraps it in an ILuaState and a LuaContex, and opens the
 * standard and protobuf libraries. It then mounts the script and define folders as LKFile sources
 * and initializes LuaObject and LuaBase last. Close finalizes LuaObject and LuaBase before the
 * context and the native core, so the wrappers are released while the state is still valid.
 * AutoDoFile and CompileLua work on an already initialized context.
 */
using System.Text;
using System.Runtime.InteropServices;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;
using UniLua;

public class LibCore
{
    /// <summary>
    /// Relative folder that Init joins to PluginTool.Instance.RootPath and mounts as a file source;
    /// LUA_DEFINE_PATH is mounted the same way right after it.
    /// </summary>
    public const string LUA_SCRIPT_PATH    = "LKFile/Script";
    public const string LUA_DEFINE_PATH    = "LKFile/Define";
    public const int LUA_REGISTRYINDEX = LuaDef.LUA_REGISTRYINDEX;

    #region external
    const string LibCoreDLL = "libCore";

    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern void gcore_close(IntPtr pCtx);

    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr gcore_get_lua(IntPtr pCtx);


    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern void gcore_update(IntPtr pCtx);


    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern void gcore_init_log(string pCtx);

    #endregion

    /// <summary>
    /// Holds the pointer returned by gcore_get_lua. A non-zero value means Init succeeded, which
    /// both Inited and the guard in Init rely on; Close resets it to zero.
    /// </summary>
    static IntPtr m_pCore = IntPtr.Zero;
    static LuaContex m_pLuaContex = null;

    public static LuaContex GetLuaContex()
    {
        return m_pLuaContex;
    }

    public static bool Inited
    {
        get
        {
            return m_pCore != IntPtr.Zero;
        }
    }

    /// <summary>
    /// Does nothing and returns true when already initialized. It returns false only when the
    /// native library returns a null state, and in that case no static field is changed, so a later
    /// call can try again.
    /// </summary>
    public  static bool Init(string logPath = null)
    {
        if (m_pCore == IntPtr.Zero)
        {
			// Logging is configured before the state is requested; a null or empty path skips it.
			if(!string.IsNullOrEmpty(logPath))
			{
				gcore_init_log(logPath);
			}
            IntPtr pLuaState = gcore_get_lua(m_pCore);
            if (pLuaState == IntPtr.Zero)
            { 
                return false;
            }

            m_pCore = pLuaState;
            ILuaState pLua = LuaAPI.NewState(pLuaState);
            pLua.L_OpenLibs();
            m_pLuaContex = new LuaContex(Log, pLua);
            LuaAPI.luaopen_protobuf_c(pLuaState);

            // Discards one slot from the top of the Lua stack after the protobuf library is
            // opened.
            pLua.Pop(1);

            // Passing 1 switches on the native flag before the LKFile sources are mounted and
            // registered; gUseLKFile below exposes the same setting to scripts.
            lua_setUseLKFile(1);
            LKFileSystemMgr.LKFileExAddSystem(Path.Combine(PluginTool.Instance.RootPath, LUA_SCRIPT_PATH));
            LKFileSystemMgr.LKFileExAddSystem(Path.Combine(PluginTool.Instance.RootPath, LUA_DEFINE_PATH));

            LKFileSystemMgr.LKFile_Regist_Lua(pLuaState);

            pLua.Pop(1);



            LuaUtil.RegisterBoolean("gUseLKFile", true);
            // Both initializers run only after the state, libraries and file sources are ready.
            LuaObject.InitAll();
            LuaBase.InitAll();
        }
        return true;
    }

    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern int lua_setUseLKFile(int flag);

    /// <summary>
    /// Requires a prior successful Init, because m_pLuaContex is read without a check. Finalization
    /// runs from the wrappers inward to the native core, and a forced GC.Collect runs at the end.
    /// </summary>
    public static void Close()
    {
        Debug.LogError(">>>>>>>> into Close");
        ILuaState luaState = m_pLuaContex.Lua;
        Debug.LogError("begin libcore close");
        LuaObject.FinalizeAll();
        Debug.LogError(">>>>>>>> after LuaObject.FinalizeAll");
        LuaBase.FinalizeAll();
        Debug.LogError(">>>>>>>> after LuaBase.FinalizeAll");

        m_pLuaContex.Fianl();
        Debug.LogError(">>>>>>>> after Fianl");
        m_pLuaContex = null;

        if (m_pCore != IntPtr.Zero)
        {
            Debug.LogError("gcore_close close begin");
            gcore_close(m_pCore);
            Debug.LogError("gcore_close close");
            // Resetting to zero makes Inited false and lets a later Init run its full setup again.
            m_pCore = IntPtr.Zero;
        }

        Debug.LogError(">>>>>>>> before GC.Collect");
        System.GC.Collect();
        Debug.LogError("Collect close");
    }

    /// <summary>
    /// Holds -1 until Hook is first called; Hook only records the mode and always returns true.
    /// </summary>
    public static int m_HookMode = -1;
    public static bool Hook(int mode)
    {

        m_HookMode = mode;
        return true;
    }



    /// <summary>
    /// One builder shared by both Log overloads; setting Length to zero before each message reuses
    /// its buffer instead of allocating a new one.
    /// </summary>
    private static StringBuilder ms_StrBuilder = new StringBuilder(128);
    /// <summary>
    /// Level 0 goes to Debug.Log, and any other level goes to Debug.LogError as a warning, so
    /// Log(2, "x") prints "Lua Warning--2: x".
    /// </summary>
    static void Log(int dwLevel, string szInfo)
    {
        if (dwLevel == 0)
        {
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.AppendFormat("Lua Log--{0}: {1}", dwLevel, szInfo);
            Debug.Log(ms_StrBuilder.ToString());
        }
        else
        {
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.AppendFormat("Lua Warning--{0}: {1}", dwLevel, szInfo);
            Debug.LogError(ms_StrBuilder.ToString());
        }
    }

    /// <summary>
    /// Formats exactly like the overload above; pCtx and pUserData are ignored.
    /// </summary>
    static void Log(IntPtr pCtx, int dwLevel, string szInfo, IntPtr pUserData)
    {
        if (dwLevel == 0)
        {
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.AppendFormat("Lua Log--{0}: {1}", dwLevel, szInfo);
            Debug.Log(ms_StrBuilder.ToString());
        }
        else
        {
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.AppendFormat("Lua Warning--{0}: {1}", dwLevel, szInfo);
            Debug.LogError(ms_StrBuilder.ToString());
        }
    }

    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl)]
    static extern int luac(string destPath, string path, int stripping);

    /// <summary>
    /// With debug set to true, stripping is 0 and debug info is kept; a native luac result of 0 is
    /// the only case reported as success.
    /// </summary>
    public static bool CompileLua(string destPath, string path, bool debug = true)
    {
        int stripping = debug ? 0 : 1;
        bool ret      = false;
        ret = luac(destPath, path, stripping) == 0;
        return ret;
    }

    /// <summary>
    /// Runs each script named in a semicolon-separated PlayerPrefs list, then calls the Reload
    /// function of the global table named after that file. Any exception is logged and swallowed.
    /// </summary>
    public static void AutoDoFile()
    {
        try
        {
            string strFile = PlayerPrefs.GetString("s2.dofile");//debug.s2支持，启动执行lua脚本文件。
            // The key is deleted before any file runs, so the list is used once even if a script
            // later throws.
            PlayerPrefs.DeleteKey("s2.dofile");
            foreach (string item in strFile.Split(';'))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // The parts are joined with no separator, so RootPath and ScriptPath must
                    // already end in one.
                    string file = string.Format("{0}{1}{2}", GetLuaContex().RootPath, GetLuaContex().ScriptPath, item);
                    Debug.Log("Auto dofile " + file);
                    GetLuaContex().DoFile(file);

                    // The table name drops folder and extension, so "ui/Bag.lua" is looked up as
                    // the global "Bag".
                    string tableName = Path.GetFileNameWithoutExtension(item);
                    GetLuaContex().Lua.GetGlobal(tableName);
                    if (GetLuaContex().Lua.Type(-1) != LuaType.LUA_TTABLE)
                    {
                        Debug.Log(string.Format("Can't find table [{0}]", tableName));
                        GetLuaContex().Lua.Pop(1);
                        continue;
                    }

                    GetLuaContex().Lua.PushString("Reload");
                    GetLuaContex().Lua.GetTable(-2);
                    if (GetLuaContex().Lua.Type(-1) != LuaType.LUA_TFUNCTION)
                    {
                        Debug.Log(string.Format("not have Reload funciton in [{0}] script.", tableName));
                        GetLuaContex().Lua.Pop(1);
                    }
                    else
                    {
                        // The stack holds the table and then Reload. Copying the table passes it
                        // as the only argument, PCall consumes the function and that argument, and
                        // the Pop below removes the table.
                        GetLuaContex().Lua.PushValue(-2);
                        if (GetLuaContex().Lua.PCall(1, 0, 0) != 0)
                        {
                            Debug.Log(string.Format("call funciton Reload failue in [{0}] script.", tableName));
                        }
                        GetLuaContex().Lua.Pop(1);
                    }


                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Auto Dofile " + ex.ToString());
        }
    }

    public static void Update()
    {
    }
}
