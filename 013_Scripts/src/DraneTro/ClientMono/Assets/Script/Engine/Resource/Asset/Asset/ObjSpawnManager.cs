/*
 * Creates GameObject instances from loaded prefabs and recycles them. Each loaded asset is kept as
 * a seed per handle, with a count of the live clones made from it. CreateObject reuses an inactive
 * pooled instance at once when it can; otherwise it queues one LoadingInfo per call. Update then
 * serves the queue within a time and count budget: it takes from the pool, clones an existing
 * seed, or starts one ResourceManager load per handle, whose result OnLoadedCallback stores as a
 * seed. Live instances are tracked by instance ID until DestoryObject either returns them to the
 * pool or destroys them, unloading the seed when no clones or requests remain.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Engine.Resource
{
    public class ObjSpawnManager : SingletonMonoBehaviour<ObjSpawnManager>
    {
        /// <summary>
        /// Turns on the warnings for destroying an unknown object and for a cancel that matches no
        /// request.
        /// </summary>
        public bool m_OutLog = true;

        /// <summary>
        /// StrSeedLength is 5, the number of characters in this prefix.
        /// </summary>
        static string ms_StrSeed = "seed_";
        static int ms_StrSeedLength = 5;

        /// <summary>
        /// One spawned instance and the handle of the seed it was cloned from. Instances are keyed
        /// in m_Using by their instance ID.
        /// </summary>
        public class ObjInfo
        {
            public UnityEngine.Object m_Obj;
            public ResHandle m_Handle = ResHandle.Empty;

            public ObjInfo(ResHandle handle, UnityEngine.Object obj)
            {
                m_Handle = handle;
                m_Obj = obj;
            }
        }

        /// <summary>
        /// The loaded source asset for a handle. m_RefCount counts clones made by CloneSeed that
        /// have not been destroyed through RealDestory.
        /// </summary>
        public class ObjSeed
        {
            public UnityEngine.Object m_Obj;
            public int m_RefCount;
            public ResHandle m_Handle = ResHandle.Empty;

            public ObjSeed(ResHandle handle, UnityEngine.Object obj)
            {
                m_Handle = handle;
                m_Obj = obj;
                m_RefCount = 0;
            }
        }

        /// <summary>
        /// One CreateObject call; requests are not merged. Update sets m_Handle to null when the
        /// request is served, and CancelObject sets m_Callback to null; either marks the entry for
        /// removal at the end of Update.
        /// </summary>
        public class LoadingInfo
        {
            /// <summary>
            /// Set on the request that actually called ResourceManager.Load, so that later requests
            /// for the same handle wait instead of loading again.
            /// </summary>
            public bool m_IsLoading = false;
            public ResHandle m_Handle;
            public Action<ResHandle, UnityEngine.Object> m_Callback;
        }

        Transform m_Root;
        Dictionary<int, ObjInfo> m_Using = new Dictionary<int, ObjInfo>();
        PList<ObjInfo> m_Unused = new PList<ObjInfo>();
        PList<ObjSeed> m_Seeds = new PList<ObjSeed>();

        PList<LoadingInfo> m_Loading = new PList<LoadingInfo>();

        public static string StrSeed
        {
            get
            {
                return ms_StrSeed;
            }
        }

        public static int StrSeedLength
        {
            get
            {
                return ms_StrSeedLength;
            }
        }

        /// <summary>
        /// Caps how many load-waiting requests Update counts per frame before it stops. The cap is
        /// off at 0 or below, which includes the default -1.
        /// </summary>
        static int ms_FrameLoad = -1;

        /// <summary>
        /// Per-frame time budget for Update in milliseconds, measured with Environment.TickCount. A
        /// value of 0 or below turns the time check off.
        /// </summary>
        static int m_MaxTimePerUpdate = 20;
        public static int FrameLoad
        {
            get
            {
                return ms_FrameLoad;
            }
            set
            {
                ms_FrameLoad = value;
            }
        }

        public static int MaxTimePerUpdate
        {
            get
            {
                return m_MaxTimePerUpdate;
            }
            set
            {
                m_MaxTimePerUpdate = value;
            }
        }

        /// <summary>
        /// Lazily caches the transform of this component's GameObject. Pooled instances are
        /// parented under it.
        /// </summary>
        Transform Root
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = this.gameObject.GetComponent<Transform>();
                }

                return m_Root;
            }
        }

        public Dictionary<int, ObjInfo> Using
        {
            get
            {
                return m_Using;
            }
        }

        public PList<ObjInfo> Unused
        {
            get
            {
                return m_Unused;
            }
        }

        public PList<ObjSeed> Seeds
        {
            get
            {
                return m_Seeds;
            }
        }

        public PList<LoadingInfo> Loading
        {
            get
            {
                return m_Loading;
            }
        }

        /// <summary>
        /// Shutdown path. It cancels the loads marked as started, destroys every live instance,
        /// empties the pool, and unloads seeds whose count is zero or below. Seeds that still have
        /// a count are logged, then dropped from the list without being unloaded.
        /// </summary>
        public override void Clear()
        {
            if (m_Loading != null)
            {
                for (int i = 0; i < m_Loading.Count; ++i)
                {
                    LoadingInfo info = m_Loading[i];
                    if (info.m_IsLoading)
                    {
                        SingletonMonoBehaviour<ResourceManager>.Instance.CancelLoad(info.m_Handle, info.m_Callback);
                    }
                }
                m_Loading.Clear();
            }

            if (m_Using != null)
            {
                // Copies the values first, because RealDestory is called for each instance while
                // the dictionary is cleared only after the loop.
                List<ObjInfo> infoes = new List<ObjInfo>(m_Using.Values);
                for (int i = 0; i < infoes.Count; ++i)
                {
                    ObjInfo info = infoes[i];
                    if (infoes[i] != null && infoes[i].m_Obj != null)
                    {
                        RealDestory(info.m_Handle, info.m_Obj, true);
                    }
                }
                m_Using.Clear();
            }

            UnloadUnused();
            if (m_Seeds != null && m_Seeds.Size > 0)
            {
                Debug.LogWarning("ObjSpawnManager::Final m_Seeds not empty " + m_Seeds.Size);
                
                for (int i = m_Seeds.Size - 1; i >= 0; --i)
                {
                    if (m_Seeds[i].m_RefCount <= 0)
                    {
                        SingletonMonoBehaviour<ResourceManager>.Instance.Unload(m_Seeds[i].m_Handle, m_Seeds[i].m_Obj);
                        m_Seeds.RemoveAt(i);
                    }
                }
            }

            m_Seeds.Clear();
        }

        /// <summary>
        /// Parks an instance for reuse. A GameObject is parented under Root and deactivated; other
        /// asset kinds are stored as they are.
        /// </summary>
        void AddUnused(ObjInfo info)
        {
            GameObject go = info.m_Obj as GameObject;
            if (go != null)
            {
                go.transform.parent = this.Root;
				go.SetActive(false);
            }
            m_Unused.Add(info);
        }

        /// <summary>
        /// Takes the first pooled instance for the handle, detaches it from Root and reactivates
        /// it. It returns null when the pool has none, which sends the caller to the seed or load
        /// path.
        /// </summary>
        ObjInfo RemoveUnused(ResHandle handle)
        {
            ObjInfo info = null;
            for (int i = 0; i < m_Unused.Size; ++i)
            {
                if (m_Unused[i].m_Handle.Equals(handle))
                {
                    info = m_Unused[i];
                    m_Unused.RemoveAt(i);
                    break;
                }
            }

            if (info != null)
            {
                GameObject go = info.m_Obj as GameObject;
                if (go != null)
                {
                    go.transform.parent = null;
					go.SetActive(true);
                }
            }

            return info;
        }

        /// <summary>
        /// Keys by instance ID. If that ID is already present, the new info replaces the old one
        /// and a warning is logged.
        /// </summary>
        void AddUsing(ObjInfo info)
        {
            if(info == null || info.m_Obj == null)
            {
                Debug.LogWarning("ObjSpawnManager::AddUsing info == null || info.m_Obj == null " + info.m_Handle.Name);
                
                return;
            }
            if (!m_Using.ContainsKey(info.m_Obj.GetInstanceID()))
            {
                m_Using.Add(info.m_Obj.GetInstanceID(), info);
            }
            else
            {
                m_Using[info.m_Obj.GetInstanceID()] = info;
                Debug.LogWarning("ObjSpawnManager::AddUsing m_Obj " + info.m_Obj.name);
            }
        }

        /// <summary>
        /// Removes and returns the tracking info. It returns null for a null object or one not
        /// created here.
        /// </summary>
        ObjInfo RemoveUsing(UnityEngine.Object obj)
        {
            ObjInfo info = null;
            if (obj != null &&
                m_Using.TryGetValue(obj.GetInstanceID(), out info))
            {
                m_Using.Remove(obj.GetInstanceID());
            }

            return info;
        }

        void AddLoading(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            LoadingInfo info = new LoadingInfo();

            info.m_Handle = handle;
            info.m_Callback = callback;
            
            m_Loading.Add(info);
        }

        /// <summary>
        /// Keeps the first seed stored for a handle. It returns false when a seed already existed,
        /// so the caller can unload the duplicate asset.
        /// </summary>
        bool AddSeed(ResHandle handle, UnityEngine.Object obj)
        {
            bool find = false;
            for (int i = 0; i < m_Seeds.Size; ++i)
            {
                if (m_Seeds[i].m_Handle.Equals(handle))
                {
                    find = true;
                    break;
                }
            }
            if (!find)
            {
                var item = new ObjSeed(handle, obj);
                m_Seeds.Add(item);
            }

            return (!find);
        }

        ObjSeed FindSeed(ResHandle handle)
        {
            ObjSeed objSeed =null;
            for (int i = 0; i < m_Seeds.Size; ++i)
            {
                ObjSeed seedObj = m_Seeds[i];
                if (seedObj.m_Handle.Equals(handle))
                {
                    objSeed = seedObj;
                    break;
                }
            }
            return objSeed;
        }

        /// <summary>
        /// Instantiates a copy of the seed's asset and raises its clone count. If the seed's object
        /// is null, it logs a warning and returns null.
        /// </summary>
        UnityEngine.Object CloneSeed(ObjSeed seed)
        {
            ResHandle handle = seed.m_Handle;
            UnityEngine.Object obj = null;
            if (seed.m_Obj == null)
            {
                Debug.LogWarning("ObjSpawnManager::CloneSeed m_Obj is null " + handle.Name);
            }
            else
            {
                Engine.Common.EngineProfiler.AddValueRef("CloneSeed", handle.Name, 1);
                obj= GameObject.Instantiate(seed.m_Obj);
            }

            seed.m_RefCount++;

            return obj;
        }

        UnityEngine.Object CloneSeed(ResHandle handle)
        {
            UnityEngine.Object obj = null;
            for (int i = 0; i < m_Seeds.Size; ++i)
            {
                ObjSeed seed = m_Seeds[i];
                if (seed.m_Handle.Equals(handle))
                {
                    CloneSeed(seed);
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Destroys the instance immediately and lowers the clone count of its seed. The seed is
        /// unloaded only when the count reaches zero, unloadSeed is true, and no queued request for
        /// the handle remains, since such a request would still clone from it. It returns whether a
        /// seed was found.
        /// </summary>
        bool RealDestory(ResHandle handle, UnityEngine.Object obj, bool unloadSeed=false)
        {
            UnityEngine.Object.DestroyImmediate(obj);

            bool found = false;
            for (int i = 0; i < m_Seeds.Size; ++i)
            {
                if (m_Seeds[i].m_Handle.Equals(handle))
                {
                    found = true;
                    m_Seeds[i].m_RefCount--;  
                    
                    if (m_Seeds[i].m_RefCount != 0 || !unloadSeed || LoadingCount(handle) != 0)
                    {
                        break;
                    }

                    if(m_Seeds[i].m_Obj != null)
                        SingletonMonoBehaviour<ResourceManager>.Instance.Unload(handle, m_Seeds[i].m_Obj);
                    else
                        Debug.LogWarning("ObjSpawnManager::RealDestory m_Obj is null " + m_Seeds[i].m_Handle.Name);
                    m_Seeds.RemoveAt(i);
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Counts queued entries for the handle, including entries already served or cancelled that
        /// have not yet been removed by the end-of-Update sweep.
        /// </summary>
        int LoadingCount(ResHandle handle)
        {
            int count = 0;
            for (int i = m_Loading.Size - 1; i >= 0; --i)
            {
                if (m_Loading[i].m_Handle != null && m_Loading[i].m_Handle.Equals(handle))
                {
                    count++;
                }
            }

            return count;
        }

        PList<LoadingInfo> GetLoading(ResHandle handle)
        {
            PList<LoadingInfo> list = new PList<LoadingInfo>();
            for (int i = m_Loading.Size - 1; i >= 0; --i)
            {
                if (m_Loading[i].m_Handle != null && m_Loading[i].m_Handle.Equals(handle))
                {
                    list.Add(m_Loading[i]);
                }
            }

            return list;
        }

        /// <summary>
        /// Matches on both the handle and the same delegate instance, and only the first match is
        /// affected. It clears the callback rather than removing the entry, so Update's loop
        /// indices stay valid and the final sweep drops it.
        /// </summary>
        bool RemoveLoading(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            bool found = false;
            LoadingInfo info = null;
            for (int i = 0; i < m_Loading.Size; ++i)
            {
                if (m_Loading[i].m_Handle != null && m_Loading[i].m_Handle.Equals(handle) && m_Loading[i].m_Callback == callback)
                {
                    info = m_Loading[i];
                    info.m_Callback = null;
                    m_Loading[i] = info;
                    found = true;
                    break;
                }
            }

            return (found);
        }

        /// <summary>
        /// Removes every queued entry for the handle, walking backwards. The returned list is in
        /// reverse queue order.
        /// </summary>
        PList<LoadingInfo> RemoveLoading(ResHandle handle)
        {
            PList<LoadingInfo> list = new PList<LoadingInfo>();
            for (int i = m_Loading.Size - 1; i >= 0; --i)
            {
                if (m_Loading[i].m_Handle != null && m_Loading[i].m_Handle.Equals(handle))
                {
                    list.Add(m_Loading[i]);
                    m_Loading.RemoveAt(i);
                }
            }

            return (list);
        }

        /// <summary>
        /// A pooled instance is handed back synchronously through the callback. Otherwise the
        /// request waits for Update, even when a seed already exists, so cloning always stays
        /// within the per-frame budget.
        /// </summary>
        public void CreateObject(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            ObjInfo info = RemoveUnused(handle);

            if (info != null)
            {
                AddUsing(info);

                if (callback != null)
                {
                    callback(handle, info.m_Obj);
                }
            }
            else
            {
                AddLoading(handle, callback);
            }

        }

        /// <summary>
        /// With realDestory false, the instance goes back to the pool and its seed keeps its clone
        /// count. With true, it is destroyed and may release the seed.
        /// </summary>
        public void DestoryObject(UnityEngine.Object obj, bool realDestory = false)
        {
            ObjInfo info = RemoveUsing(obj);
            if (info != null)
            {
                if (realDestory)
                {
                    RealDestory(info.m_Handle, info.m_Obj, true);
                }
                else
                {
                    AddUnused(info);
                }
            }
            else 
            {
                if (m_OutLog)
                {
                    UnityEngine.Debug.LogWarning("ObjSpawnManager::DestoryObject Error not in usings " + (obj == null ? string.Empty : obj.name));
                }
            }
        }

        /// <summary>
        /// Only stores the seed. Requests waiting on it are served by a later Update pass, which
        /// finds the seed and clones. A second load result for a handle that already has a seed is
        /// unloaded.
        /// </summary>
        void OnLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (!AddSeed(handle, obj))
            {
                SingletonMonoBehaviour<ResourceManager>.Instance.Unload(handle, obj);
            }
        }

        /// <summary>
        /// The request's callback is not called. A load already started for it still finishes and
        /// leaves a seed behind.
        /// </summary>
        public void CancelObject(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            bool find = RemoveLoading(handle, callback);
            if (!find && m_OutLog)
            {
                UnityEngine.Debug.LogWarning(string.Format("ObjSpawnManager::CancelObject faild {0}, {1}", handle.Name, handle.TypeID));
            }
        }

        /// <summary>
        /// Loads the asset as a seed ahead of time, so later CreateObject calls can clone it
        /// without waiting for a load.
        /// </summary>
        public void Preload(ResHandle handle)
        {
            SingletonMonoBehaviour<ResourceManager>.Instance.Load(handle, OnPreloadiCallback);
        }

        private void OnPreloadiCallback(ResHandle handle, UnityEngine.Object obj)
        {
            AddSeed(handle, obj);
        }


        /// <summary>
        /// Serves queued requests in order and stops early when the budget is spent. For example,
        /// with MaxTimePerUpdate 20, if 25 ms have passed after at least one clone or load step,
        /// the rest of the queue waits for the next frame. Reuse from the pool alone never triggers
        /// the time check.
        /// </summary>
        public void Update()
        {
            if (m_Loading.Count == 0)
            {
                return;
            }

            int loadingCount = 0;
            int cloneCount = 0;

            int starTime = System.Environment.TickCount;   //测试下面代码执行时间用的
            int frameLoad = MaxTimePerUpdate;

            for (int i = 0; i < m_Loading.Size; i++ )
            {
                LoadingInfo LoadingReq = m_Loading[i];
                if (LoadingReq != null)
                {
                    ResHandle handle = LoadingReq.m_Handle;
                    if ( LoadingReq != null && LoadingReq.m_Callback != null && LoadingReq.m_Handle != null)
                    {
                        ObjInfo info = RemoveUnused(handle);
                        if (info != null)
                        {
                            AddUsing(info);

                            LoadingReq.m_Callback(handle, info.m_Obj);
                            //清除已经Load完成的Loading信息
                            LoadingReq.m_Handle = null;
                        }
                        else
                        {
                            ObjSeed seed = FindSeed(handle);
                            if (seed != null)
                            {
                                ++cloneCount;

                                UnityEngine.Object obj = CloneSeed(seed);

                                if (obj != null)
                                {
                                    info = new ObjInfo(handle, obj);
                                    AddUsing(info);

                                    LoadingReq.m_Callback(handle, info.m_Obj);

                                    //清除已经Load完成的Loading信息
                                    LoadingReq.m_Handle = null;
                                }
                                else
                                {
                                    Debug.LogWarningFormat("SpawnObj Failed:{0}.",handle.Name);
                                    LoadingReq.m_Callback(handle, null);

                                    //清除已经Load完成的Loading信息
                                    LoadingReq.m_Handle = null;
                                }
                            }
                            else 
                            {
                                bool found = false;
                                // Searches entries up to and including this one for a load already
                                // started for the handle. Only the first request per handle calls
                                // ResourceManager.Load; the others wait in the queue.
                                for (int j = 0; j <= i; ++j)
                                {
                                    LoadingInfo li = m_Loading[j];
                                    if (li.m_IsLoading && li.m_Handle != null && li.m_Handle.Equals(handle))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    SingletonMonoBehaviour<ResourceManager>.Instance.Load(handle, OnLoadedCallback);
                                    LoadingReq.m_IsLoading = true; //用来表示LoadingReq的Load请求已经做
                                    
                                }

                                // This counts every request that is still waiting on a load,
                                // whether or not it started one. Those counts also make up the
                                // FrameLoad limit.
                                loadingCount++;
                            }
                        }

                        int usedTime = (System.Environment.TickCount - starTime);
                        //控制每帧处理时间,只在第一个满足的条件下进行，跳出本次update就可以防止无限循环
                        if ((frameLoad > 0 && usedTime > frameLoad && (loadingCount >0 || cloneCount >0)) || (FrameLoad > 0 && loadingCount >= FrameLoad))
                        {
                            break;
                        }
                    }
                }
            }

            // Backward sweep that removes served requests (null handle) and cancelled requests
            // (null callback). Requests still waiting on a load keep both fields and remain
            // queued.
            for (int i = m_Loading.Size - 1; i >= 0; --i)
            {
                var li = m_Loading[i];
                if (li == null || li.m_Handle == null || li.m_Callback == null)
                {
                    m_Loading.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Destroys every pooled instance through RealDestory, which can already unload seeds. It
        /// then unloads any remaining seed with no live clones.
        /// </summary>
        public void UnloadUnused()
        {
            for (int i = m_Unused.Size - 1; i >= 0; --i)
            {
                RealDestory(m_Unused[i].m_Handle, m_Unused[i].m_Obj,true);
            }
            m_Unused.Clear();

            for (int i = m_Seeds.Size - 1; i >= 0; --i)
            {
                if (m_Seeds[i].m_RefCount <= 0)
                {
                    SingletonMonoBehaviour<ResourceManager>.Instance.Unload(m_Seeds[i].m_Handle, m_Seeds[i].m_Obj);
                    m_Seeds.RemoveAt(i);
                }
            }
        }

    }
}
