/*
 * Gives each MonoBehaviour subclass one scene-wide instance, which Instance finds or creates on
 * demand and keeps across scene loads. While the quit flag is set, Instance warns and returns null
 * instead of searching.
 */
using System;
using UnityEngine;
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : UnityEngine.MonoBehaviour
{
    private static T m_Instance;

    public static T Instance {
        get {
            if (m_ApplicatinIsQuiting)
            {
                Debug.LogWarning(string.Format("[Singleton] Instance {0} already destroyed on application quit.But you still try to accece it.", typeof(T)));
                return default(T);
            }
            if(m_Instance == null){
                Type t= typeof(T);
                m_Instance = (T)FindObjectOfType(t);
                // With duplicates in the scene, the first one found is returned after an error is
                // logged, and no new object is created.
                if(FindObjectsOfType(t).Length > 1){
                    Debug.LogError(string.Format("[Singleton] There should never be more than 1 {0} singleton",t));
                    return m_Instance;
                }
                if(m_Instance == null){
                    GameObject newGo = new GameObject();
                    string name = typeof(T).ToString();
                    // The new object is named after the last dotted part of the type's full name,
                    // so "Game.AudioMgr" becomes "AudioMgr".
                    int index = name.LastIndexOf(".");
                    if(index >0)
                        newGo.name = name.Substring(index+1);
                    else
                        newGo.name   = name;
                    Transform trans = newGo.transform;
                    trans.localPosition = Vector3.zero;
                    trans.localRotation = Quaternion.identity;
                    trans.localScale    = Vector3.one;
                    m_Instance = newGo.AddComponent<T>();
                    DontDestroyOnLoad(newGo);
                }
            }
            return m_Instance;
        }
    }

    private static bool m_ApplicatinIsQuiting = false;

    void OnDestroy(){
        // Clearing the cache lets the next Instance read search or create again.
        m_Instance = default(T);
    }
    public abstract void Clear();
}
