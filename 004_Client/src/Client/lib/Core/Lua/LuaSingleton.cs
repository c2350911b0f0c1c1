// a LuaBase manager created once, on first use, with its Lua table
public class LuaSingleton<T> : LuaBase where T : LuaSingleton<T>, new()
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new T();
                instance.RefLua();
            }
            return instance;
        }
    }
}
