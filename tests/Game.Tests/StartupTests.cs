/*
 * Int, float and string values set from Lua through LuaPlayerPrefs read back as set, and a deleted
 * key reads as missing.
 */
using Xunit;

public class StartupTests
{
    [Fact]
    public void LuaPlayerPrefsKeepValuesOfEveryKind()
    {
        GameStart.Do(@"LuaPlayerPrefs:SetInt('t.lvl', 7); LuaPlayerPrefs:SetFloat('t.vol', 0.25)
            LuaPlayerPrefs:SetString('t.name', 'hero'); LuaPlayerPrefs:DeleteKey('t.none')");
        Assert.Equal("7 0.25 hero false", GameStart.Eval(@"LuaPlayerPrefs:GetInt('t.lvl', 0) .. ' ' .. LuaPlayerPrefs:GetFloat('t.vol', 0)
            .. ' ' .. LuaPlayerPrefs:GetString('t.name', '') .. ' ' .. tostring(LuaPlayerPrefs:HasKey('t.none'))"));
        GameStart.Do("LuaPlayerPrefs:DeleteKey('t.lvl')");
        // After DeleteKey, GetInt returns the given default, -1.
        Assert.Equal("-1", GameStart.Eval("LuaPlayerPrefs:GetInt('t.lvl', -1)"));
    }
}
