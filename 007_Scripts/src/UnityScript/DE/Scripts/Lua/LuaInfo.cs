using System;

public interface ILuaBase
{
    void PushThis();
    void UnrefLua();
}

// per C# type: the Lua metatable and functions table (registry refs) shared by its LuaObjects
public class LuaInfo
{
    public int Metatable;
    public int MetaFunction;
    public Type ClassType;
    public string objName;
    public int RefCount;
}
