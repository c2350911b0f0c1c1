/*
 * Helpers over the Lua state that LibCore hands out: setting globals, and building a GameObject's
 * name path.
 */
using UnityEngine;

public static class LuaUtil
{
    public static void RegisterBoolean(string name, bool value)
    {
        UniLua.ILuaState lua = LibCore.GetLuaContex().Lua;
        lua.PushBoolean(value);
        lua.SetGlobal(name);
    }

    // Lua global `name` = the manager's table
    public static void RegisterManager(string name, LuaBase manager)
    {
        manager.PushThis();
        LibCore.GetLuaContex().Lua.SetGlobal(name);
    }

    public static string ParentObjectNames(GameObject obj)
    {
        string path = string.Empty;
        for (Transform t = obj.transform; t != null; t = t.parent)
        {
            // Each name is prepended while walking up to the root. A child c of b of a gives
            // "a/b/c/", with a trailing slash.
            path = t.name + "/" + path;
        }
        return path;
    }
}
