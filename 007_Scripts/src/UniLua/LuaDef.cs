/*
 * The Lua 5.1 type tags and status codes in their C numbering, the registry pseudo-index, and the
 * signature of C# functions pushed as closures.
 */
namespace UniLua
{
    /// <summary>
    /// The numbers are the lua.h tags that lua_type returns. Each short alias shares its tag's
    /// value.
    /// </summary>
    public enum LuaType
    {
        LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4,
        LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7, LUA_TTHREAD = 8,
        None = LUA_TNONE, Nil = LUA_TNIL, Boolean = LUA_TBOOLEAN, Number = LUA_TNUMBER, String = LUA_TSTRING,
        Table = LUA_TTABLE, Function = LUA_TFUNCTION, FUNCTION = LUA_TFUNCTION,
    }

    public enum ThreadStatus
    {
        LUA_OK = 0, LUA_YIELD = 1, LUA_ERRRUN = 2, LUA_ERRSYNTAX = 3, LUA_ERRMEM = 4, LUA_ERRERR = 5,
        OK = LUA_OK,
    }

    public static class LuaDef
    {
        /// <summary>
        /// Uses the first pseudo-index that LuaConf defines. Stack functions read this index as the
        /// registry table.
        /// </summary>
        public const int LUA_REGISTRYINDEX = LuaConf.LUAI_FIRSTPSEUDOIDX;
    }

    public enum LuaIndexes
    {
        REGISTRY = LuaDef.LUA_REGISTRYINDEX,
    }

    public delegate int CSharpFunctionDelegate(ILuaState lua);
}
