/*
 * Keeps a reference-counted cache of loaded assets that callers share, and queues load requests
 * for assets that are not loaded yet. A spawn call either takes the cached entry in m_Using and
 * calls back at once, or joins a pending entry in m_Loading for the same handle. That entry holds
 * a request count and a multicast callback. Loads are started through ResourceManager, either
 * right away or a few per frame in Update. When a load finishes, OnLoadedCallback moves the entry
 * into m_Using with its request count and then fires the merged callback. Each unspawn lowers the
 * count, and the asset is unloaded when the count reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Engine.Resource
{
    public class AssetSpawnManager : SingletonMonoBehaviour<AssetSpawnManager>
    {
        /// <summary>
        /// Turns on the warnings for unspawning an unknown object, for a load that finishes with no
        /// pending entry, and for a cancel that matches nothing.
        /// </summary>
        public bool m_OutLog = true;
        /// <summary>
        /// Caps how many loads Update starts in one frame. Any value of 0 or less, including the
        /// default -1, means no cap. The field is static, so every instance shares it.
        /// </summary>
        static int ms_FrameLoad = -1;

        /// <summary>
        /// Holds one loaded asset and the number of spawns still holding it. m_RefCount goes up for
        /// each cache hit and down for each unspawn.
        /// </summary>
        public class AssetInfo
        {
            public int m_RefCount;
            public UnityEngine.Object m_Asset;
            public ResHandle m_Handle = ResHandle.Empty;

            public AssetInfo(ResHandle handle, UnityEngine.Object obj)
            {
                m_Handle = handle;
                m_RefCount = 0;
                m_Asset = obj;
            }
        }

        /// <summary>
        /// Merges all pending spawn requests for one handle. m_RefCount counts them, and m_Callback
        /// combines their callbacks into one multicast delegate, so a single load serves every
        /// request.
        /// </summary>
        public class LoadingInfo
        {
            /// <summary>
            /// Set once ResourceManager.Load has been called for this entry, so that Update and
            /// SpawnAsset do not start the same load twice.
            /// </summary>
            public bool m_IsLoading = false;
            public int m_RefCount;
            public ResHandle m_Handle;
            public Action<ResHandle, UnityEngine.Object> m_Callback;
        }


        private List<AssetInfo> m_Using = new List<AssetInfo>();
        private List<LoadingInfo> m_Loading = new List<LoadingInfo>();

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

        public List<AssetInfo> Using
        {
            get
            {
                return m_Using;
            }
        }

        public List<LoadingInfo> Loading
        {
            get
            {
                return m_Loading;
            }
        }

        /// <summary>
        /// Drops pending entries without cancelling their loads at ResourceManager. A load that
        /// finishes later finds no entry in OnLoadedCallback, so its asset is unloaded there. After
        /// that, any cached asset whose count is zero or below is unloaded.
        /// </summary>
        public override void Clear()
        {
            if (m_Loading != null)
            {
                m_Loading.Clear();
            }

            UnloadUnused();
        }

        /// <summary>
        /// Cache hit path. It looks for the first entry with this handle and a non-null asset, adds
        /// one reference to it and returns the asset. It returns null when there is no such entry,
        /// and the caller then queues a load.
        /// </summary>
        UnityEngine.Object AddUsing(ResHandle handle)
        {
            UnityEngine.Object obj = null;
            for (int i = 0; i < m_Using.Count; ++i)
            {
                var info = m_Using[i];
                if (info.m_Asset != null && info.m_Handle.Equals(handle))
                {
                    var assetInfo = m_Using[i];

                    obj = assetInfo.m_Asset;
                    assetInfo.m_RefCount++;
                    m_Using[i] = assetInfo;
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Records a finished load. The match needs both the same handle and the same object. If
        /// one exists, it takes the extra references; otherwise a new entry starts with refCount.
        /// For example, three merged requests give a new entry with count 3.
        /// </summary>
        void AddUsing(ResHandle handle, UnityEngine.Object obj, int refCount)
        {
            bool found = false;
            for (int i = 0; i < m_Using.Count; ++i)
            {
                var item = m_Using[i];
                if (item.m_Handle.Equals(handle) && item.m_Asset == obj)
                {
                    var assetInfo = m_Using[i];
                    assetInfo.m_RefCount += refCount;
                    m_Using[i] = assetInfo;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                AssetInfo info = new AssetInfo(handle, obj);
                info.m_RefCount = refCount;
                m_Using.Add(info);
            }
        }

        /// <summary>
        /// Matches by object only and lowers the count of the first match. At zero, the entry is
        /// removed and the asset is unloaded through ResourceManager. It returns true whenever a
        /// match existed, even if the count stayed above zero.
        /// </summary>
        bool RemoveUsing(UnityEngine.Object obj)
        {
            AssetInfo info = null;
            for (int i = 0; i < m_Using.Count; ++i)
            {
                var found = m_Using[i];
                if (found.m_Asset == obj)
                {
                    info = found;
                    info.m_RefCount--;
                    if (info.m_RefCount == 0)
                    {
                        m_Using.RemoveAt(i);
                        SingletonMonoBehaviour<ResourceManager>.Instance.Unload(info.m_Handle, obj);
                    }
                    else
                    {
                        m_Using[i] = info;
                    }
                    break;
                }
            }

            return (info != null);
        }

        /// <summary>
        /// Checks the cache first. On a hit it adds a reference and calls back directly. Otherwise
        /// it either merges into the pending entry for this handle or creates one with count 1. It
        /// returns true when the request was queued rather than served from the cache.
        /// </summary>
        bool AddLoading(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            bool find = false;
            for (int i = 0; i < m_Using.Count; ++i)
            {
                var info = m_Using[i];
                if (info.m_Asset != null && info.m_Handle.Equals(handle))
                {
                    AssetInfo assetInfo = m_Using[i];
                    assetInfo.m_RefCount++;

                    if (callback != null)
                    {
                        callback(handle, assetInfo.m_Asset);
                    }
                    m_Using[i] = assetInfo;
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                bool found = false;
                for (int i = 0; i < m_Loading.Count; ++i)
                {
                    var item = m_Loading[i];
                    if (item.m_Handle.Equals(handle))
                    {
                        var info = m_Loading[i];
                        info.m_Callback += callback;
                        info.m_RefCount++;
                        m_Loading[i] = info;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    var info = new LoadingInfo();

                    info.m_Handle = handle;
                    info.m_Callback = callback;
                    info.m_RefCount = 1;
                    m_Loading.Add(info);
                    // For both unpacked texture file types the load starts at once. All other
                    // types wait for Update or the ContainRes check in SpawnAsset.
                    EFileType rt = SingletonMonoBehaviour<ResourceManager>.Instance.GetFileType(handle);
                    switch (rt)
                    {
                        case EFileType.UnpackTexture:
                        case EFileType.ForceUnpackTexture:
                            info.m_IsLoading = true;
                            SingletonMonoBehaviour<ResourceManager>.Instance.Load(info.m_Handle, OnLoadedCallback);
                            break;
                    }
                }
            }
            return !find;
        }

        /// <summary>
        /// Undoes one queued request. The `-=` removes one occurrence of the callback from the
        /// multicast list, and the count drops by one. When the count reaches zero, the entry is
        /// removed and ResourceManager is asked to cancel the load.
        /// </summary>
        bool RemoveLoading(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            bool found = false;
            LoadingInfo info = null;
            for (int i = 0; i < m_Loading.Count; ++i)
            {
                info = m_Loading[i];
                if (info.m_Handle.Equals(handle))
                {
                    info.m_Callback -= callback;
                    info.m_RefCount--;
                    if (info.m_RefCount == 0)
                    {
                        m_Loading.RemoveAt(i);

                        SingletonMonoBehaviour<ResourceManager>.Instance.CancelLoad(handle, OnLoadedCallback);
                    }
                    else
                    {
                        m_Loading[i] = info;
                    }
                    found = true;
                    break;
                }
            }

            return (found);
        }

        /// <summary>
        /// Removes and returns the pending entry for a handle, or null if there is none.
        /// OnLoadedCallback uses it so that a finished load is handled once.
        /// </summary>
        LoadingInfo RemoveLoading(ResHandle handle)
        {
            LoadingInfo info = null;
            for (int i = 0; i < m_Loading.Count; ++i)
            {
                if (m_Loading[i].m_Handle.Equals(handle))
                {
                    info = m_Loading[i];
                    m_Loading.RemoveAt(i);
                    break;
                }
            }

            return (info);
        }

        /// <summary>
        /// Public entry point. A cached asset is returned through the callback at once. Otherwise
        /// the request is queued. Passing a null callback still counts as a reference.
        /// </summary>
        public void SpawnAsset(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            UnityEngine.Object obj = AddUsing(handle);
            if (obj != null)
            {
                if (callback != null)
                {
                    callback(handle, obj);
                }
            }
            else
            {
                AddLoading(handle, callback);

                // If ResourceManager already holds this resource, every pending entry not yet
                // started is started now, not only this handle's, instead of waiting for the next
                // Update.
                if (SingletonMonoBehaviour<ResourceManager>.Instance.ContainRes(handle))
                {
                    LoadingInfo info = null;
                    for (int i = 0; i < m_Loading.Count; ++i)
                    {
                        ResHandle loadHandle = m_Loading[i].m_Handle;
                        info = m_Loading[i];
                        if (info != null && info.m_Handle != null && !info.m_IsLoading)
                        {
                            info.m_IsLoading = true;
                            SingletonMonoBehaviour<ResourceManager>.Instance.Load(info.m_Handle, OnLoadedCallback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases one spawn of obj. A null obj is ignored. An object that was never spawned here
        /// only logs a warning.
        /// </summary>
        public void UnspawnAsset(UnityEngine.Object obj)
        {
            if (obj == null)
            {
                return;
            }

            bool findobj = RemoveUsing(obj);
            if (!findobj && m_OutLog)
            {
                UnityEngine.Debug.LogWarning("AssetSpawnManager::UnspawnAsset Error not in usings " + (obj == null ? "obj null" : obj.name));
            }
        }

        /// <summary>
        /// Finishes a load. If all requests were cancelled, the entry is gone or its callback is
        /// null, and the asset is unloaded straight away.
        /// </summary>
        void OnLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            LoadingInfo info = RemoveLoading(handle);
            if (info != null)
            {
                if (info.m_Callback != null)
                {
                    // Registers the asset in the cache before calling back, so a callback that
                    // unspawns right away finds the entry. The asset is stored with one reference
                    // per merged request.
                    AddUsing(handle, obj, info.m_RefCount);

                    info.m_Callback(handle, obj);
                }
                else
                {
                    SingletonMonoBehaviour<ResourceManager>.Instance.Unload(handle, obj);
                }
            }
            else
            {
                SingletonMonoBehaviour<ResourceManager>.Instance.Unload(handle, obj);
                if (m_OutLog)
                {
                    UnityEngine.Debug.LogWarning(string.Format("AssetSpawnManager::OnLoadedCallback not in Loadings {0}, {1}", handle.Name, handle.TypeID));
                }
            }
        }

        /// <summary>
        /// Withdraws a request made by SpawnAsset that has not completed. It only affects pending
        /// entries; an asset already delivered must be released with UnspawnAsset.
        /// </summary>
        public void CancelAsset(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            bool find = RemoveLoading(handle, callback);
            if (!find && m_OutLog)
            {
                UnityEngine.Debug.LogWarning(string.Format("AssetSpawnManager::CancelObject faild {0}, {1}", handle.Name, handle.TypeID));
            }
        }

        /// <summary>
        /// Starts the loads that have not been started yet, in queue order. Entries stay in
        /// m_Loading until OnLoadedCallback removes them.
        /// </summary>
        public void Update()
        {
            int loadingCount = 0;
            LoadingInfo info = null;
            for (int i = 0; i < m_Loading.Count; ++i)
            {
                ResHandle handle = m_Loading[i].m_Handle;
                info = m_Loading[i];
                if (info != null && info.m_Handle != null && !info.m_IsLoading)
                {
                    info.m_IsLoading = true;
                    SingletonMonoBehaviour<ResourceManager>.Instance.Load(info.m_Handle, OnLoadedCallback);

                    loadingCount++;
                    // With FrameLoad 2 and five entries waiting, two loads start in this frame and
                    // the other three in later frames. With FrameLoad at 0 or below, all of them
                    // start now.
                    if (loadingCount >= FrameLoad && FrameLoad > 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not skip the next entry. Only entries with a count
        /// of zero or less are unloaded.
        /// </summary>
        public void UnloadUnused()
        {
            UnityEngine.Object obj = null;
            Engine.Resource.ResHandle handle = Engine.Resource.ResHandle.Empty;
            for (int i = m_Using.Count - 1; i >= 0; --i)
            {
                if (m_Using[i].m_RefCount <= 0)
                {
                    obj = m_Using[i].m_Asset;
                    handle = m_Using[i].m_Handle;
                    m_Using.RemoveAt(i);
                    SingletonMonoBehaviour<ResourceManager>.Instance.Unload(handle, obj);
                }
            }
        }

        /// <summary>
        /// Scene loads go straight to ResourceManager. Single mode replaces the open scenes, while
        /// LoadLevelAdditive below adds to them.
        /// </summary>
        public void LoadLevel(string name, Action callback)
        {
            SingletonMonoBehaviour<ResourceManager>.Instance.LoadLevel(name, UnityEngine.SceneManagement.LoadSceneMode.Single, callback);
        }

        public void LoadLevelAdditive(string name, Action callback)
        {
            SingletonMonoBehaviour<ResourceManager>.Instance.LoadLevel(name, UnityEngine.SceneManagement.LoadSceneMode.Additive, callback);
        }

        public UnityEngine.Shader GetShader(string name)
        {
            return SingletonMonoBehaviour<ResourceManager>.Instance.GetShader(name);
        }

        public UnityEngine.Object GetFont(string name)
        {
            return SingletonMonoBehaviour<ResourceManager>.Instance.GetFont(name);
        }

        public RuntimeAnimatorController GetAnimTemplete(string name)
        {
            return SingletonMonoBehaviour<ResourceManager>.Instance.GetAnimTemplete(name);
        }
    }
}
