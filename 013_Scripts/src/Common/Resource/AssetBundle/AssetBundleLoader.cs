/*
 * Loads Unity AssetBundles for resource handles and passes each loaded asset to a callback. At
 * init it opens the LK data file when LoadFromLK is set, reads the manifest bundle, the asset list
 * (resource name to bundle index, path and type) and the dependency index, then loads the preload
 * shaders synchronously. Load sends textures to the LK or unpack loaders and everything else to
 * DoLoadAssetBundle, which queues a request and either serves it at once or adds the bundle and
 * its dependencies to m_LoadingABs. OnUpdate loads that list a few bundles per frame; each
 * finished bundle tells its parents through OnABLoaded, and AllDepLoaded then loads the asset and
 * calls back. Reference counts on SAssetBundleInfo track users, and bundles are unloaded when a
 * count reaches zero and CanAutoUnload allows it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine.Common;
using System;
using System.Text;

namespace Engine.Resource
{
    // ==================================================
    // AssetBundleLoader
    // 加载AssetBundle的封装
    //
    // 每帧开始 ：
    //    - 释放AssetBundle 及 AssetBundle的依赖
    // Load ：
    //    添加加载请求
    // Update ：
    //    分帧处理AssetBundle加载请求
    //
    public class AssetBundleLoader : BaseLoader
    {       
        /// <summary>
        /// Read only by AsyncLoadAsset: when true, the null checks form one chain and the callback
        /// runs only after every earlier check passed; when false, each check only logs and the
        /// callback is still called with async.asset.
        /// </summary>
        static private bool ms_Temp9_20 = true;
        /// <summary>
        /// Folder passed to PluginTool.GetClientDir in InitSelf; the resolved path gets "data.lk"
        /// appended to form m_LKDataFile and is registered with LKFileSystemMgr.
        /// </summary>
        static private string ms_LKABFolder = "LKFile/AB";
        /// <summary>
        /// Chooses how LoadAssetBundle finds a bundle: when true, at an offset inside the single LK
        /// data file; when false, as a separate file under m_AssetBundlePath. InitSelf reads it
        /// once to open the LK system, so changing it after init does not open or close that
        /// system.
        /// </summary>
        static private bool ms_LoadFromLK = true;
        /// <summary>
        /// When greater than zero and the loaded-bundle count exceeds it, AddLoadingAB calls
        /// UnloadUnused(false) before queuing new work. Zero or a negative value turns the check
        /// off. It is public, so it can be set directly or through MaxABHold.
        /// </summary>
        public static int ms_MaxABHold = 120;
        /// <summary>
        /// Number of bundles OnUpdate may load successfully in one call before it stops. Failed
        /// loads and entries that were already loaded do not count, and zero or a negative value
        /// removes the cap.
        /// </summary>
        static private int ms_LoadCountPerFrame = 2;
        /// <summary>
        /// Picks the dependency source for GetDependencies: false uses m_DepIndex built from
        /// ABDepsFile; true queries the manifest and caches results in m_Dependencies.
        /// </summary>
        static private bool ms_UseSelfDeps = false;
        /// <summary>
        /// 资源ab的依赖列表
        /// </summary>
        static private string ms_ABDepsFile = "Config/ab_dep.txt";
        /// <summary>
        /// 资源列表，从资源名映射到ab包名
        /// </summary>
        static private string ms_AssetsList = "Config/asset_list.txt";
        /// <summary>
        /// shader列表，需要预加载shader的列表
        /// </summary>
        static private string ms_PreLoadShaderList = "Config/shader_list.txt";
        /// <summary>
        /// 标记为hold的AB包名后缀
        /// </summary>
        static private string ms_HoldPackExt = "_hold.ab";
        /// <summary>
        /// 引用计数为0时，最大等待多久自动释放 (单位：秒)
        /// </summary>
        static private float ms_UnloadTime = 10f;
        //已经加载的AssetBundle
        private AssetBundle m_ManifestBundle;
        /// <summary>
        /// Read from the manifest bundle in InitSelf; GetDependencies consults it only when
        /// UseSelfDeps is true.
        /// </summary>
        private AssetBundleManifest m_Manifest;

        // LK Ptr
        private IntPtr m_LKPtr = System.IntPtr.Zero;
        // LK Data file path
        private string m_LKDataFile = string.Empty;
        //AssetBundle存放目录
        private string m_AssetBundlePath = string.Empty;
        //自己管理的已加载的AB信息
        private Dictionary<int, SAssetBundleInfo> m_LoadedAbInfos = new Dictionary<int, SAssetBundleInfo>(30);
        //当请求的资源的AB为null时，缓存相应的变量
        private List<SAssetBundleInfo> m_TempABInfoList = new List<SAssetBundleInfo>();
        //正在被加载的AB，以分帧方式进行加载
        private List<ABLoadingInfo> m_LoadingABs = new List<ABLoadingInfo>();
        //有效的AB加载请求
        private List<SAssetBundleLoadRequest> m_AbRequests = new List<SAssetBundleLoadRequest>();
        //无效的AB加载请求
        private List<SAssetBundleLoadRequest> m_UnusedAbReqs = new List<SAssetBundleLoadRequest>();
        //LoadAssetBundle后返回的依赖列表
        private Dictionary<int, string[]> m_Dependencies = new Dictionary<int, string[]>();
        //key为资源类型，value的key为资源名
        private Dictionary<int, Dictionary<int, AssetPathInfo>> m_AllAssetPath = new Dictionary<int, Dictionary<int, AssetPathInfo>>();
        /// <summary>
        /// Bundle names from the first line of the asset list; AssetPathInfo.m_ABNameIndex is an
        /// index into this list, so its order must match the file.
        /// </summary>
        private List<string> m_AllABNames = new List<string>();
        //依赖关系
        private Dictionary<int, string[]> m_DepIndex = new Dictionary<int, string[]>();

        #region implement
        public static bool Temp9_20
        {
            get { return ms_Temp9_20; }
            set { ms_Temp9_20 = value; }
        }

        public static string LKABFolder
        {
            get { return ms_LKABFolder; }
            set { ms_LKABFolder = value; }
        }

        public static bool LoadFromLK
        {
            get { return ms_LoadFromLK; }
            set { ms_LoadFromLK = value; }
        }

        public static int MaxABHold
        {
            get { return ms_MaxABHold; }
            set { ms_MaxABHold = value; }
        }

        public static int LoadCountPerFrame
        {
            get { return ms_LoadCountPerFrame; }
            set { ms_LoadCountPerFrame = value; }
        }

        public static bool UseSelfDeps
        {
            get { return ms_UseSelfDeps; }
            set { ms_UseSelfDeps = value; }
        }

        public static string ABDepsFile
        {
            get { return ms_ABDepsFile; }
            set { ms_ABDepsFile = value; }
        }

        public static string AssetsList
        {
            get { return ms_AssetsList; }
            set { ms_AssetsList = value; }
        }

        public static string PreLoadShaderName
        {
            get { return ms_PreLoadShaderList; }
            set { ms_PreLoadShaderList = value; }
        }

        public static string HoldPackExt
        {
            get { return ms_HoldPackExt; }
            set { ms_HoldPackExt = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy; OnUpdate removes entries from it every frame.
        /// </summary>
        public List<ABLoadingInfo> LoadingABs
        {
            get { return m_LoadingABs; }
        }

        /// <summary>
        /// Returns the live dictionary, keyed by string.GetHashCode of the bundle name.
        /// </summary>
        public Dictionary<int, SAssetBundleInfo> LoadedAbInfos
        {
            get { return m_LoadedAbInfos; }
        }
        public static float UnloadTime
        {
            get { return ms_UnloadTime; }
            set { ms_UnloadTime = value; }
        }

        /// <summary>
        /// Resolves the dependency names of a bundle. With UseSelfDeps false it returns the array
        /// from m_DepIndex, or null when the bundle has no entry. With it true it returns the
        /// cached manifest result, querying the manifest on a cache miss. Null or empty names give
        /// null. The returned array is the stored one, so callers must treat it as read-only, and
        /// every caller skips empty entries.
        /// </summary>
        protected string[] GetDependencies(string abName)
        {
            string[] depDefault = null;
            if (string.IsNullOrEmpty(abName))
            {
                return depDefault;
            }
            // All bundle lookups in this class are keyed by this hash, not by the string itself.
            int abNameHash = abName.GetHashCode();
            if (!UseSelfDeps)
            {
                if (m_DepIndex.TryGetValue(abNameHash, out depDefault))
                {
                }
            }
            else
            {
                //尝试获取
                if (!m_Dependencies.TryGetValue(abName.GetHashCode(), out depDefault))
                {
                    //通过Unity自带的方法得到依赖关系，非常费时间
                    if (m_Manifest != null)
                    {
                        // The manifest returns the full transitive list, so a bundle two levels
                        // down is counted as a direct dependency everywhere this array is used.
                        depDefault = m_Manifest.GetAllDependencies(abName);
                        for (int i = 0; i < depDefault.Length; i++)
                        {
                            // The bundle's own name is blanked in place rather than removed, so
                            // callers that skip empty entries never count a bundle as its own
                            // dependency.
                            if (depDefault[i].GetHashCode() == abNameHash)
                            {
                                depDefault[i] = string.Empty;
                                break;
                            }
                        }
                        //加入缓存中
                        m_Dependencies[abNameHash] = depDefault;
                    }
                }
            }
            // When UseSelfDeps is true but the manifest is null, nothing is cached and null is
            // returned, so the manifest is asked again on the next call.
            return depDefault;
        }

        //初始化
        protected override void InitSelf()
        {
            // The LK file system must be registered before LoadAssetBundle runs below, because the
            // manifest bundle itself is read through it when LoadFromLK is set.
            if (LoadFromLK)
            {
                string dataPath = PluginTool.Instance.GetClientDir(LKABFolder);
                m_LKPtr = LKFileSystemMgr.LKFileExAddSystem(dataPath);
                m_LKDataFile = dataPath + "data.lk";
            }

            // LK loader
            InitLKLoader();
            // Unpack loader
            InitUnpackLoader();
            // Config file
            string content = ReadConfig(PathConfigName);
            // The path config is loaded before anything that resolves resource paths; ReadConfig
            // goes through the LK loader that was set up just above.
            LoadConfig(PathConfigName, content);
            //AB文件所在目录
            m_AssetBundlePath = PluginTool.Instance.GetAssetBundleDir();
            //加载AssetBundleManifest
            m_ManifestBundle = LoadAssetBundle("AssetBundles");
            // If the manifest bundle or the manifest inside it is missing, init stops here. The
            // asset list, dependencies and shaders are then never read, so every later
            // GetRealAssetBundleName fails and requests are answered with a null asset.
            if (m_ManifestBundle != null)
            {
                //加载manifest的内容
                m_Manifest = m_ManifestBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest;
                if (m_Manifest == null)
                {
                    Debug.LogError("AssetBundleLoader::InitSelf Load manifest error");
                    return;
                }
            }
            else
            {
                Debug.LogError("AssetBundleLoader::InitSelf m_ManifestBundle error");
                return;
            }
            // LoadABDeps refuses to run while m_AllABNames is empty, so the asset list must be
            // read first. LoadShaders needs both tables because it resolves bundle names and
            // dependencies.
            LoadAssetListNew();
            //读取Deps
            LoadABDeps();
            //预加载shader
            LoadShaders();
        }

        //销毁
        protected override void FinalSelf()
        {
            // Coroutines are stopped first, so that no pending AsyncLoadAsset resumes after the
            // request lists and bundles below are cleared.
            StopAllCoroutines();
            m_Dependencies.Clear();
            m_AbRequests.Clear();
            m_UnusedAbReqs.Clear();
            m_AllABNames.Clear();
            m_DepIndex.Clear();
            m_AllAssetPath.Clear();
            // Bundles still loaded at teardown are unloaded with Unload(true), which also destroys
            // every object loaded from them, not just the bundle data.
            if (m_LoadedAbInfos != null && m_LoadedAbInfos.Count > 0)
            {
                Debug.LogWarning("AssetBundleLoader::FinalSelf m_LoadedAbInfos is not empty " + m_LoadedAbInfos.Count);
                SAssetBundleInfo abInfo = null;
                foreach (KeyValuePair<int, SAssetBundleInfo> info in m_LoadedAbInfos)
                {
                    abInfo = info.Value;
                    if (abInfo != null && abInfo.AB != null)
                    {
                        abInfo.AB.Unload(true);
                    }
                }
                m_LoadedAbInfos.Clear();
            }
            m_LoadingABs.Clear();
            if (m_ManifestBundle != null)
            {
                m_ManifestBundle.Unload(true);
                m_ManifestBundle = null;
            }
            m_Manifest = null;

            // The sub-loaders are finalised in the reverse of the order InitSelf created them:
            // unpack loader first, then LK loader.
            FinalUnpackLoader();
            FinalLKLoader();

            UnloadConfig();

            // With the pointer zeroed, LoadAssetBundle logs an error and returns null if it is
            // called after teardown while LoadFromLK is set.
            m_LKPtr = System.IntPtr.Zero;
            m_LKDataFile = string.Empty;
        }

        // Read config file
        public override string ReadConfig(string fullPath)
        {
            // Every config read goes through the LK loader, so InitLKLoader must have run before
            // the first ReadConfig call.
            return m_LKLoader.ReadConfig(fullPath);
        }
        //----------------------------------------------------------------
        private bool TryGetLoaded(string name, out SAssetBundleInfo abInfo)
        {
            // Returns false, with abInfo null, for a null or empty name or a name whose hash is
            // not in m_LoadedAbInfos.
            bool ret = false;
            abInfo = null;
            if (!string.IsNullOrEmpty(name) && m_LoadedAbInfos != null)
            {
                if (m_LoadedAbInfos.TryGetValue(name.GetHashCode(), out abInfo))
                {
                    ret = true;
                }
            }
            return ret;
        }
        //资源列表中的一项
        class AssetPathInfo
        {
            /// <summary>
            /// One row of the asset list. m_Path is either an extension that starts with '.' and is
            /// appended to the handle name, or a full path relative to the type's resource folder;
            /// FindBundleAssetName handles both forms.
            /// </summary>
            public string m_HandleName;
            public int m_HandleNameHash;
            public int m_ABNameIndex;
            public string m_Path;
            public int m_ResType;

            public AssetPathInfo(string handleName, int abNameIndex, string path, int resType)
            {
                m_HandleName = handleName;
                m_HandleNameHash = m_HandleName.GetHashCode();
                m_ABNameIndex = abNameIndex;
                m_Path = path;
                m_ResType = resType;
            }
        }

        /// <summary>
        /// Parses the asset list. The first line holds the bundle names, separated by ';'. Each
        /// later line is "resName,abNameIndex,resPath,resType". StringHelper.SplitSub advances the
        /// index it is given; the name loop ends when that index turns negative and the line loop
        /// ends when it is no longer positive. Rows go into m_AllAssetPath, grouped by resource
        /// type and then by name hash.
        /// </summary>
        void LoadAssetListNew()
        {
            StringBuilder content = new StringBuilder();
            content.Append(ReadConfig(AssetsList));
            int idx = 0;
            StringBuilder abNamesSb = new StringBuilder();
            abNamesSb.Append(StringHelper.SplitSub(content, ref idx, '\n'));
            int abNameTotal = StringHelper.SplitSubCount(abNamesSb, ';');
            m_AllABNames = new List<string>(abNameTotal);
            // The guard counter caps the name loop at 9999 names: the pre-decrement gives 9999
            // down to 1 for the adds and breaks at 0. The line loop below has a cap of 99999
            // lines, worked out the same way.
            int splitSubCount = 10000;
            int lastIdx = 0;
            while (lastIdx >= 0)
            {
                if (--splitSubCount <= 0)
                {
                    UnityEngine.Debug.LogError("AssetBundleLoader loop error");
                    break;
                }
                m_AllABNames.Add(StringHelper.SplitSub(abNamesSb, ref lastIdx, ';'));
            }

            AssetPathInfo info = null;
            StringBuilder lineSb = new StringBuilder();
            int totalSplitCount = 100000;
            while (idx > 0)
            {
                if (--totalSplitCount <= 0)
                {
                    UnityEngine.Debug.LogError("AssetBundleLoader loop error");
                    break;
                }
                lineSb.Length = 0;
                lineSb.Append(StringHelper.SplitSub(content, ref idx, '\n'));
                int lineResCount = StringHelper.SplitSubCount(lineSb, ',');
                // Lines with fewer than four comma-separated fields, such as a blank trailing
                // line, are skipped with a warning.
                if (lineResCount < 4)
                {
                    UnityEngine.Debug.LogWarning("AssetBundleLoader::LoadAssetList serialize faile " + lineSb);
                    continue;
                }
                int lineIdx = 0;
                string resName = StringHelper.SplitSub(lineSb, ref lineIdx, ',');
                string abNameIndexStr = StringHelper.SplitSub(lineSb, ref lineIdx, ',');
                string resPath = StringHelper.SplitSub(lineSb, ref lineIdx, ',');
                string resTypeStr = StringHelper.SplitSub(lineSb, ref lineIdx, ',');
                int nameHash = resName.GetHashCode();
                int abNameIndex = -1;
                // A bad bundle index or type is logged, but the row is still stored.
                if (!int.TryParse(abNameIndexStr, out abNameIndex))
                {
                    UnityEngine.Debug.LogError("AssetBundleLoader::LoadAssetList abNameIndex error " + lineSb);
                }
                int resType = 0;
                if (!int.TryParse(resTypeStr, out resType))
                {
                    resType = 0;
                    UnityEngine.Debug.LogError("AssetBundleLoader::LoadAssetList resType error " + lineSb);
                }
                info = new AssetPathInfo(resName, abNameIndex, resPath, resType); 
                Dictionary<int, AssetPathInfo> resIdInfoMap = null;
                // The inner map for a resource type is created the first time that type appears.
                if (!m_AllAssetPath.TryGetValue(resType, out resIdInfoMap))
                {
                    resIdInfoMap = new Dictionary<int, AssetPathInfo>();
                    m_AllAssetPath[resType] = resIdInfoMap;
                }
                // A repeated name within one type replaces the earlier row, so the last line in
                // the file wins, and a warning is logged.
                if (!resIdInfoMap.ContainsKey(nameHash))
                {
                    resIdInfoMap.Add(nameHash, info);
                }
                else
                {
                    resIdInfoMap[nameHash] = info;
                    Debug.LogWarning("AssetBundleLoader::LoadAssetList Contain Key " + resName);
                }
            }
        }
        /// <summary>
        /// Parses the same asset-list format as LoadAssetListNew, using string.Split on the whole
        /// text instead of the StringHelper scanner.
        /// </summary>
        void LoadAssetList()
        {
            string content = ReadConfig(AssetsList);
            string[] lines = content.Split('\n');
            string[] abNameInfo;
            AssetPathInfo info = null;
            // At least three lines are needed (the names line plus two more); otherwise nothing is
            // loaded and m_AllABNames keeps its previous contents.
            if (lines != null && lines.Length > 2)
            {
                string abNames = lines[0];
                string[] abNameInfoArr = abNames.Split(';');
                if (abNameInfoArr != null && abNameInfoArr.Length > 0)
                {
                    m_AllABNames = new List<string>(abNameInfoArr);
                }
                //resName, abNameIdx, resPath, resType
                for (int lineIdx = 1; lineIdx < lines.Length; lineIdx++)
                {
                    if (!string.IsNullOrEmpty(lines[lineIdx]))
                    {
                        abNameInfo = lines[lineIdx].Split(',');
                        if (abNameInfo == null || abNameInfo.Length < 4)
                        {
                            Debug.LogWarning("AssetBundleLoader::LoadAssetList serialize faile " + lines[lineIdx]);
                            continue;
                        }
                        int nameHash = abNameInfo[0].GetHashCode();
                        int abNameIdx = -1;
                        if (!int.TryParse(abNameInfo[1], out abNameIdx))
                        {
                            Debug.LogError("AssetBundleLoader::LoadAssetList abNameIndex error " + abNameInfo);
                        }
                        int resType = 0;
                        if (!int.TryParse(abNameInfo[3], out resType))
                        {
                            resType = 0;
                            Debug.LogError("AssetBundleLoader::LoadAssetList resType error " + abNameInfo);
                        }
                        info = new AssetPathInfo(abNameInfo[0], abNameIdx, abNameInfo[2], resType); 
                        Dictionary<int, AssetPathInfo> resIdInfoMap = null;
                        if (!m_AllAssetPath.TryGetValue(resType, out resIdInfoMap))
                        {
                            resIdInfoMap = new Dictionary<int, AssetPathInfo>();
                            m_AllAssetPath[resType] = resIdInfoMap;
                        }
                        if (!resIdInfoMap.ContainsKey(nameHash))
                        {
                            resIdInfoMap.Add(nameHash, info);
                        }
                        else
                        {
                            resIdInfoMap[nameHash] = info;
                            Debug.LogWarning("AssetBundleLoader::LoadAssetList Contain Key " + abNameInfo[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds m_DepIndex from the dependency file. The first line holds bundle names separated
        /// by ';', and each later line is "index=dep,dep,…". The indices refer to that file's own
        /// first line, not to m_AllABNames. Example: names "a.ab;b.ab;c.ab" and line "0=1,2" give
        /// m_DepIndex[hash("a.ab")] = {"b.ab","c.ab"}. Only bundles with at least one valid
        /// dependency get an entry.
        /// </summary>
        void LoadABDeps()
        {
            if (m_AllABNames == null || m_AllABNames.Count == 0)
            {
                Debug.LogError("AssetBundleLoader::LoadABDeps m_AllABNames is empty");
                return;
            }
            //从配置文件中读取ab包的依赖关系 ab_dep.txt
            string depString = ReadConfig(ABDepsFile);
            //按行读取
            string[] lines = depString.Split('\n');
            string[] abNameInfo = null;
            string abName = string.Empty;
            List<string> depsList = new List<string>();
            if (lines != null && lines.Length > 2)
            {
                List<string> allABNames = new List<string>();
                string abNames = lines[0];
                abNameInfo = abNames.Split(';');
                if (abNameInfo != null && abNameInfo.Length > 0)
                {
                    allABNames.AddRange(abNameInfo);
                }
                //ab0.ab="ab1.ab,ab2.ab"
                for (int lineIdx = 1; lineIdx < lines.Length; lineIdx++)
                {
                    if (!string.IsNullOrEmpty(lines[lineIdx]))
                    {
                        abNameInfo = lines[lineIdx].Split('=');
                        // A line needs an '=' with a non-empty index before it; otherwise it is
                        // logged and skipped.
                        if (abNameInfo == null || abNameInfo.Length < 2 || string.IsNullOrEmpty(abNameInfo[0]))
                        {
                            Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 0 " + lines[lineIdx]);
                            continue;
                        }
                        int abNameIndex = -1;
                        if (!int.TryParse(abNameInfo[0], out abNameIndex))
                        {
                            Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 1 " + lines[lineIdx]);
                            continue;
                        }
                        // An index outside the names line is rejected, so a bad line cannot map to
                        // a wrong bundle.
                        if (abNameIndex < 0 || abNameIndex >= allABNames.Count)
                        {
                            Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 2 " + lines[lineIdx]);
                            continue;
                        }
                        abName = allABNames[abNameIndex];
                        depsList.Clear();
                        // Empty dependency entries, such as one left by a trailing comma, are
                        // skipped without a log; entries that do not parse or are out of range are
                        // logged and dropped, and the rest of the line is kept.
                        abNameInfo = abNameInfo[1].Split(',');
                        if (abNameInfo != null && depString.Length != 0)
                        {
                            for (int j = 0; j < abNameInfo.Length; j++)
                            {
                                int depNameIdx = -1;
                                if (!string.IsNullOrEmpty(abNameInfo[j]))
                                {
                                    if (int.TryParse(abNameInfo[j], out depNameIdx))
                                    {
                                        if (depNameIdx >= 0 && depNameIdx < allABNames.Count)
                                        {
                                            depsList.Add(allABNames[depNameIdx]);
                                        }
                                        else
                                        {
                                            Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 3 " + lines[lineIdx]);
                                        }
                                    }
                                    else
                                    {                                        
                                        Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 4 " + lines[lineIdx]);
                                    }
                                }
                            }
                            // A line that yields no valid dependency leaves no entry, so
                            // GetDependencies returns null for that bundle and it loads with no
                            // dependencies.
                            if (depsList.Count > 0)
                            {
                                m_DepIndex[abName.GetHashCode()] = depsList.ToArray();
                            }
                            else
                            {
                                Debug.LogError("AssetBundleLoader::LoadABDeps serialize faile 5 " + lines[lineIdx]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the shader list and loads each listed shader synchronously through ImmLoad as
        /// EResType.GameShader, so the shaders are in memory before InitSelf returns. A line such
        /// as "Common/Foo.shader" becomes the name "Common/Foo". Lines naming ".cginc" files are
        /// ignored silently, and any other line is warned about and skipped.
        /// </summary>
        void LoadShaders()
        {
            EngineProfiler.StartTimeWatch("LoadShaders");
            string preLoadShaders = ReadConfig(PreLoadShaderName);
            string[] lines = preLoadShaders.Split('\n');
            List<string> shaderNameArr = new List<string>();
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!string.IsNullOrEmpty(lines[i]))
                    {
                        int fileFlagIdx = 0;
                        string shaderName = lines[i];
                        if (shaderName.Contains(".shader"))
                        {
                            // Everything from the first ".shader" onward is cut off, so the
                            // extension never reaches the handle name.
                            fileFlagIdx = shaderName.IndexOf(".shader");
                            shaderNameArr.Add(shaderName.Substring(0, fileFlagIdx));
                        }
                        else
                        {
                            if (!shaderName.Contains(".cginc"))
                            {
                                Debug.LogWarning("PreloadShaders shader name error " + shaderName);
                            }
                        }
                    }
                }

                int shaderArrCount = shaderNameArr.Count;
                for (int i = 0; i < shaderArrCount; i++)
                {
                    // Results go to the resource manager's core-resource callback; when a shader
                    // cannot be resolved, that callback receives null.
                    ImmLoad(ResHandle.CreateResHandle(shaderNameArr[i],
                        EResType.GameShader,
                        0
                    ), SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback);
                }
            }
            // The elapsed time is stored under the "LoadShaders" key in the profiler.
            float time = EngineProfiler.StopTimeWatch("LoadShaders");
            EngineProfiler.SetMutilValue("LoadShaders", time);
        }

        /// <summary>
        /// Only the two texture file types are preloaded here; any other type is ignored.
        /// </summary>
        public override void PreloadUnpackTexture(ResHandle handle)
        {
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.UnpackTexture:
                    // LK texture
                    if (m_LKLoader != null)
                    {
                        m_LKLoader.PreloadTexture(handle);
                    }
                    break;
                case EFileType.ForceUnpackTexture:
                    // Unpack
                    UnpackFileLoader unpackLoader = GetLoaderByResType((EResType)handle.TypeID);
                    if (unpackLoader != null)
                    {
                        unpackLoader.PreloadTexture(handle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the preload CSV and starts a load for each row. LK and unpack textures load
        /// through their own loaders, and the row's IsCoreRes flag is passed on to the callback.
        /// Every other type loads synchronously through ImmLoad. The lambdas capture preloadCfg,
        /// which is declared inside the loop body, so each closure sees its own row.
        /// </summary>
        protected override void PreloadResource()
        {
            EngineProfiler.StartTimeWatch("PreloadResource");

            // Preload config && preload resource
            string configStr = ReadConfig(PreloadResConfig);
            // Each row is parsed into a PreloadResConfig; rows of another type would make the cast
            // below yield null.
            CSVConfig csv = new CSVConfig(PreloadResConfig, configStr, typeof(PreloadResConfig));
            BaseConfig[] preloadConfigs = csv.ConfigArray;
            int lenPreload = preloadConfigs.Length;
            ResHandle resHandle;
            EFileType resFileType;
            for (int i = 0; i < lenPreload; i++)
            {
                PreloadResConfig preloadCfg = preloadConfigs[i] as PreloadResConfig;
                resHandle = ResHandle.CreateResHandle(preloadCfg.ResName,
                    preloadCfg.ResType,
                    0
                );
                resFileType = GetFileType(preloadCfg.ResType);
                switch (resFileType)
                {
                    case EFileType.UnpackTexture:
                        {
                            LoadLKTexture(resHandle, (h, obj) =>
                            {
                                SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback(h, obj, preloadCfg.IsCoreRes);
                            });
                            break;
                        }
                    case EFileType.ForceUnpackTexture:
                        {
                            LoadUnpackPngTexture(resHandle, (h, obj) =>
                            {
                                SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback(h, obj, preloadCfg.IsCoreRes);
                            }, false);
                            break;
                        }
                    default:
                        {
                            // ImmLoad loads the bundle, its dependencies and the asset before
                            // returning, so these resources are ready by the time the loop ends.
                            ImmLoad(resHandle, SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback);
                            break;
                        }
                }
            }

            float time = EngineProfiler.StopTimeWatch("PreloadResource");
            EngineProfiler.SetMutilValue("PreloadResource", time);
        }

        /// <summary>
        /// Builds the resource path for a handle. GameUI handles start with "Arts/", unpacked
        /// textures have no prefix, and everything else starts with "Resources/". Then come the
        /// type's configured Path and the name, with HeadAdd inserted before the last path segment.
        /// Example: Path "ui/", HeadAdd "h_", name "icons/btn" give "Resources/ui/icons/h_btn". The
        /// shared builder is reset first and copied out by ToString.
        /// </summary>
        public override string GetResFullName(ResHandle handle)
        {
            ms_StringBuilder.Length = 0;
            if(handle.TypeID == (int)EResType.GameUI)
            {
                ms_StringBuilder.Append("Arts/");
            }
            else
            {
                EFileType fileType = GetFileType(handle.TypeID);
                switch (fileType)
                {
                    case EFileType.UnpackTexture:
                    case EFileType.ForceUnpackTexture:
                        // Do nothing
                        break;
                    default:
                        ms_StringBuilder.Append("Resources/");
                        break;
                };
            }
            string name = handle.Name;
            ResPathConfig pathConfig = GetPathConfig(handle.TypeID);
            if (pathConfig != null)
            {
                ms_StringBuilder.Append(pathConfig.Path);
                if (!string.IsNullOrEmpty(pathConfig.HeadAdd))
                {
                    // With no '/' in the name, HeadAdd goes in front of the whole name.
                    int lastIndex = name.LastIndexOf('/');
                    if (lastIndex >= 0)
                    {
                        ms_StringBuilder.AppendFormat(
                            "{0}{1}{2}"
                            , name.Substring(0, lastIndex + 1)
                            , pathConfig.HeadAdd
                            , name.Substring(lastIndex + 1)
                        );
                    }
                    else
                    {
                        ms_StringBuilder.AppendFormat(
                            "{0}{1}"
                            , pathConfig.HeadAdd
                            , name
                        );
                    }
                }
                else
                {
                    ms_StringBuilder.Append(handle.Name);
                }
            }
            else
            {
                ms_StringBuilder.Append(handle.Name);
            }

            return ms_StringBuilder.ToString();
        }

        /// <summary>
        /// Returns the loaded info for a bundle name, or null when it is not loaded.
        /// </summary>
        protected SAssetBundleInfo GetLoadedAssetBundleInfo(string assetBundleName)
        {
            SAssetBundleInfo removedABInfo = null;
            TryGetLoaded(assetBundleName, out removedABInfo);
            if (removedABInfo != null)
            {
                return removedABInfo;
            }
            return null;
        }
        //从HandleName获取AB包的名字
        private string GetRealAssetBundleName(ResHandle handle)
        {
            if (m_AllAssetPath == null)
            {
                Debug.LogWarning("AssetBundleLoader::GetRealAssetBundleName faild m_AllAssetPath is null");
                return string.Empty;
            }
            string targetRes = handle.Name;
            if (string.IsNullOrEmpty(targetRes))
            {
                Debug.LogWarning("AssetBundleLoader::GetRealAssetBundleName faild handle.Name is empty");
                return string.Empty;
            }
            //移除后缀
            int idxOfExt = targetRes.LastIndexOf('.');
            if (idxOfExt >= 0)
            {
                targetRes = targetRes.Substring(0, idxOfExt);
            }
            AssetPathInfo assetPathInfo = null;
            int resType = handle.TypeID;
            Dictionary<int, AssetPathInfo> resIdInfoMap = null;
            if (m_AllAssetPath.TryGetValue(resType, out resIdInfoMap))
            {
                if (resIdInfoMap.TryGetValue(targetRes.GetHashCode(), out assetPathInfo))
                {
                    // The index is range-checked because it comes straight from the asset list
                    // file.
                    if(assetPathInfo.m_ABNameIndex >= 0 && assetPathInfo.m_ABNameIndex < m_AllABNames.Count)
                    {
                        return m_AllABNames[assetPathInfo.m_ABNameIndex];
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("AssetBundleLoader::GetRealAssetBundleName faild m_ABNameIndex error {0}, {1}, {2}"
                            , handle.Name, assetPathInfo.m_ABNameIndex, assetPathInfo.m_Path));
                    }
                }
                else
                {
                    Debug.LogWarning("AssetBundleLoader::GetRealAssetBundleName faild m_AllAssetPath not conatains handle " + handle.Name);
                }
            }
            else
            {
                Debug.LogWarning(string.Format("AssetBundleLoader::GetRealAssetBundleName faild m_AllAssetPath not find resType {0}, {1}",
                    handle.Name, (EResType)handle.TypeID));
            }

            return string.Empty;
        }
        //从请求队列中顺序加载ab包
        protected override bool Load(ResHandle handle, System.Action<ResHandle, UnityEngine.Object> callback, bool insertHead)
        {
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.UnpackTexture:
                    LoadLKTexture(handle, callback);
                    break;
                case EFileType.ForceUnpackTexture:
                    // Unpack texture
                    LoadUnpackPngTexture(handle, callback, insertHead);
                    break;
                case EFileType.AB:
                case EFileType.File:
                case EFileType.MP3File:
                case EFileType.TextFile:
                default:
                    // LK AB
                    DoLoadAssetBundle(handle, callback, insertHead);
                    break;
            }
            return true;
        }
        //释放AB以及其依赖
        protected override bool Unload(ResHandle handle)
        {
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.ForceUnpackTexture:
                    // Unpack
                    UnloadUnpackPngTexture(handle);
                    break;
                case EFileType.UnpackTexture:
                    // LK
                    UnloadLKTexture(handle);
                    break;
                case EFileType.AB:
                case EFileType.File:
                case EFileType.MP3File:
                case EFileType.TextFile:
                default:
                    // AB
                    EABUnloadType unloadType = GetABUnloadType(handle);
                    switch(unloadType)
                    {
                        case EABUnloadType.Hold:
                            // Do nothing
                            break;
                        case EABUnloadType.Unload:
                        default:
                            {
                                DoUnloadAssetBundle(handle);
                                break;
                            }
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Takes a request object from the pool, or creates one. The first pooled entry is refilled
        /// through SetData, so the pool only grows when more requests are in flight than have ever
        /// been returned.
        /// </summary>
        private SAssetBundleLoadRequest GetUnusedReq(ResHandle handle, string abName, System.Action<ResHandle, UnityEngine.Object> callback, bool isLoadImmediate)
        {
            SAssetBundleLoadRequest req = null;
            if(m_UnusedAbReqs.Count > 0)
            {
                req = m_UnusedAbReqs[0];
                req.SetData(handle, abName, callback, isLoadImmediate);
                m_UnusedAbReqs.RemoveAt(0);
            }
            else
            {
                req = new SAssetBundleLoadRequest(handle, abName, callback, isLoadImmediate);
            }
            return req;
        }
        /// <summary>
        /// Clears the request and returns it to the pool; the caller must not use it afterwards.
        /// </summary>
        private void AddUnusedReq(SAssetBundleLoadRequest req)
        {
            if(req != null)
            {
                req.Clear();
                m_UnusedAbReqs.Add(req);
            }
        }

        /// <summary>
        /// Starts an asynchronous bundle load for a handle. The request is queued before the
        /// loaded-state check, because AllDepLoaded finds its request by searching m_AbRequests.
        /// With insertHead, the request goes in front, so the linear search in AllDepLoaded serves
        /// it before older requests for the same bundle.
        /// </summary>
        private void DoLoadAssetBundle(ResHandle handle, 
            System.Action<ResHandle, UnityEngine.Object> callback, bool insertHead)
        {
            string realAbName = GetRealAssetBundleName(handle);
            if(string.IsNullOrEmpty(realAbName))
            {
                Debug.LogWarning("AssetBundleLoader::DoLoadAssetBundle GetRealAssetBundleName faild handle is " + handle.Name);
                if (callback != null)
                {
                    // An unresolvable handle is answered at once with a null asset and never
                    // queued.
                    callback(handle, null);
                }
                return;
            }

            SAssetBundleLoadRequest req = GetUnusedReq(handle, realAbName, callback, false);
            if (insertHead)
            {
                m_AbRequests.Insert(0, req);
            }
            else
            {
                m_AbRequests.Add(req);
            }
            // If the bundle and all its dependencies are already loaded, references are added and
            // the request is served now; otherwise AddLoadingAB schedules the missing bundles for
            // OnUpdate.
            SAssetBundleInfo abInfo = IsABAndDepsLoaded(realAbName);
            if (abInfo != null)
            {
                AddABAndDepsRef(abInfo);
                AllDepLoaded(abInfo);
            }
            else
            {
                AddLoadingAB(realAbName);
            }
        }

        /// <summary>
        /// Releases one reference on the handle's bundle and its dependencies; names that cannot be
        /// resolved are logged and ignored.
        /// </summary>
        private void DoUnloadAssetBundle(ResHandle handle)
        {
            string realAbName = GetRealAssetBundleName(handle);
            if (string.IsNullOrEmpty(realAbName))
            {
                Debug.LogWarning("AssetBundleLoader::DoUnloadAssetBundle realAbName is empty");
                return;
            }
            RemoveABAndDepsRef(realAbName);
        }

        //立即加载，暂时用于加载shader
        private bool ImmLoad(ResHandle handle, System.Action<ResHandle, UnityEngine.Object> callback)
        {
            string realAbName = GetRealAssetBundleName(handle);
            if (string.IsNullOrEmpty(realAbName))
            {
                Debug.LogWarning("AssetBundleLoader::ImmLoad GetRealAssetBundleName faild handle is " + handle.Name);
                if (callback != null)
                {
                    callback(handle, null);
                }
                return false;
            }
            SAssetBundleLoadRequest req = GetUnusedReq(handle, realAbName, callback, true);
            m_AbRequests.Add(req);
            SAssetBundleInfo abInfo = IsABAndDepsLoaded(realAbName);
            if (abInfo != null)
            {
                AddABAndDepsRef(abInfo);
                AllDepLoaded(abInfo);
            }
            else
            {
                ImmLoadAB(realAbName);
                if (m_AbRequests.Remove(req))
                {
                    if (callback != null)
                    {
                        callback(handle, null);
                    }
                    AddUnusedReq(req);
                }
            }
            return true;
        }

        /// <summary>
        /// Loads a bundle and its dependencies at once, instead of waiting for OnUpdate. The bundle
        /// itself is added last, so its dependencies are loaded before OnABLoaded runs for it. A
        /// bundle that is already loaded gets one more reference. Any other bundle takes over a
        /// matching pending ABLoadingInfo, or gets a new one, with abName as parent, so its
        /// starting count includes earlier waiting parents.
        /// </summary>
        private void ImmLoadAB(string abName)
        {
            try
            {
                //getDependencies
                List<string> allDeps = null;
                string[] deps = GetDependencies(abName);
                if (deps != null && deps.Length > 0)
                {
                    allDeps = new List<string>(deps);
                }
                else
                {
                    allDeps = new List<string>();
                }
                allDeps.Add(abName);
                for (int i = 0; i < allDeps.Count; i++)
                {
                    if (!string.IsNullOrEmpty(allDeps[i]))
                    {
                        SAssetBundleInfo abInfo = null;
                        if (TryGetLoaded(allDeps[i], out abInfo))
                        {
                            abInfo.Ref++;
                        }
                        else
                        {
                            ABLoadingInfo loadInfo = null;
                            int assetBundleCount = 0;
                            for (assetBundleCount = 0; assetBundleCount < m_LoadingABs.Count; assetBundleCount++)
                            {
                                if (allDeps[i] == m_LoadingABs[assetBundleCount].ABName)
                                {
                                    loadInfo = m_LoadingABs[assetBundleCount];
                                    break;
                                }
                            }
                            if (loadInfo != null)
                            {
                                loadInfo.AddParent(abName);
                            }
                            else
                            {
                                loadInfo = new ABLoadingInfo(allDeps[i], abName);
                                m_LoadingABs.Add(loadInfo);
                            }
                            AssetBundle ab = null;
                            ab = LoadAssetBundle(allDeps[i]);
                            if (ab != null)
                            {
                                // The new bundle's reference count equals the number of parents
                                // waiting on it.
                                abInfo = new SAssetBundleInfo(ab, allDeps[i], loadInfo.ParentCount());
                                m_LoadedAbInfos[abInfo.NameHash] = abInfo;
                            }
                            else
                            {
                                Debug.LogError(string.Format("LoadAssetBundleInternal failed, asset bundle name: {0}", allDeps[i]));
                            }
                            // The entry is removed from the loading list before OnABLoaded, so
                            // OnUpdate will not load it again.
                            m_LoadingABs.Remove(loadInfo);
                            OnABLoaded(loadInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("AssetBundleLoader::ImmLoadAB hit Exception " + e);
            }
        }

        //依赖是否已经加载完成
        private SAssetBundleInfo IsABAndDepsLoaded(string abName)
        {
            if (m_LoadedAbInfos == null)
            {
                return null;
            }
            SAssetBundleInfo mainAB = null;
            bool ret = TryGetLoaded(abName, out mainAB);
            //判断依赖是否已经加载完成
            if (ret)
            {
                SAssetBundleInfo depInfo = null;
                string[] depArr = GetDependencies(abName);
                if (depArr != null && depArr.Length > 0)
                {
                    int depCount = depArr.Length;
                    for (int i = 0; i < depCount; i++)
                    {
                        if (!string.IsNullOrEmpty(depArr[i]))
                        {
                            if (!TryGetLoaded(depArr[i], out depInfo))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (ret)
            {
                return mainAB;
            }
            return null;
        }

        //增加ab和其依赖的引用计数
        private bool AddABAndDepsRef(SAssetBundleInfo mainABInfo)
        {
            if (mainABInfo == null)
            {
                Debug.LogWarning("AssetBundleLoader::AddABAndDepsRef faild ");
                return false;
            }
            mainABInfo.Ref++;
            //依赖
            string[] deps = GetDependencies(mainABInfo.Name);
            if(deps != null && deps.Length > 0)
            {
                for (int i = 0; i < deps.Length; i++)
                {
                    if (!string.IsNullOrEmpty(deps[i]))
                    {
                        SAssetBundleInfo depInfo = null;
                        if (!TryGetLoaded(deps[i], out depInfo))
                        {
                            Debug.LogWarning("AssetBundleLoader::AddABAndDepsRef get Dependenc faild " + mainABInfo.Name);
                        }
                        else
                        {
                            depInfo.Ref++;
                        }
                    }
                }
            }
            return true;
        }

        //减少引用计数
        private SAssetBundleInfo RemoveABAndDepsRef(string abName)
        {
            SAssetBundleInfo abInfo = null;
            if (!TryGetLoaded(abName, out abInfo))
            {
                Debug.LogWarning("AssetBundleLoader::RemoveABAndDepsRef faild " + abName);
                return null;
            }
            try
            {
                abInfo.Ref--;
                if (abInfo.Ref == 0)
                {
                    if (abInfo.AB != null)
                    {
                        if (abInfo.CanAutoUnload())
                        {
                            if (abInfo.AB != null)
                            {
                                abInfo.AB.Unload(false);
                            }
                            m_LoadedAbInfos.Remove(abInfo.NameHash);
                        }
                    }
                    else
                    {
                        m_LoadedAbInfos.Remove(abInfo.NameHash);
                        Debug.LogWarning("AssetBundleLoader::RemoveABAndDepsRef m_AssetBundle is null " + abName);
                    }
                }
                // Dependencies are looked up by name, so they are still released after the main
                // entry has been removed above.
                string[] depArr = GetDependencies(abName);
                if(depArr != null && depArr.Length > 0)
                {
                    for (int i = 0; i < depArr.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(depArr[i]))
                        {
                            SAssetBundleInfo depInfo = null;
                            if (!TryGetLoaded(depArr[i], out depInfo))
                            {
                                Debug.LogWarning("AssetBundleLoader::AddABAndDepsRef get Dependenc faild " + abName);
                            }
                            else
                            {
                                depInfo.Ref--;
                                if(depInfo.Ref == 0)
                                {
                                    if (depInfo.AB != null)
                                    {
                                        if (depInfo.CanAutoUnload())
                                        {
                                            if (depInfo.AB != null)
                                            {
                                                depInfo.AB.Unload(false);
                                            }
                                            m_LoadedAbInfos.Remove(depInfo.NameHash);
                                        }
                                    }
                                    else
                                    {
                                        m_LoadedAbInfos.Remove(depInfo.NameHash);
                                        Debug.LogWarning("AssetBundleLoader::AddABAndDepsRef m_AssetBundle is null " + depArr[i]);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("AssetBundleLoader::AddABAndDepsRef hit Exception " + e);
            }
            return abInfo;
        }

        /// <summary>
        /// Called after a bundle loads; it checks each parent that was waiting on it. A parent
        /// whose bundle and dependencies are now all loaded is served through AllDepLoaded.
        /// Example: A depends on B and C. Whichever of A, B or C loads last finds A complete and
        /// serves A. Each parent entry serves one queued request, so a bundle requested twice lists
        /// its parent twice.
        /// </summary>
        private void OnABLoaded(ABLoadingInfo abLoading)
        {
            try
            {
                if (abLoading == null)
                {
                    return;
                }
                if (abLoading.Parents != null)
                {
                    SAssetBundleInfo mainAB = null;
                    for (int k = 0; k < abLoading.ParentCount(); k++)
                    {
                        mainAB = IsABAndDepsLoaded(abLoading.Parents[k]);
                        if (mainAB != null)
                        {
                            AllDepLoaded(mainAB);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("AssetBundleLoader::OnABLoaded hit Exception " + e);
            }
        }

        /// <summary>
        /// Serves the first queued request whose bundle name hash matches the loaded bundle, after
        /// taking it off the queue. GameUI requests are answered with a null asset and released
        /// right away. Immediate requests load the asset synchronously and are pooled here. The
        /// others start an AsyncLoadAsset coroutine, which pools the request itself.
        /// </summary>
        private void AllDepLoaded(SAssetBundleInfo mainAbInfo)
        {
            if (mainAbInfo == null)
            {
                Debug.LogError(string.Format("AssetBundleLoader::AllDepLoaded mainAbInfo is null", string.Empty));
            }
            try
            {

                SAssetBundleLoadRequest req = null;
                for(int i = 0; i < m_AbRequests.Count; i++)
                {
                    if (m_AbRequests[i].ABName.GetHashCode() == mainAbInfo.NameHash)
                    {
                        req = m_AbRequests[i];
                        break;
                    }
                }
                if (req == null)
                {
                    Debug.LogWarning("AssetBundleLoader::AllDepLoaded m_AbRequests.Find error " + mainAbInfo.Name);
                }
                m_AbRequests.Remove(req);
                if (mainAbInfo != null)
                {
                    if (req.Handle.TypeID != (int)EResType.GameUI)
                    {
                        if (req.IsLoadImmediate)
                        {
                            ImmLoadAsset(mainAbInfo, req);
                            AddUnusedReq(req);
                        }
                        else
                        {
                            StartCoroutine(AsyncLoadAsset(mainAbInfo, req));
                        }
                    }
                    else
                    {
                        // For GameUI the callback gets no asset from this loader; AfterAssetLoad
                        // then applies the handle's unload rule.
                        req.Callback(req.Handle, null);
                        AfterAssetLoad(req.Handle);
                        AddUnusedReq(req);
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("AssetBundleLoader::OnABLoaded faild, {0}", mainAbInfo.Name));
                    req.Callback(req.Handle, null);
                    AddUnusedReq(req);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("AssetBundleLoader::OnABLoaded hit Exception", e));
            }
        }

        //根据依赖关系，添加加载请求信息
        protected void AddLoadingAB(string abName)
        {
            try
            {
                // Unused bundles are trimmed before new work is queued, once the loaded count
                // passes MaxABHold.
                if (MaxABHold > 0 && m_LoadedAbInfos.Count > MaxABHold)
                {
                    UnloadUnused(false);
                }
                string[] deps = GetDependencies(abName);
                string depName = string.Empty;
                if (deps != null && deps.Length > 0)
                {
                    //获取依赖列表，如果正在加载列表，在此加载列表的依赖列表中加入父节点的abName
                    //如果已经加载完成，增加此依赖ab的引用计数
                    for (int i = 0; i < deps.Length; i++)
                    {
                        depName = deps[i];
                        if (!string.IsNullOrEmpty(depName))
                        {
                            SAssetBundleInfo abInfo = null;
                            //没有加载，那么一定在加载请求中
                            if (!TryGetLoaded(depName, out abInfo))
                            {
                                ABLoadingInfo loadInfo = null;
                                for (int j = 0; j < m_LoadingABs.Count; j++)
                                {
                                    if (m_LoadingABs[j].ABName.GetHashCode() == depName.GetHashCode())
                                    {
                                        loadInfo = m_LoadingABs[j];
                                        break;
                                    }
                                }
                                if (loadInfo != null)
                                {
                                    loadInfo.AddParent(abName);
                                }
                                else
                                {
                                    m_LoadingABs.Add(new ABLoadingInfo(depName, abName));
                                }
                            }
                            //加载完成，引用计数加1
                            else
                            {
                                abInfo.Ref++;
                            }
                        }
                    }
                }

                SAssetBundleInfo abInfoTmp = null;
                if (TryGetLoaded(abName, out abInfoTmp))
                {
                    abInfoTmp.Ref++;
                }
                else
                {
                    ABLoadingInfo loadInfo = null;
                    for (int j = 0; j < m_LoadingABs.Count; j++)
                    {
                        if (abName == m_LoadingABs[j].ABName)
                        {
                            loadInfo = m_LoadingABs[j];
                            break;
                        }
                    }
                    if (loadInfo != null)
                    {
                        // A repeat request for a bundle that is already pending adds itself as a
                        // parent again, so OnABLoaded serves one request per entry.
                        loadInfo.AddParent(abName);
                    }
                    else
                    {
                        m_LoadingABs.Add(new ABLoadingInfo(abName, abName));
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("AssetBundleLoader:AddLoadingAB hit Exception: {0}", e));
            }
        }

        /// <summary>
        /// Builds the asset's path inside the bundle from its asset-list row. The result is
        /// "Assets/Resources/" + GetResPath(type) + either the handle name plus m_Path (when m_Path
        /// starts with '.') or m_Path alone. That path is then passed through Util.RemoveUpFolder.
        /// It returns string.Empty when the bundle is null or no row matches, and callers then
        /// answer with null.
        /// </summary>
        private string FindBundleAssetName(AssetBundle ab, ResHandle handle)
        {
            if (ab == null)
            {
                return string.Empty;
            }
            string assetName = string.Empty;
            Dictionary<int, AssetPathInfo> resIdInfoMap = null;
            if (m_AllAssetPath.TryGetValue(handle.TypeID, out resIdInfoMap))
            {
                AssetPathInfo pathInfo = null;
                string resName = handle.Name;
                int idxOfExt = resName.LastIndexOf('.');
                // The handle name is matched without its last extension, the same way
                // GetRealAssetBundleName matches it.
                if (resIdInfoMap != null && resIdInfoMap.TryGetValue((idxOfExt >= 0 ? resName.Substring(0, idxOfExt) : resName).GetHashCode(), out pathInfo))
                {
                    if (pathInfo != null)
                    {
                        ms_StringBuilder.Length = 0;
                        //Assets/Resources/ui/help/img_help_023.png.ab
                        if (pathInfo.m_Path[0] == '.')
                        {
                            ms_StringBuilder.AppendFormat("Assets/Resources/{0}{1}{2}", GetResPath(pathInfo.m_ResType), 
                                pathInfo.m_HandleName, pathInfo.m_Path
                                );
                        }
                        else
                        {
                            ms_StringBuilder.AppendFormat("Assets/Resources/{0}{1}", GetResPath(pathInfo.m_ResType), pathInfo.m_Path);
                        }
                        assetName = Util.RemoveUpFolder(ms_StringBuilder.ToString());                        
                    }
                }
            }
            return assetName;
        }
        //根据handle的释放方式，释放ab
        private void AfterAssetLoad(ResHandle handle)
        {
            try
            {
                EABUnloadType unloadType = GetABUnloadType(handle);
                switch (unloadType)
                {
                    case EABUnloadType.Unload:
                        DoUnloadAssetBundle(handle);
                        break;
                    case EABUnloadType.Hold:
                        // 存储在内存中
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("AssetBundleLoader:AfterAssetLoad hit Exception: {0}", e));
            }
        }
        //加载ab   
        private AssetBundle LoadAssetBundle(string abName)
        {
            AssetBundle bundle = null;
            if (LoadFromLK)
            {
                if (m_LKPtr != System.IntPtr.Zero)
                {
                    int offset = LKFileSystemMgr.GetDataOffset(m_LKPtr, abName);
                    if (offset >= 0)
                    {
                        bundle = AssetBundle.LoadFromFile(m_LKDataFile, 0, (uint)offset);
                    }
                    else
                    {
                        Debug.LogError("AssetBundleLoader::AsyncLoadAsset LKOffet error " + abName);
                    }
                }
                else
                {
                    Debug.LogError("AssetBundleLoader::AsyncLoadAsset m_LKPtr i s zero " + abName);
                }
            }
            else
            {
                ms_StringBuilder.Length = 0;
                string path = ms_StringBuilder.AppendFormat("{0}{1}", m_AssetBundlePath, abName).ToString();
                if (File.Exists(path))
                {
                    bundle = AssetBundle.LoadFromFile(path);
                }
            }
            return bundle;
        }
        //异步加载完成后加载ab的资源
        private IEnumerator AsyncLoadAsset(SAssetBundleInfo abInfo, SAssetBundleLoadRequest req)
        {
            EngineProfiler.StartTimeWatch(req.Handle.Name);
            AssetBundle assetBundle = abInfo.AB;
            if (assetBundle == null)
            {
                Debug.LogWarning("AssetBundleLoader::AsyncLoadAsset m_AssetBundle is null " + req.Handle.Name);
                req.Callback(req.Handle, null);
            }
            else
            {
                string assetName = FindBundleAssetName(assetBundle, req.Handle);
                if (assetBundle != null && !string.IsNullOrEmpty(assetName))
                {
                    AssetBundleRequest async = assetBundle.LoadAssetAsync(assetName);
                    // The coroutine yields until the asynchronous asset load finishes, so the
                    // callback always runs on a later frame than the request.
                    yield return async;
                    try
                    {
                        // The Temp9_20 switch only changes how nulls are reported; a missing asset
                        // is passed to the callback as null in both branches.
                        if (Temp9_20)
                        {
                            //null check protect
                            if (req == null)
                            {
                                UnityEngine.Debug.LogError("req == null");
                            }
                            else if (req.Callback == null)
                            {
                                UnityEngine.Debug.LogError("req.Callback == null");
                            }
                            else if (req.Handle == null)
                            {
                                UnityEngine.Debug.LogError("req.Handle == null");
                            }
                            else if (async == null)
                            {
                                UnityEngine.Debug.LogError("async == null");
                            }
                            else if (async.asset == null)
                            {
                                UnityEngine.Debug.LogError("async.asset == null");
                                req.Callback(req.Handle, null);
                            }
                            else
                            {
                                req.Callback(req.Handle, async.asset);
                            }
                        }
                        else
                        {
                            //null check comment
                            if (req == null)
                            {
                                UnityEngine.Debug.LogError("req == null");
                            }
                            if (req.Callback == null)
                            {
                                UnityEngine.Debug.LogError("req.Callback == null");
                            }
                            if (req.Handle == null)
                            {
                                UnityEngine.Debug.LogError("req.Handle == null");
                            }
                            if (async == null)
                            {
                                UnityEngine.Debug.LogError("async == null");
                            }
                            if (async.asset == null)
                            {
                                UnityEngine.Debug.LogError("async.asset == null");
                            }
                            req.Callback(req.Handle, async.asset);
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning("AssetBundleLoader::AsyncLoadAsset hit Exception " + e);
                    }
                }
                else
                {
                    Debug.LogWarning("AssetBundleLoader::AsyncLoadAsset get assetName Faild " + req.Handle.Name + " " + assetName);
                    try
                    {
                        req.Callback(req.Handle, null);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning("AssetBundleLoader::AsyncLoadAsset hit Exception " + e);
                    }
                }
            }
            // AfterAssetLoad runs before the request goes back to the pool, because AddUnusedReq
            // clears it.
            AfterAssetLoad(req.Handle);
            //返却给Pool
            AddUnusedReq(req);

            float time = EngineProfiler.StopTimeWatch(req.Handle.Name);
            EngineProfiler.SetAverage(req.Handle.Name, time);
            yield return null;
        }

        //立即加载ab中的资源
        private void ImmLoadAsset(SAssetBundleInfo abInfo, SAssetBundleLoadRequest req)
        {
            // Loads the asset synchronously and calls back. Exceptions from the load or the
            // callback are logged. AfterAssetLoad runs outside the try, so the unload rule is
            // applied even when the callback throws. AllDepLoaded pools the request afterwards.
            try
            {
                AssetBundle assetBundle = abInfo.AB;
                if(assetBundle == null)
                {
                    Debug.LogWarning("AssetBundleLoader::ImmLoadAsset m_AssetBundle is null " + req.Handle.Name);
                    req.Callback(req.Handle, null);
                }
                else
                {
                    string assetName = FindBundleAssetName(assetBundle, req.Handle);
                    if (assetBundle != null && !string.IsNullOrEmpty(assetName))
                    {
                        UnityEngine.Object uObj = assetBundle.LoadAsset(assetName);
                        req.Callback(req.Handle, uObj);
                    }
                    else
                    {
                        Debug.LogWarning("AssetBundleLoader::ImmLoadAsset get assetName Faild " + req.Handle.Name);
                        req.Callback(req.Handle, null);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("AssetBundleLoader::ImmLoadAsset hit Exception " + e);
            }
            AfterAssetLoad(req.Handle);
        }
        //查看是否有ab加载完成，根据依赖关系加载依赖包
        protected override void OnUpdate()
        {
            try
            {
                base.OnUpdate();
                int loadCount = 0;

                SAssetBundleInfo abInfoV = null;
                for (int i = 0; i < m_LoadingABs.Count; i++)
                {
                    ABLoadingInfo abLoading = m_LoadingABs[i];
                    if (abLoading == null)
                    {
                        UnityEngine.Debug.LogWarning("AssetBundleLoader::OnUpdate abLoading is null");
                        continue;
                    }
                    abInfoV = null;
                    // A bundle that was already loaded, for example by ImmLoadAB, gets a reference
                    // for each waiting parent and is dropped from the list.
                    if (TryGetLoaded(abLoading.ABName, out abInfoV))
                    {
                        UnityEngine.Debug.LogWarning("AssetBundleLoader::OnUpdate m_LoadedAbInfos contains " + abLoading.ABName);
                        abInfoV.Ref += abLoading.ParentCount();
                        m_LoadingABs[i] = null;
                        continue;
                    }

                    AssetBundle ab = LoadAssetBundle(abLoading.ABName);
                    if (ab != null)
                    {
                        abInfoV = new SAssetBundleInfo(ab, abLoading.ABName, abLoading.ParentCount());
                        try
                        {
                            // Add throws on a hash that is already present; the catch then
                            // overwrites the entry and logs a warning.
                            m_LoadedAbInfos.Add(abInfoV.NameHash, abInfoV);
                        }
                        catch (Exception e)
                        {
                            m_LoadedAbInfos[abInfoV.NameHash] = abInfoV;
                            UnityEngine.Debug.LogWarning("AssetBundleLoader::OnUpdate hit Exception " + e);
                        }
                        OnABLoaded(abLoading);
                        loadCount++;
                    }
                    else
                    {
                        // When a bundle fails to load, every queued request for it or for any of
                        // its parents is answered with null and pooled. The matches are collected
                        // first, so the request list is not changed while it is being scanned.
                        UnityEngine.Debug.LogError("AssetBundleLoader::OnUpdate LoadFromFile faild " + abLoading.ABName);
                        if (m_AbRequests != null)
                        {
                            List<SAssetBundleLoadRequest> badReqs = new List<SAssetBundleLoadRequest>();
                            for (int ab_idx = 0; ab_idx < m_AbRequests.Count; ab_idx++)
                            {
                                bool isBad = m_AbRequests[ab_idx].ABName.GetHashCode() == abLoading.ABName.GetHashCode();
                                for (int p = 0; !isBad && p < abLoading.ParentCount(); p++)
                                {
                                    isBad = m_AbRequests[ab_idx].ABName == abLoading.Parents[p];
                                }
                                if (isBad)
                                {
                                    badReqs.Add(m_AbRequests[ab_idx]);
                                }
                            }
                            for (int b = 0; b < badReqs.Count; b++)
                            {
                                SAssetBundleLoadRequest badReq = badReqs[b];
                                m_AbRequests.Remove(badReq);
                                if (badReq.Callback != null)
                                {
                                    badReq.Callback(badReq.Handle, null);
                                }
                                AddUnusedReq(badReq);
                            }
                        }
                    }
                    m_LoadingABs[i] = null;
                    // The cap is checked after each entry is cleared. Example: with
                    // LoadCountPerFrame 2 and five pending bundles that all load, two are loaded
                    // this frame and the other three stay for later frames.
                    if (loadCount >= LoadCountPerFrame && LoadCountPerFrame > 0)
                        break;
                }
                // Walking backwards lets RemoveAt drop the cleared entries without skipping any.
                for (int i = m_LoadingABs.Count - 1; i >= 0; i--)
                {
                    ABLoadingInfo abLoading = m_LoadingABs[i];
                    if (abLoading == null)
                    {
                        m_LoadingABs.RemoveAt(i);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("AssetBundleLoader::OnUpdate hit Exception " + e);
            }
        }

        /// <summary>
        /// Unloads bundles from m_LoadedAbInfos. With gameFinal, every bundle is unloaded with
        /// Unload(true), whatever its count. Otherwise only bundles that CanAutoUnload allows are
        /// unloaded, with Unload(false), so objects already loaded from them stay alive.
        /// </summary>
        public override void UnloadUnused(bool gameFinal)
        {
            base.UnloadUnused(gameFinal);
            try
            {
                if (m_LoadedAbInfos != null && m_LoadedAbInfos.Count > 0)
                {
                    SAssetBundleInfo abInfo = null;
                    // The values are copied to a list first, so entries can be removed from the
                    // dictionary inside the loop.
                    List<SAssetBundleInfo> allLoadedAb = new List<SAssetBundleInfo>(m_LoadedAbInfos.Values);
                    int loadedCount = allLoadedAb.Count;
                    for (int i = 0; i < loadedCount; i++)
                    {
                        abInfo = allLoadedAb[i];
                        if (abInfo == null)
                        {
                            m_LoadedAbInfos.Remove(abInfo.NameHash);
                            continue;
                        }
                        if (gameFinal)
                        {
                            //使用此方法过后，可能会发现包内容还在，那是因为资源内的东西被Unity的内部给引用着，所以无法删除。
                            //其中较为常见的原因就是shader包！！实际上你加载的每一个AssetBundle几乎都是有shader的
                            if (abInfo.AB != null)
                            {
                                abInfo.AB.Unload(true);
                            }
                            m_LoadedAbInfos.Remove(abInfo.NameHash);
                        }
                        else
                        {
                            if (abInfo.CanAutoUnload())
                            {
                                if (abInfo.AB != null)
                                {
                                    abInfo.AB.Unload(false);
                                }
                                m_LoadedAbInfos.Remove(abInfo.NameHash);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("AssetBundleLoader::UnloadUnused hit Exception " + e);
            }
        }

        public override void OutputResList()
        {
        }
        #endregion
    }
}
