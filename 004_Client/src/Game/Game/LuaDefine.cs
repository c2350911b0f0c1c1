/// <summary>
/// Makes UniLua's registry pseudo-index available as a constant outside UniLua.
/// </summary>
public static class LuaDefine
{
    public const int LUA_REGISTRYINDEX = UniLua.LuaDef.LUA_REGISTRYINDEX;
}
