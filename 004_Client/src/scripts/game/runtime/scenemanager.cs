/*
 * Loads the main level together with optional height and obstacle data and a time-of-scene (ToS)
 * prefab, and keeps a small cache of additively loaded sub-scenes. LoadLevel starts the height and
 * obstacle asset loads and the level load. When the level is in, the OnLevelLoaded coroutine waits
 * for the data, passes it to the SimpleAI world, looks up the scene's root nodes, loads the ToS
 * and only then runs the caller's callback. Sub-scenes are matched by their root's name: a
 * non-immediate unload deactivates and caches the root, and a later load of the same level
 * reactivates it instead of loading it again.
 */
using System;
using System.Collections.Generic;
using Engine.Resource;
using Game.Common;
using Game.CameraCT;
using UnityEngine;
using Engine;

[ExecuteInEditMode]
public class SceneManager : SingletonMonoBehaviour<SceneManager>
{
    private string m_SceneName = string.Empty;
    private Transform m_SceneRoot = null;
    private Transform m_TimeOfSceneRoot = null;
    /// <summary>
    /// Holds the requested ToS name, set before its prefab has loaded, so a repeated request for
    /// the same name is ignored while the load is still pending.
    /// </summary>
    private string m_ToSName = string.Empty;
    private TimeOfScene m_TimeOfScene = null;

    private Transform m_FxDynamic = null;
    private Transform m_ObjDynamic = null;
    private Transform m_ObjManual = null;
    private bool m_DynamicVisible = true;
    private bool m_HeightLoaded = false;
    private string m_HeightName = string.Empty;
    private string m_ObsName = string.Empty;
    private bool m_ObsLoaded = false;

    private TextAsset m_ObsAsset = null;
    private TextAsset m_HeightAsset = null;
    /// <summary>
    /// Sub-scene roots in caching order, oldest at index 0, which is the one evicted first.
    /// </summary>
    private PList<GameObject> m_CachedSubSceneRoot = null;
    /// <summary>
    /// Cache limit checked before each new entry; with the default of 1, caching or loading a
    /// second sub-scene first unloads the cached one.
    /// </summary>
    private int m_MaxExistSubScene = 1;

    public string SceneRootName { get { return GameConfig.SceneRootName; } }
    public static string ToSRootName { get { return GameConfig.TimeOfSceneRoot; } }
    public string SubSceneRootName { get { return GameConfig.SubSceneRootName; } }
    public string SubTosParam { get { return GameConfig.SubTosParam; } }

    private SceneManager()
    {
        m_CachedSubSceneRoot = new PList<GameObject>();
    }

    ~SceneManager()
    {
        m_CachedSubSceneRoot.Clear();
    }

    /// <summary>
    /// Reads true only once both height and obstacle data have arrived; setting it sets both flags
    /// at once.
    /// </summary>
    public bool HeightLoaded { get { return m_HeightLoaded && m_ObsLoaded; } set { m_HeightLoaded = value; m_ObsLoaded = value; } }
    public string SceneName { get { return m_SceneName; } }
    public Transform SceneRoot { get { return m_SceneRoot; } }
    public Transform ToSRoot
    {
        get
        {
            // Created on first use when no ToS root exists, so a loaded ToS always has a parent.
            if (m_TimeOfSceneRoot == null)
            {
                GameObject go = new GameObject(ToSRootName);
                m_TimeOfSceneRoot = go.transform;
            }
            return m_TimeOfSceneRoot;
        }
    }

    public Transform FxDynamic { get { return m_FxDynamic; } }
    public Transform ObjDynamic { get { return m_ObjDynamic; } }
    public string ToSName { get { return m_TimeOfScene != null ? m_TimeOfScene.name : string.Empty; } }

    public override void Clear()
    {
        // The ToS instance is released through the spawn manager before the root holding it is
        // destroyed.
        UnloadToS();
        m_CachedSubSceneRoot.Clear();

        m_SceneName = string.Empty;
        m_ToSName = string.Empty;
        m_HeightName = string.Empty;
        m_ObsName = string.Empty;

        m_FxDynamic = null;
        m_ObjDynamic = null;
        m_DynamicVisible = true;
        m_HeightLoaded = false;
        m_ObsLoaded = false;
        m_ObsAsset = null;
        m_HeightAsset = null;

        if (m_SceneRoot != null)
        {
            GameObject.DestroyImmediate(m_SceneRoot.gameObject);
            m_SceneRoot = null;
        }

        if (m_TimeOfSceneRoot != null)
        {
            GameObject.DestroyImmediate(m_TimeOfSceneRoot.gameObject);
            m_TimeOfSceneRoot = null;
        }
    }

    public static string MakeToSName(string sceneName, string tosName)
    {
        // For example, scene "town" and ToS "night" give the resource name "town_night".
        return sceneName + "_" + tosName;
    }

    public void SetTimeOfScene(string name, Action callback = null)
    {
        // An empty name, or the name already requested, loads nothing but still runs the callback
        // at once.
        if (string.IsNullOrEmpty(name) || m_ToSName == name)
        {
            if (callback != null)
                callback();

            return;
        }
        UnloadToS();
        m_ToSName = name;
        ResHandle handle = ResHandle.CreateResHandle(MakeToSName(m_SceneName, name), EResType.TOS, 0);
        // The caller's callback runs after the load callback, even when that one only logged a
        // warning.
        Action<ResHandle, UnityEngine.Object> callbackWrapper = (ResHandle handle2, UnityEngine.Object obj) => { ToSLoadCallback(handle2, obj); if (callback != null) callback(); };
        ObjSpawnManager.Instance.CreateObject(handle, callbackWrapper);
    }

    private void ToSLoadCallback(ResHandle handle, UnityEngine.Object obj)
    {
        try
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                GameLog.LogWarning("SceneManager:TosLoadCallback obj is null");
                return;
            }
            // Named after the short ToS name rather than the combined resource name, and ToSName
            // reports this name.
            go.name = m_ToSName;

            TimeOfScene timeOfScene = go.GetComponent<TimeOfScene>();
            if (timeOfScene != null)
            {
                timeOfScene.transform.parent = ToSRoot;
                m_TimeOfScene = timeOfScene;
                m_TimeOfScene.Apply();
                // Reapplies the remembered dynamic visibility so that a ToS loaded after
                // SetDynamicVisible matches it.
                m_TimeOfScene.SetDynamicVisible(m_DynamicVisible);
            }
            else
                GameLog.LogWarning(string.Format("SceneManager:TosLoadCallback obj({0}) GetComponent<TimeOfScene>() faild", go.name));
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("SceneManager:ToSLoadCallback hit Exception {0}", e.ToString()));
        }
    }

    public void UnloadToS()
    {
        if (m_TimeOfScene != null)
        {
            ObjSpawnManager.Instance.DestoryObject(m_TimeOfScene.gameObject, true);
            m_TimeOfScene = null;
        }
        m_ToSName = string.Empty;
    }

    public int LoadLevel(string levelName, string tosName, string heightName, string obsName, Action callback)
    {
        try
        {
            m_CachedSubSceneRoot.Clear();

            // Clearing the requested ToS name here means the same ToS name given for the new level
            // loads again instead of being skipped.
            UnloadToS();
            m_SceneName = levelName;
            m_HeightName = heightName;
            m_ObsName = obsName;
            // Height data is loaded only when both names are given; otherwise the flags are preset
            // to true so OnLevelLoaded does not wait.
            bool loadHeight = !string.IsNullOrEmpty(m_HeightName) && !string.IsNullOrEmpty(m_ObsName);
            HeightLoaded = !loadHeight;
            if (loadHeight)
                LoadHeightAndObstacleOfMap(m_HeightName, m_ObsName);

            // Runs once the level load finishes; the method always returns 0 and only logs errors.
            Action wrapper = () => { StartCoroutine(OnLevelLoaded(levelName, loadHeight, tosName, callback)); };
            AssetSpawnManager.Instance.LoadLevel(levelName, wrapper);
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("SceneManager:LoadLevel hit Exception {0} {1}", e.ToString(), levelName));
        }
        return 0;
    }

    private void InitSubRoot(GameObject subRoot,string levelName)
    {
        if (subRoot != null)
        {
            // Renaming the root to the level name is what cache lookups and the later scene unload
            // match on.
            subRoot.name = levelName;

            Transform tosTransform = subRoot.transform.FindChild(SubTosParam);
            if (tosTransform != null)
            {
                TimeOfScene subRootTos = tosTransform.gameObject.GetComponent<TimeOfScene>();
                // Applies the sub-scene's own render colours and fog but keeps the current
                // lightmaps.
                if (subRootTos != null)
                    subRootTos.ApplyNotWithLightmap();
            }
        }
    }

    public int GetMaxExistSubScene()
    {
        return m_MaxExistSubScene;
    }

    public void SetMaxExistSubScene(int sceneNum)
    {
        m_MaxExistSubScene = sceneNum;
    }

    public bool LoadLevelAdditive(string levelName, Action<GameObject> callback)
    {
        try
        {
            // A cached root is reactivated and handed to the callback synchronously, without
            // loading.
            GameObject go = FindAdditiveLevelFromCache(levelName);
            if (go)
            {
                InitSubRoot(go, levelName);

                callback(go);
                return true;
            }

            // Makes room in the cache before the new level arrives.
            CheckCleanSubSceneCache();
            Action wrapper = () => {
                // Finds the newly loaded root by its default name; earlier roots were renamed by
                // InitSubRoot and are not matched.
                GameObject loadedLevelSubRoot = GameObject.Find(SubSceneRootName) as GameObject;
                InitSubRoot(loadedLevelSubRoot, levelName);

                callback(loadedLevelSubRoot);
            };

            AssetSpawnManager.Instance.LoadLevelAdditive(levelName, wrapper);
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("SceneManager:LoadLevelAdditive hit Exception {0} {1}", e.ToString(), levelName));
            callback(null);
            return false;
        }

        // True also covers a load that is still pending; false is returned only when starting the
        // load threw, after the callback received null.
        return true;
    }

    private void CheckCleanSubSceneCache()
    {
        // Evicts at most one root per call. With a limit of 2 and cache [A, B], A is removed and
        // unloaded, leaving [B]. The size check keeps an empty cache from being indexed when the
        // limit is 0 or less.
        if (m_CachedSubSceneRoot.Size > 0 && m_CachedSubSceneRoot.Size >= GetMaxExistSubScene())
        {
            GameObject cleanNode = m_CachedSubSceneRoot[0];
            m_CachedSubSceneRoot.RemoveAt(0);

            UnloadLevelAdditive(cleanNode, true);
        }
    }

    private void CacheAdditiveLevel(GameObject go)
    {
        if (m_CachedSubSceneRoot == null)
        {
            UnloadLevelAdditive(go, true);
            return;
        }

        // A root that is already cached is only hidden, keeping its place in eviction order.
        for (int i = 0; i < m_CachedSubSceneRoot.Size; ++i)
        {
            GameObject node = m_CachedSubSceneRoot[i];
            if (go == node)
            {
                go.SetActive(false);
                return;
            }
        }

        CheckCleanSubSceneCache();
        go.SetActive(false);
        m_CachedSubSceneRoot.Add(go);
    }

    private GameObject FindAdditiveLevelFromCache(string levelName)
    {
        for (int i = 0; i < m_CachedSubSceneRoot.Size; ++i)
        {
            GameObject node = m_CachedSubSceneRoot[i];
            // Matches on the name set by InitSubRoot; the found root stays in the cache list while
            // it is active.
            if (node.name == levelName)
            {
                node.SetActive(true);
                return node;
            }
        }
        return null;
    }

    public bool UnloadLevelAdditive(GameObject go, bool immediate = false)
    {
        try
        {
            // Puts the main ToS colours and fog back, since InitSubRoot replaced them with the
            // sub-scene's.
            if (m_TimeOfScene != null)
                m_TimeOfScene.ApplyNotWithLightmap();

            if (!immediate)
            {
                CacheAdditiveLevel(go);
                return true;
            }

            // The name is read first because the object can't be used after DestroyImmediate. It
            // equals the level name set by InitSubRoot, so the matching scene is unloaded.
            string name = go.name;
            GameObject.DestroyImmediate(go);
            UnityEngine.SceneManagement.SceneManager.UnloadScene(name);
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("SceneManager:UnloadLevelAdditive hit Exception {0} {1}", e.ToString(), go != null ? go.name : string.Empty));
        }
        // Returns true even when an exception was logged.
        return true;
    }

    private void FindSceneNodes()
    {
        GameObject go = null;

        // Looks up roots by their configured names in the freshly loaded level; a missing ToS root
        // is left for ToSRoot to create later.
        go = GameObject.Find(SceneRootName);
        if (go != null)
            m_SceneRoot = go.transform;
        go = GameObject.Find(ToSRootName);
        if (go != null)
            m_TimeOfSceneRoot = go.transform;

        if (SceneRoot != null)
        {
            m_FxDynamic = SceneRoot.FindChild(TimeOfScene.FxDynamicName);
            m_ObjDynamic = SceneRoot.FindChild(TimeOfScene.ObjDynamicName);
            m_ObjManual = SceneRoot.FindChild(TimeOfScene.ObjManualActive);
        }
        else
        {
            m_FxDynamic = null;
            m_ObjDynamic = null;
        }
    }

    /// <summary>
    /// Passes the request to the SceneInteractionBase on the named child of the manual-active node,
    /// such as a delayed activation or animation.
    /// </summary>
    public void SetManualActive(string name, bool actvie)
    {
        if (m_ObjManual == null)
        {
            Debug.LogWarning("m_ObjDynamic is null,no obj will active or deactive");
            return;
        }

        Transform target = m_ObjManual.FindChild(name);
        if (target == null)
        {
            Debug.LogWarning("No such obj named:" + name);
            return;
        }

        SceneInteractionBase inter = target.GetComponent<SceneInteractionBase>();
        if (inter == null)
        {
            Debug.LogWarning("No SceneInteraction found");
            return;
        }

        if (actvie)
            inter.Interact();
        else
            inter.InteractStop();
    }

    private void LoadHeightAndObstacleOfMap(string heightName, string obsName)
    {
        try
        {
            // Both loads run in parallel; their callbacks only store the asset and set a flag, and
            // OnLevelLoaded consumes the results.
            AssetSpawnManager.Instance.SpawnAsset(ResHandle.CreateResHandle(heightName, EResType.Others, 0), OnHeightLoaded);
            AssetSpawnManager.Instance.SpawnAsset(ResHandle.CreateResHandle(obsName, EResType.Others, 0), OnObsLoaded);
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("SceneManager:LoadHeightAndObstacleOfMap hit Exception {0}", e.ToString()));
        }
    }

    private void OnObsLoaded(ResHandle handle, UnityEngine.Object obj)
    {
        // The flag is set even if the object is not a TextAsset, which ends the wait in
        // OnLevelLoaded but skips loading the data.
        m_ObsAsset = obj as TextAsset;
        m_ObsLoaded = true;
    }

    private void OnHeightLoaded(ResHandle handle, UnityEngine.Object obj)
    {
        m_HeightAsset = obj as TextAsset;
        m_HeightLoaded = true;
    }

    private IEnumerator<WaitForEndOfFrame> OnLevelLoaded(string scene, bool loadHeight, string tosName, Action callback)
    {
        float stampTimer = Time.unscaledTime;
        // Polls at each frame end for up to 10 seconds of unscaled time, so a paused time scale
        // does not stretch the wait.
        while (loadHeight && Time.unscaledTime - stampTimer <= 10f)
        {
            if (HeightLoaded)
            {
                // Both flags can be set while an asset failed to cast; the data is then skipped,
                // but the wait still ends.
                if (m_ObsAsset != null && m_HeightAsset != null)
                {
                    Engine.SimpleAI.SimpleWorld.Instance.LoadBlockAndHeight(m_ObsAsset.bytes, m_HeightAsset.bytes);
                    // The byte data has been handed over, so both text assets are released and the
                    // references cleared.
                    AssetSpawnManager.Instance.UnspawnAsset(m_ObsAsset);
                    AssetSpawnManager.Instance.UnspawnAsset(m_HeightAsset);
                    m_ObsAsset = null;
                    m_HeightAsset = null;
                }
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        // For example, if only height data arrives, the loop runs out after about 10 seconds and
        // this warning is logged, but loading continues.
        if (loadHeight && !HeightLoaded)
            Debug.LogWarning("Load Height Faild @ " + scene);

        // Scene nodes are found before any callback runs, so callers can use SceneRoot and the
        // dynamic nodes.
        FindSceneNodes();
        if (!string.IsNullOrEmpty(tosName))
            SetTimeOfScene(tosName, callback);
        else if (callback != null)
            callback();
    }

    public void SetVisible(bool b)
    {
        // The request is dropped when there is no main camera.
        if (CameraManager.Instance.Main == null)
            return;

        CameraManager.Instance.SetCullScene(b);
    }

    public void SetDynamicVisible(bool b)
    {
        // Remembered so that a ToS loaded later gets the same visibility.
        m_DynamicVisible = b;
        if (FxDynamic != null)
            FxDynamic.gameObject.SetActive(m_DynamicVisible);

        if (ObjDynamic != null)
            ObjDynamic.gameObject.SetActive(m_DynamicVisible);

        if (m_TimeOfScene != null)
            m_TimeOfScene.SetDynamicVisible(m_DynamicVisible);
    }
}
