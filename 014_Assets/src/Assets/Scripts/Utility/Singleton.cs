/// <summary>
/// Lazily builds one shared T on the first Instance read; subclasses supply Clear to reset their
/// own state.
/// </summary>
public abstract class Singleton<T> where T : class, new()
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = new T();
            return instance;
        }
    }

    protected Singleton() { }

    public abstract void Clear();
}
