/*
 * Each extern binds a libCore export by its Lua 5.1 C name with the cdecl convention. Where C uses
 * size_t or returns a char pointer, a private extern takes UIntPtr or IntPtr and a public wrapper
 * converts to int or string. NewState wraps a raw state in LuaState, the ILuaState implementation.
 * Delegates passed as lua_CFunction go through Alive, whose static dictionary holds them and never
 * removes them. This stops the garbage collector from reclaiming a delegate whose native thunk C
 * still calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UniLua
{
    // only named in typeof(lua_CFunction) by files that import UniLua
    public delegate int lua_CFunction(IntPtr L);

    // The Lua 5.1 C API in libCore (liblua5.1 behind it). The 5.1 macros are written here over the real functions;
    // strings that Lua owns are read from the pointer; every function handed to Lua is kept alive.
    public static class LuaAPI
    {
        /// <summary>
        /// The Cdecl attribute lets the marshaller build a native pointer that C can call. The
        /// top-level UniLua.lua_CFunction has no such attribute, so the externs here take this
        /// nested delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int lua_CFunction(IntPtr L);

        /// <summary>
        /// The values equal the LUA_GC constants of Lua 5.1's lua.h, because the enum is passed
        /// straight to lua_gc.
        /// </summary>
        public enum LuaGCOptions
        {
            LUA_GCSTOP = 0, LUA_GCRESTART = 1, LUA_GCCOLLECT = 2, LUA_GCCOUNT = 3, LUA_GCCOUNTB = 4,
            LUA_GCSTEP = 5, LUA_GCSETPAUSE = 6, LUA_GCSETSTEPMUL = 7,
        }

        /// <summary>
        /// Passed as nresults to lua_pcall to keep every result the call returns.
        /// </summary>
        public const int LUA_MULTRET = -1;
        /// <summary>
        /// The Lua 5.1 pseudo-index of the globals table. In 5.1, lua_getglobal and lua_setglobal
        /// are macros over getfield and setfield with no exported symbol, so the wrappers below use
        /// this index.
        /// </summary>
        const int LUA_GLOBALSINDEX = -10002;
        const string DLL = "libCore";

        public static ILuaState NewState(IntPtr L) { return new LuaState(L); }

        /// <summary>
        /// The dictionary maps each delegate to itself. TryGetValue compares delegates by target
        /// and method, so an equal delegate returns the stored instance and adds no entry. The lock
        /// keeps registrations from several threads consistent.
        /// </summary>
        static readonly Dictionary<lua_CFunction, lua_CFunction> ms_Alive = new Dictionary<lua_CFunction, lua_CFunction>();
        static lua_CFunction Alive(lua_CFunction f)
        {
            lua_CFunction kept;
            lock (ms_Alive)
            {
                if (!ms_Alive.TryGetValue(f, out kept))
                    ms_Alive[f] = kept = f;
            }
            return kept;
        }

        /// <summary>
        /// Reads exactly len bytes as UTF-8, so embedded zero bytes are kept. A null pointer, which
        /// Lua returns for a value that is not a string or number, gives null.
        /// </summary>
        static string Str(IntPtr p, UIntPtr len) { return p == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(p, (int)len); }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_gettop(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_insert(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_remove(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_replace(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern bool lua_checkstack(IntPtr L, int size);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_concat(IntPtr L, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_error(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern LuaType lua_type(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_typename")] static extern IntPtr typename(IntPtr L, LuaType t);
        /// <summary>
        /// lua_typename returns a static string owned by Lua. It is read up to its terminator and
        /// never freed here.
        /// </summary>
        public static string lua_typename(IntPtr L, LuaType t) { return Marshal.PtrToStringUTF8(typename(L, t)); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern bool lua_toboolean(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_tolstring")] static extern IntPtr tolstring(IntPtr L, int idx, out UIntPtr len);
        /// <summary>
        /// Returns the pointer and byte length without copying, in the shape ILuaState.ToLString
        /// needs. The pointer is valid only while the value stays on the Lua stack.
        /// </summary>
        public static IntPtr lua_tolstring(IntPtr L, int idx, out int len)
        {
            UIntPtr n;
            IntPtr p = tolstring(L, idx, out n);
            len = (int)n;
            return p;
        }
        /// <summary>
        /// In Lua 5.1, lua_tolstring turns a number at idx into a string in place. Calling this on
        /// a number therefore changes the stack value, which breaks lua_next if done on a key.
        /// </summary>
        public static string lua_tostring(IntPtr L, int idx)
        {
            UIntPtr n;
            IntPtr p = tolstring(L, idx, out n);
            return Str(p, n);
        }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr lua_topointer(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushboolean(IntPtr L, bool b);
        /// <summary>
        /// Lua copies the string, so the marshalled buffer only has to live for the call.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushstring(IntPtr L, string s);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_pushlstring")] static extern void pushlstring(IntPtr L, IntPtr s, UIntPtr len);
        /// <summary>
        /// Pushes len bytes from s, zeros included. The int length is widened to size_t.
        /// </summary>
        public static void lua_pushlstring(IntPtr L, IntPtr s, int len) { pushlstring(L, s, (UIntPtr)len); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_pushcclosure")] static extern void pushcclosure(IntPtr L, lua_CFunction f, int n);
        /// <summary>
        /// Routing through Alive keeps the delegate referenced after this returns. Otherwise the
        /// collector could reclaim it while Lua still holds the C closure.
        /// </summary>
        public static void lua_pushcclosure(IntPtr L, lua_CFunction f, int n) { pushcclosure(L, Alive(f), n); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void luaL_pushinteger32(IntPtr L, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_gettable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_rawget(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_rawequal(IntPtr L, int i1, int i2);
        /// <summary>
        /// Pops a key and pushes the next key and value of the table at idx, returning 0 when the
        /// table is exhausted. Begin a traversal with nil pushed.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_next(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_setmetatable(IntPtr L, int idx);
        public static void lua_getglobal(IntPtr L, string name) { lua_getfield(L, LUA_GLOBALSINDEX, name); }
        public static void lua_setglobal(IntPtr L, string name) { lua_setfield(L, LUA_GLOBALSINDEX, name); }
        /// <summary>
        /// lua_objlen returns size_t. In Lua 5.1, lua_strlen and luaL_getn are macros over it, so
        /// both wrappers below repeat the same call and cast.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern UIntPtr lua_objlen(IntPtr L, int idx);
        public static int lua_strlen(IntPtr L, int idx) { return (int)lua_objlen(L, idx); }
        public static int luaL_getn(IntPtr L, int idx) { return (int)lua_objlen(L, idx); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int lua_gc(IntPtr L, LuaGCOptions what, int data);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_atpanic")] static extern IntPtr atpanic(IntPtr L, lua_CFunction f);
        /// <summary>
        /// The panic handler is kept alive through Alive for the same reason as closures. The
        /// returned pointer is the handler it replaces.
        /// </summary>
        public static IntPtr lua_atpanic(IntPtr L, lua_CFunction f) { return atpanic(L, Alive(f)); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr luaL_newstate();
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void luaL_openlibs(IntPtr L);
        /// <summary>
        /// Only compiles the file and pushes the chunk, or an error message with a nonzero result.
        /// Running the chunk needs lua_pcall, as LuaContex.DoFile does.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int luaL_loadfile(IntPtr L, string file);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int luaL_loadstring(IntPtr L, string s);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void luaL_unref(IntPtr L, int t, int r);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "luaL_checkinteger")] static extern IntPtr checkinteger(IntPtr L, int n);
        /// <summary>
        /// In 5.1, lua_Integer is ptrdiff_t, which is pointer-sized, so the value arrives as
        /// IntPtr. It is narrowed through long to int, and out-of-range values keep only their low
        /// 32 bits; for example, 4294967301 becomes 5.
        /// </summary>
        public static int luaL_checkinteger(IntPtr L, int n) { return (int)(long)checkinteger(L, n); }
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern double luaL_checknumber(IntPtr L, int n);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr luaL_checklstring(IntPtr L, int n, out UIntPtr len);
        /// <summary>
        /// luaL_checklstring raises a Lua error when argument n is neither a string nor a number.
        /// Otherwise the bytes are copied at once by Str.
        /// </summary>
        public static string luaL_checkstring(IntPtr L, int n)
        {
            UIntPtr len;
            IntPtr p = luaL_checklstring(L, n, out len);
            return Str(p, len);
        }
        /// <summary>
        /// t takes a LuaType value as an int. A mismatch raises a Lua error.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern void luaL_checktype(IntPtr L, int n, int t);
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "luaL_error")] static extern int error(IntPtr L, string fmt, string msg);
        /// <summary>
        /// msg is passed as the argument of a fixed "%s" format, so any % in it prints literally
        /// instead of being read as a directive. luaL_error raises the error and does not return
        /// normally; the int exists only for the return idiom.
        /// </summary>
        public static int luaL_error(IntPtr L, string msg) { return error(L, "%s", msg); }
        /// <summary>
        /// Like other luaopen_ entry points, it has the lua_CFunction shape, and its int result is
        /// the number of values it pushed.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] public static extern int luaopen_protobuf_c(IntPtr L);
    }
}
