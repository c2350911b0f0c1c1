/*
 * Reference-counted asset loading front end: it queues requests, hands them to a loader component
 * a few at a time on each Update call, and caches the finished objects. A request for something
 * already cached is answered at once. Otherwise every caller's callback is merged onto one queue
 * entry, which is placed by loader priority, and OnLoadedCallback moves that entry into the loaded
 * table and fires the callbacks. Unload only lowers counts: most types stay cached at zero until
 * UnloadUnused sweeps them, while unpack textures can be released immediately. A hold table pins
 * chosen resources through its own counted load, and shader, font and animator template tables
 * back the static CoreRes lookups at runtime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/*
 * 说明
    资源管理类
    有缓存  
        见ResHold

 * 分享
    把加载部分和资源管理分离
    可以自行在此扩展从AssetBundle 和WWW外的加载方式
    
*/
namespace Engine.Resource
{
    public partial class ResourceManager : SingletonMonoBehaviour<ResourceManager>
    {
		/// <summary>
		/// Only gates the two warnings in Unload; other methods log regardless.
		/// </summary>
		public bool m_OutLog = true;

		// 加载列表
		private PList<ResInfo> m_Loadings = new PList<ResInfo>();
        // 已加载的
        private Dictionary<ResHandle, ResInfo> m_Loaded = new Dictionary<ResHandle, ResInfo>();
        // shader表
        private Dictionary<int, Shader> m_Shaders = new Dictionary<int, Shader>();
        // 字体表
        private PList<Object> m_Fonts = new PList<Object>();
        // 动画的样板
        private UnityEngine.RuntimeAnimatorController m_AnimTemplete;

        /// <summary>
        /// Pairs a handle with the object it produced, so ClearCoreRes can pass both to Unload,
        /// which needs a non-null object.
        /// </summary>
        private struct CoreRes
        {
            public ResHandle handle;
            public Object obj;
            public CoreRes(ResHandle _handle, Object _obj)
            {
                handle = _handle;
                obj = _obj;
            }
        }
        private PList<CoreRes> m_CoreRes = new PList<CoreRes>();

        // loader
        private BaseLoader m_Loader;
        // 保持的资源
        private Dictionary<ResHandle, ResHoldInfo> m_ResHolds = new Dictionary<ResHandle, ResHoldInfo>();

        // core res flag
        private static bool ms_Temp9_1 = true;

        /// <summary>
        /// When true, ClearCoreRes releases each m_CoreRes entry through Unload and then runs
        /// UnloadUnused(false); when false, the list is only released.
        /// </summary>
        public static bool Temp9_1
        {
            get
            {
                return ms_Temp9_1;
            }
            set
            {
                ms_Temp9_1 = value;
            }
        }
        /// <summary>
        /// Maximum number of new loads Update starts per call; zero or a negative value removes the
        /// limit.
        /// </summary>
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
        /// <summary>
        /// Read by LoadedRemove: when true, an UnpackTexture whose count reaches zero is unloaded
        /// at once instead of waiting for UnloadUnused.
        /// </summary>
        public static bool NotCatchUnPackTexture
        {
            get
            {
                return ms_NotCatchUnPackTexture;
            }
            set
            {
                ms_NotCatchUnPackTexture = value;
            }
        }
        private static string ms_LoaderObjName = "Loader";
        private static int ms_FrameLoad = 1;
        private static bool ms_NotCatchUnPackTexture = true;

        /// <summary>
        /// Creates the loader lazily on first use, so any member that goes through this property
        /// after DestroyLoader gets a fresh loader.
        /// </summary>
        private BaseLoader Loader
        {
            get 
            {
                if (m_Loader == null)
                {
                    CreateLoader();
                }
                if (m_Loader == null)
                {
                    Debug.LogError("ResourceManager:CreateLoader failded!");                    
                }
                return m_Loader;
            }
        }
        public PList<ResInfo> Loadings
        {
            get
            {
                return m_Loadings;
            }
        }
        public Dictionary<ResHandle, ResInfo> Loaded
        {
            get
            {
                return m_Loaded;
            }
        }
        public Dictionary<ResHandle, ResHoldInfo> ResHolds
        {
            get
            {
                return m_ResHolds;
            }
        }

        public BaseLoader GetLoader()
        {
            return m_Loader;
        }

        /// <summary>
        /// Init is not required before loading, since the Loader property also creates the loader
        /// on demand.
        /// </summary>
        public void Init()
        {
            // 移动到远处
            transform.position = new Vector3(0f, -1000f, 0f);

            if (m_Loader == null)
            {
                CreateLoader();
            }
        }

        public void Final()
        {
            Clear();
        }

        /// <summary>
        /// The order matters: the queue is emptied first, so a loader callback arriving later finds
        /// no entry and takes the abandoned-load path in OnLoadedCallback. Core resources are then
        /// released through the normal counted Unload before the remaining loaded entries are
        /// force-unloaded whatever their counts.
        /// </summary>
        public override void Clear()
        {
            // 清空正在等待加载的
            if (m_Loadings != null)
            {
                m_Loadings.Clear();                
            }

            // 再清理核心资源
            ClearCoreRes();

			// 清空已经加载的
			if (m_Loaded != null)
			{
				if (m_Loaded.Count > 0)
				{
					Debug.LogWarning("ResourceManager::Final m_Loaded not empty " + m_Loaded.Count);
				}
				// The loop works over a copy of the keys, and m_Loaded is emptied only after every
				// key has been handed to the loader.
				List<ResHandle> loadKeys = new List<ResHandle>(m_Loaded.Keys);
				if (loadKeys != null)
				{
					for (int i = 0; i < loadKeys.Count; i++) 
					{
					    LoaderUnload(loadKeys[i]);
					}
				}
				m_Loaded.Clear();					
			}
            //最后释放加载器
            Loader.UnloadUnused(true);
            if (m_Loader != null)
            {
                DestroyLoader();
            }
        }

        // 创建加载器
        private void CreateLoader()
        {
            // An existing object named "Loader" anywhere in the scene is reused instead of
            // creating a new one, and it is reparented under this manager at local zero, so it
            // follows the far-away position set in Init.
            GameObject obj = GameObject.Find(ms_LoaderObjName);
            if (obj == null)
            {
                obj = new GameObject(ms_LoaderObjName);
            }
			Transform t = obj.transform;
			t.parent = transform;
			t.localPosition = Vector3.zero;

			// AssetBundleLoader is the only concrete loader created here; InitLoader must run
			// after the component is added.
			m_Loader = obj.AddComponent<AssetBundleLoader>();

            if (Debug.isDebugBuild)
            {
                Debug.Log("--------------Use AssetBundleLoader");
            }

            m_Loader.InitLoader();
        }

        /// <summary>
        /// FinalLoader runs before the GameObject is destroyed; clearing m_Loader makes the next
        /// Loader access build a new one.
        /// </summary>
        private void DestroyLoader()
        {
            m_Loader.FinalLoader();
            Object.DestroyImmediate(m_Loader.gameObject);
            m_Loader = null;
        }

        /// <summary>
        /// Uses m_Loader directly rather than the Loader property, so it never creates a loader and
        /// returns an empty string when there is none.
        /// </summary>
        public string ReadConfig(string name)
        {
            if (m_Loader != null)
            {
                return m_Loader.ReadConfig(name);
            }
            else
            {
                Debug.LogWarning("ResourceManager::ReadConfig m_Loader is null " + name);
                return string.Empty;
            }
        }

        // 添加一个要缓存的资源
        public void AddResHold(ResHandle handle)
        {
            // The first hold starts a counted load through Load; later holds only raise Ref, so
            // one loaded object is shared by all holders.
            ResHoldInfo value = null;
            if (ResHolds.TryGetValue(handle, out value))
            {
                value.Ref++;
                return;
            }
            ResHolds.Add(handle, new ResHoldInfo(handle));
            Load(handle, ResHoldCallback);
        }

        // 移除一个要缓存的资源
        public void RemoveResHold(ResHandle handle)
        {
            // When the last hold is dropped, a load still in flight (m_Obj not yet set) is
            // cancelled by removing ResHoldCallback from the queue entry; an arrived object is
            // instead released through Unload.
            ResHoldInfo value = null;
            if (ResHolds.TryGetValue(handle, out value))
            {
                value.Ref--;
                if (value.Ref == 0)
                {
                    if (value.m_Obj == null)
                    {
                        CancelLoad(handle, ResHoldCallback);
                    }
                    else
                    {
                        Unload(handle, value.m_Obj);
                        value.m_Obj = null;
                    }
                    ResHolds.Remove(handle);
                    return;
                }
            }
            else
            {
                Debug.LogWarning("ResourceManager::RemoveResHold handle not in ResHolds " + handle.Name);
            }
        }

        /// <summary>
        /// A null result leaves m_Obj unset, so a later RemoveResHold takes the CancelLoad branch
        /// instead of Unload.
        /// </summary>
        private void ResHoldCallback(ResHandle handle, Object obj)
        {
            if (obj == null)
            {
                Debug.LogWarning("ResourceManager::ResHoldCallback obj is null " + handle.Name);
                Unload(handle, obj);
                return ;
            }
            ResHoldInfo value = null;
            if (ResHolds.TryGetValue(handle, out value))
            {
                value.m_Obj = obj;
            }
            else
            {
                Debug.LogWarning("ResourceManager::ResHoldCallback is not in ResHolds " + handle.Name);
            }
        }

        // 检查是否已加载
        public bool ContainRes(ResHandle handle)
        {
            return IsInLoaded(handle);
        }

        // ===================================================================
        // 加载相关
        // 加入加载队列
        private ResInfo LoadingsAdd(ResHandle handle, System.Action<ResHandle, Object> callback)
        {
            // A handle already queued gets its Ref raised and the new callback chained, so one
            // load serves every requester.
            ResInfo info = null;
            for (int i = 0; i < m_Loadings.Size; i++)
            {
                // 正在加载
                if (m_Loadings[i].m_Handle.Equals(handle))
                {
                    m_Loadings[i].Ref++;
                    m_Loadings[i].m_Callback += callback;
                    info = m_Loadings[i];
                    break;
                }
            }
            if (info == null)
            {
                info = new ResInfo();
                info.m_Handle = handle;
                info.m_Callback = callback;
                info.Ref = 1;

                // Priority is recomputed only where TypeID changes from the previous entry, and
                // the new entry goes before the first such boundary whose priority is lower.
                // Example: queued types A,A,B with priorities 5,5,2 and a new priority of 3 check
                // index 0 (3>5 false), skip index 1 (same type), break at index 2 (3>2), so
                // insertion is at 2. Equal priorities go after the existing ones.
                int clev = 0;
                int lastTypeID = 0;
                // 优先级
                int plev = GetLoadPriority(info.m_Handle);
                int lastPv = 0;
                // Because lastTypeID starts at 0, leading entries whose TypeID is 0 are passed
                // without a priority check.
                ResHandle h = ResHandle.Empty;
                for (clev = 0; clev < m_Loadings.Size; clev++)
                {
                    h = m_Loadings[clev].m_Handle;
                    if (h.TypeID != lastTypeID)
                    {
                        lastTypeID = h.TypeID;

                        lastPv =  GetLoadPriority(h);
                        if (plev > lastPv)
                        {
                            break;
                        }
                    }
                }

                m_Loadings.Insert(clev, info);            

                // Unpack textures skip the Update throttle: m_IsLoading is set so Update will not
                // start them a second time.
                EFileType fileType = Loader.GetFileType(handle.TypeID);
                switch (fileType)
                {
                    case EFileType.ForceUnpackTexture:
                    case EFileType.UnpackTexture:
                        {
                            // new unpack texture method, load asap

                            info.m_IsLoading = true;
                            LoaderLoad(info.m_Handle, OnLoadedCallback);
                            break;
                        }
                    default:
                        break;
                }


                // 通知准备加载
                Loader.OnResLoading(handle);
            }
            return info;
        }

        // 取消某个加载的资源的检测
        private void LoadingsCancel(ResHandle handle, System.Action<ResHandle, Object> callback)
        {
            // Removes only the given callback and one reference; the entry stays queued while
            // other requesters remain.
            for (int i = 0; i < m_Loadings.Size; i++)
            {
                if (m_Loadings[i].m_Handle.Equals(handle))
                {
                    m_Loadings[i].m_Callback -= callback;
                    m_Loadings[i].Ref--;
                    if (m_Loadings[i].Ref == 0)
                    {
                        m_Loadings.RemoveAt(i);
                    }
                    break;
                }
            }
        }

        // 移除
        private ResInfo LoadingsRemove(ResHandle handle)
        {
            // Returns null when the handle is no longer queued, which OnLoadedCallback treats as
            // an abandoned load.
            ResInfo info = null;
            for (int i = 0; i < m_Loadings.Size; i++)
            {
                if (m_Loadings[i].m_Handle.Equals(handle))
                {
                    info = m_Loadings[i];
                    info.m_IsLoading = false;
                    m_Loadings.RemoveAt(i);
                    break;
                }
            }
            return info;
        }
        
        // 增加加载完成的
        private void LoadedAdd(ResInfo info)
        {
            // A duplicate replaces the earlier entry, so the previous entry's Ref count is dropped
            // in favour of the new info's count.
            if (!m_Loaded.ContainsKey(info.m_Handle))
            {
                m_Loaded.Add(info.m_Handle, info);                
            }
            else
            {
                Debug.LogWarning("ResourceManager::LoadedAdd contain key " + info.m_Handle.Name);
                m_Loaded[info.m_Handle] = info;                
            }
        }

        // 移除缓存
        private void LoadedRemove(ResHandle handle)
        {
            // Only the two unpack texture types can leave m_Loaded here; any other type stays
            // cached with Ref at or below zero until UnloadUnused collects it.
            ResInfo info = null;
            if (m_Loaded.TryGetValue(handle, out info))
            {
                info.Ref--;
                if (info.Ref <= 0)
                {
                    EFileType s = Loader.GetFileType(handle.TypeID);
                    switch (s)
                    {
                        case EFileType.ForceUnpackTexture:
                            {
                                LoaderUnload(info.m_Handle);
                                m_Loaded.Remove(handle);
                            }
                            break; 
						case EFileType.UnpackTexture:
							if (NotCatchUnPackTexture)
							{
                                LoaderUnload(info.m_Handle);
                                m_Loaded.Remove(handle);
							}
							break;
                        default:
                            break;

                    }
                }
            }
        }

        // 获取已加载的
        private  ResInfo GetFromLoaded(ResHandle handle)
        {
            // A cache hit counts as a new reference, so every successful Load must be matched by
            // an Unload.
            ResInfo info = null;
            if (m_Loaded.TryGetValue(handle, out info))
            {
                info.Ref++;
                m_Loaded[handle] = info;
            }
            return info;
        }

        // 是否已加载资源
        private bool IsInLoaded(ResHandle handle)
        {
            return m_Loaded.ContainsKey(handle);
        }

        protected bool LoaderLoad(ResHandle handle, System.Action<ResHandle, Object> callback, bool insertHead = false)
        {
            return Loader.LoaderLoad(handle, callback, insertHead);
        }

        protected void LoaderUnload(ResHandle handle)
        {
            Loader.LoaderUnload(handle);
        }

        // ===================================================================
        // 暴露的外部接口
        // 加载资源
        public bool Load(ResHandle handle, System.Action<ResHandle, Object> callback)
        {
            // An empty handle reports failure to the callback synchronously with a null object.
            if (handle == null || handle.IsEmpty)
            {
                if (callback != null)
                {
                    callback(handle , null);
                }
                Debug.LogWarning("ResourceManager::Load handle is empty");
                return false;
            }
            try
            { 
                // A cached hit invokes the callback before Load returns; a miss queues it, and the
                // callback fires later from OnLoadedCallback. Both paths return true.
                ResInfo info = GetFromLoaded(handle);
                if (info != null)
                {
                    if (callback != null)
                    {
                        callback(info.m_Handle, info.m_Obj);
                    }
                }
                else
                {
                    LoadingsAdd(handle, callback);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
                    
        }
        // 取消某个加载的资源的检测
        public void CancelLoad(ResHandle handle, System.Action<ResHandle, Object> callback)
        {
            try
            {
                LoadingsCancel( handle, callback );
            }
            catch( System.Exception ex )
            {
                Debug.LogException( ex );
            }
        }

        // 加载完回调
        private void OnLoadedCallback(ResHandle handle, Object obj)
        {
            // A failed load is still delivered: the callbacks receive null, but nothing is added
            // to m_Loaded.
            if (obj == null)
            {
                Debug.LogWarning("Load Faild " + handle.Name + " " + handle.TypeID );
            }
            try
            {
                // The entry leaves the queue carrying the Ref count gathered from every requester,
                // and that count moves with it into m_Loaded.
                ResInfo info = LoadingsRemove(handle);
                if (info == null)
                {
                    // 加载放弃
                    LoaderUnload(handle);
                    return;
                }
                info.m_Obj = obj;
                if (info.m_Obj != null)
                {
                    LoadedAdd(info);
                }
                if (info.m_Callback != null)
                {
                    info.m_Callback(handle, info.m_Obj);
                    // Clearing the chain keeps the callbacks from being held or invoked again
                    // through the cached ResInfo.
                    info.m_Callback = null;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // 卸载资源
        public void Unload(ResHandle handle, Object obj)
        {
            // The object is used only for the null check and the log text; the count is looked up
            // by handle.
            if (obj == null)
            {
				if( m_OutLog )
                    Debug.LogWarning("ResourceManager::Unload obj is null " + handle.Name);
                return;
            }

            try
            {
                if (!IsInLoaded(handle))
                {
					if( m_OutLog )
						Debug.LogWarning("ResourceManager::Unload faild " + obj.name);
                    return;
                }

                LoadedRemove(handle);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // preload
        public void PreloadRes(ResHandle handle)
        {
            // Preloading takes one reference through PreLoadCallback and drops it again on
            // arrival, leaving the object cached at Ref 0 for a later Load or for UnloadUnused.
            // Unlike a normal queued load, it starts at once instead of waiting for Update.
            if (ContainRes(handle))
            {
                return;
            }

            ResInfo info = LoadingsAdd(handle, PreLoadCallback);
            if (info != null && !info.m_IsLoading)
            {
                info.m_IsLoading = true;
                LoaderLoad(handle, OnLoadedCallback);                
            }
        }

        private void PreLoadCallback(ResHandle handle, Object obj)
        {
            LoadedRemove(handle);
        }

        // 轮询加载
        public void Update()
        {
            // Entries are started in queue order, so priority ordering from LoadingsAdd decides
            // which ones go first. Example: with FrameLoad 1 and three idle entries, three calls
            // are needed to start them all.
            int count = 0;
            for (int i = 0; i < m_Loadings.Size; i++)
            {
                if (!m_Loadings[i].m_IsLoading)
                {
                    m_Loadings[i].m_IsLoading = true;
                    LoaderLoad(m_Loadings[i].m_Handle, OnLoadedCallback);
                    count++;
                    if ((count >= FrameLoad) && (FrameLoad > 0))
                    {
                        return;
                    }
                }
            }
        }

        public void UnloadUnused(bool gameFinal)
        {
			// on game final. clear core res
			if (gameFinal)
			{
				ClearCoreRes();
			} 

			// Candidates are collected first because a Dictionary cannot be modified while it is
			// being enumerated.
			PList<ResHandle> delList = new PList<ResHandle>();

			foreach (KeyValuePair<ResHandle, ResInfo> entry in m_Loaded)
			{
				if( entry.Value.Ref <= 0)
				{
					delList.Add(entry.Key);
				}
			}
			{
				int size = delList.Size;
				for (int i = 0; i < size; i++)
				{
					LoaderUnload(delList[i]);
					m_Loaded.Remove(delList[i]);			
				}
				// The loader's own sweep runs after this manager has handed over every zero-count
				// entry.
				Loader.UnloadUnused(gameFinal);
				delList.Release();
			}			
        }

        public void SetLoaderResPath(int resTypeID, string folder)
        {
            // Registers a folder for a type with an empty second argument and the AB file type.
            Loader.SetPathConfig(resTypeID, string.Empty, folder, EFileType.AB);
        }
        public string GetLoaderResPath(int resTypeID)
        {
            string res = string.Empty;
            // The Loader property creates a loader when none exists, so this branch is reached
            // only if creation failed.
            if (Loader != null)
            {
                ResPathConfig config = Loader.GetPathConfig(resTypeID);
                if (config != null)
                {
                    res = config.Path;
                }
            }
            else
            {
                Debug.LogWarning("ResourceManager::GetLoaderResPath Loader is null " + resTypeID);
            }
            return res;
        }

        public void LoadLevel(string name, LoadSceneMode mode, System.Action callback)
        {
            // The scene goes straight to the loader, bypassing the queue and reference counts; the
            // scene itself is opened only in the callback, once the loader has it.
            Loader.LoaderLoad(ResHandle.CreateResHandle(name, EResType.Scene, 0), (ResHandle handle, UnityEngine.Object obj) =>
            {
                StartCoroutine(LoadLevelAsync(handle, mode, callback));
            }, false);
        }

        IEnumerator LoadLevelAsync(ResHandle handle, LoadSceneMode mode, System.Action callback)
        {
            // The scene is opened by the handle's name. The user callback runs after the async
            // operation completes, and the loader's copy is released afterwards.
            AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(handle.Name, mode);
            yield return async;
            if (callback != null)
            {
                callback();
            }
            LoaderUnload(handle);
        }

        public void ClearCoreRes()
        {
            m_Shaders.Clear();
            m_Fonts.Release();
            m_AnimTemplete = null;

			// With Temp9_1 set, core resources go through counted Unload and an immediate sweep,
			// so zero-count core entries leave the loader here.
			if (Temp9_1)
			{
				for (int i = 0; i < m_CoreRes.Size; i++)
				{
					Unload(m_CoreRes[i].handle, m_CoreRes[i].obj);
				}
				UnloadUnused(false);				
			}
			m_CoreRes.Release();
        }

        /// <summary>
        /// Forwards with true as the third argument to the three-argument overload.
        /// </summary>
        public void LoadCoreResCallback(ResHandle handle, Object obj)
        {
            LoadCoreResCallback(handle, obj, true);
        }

        // 添加shader资源
        private bool AddShader(Shader shader)
        {
            if (shader == null)
            {
                return false;
            }
            try
            {
                // Shaders are keyed by the hash of their name, and GetShader hashes the requested
                // name the same way; a second shader whose name has an equal hash replaces the
                // first.
                m_Shaders[shader.name.GetHashCode()] = shader;
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("ResourceManager AddShader hit Exception " + ex);
                return false;
            }
        }
        // 添加字体
        private bool AddFont(Object font)
        {
            if (font != null)
            {
                m_Fonts.Add(font);
                return true;
            }
            return false;
        }

        private void SetAnimTemplete(RuntimeAnimatorController templete)
        {
            m_AnimTemplete = templete;
        }

        public Shader GetShader(string name)
        {
            Shader shader = null;
            int iName = name.GetHashCode();
            m_Shaders.TryGetValue(iName, out shader);
            return shader;
        }
        /// <summary>
        /// Linear search returning the first stored font with an exactly matching name, skipping
        /// null slots.
        /// </summary>
        public Object GetFont(string name)
        {
            Object res = null;
            for (int i = 0; i < m_Fonts.Size; i++)
            {
                if (m_Fonts[i] != null && m_Fonts[i].name == name)
                {
                    res = m_Fonts[i];
                    break;
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the single stored template; the name argument is not used.
        /// </summary>
        public RuntimeAnimatorController GetAnimTemplete(string name)
        {
            return m_AnimTemplete;
        }

        public EFileType GetFileType(ResHandle handle)
        {
            EFileType res = Loader.GetFileType( handle.TypeID );
            return res;
        }


        public int GetLoadPriority(ResHandle handle)
        {
            return Loader.GetLoadPriority(handle);
        }

        public void PreloadUnpackTexture(ResHandle handle)
        {
            Loader.PreloadUnpackTexture(handle);
        }

        /// <summary>
        /// Writes holds, then loaded entries with their object names and current Ref counts, to the
        /// log; the numeric TypeID is shown as its EResType name.
        /// </summary>
        public void OutputRes()
        {
            Debug.Log("========================ResourceManager========================");
            if( ResHolds.Count > 0)
            {
                Debug.Log("-----------ResHolds-----------");
                foreach (KeyValuePair<ResHandle, ResHoldInfo> entry in ResHolds)
                {
                    ResHoldInfo info = entry.Value;
                    Debug.Log(string.Format("ResourcesManager Hold {0} {1} {2}",
                        info.m_Handle.Name, ((EResType)info.m_Handle.TypeID).ToString(), info.Ref));
                }
            }
            if( Loaded.Count > 0)
            {
                Debug.Log("-----------Loaded-----------");
                foreach (KeyValuePair<ResHandle, ResInfo> entry in Loaded)
                {
                    ResInfo info = entry.Value;
                    string objName = info.m_Obj != null ? info.m_Obj.name : string.Empty;
                    Debug.Log(string.Format("ResourcesManager Using {0} {1} {2} {3}",
                        objName, info.m_Handle.Name, (EResType)info.m_Handle.TypeID, info.Ref));
                }
            }
        }


        /// <summary>
        /// These cache and WWW settings are passed straight to the loader, which is created first
        /// if needed.
        /// </summary>
        public void ClearCache(string url)
        {
            Loader.ClearCache(url);
        }

        public void ClearCacheAll()
        {
            Loader.ClearCacheAll();
        }

        public void SetMaxWWWCount(EResType t, int count)
        {
            Loader.SetMaxWWWCount(t, count);
        }


        public void SetWWWUnloadTime(EResType t, float time)
        {
            Loader.SetWWWUnloadTime(t, time);
        }
    }

    /// <summary>
    /// Static lookups that read from AssetSpawnManager.Instance at runtime and from Unity directly
    /// in edit mode, when play has not started.
    /// </summary>
    public class CoreRes
    {
        public static Shader GetShader(string name)
        {
            Shader res = null;
            // Shader.Find is the fallback for both paths, so a shader missing from the runtime
            // table can still be found.
            if (Application.isEditor && !Application.isPlaying)
            {
                res = Shader.Find(name);
            }
            else
            {
                res = AssetSpawnManager.Instance.GetShader(name);
            }
            if (res == null)
            {
                res = Shader.Find(name);
            }
            return res;
        }
        /// <summary>
        /// 字体
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Object GetFont(string name)
        {
            Object res = null;
            if (Application.isEditor && !Application.isPlaying)
            {
                // Fonts fall back to the "Start/" Resources folder in either mode, and a warning
                // is logged only when that also fails.
                res = Resources.Load("Font/" + name);
            }
            else
            {
                res = AssetSpawnManager.Instance.GetFont(name);
            }
            if (res == null)
            {
                res = Resources.Load("Start/" + name);
            }
            if (res == null)
            {
                Debug.LogWarning("ShaderFacade::GetFont Faild " + name);
            }

            return res;
        }

        public static RuntimeAnimatorController GetAnimTemplete(string name)
        {
            RuntimeAnimatorController res = null;
            if (Application.isEditor && !Application.isPlaying)
            {
                // Unlike shaders and fonts, animator templates have no fallback; a miss returns
                // null after a warning.
                res = Resources.Load("AnimTemplete/" + name) as RuntimeAnimatorController;
            }
            else
            {
                res = AssetSpawnManager.Instance.GetAnimTemplete(name);
            }
            if (res == null)
            {
                Debug.LogWarning("CoreRes::GetAnimTemplete Faild " + name);
            }
            return res;
        }
    }
}
