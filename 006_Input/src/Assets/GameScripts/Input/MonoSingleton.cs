using UnityEngine;

// A MonoBehaviour singleton: the scene's one T, or a new GameObject with T kept across level loads.
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    static T ms_Instance;

    public static T instance
    {
        get
        {
            if (ms_Instance == null)
            {
                ms_Instance = FindObjectOfType<T>();
                if (ms_Instance == null)
                {
                    ms_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    DontDestroyOnLoad(ms_Instance.gameObject);
                }
            }
            return ms_Instance;
        }
    }
}
