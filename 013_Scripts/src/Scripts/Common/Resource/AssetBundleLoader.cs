/*
 * Keeps per-bundle bookkeeping for asset bundle loading. SAssetBundleInfo pairs a loaded
 * AssetBundle with its name, a reference count and the time that count last changed, and decides
 * when the bundle may be dropped. ABLoadingInfo collects the names of the bundles that asked for a
 * given bundle. SAssetBundleLoadRequest carries one pending load's handle, bundle name, callback
 * and immediate flag. Auto-unload depends on AssetBundleLoader.UnloadTime and
 * AssetBundleLoader.HoldPackExt.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Engine.Resource
{
    public class SAssetBundleInfo
    {
        // 记录数据
        private bool            m_AutoUnload        = false;                // 自动卸载AB
        private int             m_Ref               = 0;                    // 引用数
        /// <summary>
        /// Every write to Ref refreshes this value, so it records when the count last changed, not
        /// when the bundle was last read.
        /// </summary>
        private float           m_LastTime          = 0;        // 最后活跃时间

        // 数据
        private AssetBundle     m_AssetBundle       = null;
        // 缓存分析结果
        private string          m_Name              = string.Empty;
        /// <summary>
        /// Starts as the sentinel so SameName rejects every name until the constructor stores a
        /// real hash; it stays the sentinel when the bundle is null.
        /// </summary>
        private int             m_NameHash          = ms_ErrorHash;         // 避免出现异常情况
        private static int      ms_ErrorHash        = -123454678;

        public int              Ref 
        { 
            get
            {
                return m_Ref;
            }
            set
            {
                m_Ref = value;
                // The timestamp is set even when the value does not change, so any assignment to
                // Ref restarts the idle clock that CanAutoUnload checks.
                m_LastTime = Time.realtimeSinceStartup;
            }
        }
        
        public AssetBundle      AB 
        { 
            get
            {
                return m_AssetBundle;
            }
        }

        public int NameHash 
        { 
            get
            {
                return m_NameHash;
            }
        }

        public string Name 
        { 
            get
            {
                return m_Name;
            }
        }

        public float LastTime 
        { 
            get
            {
                return m_LastTime;
            }
        }

        /// <summary>
        /// Returns true when the load failed and there is no bundle. Otherwise it returns true only
        /// when nothing references the bundle, the bundle is auto-unloadable, and it has been idle
        /// longer than AssetBundleLoader.UnloadTime. For example, with UnloadTime 30, a zero-ref
        /// bundle last touched at 100s can go once realtimeSinceStartup passes 130.
        /// </summary>
        public bool CanAutoUnload()
        {
            // 加载失败直接移除
            if(AB == null)
            {
                return true;
            }

            // 检查是否可以释放
            if(Ref == 0 && m_AutoUnload == true && (Time.realtimeSinceStartup - m_LastTime) > AssetBundleLoader.UnloadTime)
            {
                return true;
            }

            return false;
        }

        public SAssetBundleInfo(AssetBundle assetBundle, string name, int refCount)
        {
            m_AssetBundle = assetBundle;
            if (m_AssetBundle != null)
            {
                // Writes the key name onto the bundle object itself, so AB.name matches m_Name.
                m_AssetBundle.name = name;
                m_Name = name;
                m_NameHash = m_Name.GetHashCode();
            }
            else
            {
                m_Name = string.Empty;
                m_NameHash = ms_ErrorHash;
            }
            // Goes through the property so the idle timestamp starts at construction time.
            Ref = refCount;
            if (AB != null && !string.IsNullOrEmpty(m_Name))
            {
                // Bundles whose name ends in HoldPackExt are never auto-unloaded. A null bundle or
                // an empty name leaves m_AutoUnload false, but CanAutoUnload already returns true
                // for a null bundle.
                m_AutoUnload = (m_Name.EndsWith(AssetBundleLoader.HoldPackExt) == false);
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Name
        public bool SameName(string name)
        {
            // 避免出现异常情况
            if (m_NameHash == ms_ErrorHash || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // The cheap hash comparison filters out most mismatches, and the string comparison
            // settles hash collisions.
            if (m_NameHash == name.GetHashCode() && m_Name == name)
            {
                return true;
            }

            return false;
        }
    }

    // Ab资源加载信息
    public class ABLoadingInfo
    {
        private List<string> m_ParentAB;
        public List<string> Parents
        {
            get
            {
                return m_ParentAB;
            }
        }
        // 对应资源的Ab名称
        public string ABName
        {
            get
            {
                return m_ABName;
            }
        }
        //////////////////////////////////////////////////////////////////////////
        private string m_ABName = string.Empty;
        

        /// <summary>
        /// The first parent is added right away, so a new instance starts with a count of one. Null
        /// or repeated parent names are stored as given.
        /// </summary>
        public ABLoadingInfo(string abName, string parentAB)
        {
            m_ABName = abName;
            AddParent(parentAB);
        }

        public void AddParent(string parentAB)
        {
            if (m_ParentAB == null)
            {
                m_ParentAB = new List<string>();
            }
            m_ParentAB.Add(parentAB);
        }

        public int ParentCount()
        {
            if (m_ParentAB == null)
            {
                return 0;
            }

            return m_ParentAB.Count;
        }
    }

    public class SAssetBundleLoadRequest
    {
        private ResHandle m_Handle = ResHandle.Empty;             // 句柄
        private System.Action<ResHandle, Object> m_Callback = null;  // 回调
        private bool m_IsLoadImmediate = false;                      // 是否立刻加载
        private string m_ABName = string.Empty;

        public ResHandle Handle
        {
            get
            {
                return m_Handle;
            }
        }

        public System.Action<ResHandle, Object> Callback
        {
            get
            {
                return m_Callback;
            }
        }

        public bool IsLoadImmediate
        {
            get
            {
                return m_IsLoadImmediate;
            }
        }

        // 待加载Ab
        public string ABName
        {
            get
            {
                return m_ABName;
            }
        }

        public SAssetBundleLoadRequest(ResHandle handle, string abName, System.Action<ResHandle, Object> callback, bool isLoadImmediate)
        {
            SetData(handle, abName, callback, isLoadImmediate);
        }

        public void SetData(ResHandle handle, string abName, System.Action<ResHandle, Object> callback, bool isLoadImmediate)
        {
            m_Handle = handle;
            m_ABName = abName;
            m_Callback = callback;
            m_IsLoadImmediate = isLoadImmediate;
        }

        /// <summary>
        /// Resets every field to its empty value so the same instance can be refilled through
        /// SetData.
        /// </summary>
        public void Clear()
        {
            m_Handle = ResHandle.Empty;
            m_Callback = null;
            m_IsLoadImmediate = false;
            m_ABName = string.Empty;
        }
    }
}
