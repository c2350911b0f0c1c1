/*
 * Pools equipment objects for avatars. Equips handed to avatars sit in a using list. Recovered
 * equips sit hidden under a catch root in an unused list, and later loads take them from there by
 * ID before asking ObjSpawnManager for a new instance. Avatar load requests are queued as
 * LoadingEquips and run by DoLoading, either at once or from Update. Preloading runs separately:
 * PreloadEquips queues IDs, UpdatePreload starts their creation a few per frame, and
 * PreloadCallback turns each result into a hidden pooled equip, notifying a single listener when
 * nothing is left pending.
 */
using UnityEngine;
using System;
using Game.Common;
using Engine.Resource;
using Engine;
using Engine.Utility;

namespace Game.Avatar
{
    public class AvatarSpawnManager : SingletonMonoBehaviour<AvatarSpawnManager>
    {
        /// <summary>
        /// Name looked up with GameObject.Find for the avatar parent; an existing scene object with
        /// this name is adopted instead of creating a new one.
        /// </summary>
        public static string ms_AvatarRoot = "AvatarRoot";
        /// <summary>
        /// Name looked up with GameObject.Find for the pool parent that holds recovered and
        /// preloaded equips.
        /// </summary>
        public static string ms_EquipCatchRoot = "EquipCatchRoot";

        /// <summary>
        /// Set in Awake and used as the parent of both roots, so the root getters rely on Awake
        /// having run.
        /// </summary>
        private Transform m_Trans;

        private Transform m_AvatarRoot;
        private Transform m_CatchRoot;

        //使用中的部分
        private PList<Equip> m_UsingEquips = new PList<Equip>();

        //未使用
        private PList<Equip> m_UnusedEquips = new PList<Equip>();

        //装备加载列表
        private PList<LoadingEquips> m_LoadingEquips = new PList<LoadingEquips>();

        /// <summary>
        /// IDs queued by PreloadEquips whose creation UpdatePreload has not started yet; created
        /// lazily, so it can be null.
        /// </summary>
        private PList<int> m_PreLoads;
        /// <summary>
        /// IDs whose creation has been requested and which wait for PreloadCallback to match them;
        /// created lazily.
        /// </summary>
        private PList<int> m_PreLoadings;

        /// <summary>
        /// Only one preload listener is kept at a time; PreloadEquips fires the previous one with
        /// (0,-1) before replacing it.
        /// </summary>
        private Action<int, int> m_EqiupPreloadListener;

        /// <summary>
        /// Upper bound used by UpdatePreload; zero or negative, as with the default -1, lets every
        /// queued ID start in the same frame.
        /// </summary>
        private static int ms_PreloadPreFrame = -1;

        public static int PreloadPreFrame
        {
            get
            {
                return ms_PreloadPreFrame;
            }
            set
            {
                ms_PreloadPreFrame = value;
            }
        }

        public AvatarSpawnManager()
        {
            m_LoadingEquips = new PList<LoadingEquips>();
        }

        /// <summary>
        /// After this runs, m_LoadingEquips is null, which Clear and Update check before touching
        /// it.
        /// </summary>
        ~AvatarSpawnManager()
        {
            m_LoadingEquips.Release();
            m_LoadingEquips = null;
        }

        public PList<Equip> UnusedEquips
        {
            get
            {
                return m_UnusedEquips;
            }
        }
        /// <summary>
        /// Returns 0 rather than throwing when the list is null.
        /// </summary>
        public int UnusedEquipCount
        {
            get
            {
                if (m_UnusedEquips != null)
                    return m_UnusedEquips.Count;
                return 0;
            }
        }

        public PList<LoadingEquips> LoadingEquips
        {
            get
            {
                return m_LoadingEquips;
            }
        }



        public struct HashAndID
        {
            public int hash;
            public int id;
        }

        /// <summary>
        /// Wraps a freshly loaded object as an Equip, reusing an Equip component already on it or
        /// adding one, then initializes it from the config for id. It returns null with a warning
        /// when obj is not a GameObject and does not put the result into any list; the caller
        /// decides where it goes.
        /// </summary>
        public Equip MakeEquip(UnityEngine.Object obj, int id)
        {
            GameObject equipObj = obj as GameObject;
            if (equipObj == null)
            {
                GameLog.LogWarning("AvatarSpawnManager::MakeEquip obj is not GameObject");
                return null;
            }
            Equip equip = equipObj.GetComponent<Equip>();
            if(equip == null)
                equip = equipObj.AddComponent<Equip>();
            if (equip == null)
            {
                GameLog.LogWarning("AvatarSpawnManager::MakeEquip equip is null");
                return null;
            }
            EquipData.EquipConfig config = EquipData.GetConfig(id);
            equip.Init(config);
            return equip;
        }

        public override void Clear()
        {
            // The listener is dropped first so that preload results arriving after Clear match
            // nothing, get destroyed in PreloadCallback, and notify no one.
            m_EqiupPreloadListener = null;
            if (m_PreLoadings != null)
                m_PreLoadings.Clear();
            if (m_PreLoads != null)
                m_PreLoads.Clear();

            if (m_LoadingEquips != null)
            {
                // Each pass removes the entry at index 0. Null entries are removed directly, and
                // the others go through RemoveEquipLoadings. The counter caps the number of passes
                // at the starting size, so the loop ends even if a removal does not shrink the
                // list.
                for (int i = m_LoadingEquips.Size; m_LoadingEquips.Size > 0 && i > 0; i--)
                {
                    if (m_LoadingEquips[0] == null)
                        m_LoadingEquips.RemoveAt(0);
                    else
                        RemoveEquipLoadings(m_LoadingEquips[0]);
                }
            }
            if (m_UsingEquips != null)
            {
                if (m_UsingEquips.Size > 0)
                    Debug.LogWarning("AvatarSpawnManager::Final m_UsingEquips not empty " + m_UsingEquips.Size);
                // Using equips are only dropped from tracking here, not destroyed or moved to the
                // pool, so UnloadUnused below destroys only equips that were already pooled.
                for (int i = m_UsingEquips.Size; m_UsingEquips.Size > 0 && i > 0; i--)
                {
                    if (m_UsingEquips[0] != null)
                        RemoveUsing(m_UsingEquips[0]);
                    else
                        m_UsingEquips.RemoveAt(0);
                }
            }

            UnloadUnused();
        }

        /// <summary>
        /// Keeps the manager alive across scene loads and initializes MaterialHelper; OnDestroy
        /// finalizes it, so the helper lives exactly as long as this object.
        /// </summary>
        private void Awake()
        {
            m_Trans = transform;
            DontDestroyOnLoad(m_Trans.gameObject);
            Singleton<MaterialHelper>.Instance.Init(MaterialHelper.MaxArrayCount);
        }

        private void OnDestroy()
        {
            Singleton<MaterialHelper>.Instance.Final();
        }

        /// <summary>
        /// Lazily finds or creates the pool root. A newly created root is inactive, so everything
        /// parented under it is hidden. It sits at y = -1000 under the manager, so it survives
        /// scene loads with it.
        /// </summary>
        public Transform CatchRoot
        {
            get
            {
                if (m_CatchRoot == null)
                {
                    GameObject catchWonder = GameObject.Find(ms_EquipCatchRoot);
                    if (catchWonder == null)
                    {
                        catchWonder = new GameObject(ms_EquipCatchRoot);
                        catchWonder.SetActive(false);
                    }

                    DontDestroyOnLoad(catchWonder);

                    m_CatchRoot = catchWonder.transform;
                    m_CatchRoot.transform.position = new Vector3(0, -1000, 0);
                    m_CatchRoot.parent = m_Trans;
                }

                return m_CatchRoot;
            }
        }

        /// <summary>
        /// Lazily finds or creates the avatar root and parents it under the manager, so created
        /// avatars outlive scene loads as well.
        /// </summary>
        public Transform AvatarRoot
        {
            get
            {
                if (m_AvatarRoot == null)
                {
                    GameObject rootObj = GameObject.Find(ms_AvatarRoot);
                    if (rootObj == null)
                    {
                        rootObj = new GameObject(ms_AvatarRoot);
                    }
                    m_AvatarRoot = rootObj.transform;
                    m_AvatarRoot.parent = m_Trans;
                }
                return m_AvatarRoot;
            }
        }

        /// <summary>
        /// Searches from the end and removes only the newest entry equal to loading by reference;
        /// exceptions are logged, not rethrown.
        /// </summary>
        public void RemoveEquipLoadings(LoadingEquips loading)
        {
            try
            {
                for (int i = m_LoadingEquips.Size - 1; i >= 0; i--)
                {
                    if (m_LoadingEquips[i] != null && m_LoadingEquips[i] == loading)
                    {
                        m_LoadingEquips.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("LoadingEquips:RemoveEquipLoadings hit Exception {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Ignores a null avatar, null or empty ids, and requests whose LoadingEquips holds zero
        /// equips. A queued request runs now when loadNow is true; otherwise Update picks it up.
        /// </summary>
        public void LoadEquips(GameAvatar avatar, int[] ids, bool loadNow)
        {
            if (avatar == null || ids == null || ids.Length == 0)
                return;
            LoadingEquips loading = new LoadingEquips(avatar, ids);
            if (loading.EquipCount() == 0)
                return;
            m_LoadingEquips.Add(loading);

            if (loadNow)
                DoLoading(loading);
        }

        /// <summary>
        /// Only the newest request belonging to this avatar receives the cancel, because the search
        /// runs from the end and stops at the first match.
        /// </summary>
        public void CancelLoadEquip(GameAvatar avtart, int id)
        {
            try
            {
                for (int i = m_LoadingEquips.Size - 1; i >= 0; i--)
                {
                    if (m_LoadingEquips[i].LoadingAvatar == avtart)
                    {
                        m_LoadingEquips[i].CancelLoad(id);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("LoadingEquips:CancelLoadEquip hit Exception {0}", e.ToString()));
            }
        }

        /**
         * @brief 回收装备到缓冲区
         * @param equip 
         */
        public void RecoverEquip(Equip equip)
        {
            if (equip == null)
                return;
            try
            {
                // The equip is placed at the origin and moved under the hidden pool root before it
                // leaves the using list. If it was not in that list, RemoveUsing only warns and
                // the equip is still pooled.
                equip.EquipTrans.position = Vector3.zero;
                equip.EquipTrans.parent = CatchRoot;
                equip.OnRecover();
                equip.SetVisible(false);
                this.RemoveUsing(equip);
                this.AddUnused(equip);
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("LoadingEquips:RecoverEquip hit Exception {0}", e.ToString()));
            }
        }
        /**
         * @brief 添加一个使用中的装备
         * @param equip 
         */
        public void AddUsing(Equip equip)
        {
            // No duplicate check, so adding the same equip twice leaves it listed twice.
            if (m_UsingEquips == null)
                m_UsingEquips = new PList<Equip>();
            m_UsingEquips.Add(equip);
        }

        /**
         * @brief 移除一个装备 此时不代表是前壳的释放
         * @param equip 
         */
        public bool RemoveUsing(Equip equip)
        {
            // Returns true only when the equip was found and removed. It warns when the list
            // exists but lacks the equip.
            if (equip == null)
                return false;
            if (m_UsingEquips != null)
            {
                if (m_UsingEquips.Contains(equip))
                {
                    m_UsingEquips.Remove(equip);
                    return true;
                }
                else
                {
                    Debug.LogWarning("AvatarSpawnManager::Removeusing Equip is not in using " + equip.name);
                    return false;
                }
            }
            return false;
        }

        /**
         * @brief 清除未被使用的装备
         */
        public void UnloadUnused()
        {
            if (m_UnusedEquips == null)
                return;
            try
            {
                // Walks from the end, clearing each slot before finalizing and destroying its
                // equip, and then empties the list.
                for (int i = m_UnusedEquips.Size - 1; i >= 0; i--)
                {
                    Equip equip = m_UnusedEquips[i];
                    m_UnusedEquips[i] = null;
                    equip.Final();
                    UnloadEquip(equip);
                }
                m_UnusedEquips.Clear();
            }
            catch (Exception e)
            {
                GameLog.LogError(string.Format("LoadingEquips:ClearUnusingEquips hit Exception {0}", e.ToString()));
            }
        }

        /**
         * @brief 查找并移除一定id的装备
         * @param id 装备id
         */
        private Equip GetFromUnused(int id)
        {
            // Hands out the first pooled equip with a matching ID and takes it out of the pool;
            // returns null when there is none.
            Equip equip = null;
            for (int i = 0; i < m_UnusedEquips.Size; i++)
            {
                if (m_UnusedEquips[i].ID == id)
                {
                    equip = m_UnusedEquips[i];
                    m_UnusedEquips.RemoveAt(i);
                    break;
                }
            }
           
            return equip;
        }

        /**
         * @brief 添加一个装备到已加载缓冲区
         * @param equip 装备
         */
        private void AddUnused(Equip equip)
        {
            if (m_UnusedEquips == null)
                m_UnusedEquips = new PList<Equip>();
            m_UnusedEquips.Add(equip);
        }

        /**
         * @brief 查找装备缓存列表是否已存在
         * @param id 装备id
         * @return 
         */
        private bool HasEquip(int id)
        {
            // True when an equip with this ID already exists, either pooled or in use.
            // PreloadEquips uses this to skip IDs that need no new instance.
            bool hasFind = false;
            if (m_UnusedEquips != null)
            {
                for (int i = 0; i < m_UnusedEquips.Size; i++)
                {
                    if (m_UnusedEquips[i] != null && m_UnusedEquips[i].ID == id)
                    {
                        hasFind = true;
                        break;
                    }
                }
            }

            if (!hasFind && m_UsingEquips != null)
            {
                for (int i = 0; i < m_UsingEquips.Size; i++)
                {
                    if (m_UsingEquips[i] != null && m_UsingEquips[i].ID == id)
                    {
                        hasFind = true;
                        break;
                    }
                }
            }

            return hasFind;
        }
        /**
         * @brief 查找装备是否正在预加载
         * @param id 装备id
         * @return 
         */
        private bool IsLoading(int id)
        {
            // True when the ID is still queued for preloading or its creation is already in
            // flight.
            bool isLoading = false;
            if (m_PreLoads != null)
            {
                for (int i = 0; i < m_PreLoads.Size; i++)
                {
                    if (m_PreLoads[i] == id)
                    {
                        isLoading = true;
                        break;
                    }
                }
            }
            if (!isLoading && m_PreLoadings != null)
            {
                for (int i = 0; i < m_PreLoadings.Size; i++)
                {
                    if (m_PreLoadings[i] == id)
                    {
                        isLoading = true;
                        break;
                    }
                }
            }
           
            return isLoading;
        }

        /// <summary>
        /// Makes an unnamed GameObject under AvatarRoot carrying a GameAvatar; DestoryAvatar
        /// removes it with DestroyImmediate.
        /// </summary>
        public GameAvatar CreateAvatar()
        {
            GameObject avatarObj = new GameObject();
            avatarObj.transform.parent = AvatarRoot;
            GameAvatar avatar = avatarObj.AddComponent<GameAvatar>();
            return avatar;
        }

        public void DestoryAvatar(GameAvatar avatar)
        {
            if (avatar == null)
                return;
            GameObject avatarObj = avatar.gameObject;
            GameObject.DestroyImmediate(avatarObj);
            avatar = null;
        }

        /**
         * @brief 加载一组装备
         * @param loading 
         */
        private bool DoLoading(LoadingEquips loading)
        {
            // A null request returns false.
            if (loading == null)
                return false;
            bool result = true;
            // Marked before any work, so Update will not run this request a second time.
            loading.IsLoading = true;
            int[] equipIDs = loading.GetEquipIDs();
            for (int i = 0; i < equipIDs.Length; i++)
            {
                string equipRes = EquipData.GetDataRes(equipIDs[i]);
                if (string.IsNullOrEmpty(equipRes))
                {
                    GameLog.LogWarning(string.Format("LoadEquips {0} faild, equipRes is empty", equipIDs[i]));
                    continue;
                }
                // A pooled equip is moved to the using list and handed to the request at once. Any
                // other ID starts an asynchronous creation that reports to loading.CallBack. The
                // method returns true only when no creation was started. For ids {5, 7} with only
                // 5 pooled, 5 is handed over now, 7 is requested, and the result is false.
                Equip equip = GetFromUnused(equipIDs[i]);
                if (equip != null)
                {
                    AddUsing(equip);
                    loading.GetFromUnsings(equip);
                }
                else
                {
                    ObjSpawnManager.Instance.CreateObject(ResHandle.CreateResHandle(equipRes, EResType.EResGameObject, 0), new Action<ResHandle, UnityEngine.Object>(loading.CallBack));
                    result = false;
                }
            }
            return result;
        }

        /**
         * @brief 卸载一个装备
         * @param equip 
         */
        private void UnloadEquip(Equip equip)
        {
            // The equip's GameObject is handed to ObjSpawnManager for destruction.
            if (equip != null)
                ObjSpawnManager.Instance.DestoryObject(equip.gameObject, true);
        }

        public void PreloadEquips(int[] ids, Action<int,int> callback)
        {
            if(m_PreLoads == null)
                m_PreLoads = new PList<int>();
            // Cleared before being invoked, so a listener that starts another preload from inside
            // the call is not fired a second time.
            if (m_EqiupPreloadListener != null)
            {
                Action<int,int> lastListener = m_EqiupPreloadListener;
                m_EqiupPreloadListener = null;
                lastListener(0,-1);
            }

            m_EqiupPreloadListener = callback;

            int toLoadingNum = 0;
            for (int i = 0; i < ids.Length; i++)
            {
                // IDs already existing, already queued or already in flight are skipped, and this
                // includes repeats within ids, because each accepted ID enters m_PreLoads. For ids
                // {3, 3, 4} with 4 pooled, only one 3 is queued.
                if (!HasEquip(ids[i]) && !IsLoading(ids[i]))
                {
                    m_PreLoads.Add(ids[i]);
                    toLoadingNum++;
                }
            }
            // When nothing new was queued, the listener is notified at once with (0,-1).
            if (toLoadingNum == 0 && m_EqiupPreloadListener != null)
            {
                Action<int,int> curListener = m_EqiupPreloadListener;
                m_EqiupPreloadListener = null;
                curListener(0,-1);
            }
        }

        private void UpdatePreload()
        {
            if (m_PreLoads == null || m_PreLoads.Size == 0)
                return;

            int num = 0;
            while (true)
            {
                if (m_PreLoads.Size <= 0)
                    break;
                // IDs are taken from the front of the queue. An ID whose resource string is empty
                // is dropped without a request, but it still counts toward the per-frame limit.
                int id = m_PreLoads[0];
                m_PreLoads.RemoveAt(0);
                string equipRes = EquipData.GetDataRes(id);
                if (!string.IsNullOrEmpty(equipRes))
                {
                    if(m_PreLoadings == null)
                        m_PreLoadings = new PList<int>();
                    // The ID is recorded as in flight before the request, so PreloadCallback can
                    // match the result against it.
                    m_PreLoadings.Add(id);
                    ObjSpawnManager.Instance.CreateObject(ResHandle.CreateResHandle(equipRes, EResType.EResGameObject, 0), new Action<ResHandle, UnityEngine.Object>(PreloadCallback));
                }
                num++;
                // The loop stops once the count exceeds a positive PreloadPreFrame. With
                // PreloadPreFrame = 2 it breaks after the third ID; with 0 or less it drains the
                // queue.
                if (!(num <= PreloadPreFrame || PreloadPreFrame <= 0))
                    break;
            }
        }

        private void PreloadCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (m_PreLoadings == null)
                return;
            bool found = false;
            string equipRes = string.Empty;
            Equip equip = null;
            int id = -1;
            // A loaded object is matched by comparing handle.Name with the resource string of each
            // in-flight ID. The first match wins, so if two pending IDs share a resource, the
            // earlier one takes the object.
            for (int i = 0; i < m_PreLoadings.Size; i++)
            {
                id = m_PreLoadings[i];
                equipRes = EquipData.GetDataRes(id);
                if (string.IsNullOrEmpty(equipRes))
                {
                    GameLog.LogWarning(string.Format("LoadingEquips {0} faild, equipRes is empty", id));
                    continue;
                }
                if (handle.Name == equipRes)
                {
                    equip = MakeEquip(obj, id);
                    if (equip != null)
                    {
                        // A matched object becomes a hidden pooled equip under the pool root, and
                        // its ID leaves the in-flight list even when MakeEquip returns null.
                        equip.EquipTrans.parent = CatchRoot;
                        equip.SetVisible(false);
                        AddUnused(equip);
                    }
                    m_PreLoadings.RemoveAt(i);
                    found = true;
                    break;
                }
            }
            // Objects that match no pending ID, for example those arriving after Clear, are
            // destroyed.
            if (!found)
                ObjSpawnManager.Instance.DestoryObject(obj, false);
            // The listener fires once both lists are empty. It receives the ID examined last: the
            // matched ID when there was a match, otherwise the last pending ID, or -1 when none
            // was pending.
            if(m_EqiupPreloadListener != null && m_PreLoads.Size + m_PreLoadings.Size == 0)
            {
                Action<int,int> curListener = m_EqiupPreloadListener;
                m_EqiupPreloadListener = null;
                curListener(0,id);
            }
        }

        private void Update()
        {
            // Preload requests are started before avatar requests are processed in the same frame.
            UpdatePreload();
            if (m_LoadingEquips != null)
            {
                // Requests run in list order, and ones already started are skipped. The walk stops
                // at the first request that had to start an asynchronous creation, while requests
                // served wholly from the pool let it continue to the next one.
                for (int i = 0; i < m_LoadingEquips.Size; i++)
                {
                    if (m_LoadingEquips[i] != null)
                    {
                        if (m_LoadingEquips[i].IsLoading)
                        {
                            continue;
                        }
                        if (!DoLoading(m_LoadingEquips[i]))
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
