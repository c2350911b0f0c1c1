using System;

namespace UniLua
{
    // Results of the Lua C functions: a bad `self` is reported and gives Lua nothing (no lua_error: it would unwind
    // through managed frames), a plain return gives nothing either.
    public static class LuaDLL
    {
        public static int ThrowLuaArgumentException(ILuaState lua, Type expected)
        {
            UnityEngine.Debug.LogError(string.Format("bad argument #1: {0} expected, got {1}", expected.Name, lua.TypeName(lua.Type(1))));
            return 0;
        }

        public static int Return(ILuaState lua)
        {
            return 0;
        }
    }
}
