/*
 * Loads loose png/jpg textures, meaning files outside asset bundles, with WWW coroutines, shares
 * them through reference counts and destroys idle ones. A request either hits the m_Texture cache
 * right away or waits in m_WaitingTexture. OnUpdate starts waiting requests while the number of
 * running downloads stays under MaxWWWCount. Requests for a handle that is already downloading
 * join m_LoadingTex and share that download. When a download finishes, it creates one cache entry
 * whose Ref equals the number of requests and calls back every requester. OnUpdate also destroys
 * textures left unreferenced longer than UnloadTime. CurLoader must be set before any download,
 * because paths are built from its unpack directory.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Engine.Common;

namespace Engine.Resource
{
    /// <summary>
    /// 非AB包中的Png/Jpg
    /// </summary>
    public class UnpackFileLoader : MonoBehaviour
    {
        /// <summary>
        /// Returns the path configuration for a type id; DoLoadUnpackTexture calls it before each
        /// download.
        /// </summary>
        public delegate ResPathConfig HandlerResPathConfig(int type);
        #region Member

        private static string ms_PngExtern = "png";
        private static string ms_JpgExtern = "jpg";
        private static string ms_UITexDepName = "Config/ui_tex_dep.txt";
        /// <summary>
        /// One pending request: the handle plus the callback to run when the texture arrives.
        /// Several can exist for one handle.
        /// </summary>
        private class LoadingFile
        {
            public ResHandle m_Handle;
            public Action<ResHandle, UnityEngine.Object> m_Callback;

            public LoadingFile(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
            {
                m_Handle = handle;
                m_Callback = callback;
            }
        }

        /// <summary>
        /// A cached texture with its reference count. An entry at Ref 0 stays cached until
        /// OnUpdate's idle timeout, UnloadUnused or ForceUnloadTexture destroys it.
        /// </summary>
        private class TextureInfo
        {
            public ResHandle m_Handle;
            public Texture2D m_Tex;

            public float m_LastTime;
            private int m_Ref;
            private int m_Width;
            private int m_Height;
            public int Ref
            {
                get { return m_Ref; }
                set 
                {
                    m_Ref = value;
                    // Every Ref write resets m_LastTime, so the idle timer counts from the last
                    // acquire, release or touch.
                    m_LastTime = Time.realtimeSinceStartup;
                    if (m_Ref < 0) 
                    {
                        Debug.LogWarning("UnpackFileLoader::TextureInfo Ref Error " + m_Handle.Name + " " + m_Ref.ToString());
                    }
                }
            }
            /// <summary>
            /// A pixel count, not bytes: 256x128 gives 32768. It is zero when the entry was built
            /// with a null texture.
            /// </summary>
            public int TexSize
            {
                get { return m_Width * m_Height; }
            }

            public TextureInfo(ResHandle handle, Texture2D tex)
            {
                m_Handle = handle;
                m_Tex = tex;
                // Set through the property, so creating an entry also stamps m_LastTime.
                Ref = 0;
                if (m_Tex != null)
                {
                    m_Width = m_Tex.width;
                    m_Height = m_Tex.height;
                }
                else
                {
                    m_Width = 0;
                    m_Height = 0;
                }
            }
        }

        /// <summary>
        /// Cap on concurrent downloads, checked by OnUpdate; a negative value removes the cap.
        /// </summary>
        private int ms_MaxWWWCount = 1;
        /// <summary>
        /// Seconds an unreferenced texture stays cached, measured against realtimeSinceStartup.
        /// </summary>
        private float ms_UnloadTime = 45f;

        public int MaxWWWCount
        {
            get { return ms_MaxWWWCount; }
            set { ms_MaxWWWCount = value; }
        }

        public float UnloadTime
        {
            get { return ms_UnloadTime; }
            set { ms_UnloadTime = value; }
        }


        public static string UITexDepName
        {
            get { return ms_UITexDepName; }
            set { ms_UITexDepName = value; }
        }

        /// <summary>
        /// Requests not yet started. OnUpdate takes them from the front.
        /// </summary>
        private List<LoadingFile> m_WaitingTexture = new List<LoadingFile>();
        /// <summary>
        /// Requests whose download has started, including duplicates for the same handle that wait
        /// on one download.
        /// </summary>
        private List<LoadingFile> m_LoadingTex = new List<LoadingFile>();

        /// <summary>
        /// Loaded textures, searched linearly by handle equality.
        /// </summary>
        private List<TextureInfo> m_Texture = new List<TextureInfo>();

        public BaseLoader CurLoader
        {
            get { return m_CurLoader; }
            set { m_CurLoader = value; }
        }
        /// <summary>
        /// Read by GetRealUrl and GetWWWCachePath for the unpack directory and full resource names.
        /// </summary>
        private BaseLoader m_CurLoader;

        public int TextureCount
        {
            get
            {
                if (m_Texture == null)
                    return 0;
                return m_Texture.Count;
            }
        }

        public HandlerResPathConfig OnResPathConfig
        {
            set
            {
                m_OnResPathConfig = value;
            }
        }
        private HandlerResPathConfig m_OnResPathConfig;

        /// <summary>
        /// Number of downloads in flight, raised at the start of each coroutine and lowered at its
        /// end.
        /// </summary>
        private int m_RunningWWW = 0;
        #endregion

        #region init/final

        public void Init()
        {
        }

        public void Final()
        {
            // Coroutines are stopped first so no download callback runs after the lists below are
            // cleared.
            StopAllCoroutines();
            CurLoader = null;
            if (m_WaitingTexture != null)
                m_WaitingTexture.Clear();
            if (m_LoadingTex != null)
                m_LoadingTex.Clear();

            // Leftover textures are destroyed even if still referenced.
            if (m_Texture.Count != 0)
            {
                UnityEngine.Debug.LogWarning("UnpackFileLoader::Final m_Texture is not empty " + m_Texture.Count);
                for (int i = 0; i < m_Texture.Count; i++)
                {
                    TextureInfo info = m_Texture[i];
                    if (info != null)
                        GameObject.Destroy(info.m_Tex);
                }
            }
            m_Texture.Clear();
        }
        #endregion

        #region load/unload

        public void PreloadTexture(ResHandle handle)
        {
            TextureInfo info = m_Texture.Find(delegate(TextureInfo h)
            {
                return h.m_Handle.Equals(handle);
            }
            );
            if (info != null)
            {
                // Assigning Ref to itself through the setter resets m_LastTime, delaying the idle
                // unload without changing the count.
                info.Ref = info.Ref;
                return;
            }
            // Duplicate preloads are not merged here. TryAddLoadedRef or AddLoading handles them
            // once they reach the front of the queue.
            m_WaitingTexture.Add(new LoadingFile(handle, PreloadTexCallback));
        }

        private void PreloadTexCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (obj != null)
            {
                // The preload releases the reference this load granted, leaving the texture cached
                // at Ref 0 until UnloadTime passes without use.
                UnloadUnpackTexture(handle);
                return;
            }
            UnityEngine.Debug.LogWarning("UnpackFileLoader::PreloadTexCallback obj is null");
        }

        public void LoadUnpackTexture(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback, bool insertHead)
        {
            TextureInfo info = m_Texture.Find(delegate(TextureInfo h)
            {
                return h.m_Handle.Equals(handle);
            }
            );
            if (info != null)
            {
                // On a cache hit, the callback runs synchronously before this method returns. The
                // caller now owns one reference and releases it with UnloadUnpackTexture.
                info.Ref += 1;
                if (callback != null)
                    callback(handle, info.m_Tex);
            }
            else
            {
                if (insertHead)
                    m_WaitingTexture.Insert(0, new LoadingFile(handle, callback));
                else
                    m_WaitingTexture.Add(new LoadingFile(handle, callback));
            }
        }

        private bool AddLoading(LoadingFile loading)
        {
            if (m_LoadingTex == null)
                m_LoadingTex = new List<LoadingFile>();
            LoadingFile info = m_LoadingTex.Find(delegate(LoadingFile i)
            {
                return i.m_Handle.Equals(loading.m_Handle);
            });
            // Every request is recorded, duplicates included, so each one gets its callback when
            // the shared download finishes.
            m_LoadingTex.Add(loading);

            // True means a download for this handle was already running, so no new one should
            // start.
            return info != null;
        }

        private LoadingFile[] RemoveLoading(ResHandle handle)
        {
            if (m_LoadingTex == null)
                return null;
            List<LoadingFile> arr = new List<LoadingFile>();

            // Walking backwards lets RemoveAt run without skipping entries. The array comes out in
            // reverse request order: with requests A then B, B is called back first.
            for (int i = m_LoadingTex.Count - 1; i >= 0; i--)
            {
                LoadingFile load = m_LoadingTex[i];
                if (load != null && load.m_Handle.Equals(handle))
                {
                    arr.Add(load);
                    m_LoadingTex.RemoveAt(i);
                }
            }
            if (arr.Count != 0)
                return arr.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Checked again when a request leaves the queue, because the texture may have finished
        /// loading while the request waited.
        /// </summary>
        private bool TryAddLoadedRef(LoadingFile loading)
        {
            ResHandle handle = loading.m_Handle;
            Action<ResHandle, UnityEngine.Object> callback = loading.m_Callback;

            bool ret = false;
            TextureInfo info = m_Texture.Find(delegate(TextureInfo h)
            {
                return h.m_Handle.Equals(handle);
            });
            if (info != null)
            {
                info.Ref += 1;
                if (callback != null)
                {
                    callback(handle, info.m_Tex);
                }
                ret = true;
            }
            return ret;
        }

        private bool DoLoadUnpackTexture(LoadingFile loading)
        {
            ResHandle handle = loading.m_Handle;
            // For a duplicate, this returns false, so OnUpdate does not count it and no second
            // coroutine starts.
            if (AddLoading(loading))
                return false;

            if (m_OnResPathConfig != null)
                m_OnResPathConfig(handle.TypeID);
            else
                UnityEngine.Debug.LogWarning("UnpackFileLoader::DoLoadTexture faild, No ResPathConfig handler!");
            try
            {
                // StartCoroutine runs LoadTextureByWWW up to its first yield at once, so
                // m_RunningWWW is already raised when OnUpdate's loop checks the cap again.
                StartCoroutine(LoadTextureByWWW(handle));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UnpackFileLoader::DoLoadTexture OpenFile faild " + handle.Name);
                UnityEngine.Debug.LogException(e);
            }
            return true;
        }

        private string GetRealUrl(ResHandle handle)
        {
            string realUrl;
            // Download Tex from net
            if (handle.TypeID == (int)EResType.ResTypeSkillIcon)
            {
                // Skill icon names are URLs, and the local cache file is keyed by the MD5 of that
                // URL. On a cache miss the raw name is returned, and LoadTextureByWWW compares url
                // with the name to decide whether to save the file.
                realUrl = GetLocalPath(handle.Name);
                if (File.Exists(realUrl))
                    return PluginTool.Instance.MakeUnpackURL(realUrl);
                else
                    return handle.Name;
            }

            string fullName = m_CurLoader.GetResFullName(handle);
            string fullPath = string.Empty;
            fullPath = CurLoader.UnpcakDir + fullName;

            // Extensions are probed only when the exact path is missing. Example: if "Tex/bg" is
            // missing, it tries UnpcakDir + "Tex/bg.jpg", then "Tex/bg.png".
            if (!File.Exists(fullPath))
            {
                int pos = fullName.LastIndexOf('.');
                if (pos < 0)
                {
                    fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_JpgExtern);
                    if (!File.Exists(fullPath))
                    {
                        fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_PngExtern);
                        if (!File.Exists(fullPath))
                        {
                            Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW file not exist " + fullPath);
                        }
                    }
                }
                else
                {
                    string externName = fullName.Substring(pos + 1);
                    // The comparison is case-sensitive, and the probe appends the extension to the
                    // whole name.
                    if (externName == ms_PngExtern)
                    {
                        fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_PngExtern);
                        if (!File.Exists(fullPath))
                        {
                            Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW file not exist " + handle.Name);
                        }
                    }
                    else if (externName == ms_JpgExtern)
                    {
                        fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_JpgExtern);
                        if (!File.Exists(fullPath))
                        {
                            Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW file not exist " + handle.Name);
                        }
                    }
                    else
                    {
                        fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_JpgExtern);
                        if (!File.Exists(fullPath))
                        {
                            fullPath = string.Format("{0}{1}.{2}", CurLoader.UnpcakDir, fullName, ms_PngExtern);
                            if (!File.Exists(fullPath))
                            {
                                // If no candidate exists, the last path tried is still turned into
                                // a URL, and the download reports the error.
                                Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW file not exist " + fullPath);
                            }
                        }
                    }
                }
            }
            string url = PluginTool.Instance.MakeUnpackURL(fullPath);
            return url;
        }
        IEnumerator LoadTextureByWWW(ResHandle handle)
        {
            EngineProfiler.StartTimeWatch(handle.Name);
            // Raised before the first yield so the cap in OnUpdate sees it in the same frame.
            m_RunningWWW++;

            WWW www = null;
            string url = string.Empty;
            try
            {
                url = GetRealUrl(handle);
                www = new WWW(url);

            }
            catch (Exception e)
            {
                Debug.LogError("UnpackFileLoader::LoadTextureByWWW new WWW " + handle.Name + " " + e.ToString());
            }
            // If creating the WWW threw, yielding null just waits one frame, and the null check
            // below reports the failure.
            yield return www;

            try
            {
                Texture2D tex = null;

                if (www == null || !string.IsNullOrEmpty(www.error))
                {
                    Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW www error " + (www != null ? www.error : "null") + " " + handle.Name);
                }
                else
                {
                    // The non-readable texture keeps no CPU-side copy of the pixels. Its name is
                    // taken from the URL file name.
                    tex = www.textureNonReadable;
                    tex.name = Path.GetFileNameWithoutExtension(url);
                }

                // Collects every request for this handle, including duplicates that joined the
                // running download.
                LoadingFile[] loadings = RemoveLoading(handle);
                if (loadings != null)
                {
                    int index = m_Texture.FindIndex(delegate(TextureInfo h)
                    {
                        return h.m_Handle.Equals(handle);
                    });
                    TextureInfo info = null;
                    if (index >= 0)
                    {
                        info = m_Texture[index];
                        // Each waiting request becomes one reference: three requests raise Ref by
                        // 3, and each caller must release one.
                        info.Ref += loadings.Length;
                        m_Texture[index] = info;
                    }
                    else if (tex != null)
                    {
                        info = new TextureInfo(handle, tex);
                        info.Ref += loadings.Length;
                        m_Texture.Add(info);
                    }
                    for (int i = 0; i < loadings.Length; i++)
                    {
                        LoadingFile loading = loadings[i];
                        if (loading != null && loading.m_Callback != null)
                            loading.m_Callback(handle, tex);
                    }
                    if (tex != null && handle.TypeID == (int)EResType.ResTypeSkillIcon && handle.Name == url)
                    {
                        SaveToLocal(url, www.texture);
                    }
                }
                else
                {
                    Debug.LogWarning("UnpackFileLoader::LoadTextureByWWW RemoveLoading error" + handle.Name);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("UnpackFileLoader::LoadTextureByWWW callback " + handle.Name + " " + e.ToString());
            }

            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            // Done after the try/catch, so an exception in a callback does not leave the count
            // raised and stall the queue.
            m_RunningWWW--;
            float costTime = (float)EngineProfiler.StopTimeWatch(handle.Name);
            EngineProfiler.SetAverage(handle.Name, costTime);
        }


        /// <summary>
        /// Only the count drops here; the texture is destroyed later by OnUpdate or an unload call.
        /// </summary>
        public void UnloadUnpackTexture(ResHandle handle)
        {
            bool find = false;
            for (int i = 0; i < m_Texture.Count; i++)
            {
                TextureInfo info = m_Texture[i];
                if (info.m_Handle.Equals(handle))
                {
                    info.Ref -= 1;
                    find = true;
                    break;
                }
            }
            if (!find)
            {
                UnityEngine.Debug.LogWarning("UnpackFileLoader::UnloadUnpackTexture is not in m_Texture " + handle.Name);
            }
        }
        #endregion

        public void OnUpdate()
        {
            int curFrameCount = 0;
            // The loop stops at the cap. Cache hits and duplicates start no coroutine, so they
            // keep draining in the same frame.
            while (m_WaitingTexture.Count > 0 && (m_RunningWWW < MaxWWWCount || MaxWWWCount < 0))
            {
                LoadingFile loading = m_WaitingTexture[0];
                m_WaitingTexture.RemoveAt(0);
                if (!TryAddLoadedRef(loading))
                {
                    if (DoLoadUnpackTexture(loading))
                        curFrameCount++;
                }
            }

            for (int i = 0; i < m_Texture.Count; i++)
            {
                TextureInfo info = m_Texture[i];
                if (info != null)
                {
                    // Example: released at t=100 with UnloadTime 45, the texture is destroyed on
                    // the first frame after t=145. The break limits this to one texture per frame
                    // and avoids the index shift after RemoveAt.
                    if (info.Ref == 0 && (Time.realtimeSinceStartup - info.m_LastTime) > UnloadTime)
                    {
                        GameObject.Destroy(info.m_Tex);
                        info.m_Tex = null;
                        m_Texture.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void UnloadUnused(bool gameFinal)
        {
            for (int i = m_Texture.Count - 1; i >= 0; i--)
            {
                TextureInfo info = m_Texture[i];
                if (info == null)
                {
                    m_Texture.RemoveAt(i);
                    continue;
                }
                // gameFinal destroys every texture whatever its count; otherwise only unreferenced
                // ones go. The reverse loop keeps indices valid.
                if (gameFinal || info.Ref <= 0)
                {
                    GameObject.Destroy(info.m_Tex);
                    info.m_Tex = null;
                    m_Texture.RemoveAt(i);
                }
            }
        }

        public void OutputResList()
        {
            UnityEngine.Debug.Log("========================UnpackFileLoader========================");
            for (int i = 0; i < m_Texture.Count; i++)
            {
                // Seconds left before the idle unload. Only entries at Ref 0 are actually timed.
                float lastCountDown = UnloadTime - (Time.realtimeSinceStartup - m_Texture[i].m_LastTime);
                UnityEngine.Debug.LogWarning(string.Format("UnpackFileLoader Loaded {0} {1} LastUse:{2}", m_Texture[i].m_Handle.Name, m_Texture[i].Ref, lastCountDown));
            }
            UnityEngine.Debug.Log("========================UnpackFileLoader========================");
        }

        public int GetAllTexSize(bool unuseOnly)
        {
            int total = 0;
            if (m_Texture != null)
            {
                for (int i = 0; i < m_Texture.Count; i++)
                {
                    if (m_Texture[i] != null)
                    {
                        // Example: 256x256 and 128x64 textures sum to 65536 + 8192 = 73728 pixels.
                        if (!unuseOnly || m_Texture[i].Ref <= 0)
                        {
                            total += m_Texture[i].TexSize;
                        }
                    }
                }
            }

            return total;
        }

        public bool ForceUnloadTexture(ResHandle handle)
        {
            // Only an unreferenced entry is destroyed. The method returns false if the texture is
            // still held or not loaded.
            if (handle == null || handle.IsEmpty || m_Texture == null)
                return false;
            bool ret = false;
            for (int i = 0; i < m_Texture.Count; i++)
            {
                TextureInfo info = m_Texture[i];
                if (info != null && info.Ref <= 0)
                {
                    if (info.m_Handle != null && info.m_Handle.Equals(handle))
                    {
                        GameObject.Destroy(info.m_Tex);
                        info.m_Tex = null;
                        m_Texture.RemoveAt(i);
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        //www local Cache
        public void SaveToLocal(string url, Texture2D tex)
        {
            // The cache directory is created on demand before writing.
            string path = GetWWWCachePath();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            byte[] bytes = tex.EncodeToPNG();

            string fullPath = GetLocalPath(url);
            File.WriteAllBytes(fullPath, bytes);
        }

        private static string ms_WWWCachePath = null;
        public string GetWWWCachePath()
        {
            if (ms_WWWCachePath != null)
                return ms_WWWCachePath;
            // Stored in a static after the first call, so every instance keeps the first caller's
            // unpack directory.
            ms_WWWCachePath = CurLoader.UnpcakDir + "WWWCache/";
            return ms_WWWCachePath;
        }

        public string GetLocalPath(string url)
        {
            // The file name is the MD5 of the URL, with no extension.
            return GetWWWCachePath() + Util.md5(url);
        }

        public bool IsFileExists(string url)
        {
            return File.Exists(GetLocalPath(url));
        }

        public void ClearCache(string url)
        {
            string path = GetLocalPath(url);
            if (File.Exists(path))
            {
                File.Delete(GetLocalPath(url));
            }
        }

        public void ClearCacheAll()
        {
            string path = GetWWWCachePath();
            if (Directory.Exists(path))
            {
                // Deletes the whole cache directory recursively.
                Directory.Delete(path, true);
            }
        }
    }
}
