/*
 * Base MonoBehaviour for resource loaders. It keeps a table of ResPathConfig rows keyed by
 * resource type ID and answers path, file type, priority, name prefix and unload-rule questions
 * from it, while subclasses supply the actual Load, Unload, init and preload steps. It also owns
 * two UnpackFileLoader components, one for URL textures and one for the rest, plus an
 * LKFileLoader. Per-frame updates, unused-resource cleanup and diagnostics are forwarded to
 * whichever of these exist. InitLoader must run before Update does anything, and FinalLoader, or
 * destruction while initialized, tears the loader down.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Engine.Resource
{
    public abstract class BaseLoader : MonoBehaviour
    {
        /// <summary>
        /// Static, so every loader instance shares one buffer; GetRealName clears it before each
        /// use and copies the result out.
        /// </summary>
        protected static StringBuilder ms_StringBuilder =
            new StringBuilder(256);

        public static string ms_TxtExtern = ".txt";
        public static string ms_CsvExtern = ".csv";

        private static string ms_ResPathConfig = "Config/res_path_config.csv";
        private static string ms_PreloadResConfig = "Config/preload_res_config.csv";

        protected UnpackFileLoader m_UnpackLoader = null;
        protected UnpackFileLoader m_UrlLoader = null;
        protected LKFileLoader m_LKLoader = null;
        private bool m_IsInited = false;

        /// <summary>
        /// Keyed by ResPathConfig.ID, the resource type ID that ResHandle.TypeID carries.
        /// </summary>
        private Dictionary<int, ResPathConfig> m_PathConfig = new Dictionary<int, ResPathConfig>();
        private string m_UnpcakDir = string.Empty;

        public static string PathConfigName 
        { 
            get
            {
                return ms_ResPathConfig;
            }
            set
            {
                ms_ResPathConfig = value;
            }
        }

        public static string PreloadResConfig 
        { 
            get
            {
                return ms_PreloadResConfig;
            }
            set
            {
                ms_PreloadResConfig = value;
            }
        }

        public string UnpcakDir 
        {
            get
            {
                // Cached after the first non-empty answer; an empty result is requested again on
                // the next access.
                if(string.IsNullOrEmpty(m_UnpcakDir))
                {
                    m_UnpcakDir = PluginTool.Instance.GetUnpackDir();
                }
                return m_UnpcakDir;
            }
        }

        public UnpackFileLoader UnpackLoader 
        {
            get
            {
                return m_UnpackLoader;
            }
        }

        public LKFileLoader LKLoader
        {
            get
            {
                return m_LKLoader;
            }
        }

        public int UnpackTexCount
        {
            get
            {
                if(m_UnpackLoader == null)
                {
                    return 0;
                }
                return m_UnpackLoader.TextureCount;
            }
        }

        public bool IsInited
        {
            get
            {
                return m_IsInited;
            }
            set
            {
                m_IsInited = value;
            }
        }

        /// <summary>
        /// Order matters: the subclass sets itself up before preloading, and IsInited turns true
        /// only afterwards, so Update does not forward ticks to half-built sub-loaders.
        /// </summary>
        public void InitLoader()
        {
            InitSelf();
            PreloadResource();
            IsInited = true;
        }

        public void FinalLoader()
        {
            // Cleared first so Update stops forwarding ticks while the subclass tears down.
            IsInited = false;
            FinalSelf();
        }

        // asset bundles outlive the loader object: a loader destroyed with the game's roots (Restart) releases them
        void OnDestroy()
        {
            if (IsInited) FinalLoader();
        }

        /// <summary>
        /// Each call adds or overwrites entries by ID, so a later table can override rows from an
        /// earlier one; UnloadConfig clears them all.
        /// </summary>
        protected void LoadConfig(string name, string configText)
        {
            CSVConfig config = new CSVConfig(name,configText, typeof(ResPathConfig));
            for(int i = 0;i < config.ConfigArray.Length;++i)
            {
                ResPathConfig resConfig = config.ConfigArray[i] as ResPathConfig;
                m_PathConfig[resConfig.ID] = resConfig;
            }
        }

        protected void UnloadConfig()
        {
            m_PathConfig.Clear();
        }

        public ResPathConfig GetPathConfig(int resType)
        {
            ResPathConfig config = null;
            if(m_PathConfig != null)
            {
                m_PathConfig.TryGetValue(resType,out config);
            }
            return config;
        }

        public string GetResPath(int resType)
        {
            string temp = string.Empty;
            ResPathConfig config = null;
            if(m_PathConfig != null)
            {
                if(m_PathConfig.TryGetValue(resType,out config))
                {
                    if (config != null)
                    {
                        temp = config.Path;
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// Builds an entry with only ID, name, path and file type. The other fields keep their
        /// defaults, so HeadAdd is empty and GetRealName leaves names of this type unchanged.
        /// </summary>
        public void SetPathConfig(int id, string name, string path, EFileType fileType)
        {
            ResPathConfig t = new ResPathConfig();
            t.ID = id;
            t.Name = name;
            t.Path = path;
            t.FileType = fileType;
            m_PathConfig[id] = t;
        }

        /// <summary>
        /// 获取资源实际名称
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public string GetRealName(ResHandle handle)
        {
            string org = handle.Name;
            ResPathConfig config = GetPathConfig(handle.TypeID);
            // The type's HeadAdd is inserted before the file part of the name: with HeadAdd "hd_",
            // "ui/icon" becomes "ui/hd_icon" and "icon" becomes "hd_icon".
            if(config != null && !string.IsNullOrEmpty(config.HeadAdd))
            {
                int index = org.LastIndexOf('/');
                if(index >= 0)
                {
                    ms_StringBuilder.Length = 0;
                    ms_StringBuilder.AppendFormat("{0}{1}{2}", org.Substring(0, index + 1), config.HeadAdd, org.Substring(index + 1));
                    org = ms_StringBuilder.ToString();
                }
                else
                {
                    ms_StringBuilder.Length = 0;
                    ms_StringBuilder.AppendFormat("{0}{1}", config.HeadAdd, org);
                    org = ms_StringBuilder.ToString();
                }
                
            }

            return org;
        }

        public string[] GetExtsName(ResHandle handle)
        {
            string[] exts = null;
            if(handle != null)
            {
                ResPathConfig config = GetPathConfig(handle.TypeID);
                if(config != null)
                {
                    // Null when the row's Extensions cell was empty.
                    exts = config.Extensions;
                }
            }
            return exts;
        }

        /// <summary>
        /// load 加载 static class 
        /// </summary>
        public bool LoaderLoad(ResHandle handle, System.Action<ResHandle, Object> callback, bool insertHead)
        {
            // Public entry point for the protected Load; insertHead asks the subclass to queue
            // this request ahead of the others.
            return Load(handle, callback, insertHead);
        }

        /// <summary>
        /// unload 卸载 static class
        /// </summary>
        public bool LoaderUnload(ResHandle handle)
        {
            return Unload(handle);
        }

        /// <summary>
        /// gameFinal is passed unchanged to each sub-loader that exists.
        /// </summary>
        public virtual void UnloadUnused(bool gameFinal)
        {
            if (m_UnpackLoader != null)
            {
                m_UnpackLoader.UnloadUnused(gameFinal);
            }

            if (m_UrlLoader != null)
            {
                m_UrlLoader.UnloadUnused(gameFinal);
            }

            if (m_LKLoader != null)
            {
                m_LKLoader.UnloadUnused(gameFinal);
            }
        }

        // 输出资源加载情况
        public virtual void OutputResList()
        {
            if(m_UnpackLoader != null)
            {
                m_UnpackLoader.OutputResList();
            }

            if(m_UrlLoader != null)
            {
                m_UrlLoader.OutputResList();
            }

            if (m_LKLoader != null)
            {
                m_LKLoader.OutputResList();
            }
        }
        
        #region 抽象方法

        /// <summary>
        /// Called from InitLoader before PreloadResource.
        /// </summary>
        protected abstract void InitSelf();
        /// <summary>
        /// Called from FinalLoader after IsInited is cleared.
        /// </summary>
        protected abstract void FinalSelf();
        protected abstract void PreloadResource();

        public abstract string ReadConfig(string fullPath);

        // 根据资源句柄返回全名path/extension
        public abstract string GetResFullName(ResHandle handle);

        /// <summary>
        /// 加载接口
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="callback"></param>
        /// <param name="insertHead">true:insert list head</param>
        /// <returns></returns>
        protected abstract bool Load(ResHandle handle, System.Action<ResHandle, Object> callback, bool insertHead);

        /// <summary>
        /// 卸载接口
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        protected abstract bool Unload(ResHandle handle);

        /// <summary>
        /// 快速读取打包图片 
        /// </summary>
        public abstract void PreloadUnpackTexture(ResHandle handle);

        #endregion

        #region unpcak file load

        /// <summary>
        /// Both UnpackFileLoader components sit on one child GameObject under this loader, and each
        /// gets this loader and GetPathConfig as its config lookup before Init. Returns false if
        /// either component could not be added.
        /// </summary>
        protected bool InitUnpackLoader()
        {
            // 使用组件的方式拆解功能
            GameObject unpackLoader = new GameObject(typeof(UnpackFileLoader).ToString());
            Transform unpackTr = unpackLoader.transform;
            unpackTr.parent = transform;
            unpackTr.localPosition = Vector3.zero;

            bool result = true;

            m_UnpackLoader = unpackLoader.AddComponent<UnpackFileLoader>();
            if (m_UnpackLoader != null)
            {
                m_UnpackLoader.CurLoader = this;
                m_UnpackLoader.OnResPathConfig = GetPathConfig;
                m_UnpackLoader.Init();
            }
            else
            {
                result = false;
            }

            m_UrlLoader = unpackLoader.AddComponent<UnpackFileLoader>();
            if (m_UrlLoader != null)
            {
                m_UrlLoader.CurLoader = this;
                m_UrlLoader.OnResPathConfig = GetPathConfig;
                m_UrlLoader.Init();
            }
            else
            {
                result = false;
            }

            return result;
        }

        protected void FinalUnpackLoader()
        {
            if (m_UnpackLoader != null)
            {
                m_UnpackLoader.Final();
            }

            if (m_UrlLoader != null)
            {
                m_UrlLoader.Final();
            }

            // Destroying the shared GameObject removes both components, so it is done once, after
            // both have run Final.
            if (m_UnpackLoader != null)
            {
                GameObject.DestroyImmediate(m_UnpackLoader.gameObject);
            }
            m_UnpackLoader = null;
            m_UrlLoader = null;
        }
        #endregion

        #region LK file load

        protected bool InitLKLoader()
        {
            m_LKLoader = new LKFileLoader();
            // Init receives this loader, and its result is returned as is.
            return m_LKLoader.Init(this);
        }

        protected void FinalLKLoader()
        {
            if (m_LKLoader != null)
            {
                m_LKLoader.Final();
                m_LKLoader = null;
            }
        }

        #endregion

        /// <summary>
        /// URL textures go to m_UrlLoader, and every other type goes to m_UnpackLoader.
        /// </summary>
        protected UnpackFileLoader GetLoaderByResType(EResType t)
        {
            if(EResType.URLTex == t)
            {
                return m_UrlLoader;
            }
            return m_UnpackLoader;
        }


        /// <summary>
        /// 加载打包图片
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="callback"></param>
        protected void LoadUnpackPngTexture(ResHandle handle, System.Action<ResHandle, Object> callback, bool insertHead)
        {
            UnpackFileLoader loader = GetLoaderByResType((EResType)handle.TypeID);
            if (loader != null)
            {
                loader.LoadUnpackTexture(handle, callback, insertHead);
            }
            else
            {
                // With no loader, the callback still fires with a null asset so the caller is not
                // left waiting.
                if (callback != null)
                {
                    callback(handle, null);
                }
            }
        }

        /// <summary>
        /// 卸载打包图
        /// </summary>
        /// <param name="handle"></param>
        protected void UnloadUnpackPngTexture(ResHandle handle)
        {
            UnpackFileLoader loader = GetLoaderByResType((EResType)handle.TypeID);
            if (loader != null)
            {
                loader.UnloadUnpackTexture(handle);
            }
        }

        protected void LoadLKTexture(ResHandle handle, System.Action<ResHandle, Object> callback)
        {
            if (m_LKLoader != null)
            {
                m_LKLoader.LoadTexture(handle, callback);
            }
            else
            {
                // Gives the same null reply as for unpacked textures when no LK loader exists.
                if (callback != null)
                {
                    callback(handle, null);
                }
            }
        }

        protected void UnloadLKTexture(ResHandle handle)
        {
            if (m_LKLoader != null)
            {
                m_LKLoader.UnloadTexture(handle);
            }
        }

        void Update()
        {
            // Ticks are ignored until InitLoader finishes and again once FinalLoader starts.
            if (IsInited == false)
            {
                return;
            }

            OnUpdate();
        }

        protected virtual void OnUpdate()
        {
            if (m_UnpackLoader != null)
            {
                m_UnpackLoader.OnUpdate();
            }

            if (m_UrlLoader != null)
            {
                m_UrlLoader.OnUpdate();
            }

            if (m_LKLoader != null)
            {
                m_LKLoader.OnUpdate();
            }
        }

        public EFileType GetFileType(int resTypeID)
        {
            // AB is the answer for any type without a path config.
            EFileType result = EFileType.AB;
            ResPathConfig config = GetPathConfig(resTypeID);
            if (config != null)
            {
                result = config.FileType;
            }

            return result;
        }

        public EFileType GetFileType(EResType resType)
        {
            return GetFileType((int)resType);
        }

        /// <summary>
        /// Empty by default; subclasses may override it to react to a handle that is loading.
        /// </summary>
        public virtual void OnResLoading(ResHandle handle)
        {

        }

        public int GetLoadPriority(ResHandle handle)
        {
            if(m_PathConfig == null)
            {
                return -1;
            }
            ResPathConfig config = null;
            if(m_PathConfig.TryGetValue(handle.TypeID, out config))
            {
                // Combines the type's base priority with the handle's own, so 10 + 2 gives 12; -1
                // means the type has no config.
                return config.Priority + handle.Priority;
            }

            return -1;
        }

        public EABUnloadType GetABUnloadType(ResHandle handle)
        {
            ResPathConfig config = GetPathConfig(handle.TypeID);            
            // Types without a config are held rather than unloaded.
            return config != null ? config.ABUnloadType : EABUnloadType.Hold;
        }

        public void ClearCache(string url)
        {
            // Caching applies only to URL loads, so only m_UrlLoader is cleared.
            if(m_UrlLoader != null)
            {
                m_UrlLoader.ClearCache(url);
            }
        }

        public void ClearCacheAll()
        {
            if (m_UrlLoader != null)
            {
                m_UrlLoader.ClearCacheAll();
            }
        }

        public void SetMaxWWWCount(EResType t, int count)
        {
            UnpackFileLoader loader = GetLoaderByResType(t);
            if(loader != null)
            {
                // Applies to the loader chosen by GetLoaderByResType, so any type other than
                // URLTex changes the shared unpack loader.
                loader.MaxWWWCount = count;
            }
        }

        public void SetWWWUnloadTime(EResType t, float time)
        {
            UnpackFileLoader loader = GetLoaderByResType(t);
            if(loader != null)
            {
                loader.UnloadTime = time;
            }
        }
    }
}
