/*
 * Loads textures on demand from an unpacked LK archive opened through LKFileSystemMgr, caches them
 * with reference counts and destroys them once they have sat unused. Init opens the archive at
 * LKUnpackPath and builds a table that maps hash codes of extension-less file names to the stored
 * names. GetFullName resolves a ResHandle through CurLoader into that table. LoadTexture either
 * answers from the cache at once or queues a LoadingFile; OnUpdate then drains the queue in
 * batches, decodes the archive bytes into Texture2D objects, caches them and runs the callbacks.
 * Each texture handed to a callback carries one reference, which the receiver gives back with
 * UnloadTexture; OnUpdate later destroys entries whose count has stayed at zero or below for
 * UnloadTime seconds, and UnloadUnused or Final free them sooner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;

namespace Engine.Resource
{
    public class LKFileLoader
    {
        /// <summary>
        /// A queued request that pairs a handle with the callback to run once OnUpdate has a
        /// texture for it.
        /// </summary>
        private class LoadingFile
        {
            private ResHandle m_Handle;

            /// <summary>
            /// May be null, in which case Loaded does nothing and the reference taken for this
            /// request is never given back by a receiver.
            /// </summary>
            private System.Action<ResHandle, UnityEngine.Object> m_Callback;

            public ResHandle Handle
            {
                get
                {
                    return m_Handle;
                }
            }

            public LoadingFile(ResHandle handle, System.Action<ResHandle, UnityEngine.Object> callback)
            {
                m_Handle = handle;
                m_Callback = callback;
            }
            /// <summary>
            /// Called by OnUpdate after the entry has been removed from the queue, so the callback
            /// may queue new requests without disturbing the loop's index.
            /// </summary>
            public void Loaded(UnityEngine.Object obj)
            {
                if (m_Callback != null)
                {
                    m_Callback(m_Handle, obj);
                }
            }
        }
        /// <summary>
        /// A cache entry for one decoded texture, holding its reference count and the time that
        /// count last changed.
        /// </summary>
        class TextureInfo
        {
            public ResHandle m_Handle;
            public Texture2D m_Texture;

            private float m_LastTime;
            private int m_Ref;
            /// <summary>
            /// Reference count of outstanding users; AddTexture starts it at 1 and GetFromLoaded
            /// adds 1 for each cache hit.
            /// </summary>
            public int Ref
            {
                get { return m_Ref; }
                set
                {
                    m_Ref = value;
                    // Every change restarts the idle clock, so OnUpdate measures UnloadTime from
                    // the last acquire or release rather than from the time of loading.
                    m_LastTime = Time.realtimeSinceStartup;

                    if (m_Ref < 0)
                    {
                        Debug.LogWarning("LKFileLoader::TextureInfo Ref Error " + m_Handle.Name + " " + m_Ref);
                    }
                }
            }
            public float LastTime
            {
                get { return m_LastTime; }
            }
            private int m_Width;
            private int m_Height;

            /// <summary>
            /// Pixel count rather than bytes; a 256 by 128 texture gives 32768.
            /// </summary>
            public int TexSize
            {
                get { return m_Width*m_Height; }
            }

            public TextureInfo(ResHandle handle, Texture2D tex)
            {
                m_Handle = handle;
                m_Texture = tex;
                // The setter also stamps m_LastTime, so a new entry starts its idle clock at
                // creation.
                this.Ref = 1;
                if (m_Texture != null)
                {
                    m_Width = m_Texture.width;
                    m_Height = m_Texture.height;
                }
                else
                {
                    m_Width = 0;
                    m_Height = 0;
                }
            }
        }

        private static string ms_LKUnpackFolder = "LKFile/Unpack";

        public static string LKUnpackFolder
        {
            get { return LKFileLoader.ms_LKUnpackFolder; }
            set { LKFileLoader.ms_LKUnpackFolder = value; }
        }
        /// <summary>
        /// Built from LKUnpackFolder on every read, so a new folder takes effect only for Init
        /// calls made after the change.
        /// </summary>
        public static string LKUnpackPath
        {
            get 
            {
                return PlatformPlugin.PluginTool.Instance.GetClientDir(LKFileLoader.LKUnpackFolder); 
            }
        }

        /// <summary>
        /// Seconds an entry must stay at zero references before OnUpdate destroys it.
        /// </summary>
        private static float ms_UnloadTime = 45.0f;
        public static float UnloadTime
        {
            get { return LKFileLoader.ms_UnloadTime; }
            set { LKFileLoader.ms_UnloadTime = value; }
        }

        /// <summary>
        /// Limit on fresh archive loads per OnUpdate call; a value of zero or below removes the
        /// limit because the break test requires a positive value.
        /// </summary>
        private static int ms_LoadCountPerFrame = 1;

        public static int LoadCountPerFrame
        {
            get { return LKFileLoader.ms_LoadCountPerFrame; }
            set { LKFileLoader.ms_LoadCountPerFrame = value; }
        }

        private BaseLoader m_CurLoader;
        private IntPtr m_LKPtr = IntPtr.Zero;
        /// <summary>
        /// Keys are GetHashCode values of names without their extension, and values are the full
        /// stored names used for GetData.
        /// </summary>
        private Dictionary<int, string> m_FileNames = new Dictionary<int,string>();
        /// <summary>
        /// FIFO of pending requests that OnUpdate drains; the same handle can appear more than once
        /// when LoadTexture is called repeatedly before the first load finishes.
        /// </summary>
        private List<LoadingFile> m_WaitingTexs = new List<LoadingFile>();
        private List<TextureInfo> m_Textures = new List<TextureInfo>();

        public BaseLoader CurLoader
        {
            get { return m_CurLoader; }
        }

        public int TextureCount
        {
            get
            {
                return m_Textures.Count;
            }
        }

        /// <summary>
        /// Returns true when the native file system was added for LKUnpackPath, even if the file
        /// list comes back null and the name table stays empty; exceptions are logged rather than
        /// thrown.
        /// </summary>
        public bool Init(BaseLoader curLoader)
        {
            bool ret = false;
            try
            {
                m_CurLoader = curLoader;
                m_LKPtr = LKFileSystemMgr.LKFileExAddSystem(LKUnpackPath);
                ret = m_LKPtr != IntPtr.Zero;

                if (ret)
                {
                    string[] fileNames = LKFileSystemMgr.GetFileList(m_LKPtr);
                    if (fileNames != null)
                    {
                        string tempStr = string.Empty;
                        for (int i = 0; i < fileNames.Length; i++)
                        {
                            tempStr = fileNames[i];
                            if (string.IsNullOrEmpty(tempStr))
                            {
                                continue;
                            }

                           
                            string strip = fileNames[i];
                            // Strips only the last extension, so "ui/icon.png" is stored under the
                            // hash of "ui/icon", while "a.b.png" is stored under the hash of
                            // "a.b".
                            int index = tempStr.LastIndexOf('.');
                            if (index >= 0)
                            {
                                strip = tempStr.Substring(0, index);
                            } 
                            // Plain assignment means that when two names reduce to the same key,
                            // the later entry in the list replaces the earlier one.
                            m_FileNames[strip.GetHashCode()] = tempStr;                         
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("LKFileLoader::Init hit Exception" + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Destroys every cached texture whatever its count and drops pending requests without
        /// calling their callbacks.
        /// </summary>
        public void Final()
        {
            try
            {
                this.UnloadUnused(true);
                m_LKPtr = IntPtr.Zero;
                // With the table empty, GetFullName finds nothing, so later loads yield only the
                // blank placeholder texture.
                m_FileNames.Clear();
            }
            catch (System.Exception e)
            {
                Debug.LogError("LKFileLoader::Final hit Exception" + e.ToString());
            }
        }

        /// <summary>
        /// 读取配置文件，config路径放在LKFile的config下，读取不到说明路径错误
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string ReadConfig(string name)
        {
            // After Final the pointer is zero, so this branch logs the error and the method
            // returns an empty string.
            if (m_LKPtr != IntPtr.Zero)
            {
                return LKFileSystemMgr.GetDataAsString(m_LKPtr, name);
            }
            else
            {
                Debug.LogError("LKFileLoader::ReadConfig faild " + name);
            }

            return string.Empty;
        }

        /// <summary>
        /// With gameFinal true, every texture is destroyed and the queue is emptied; with false,
        /// only entries at zero or fewer references are destroyed, and this happens at once without
        /// waiting for UnloadTime.
        /// </summary>
        public void UnloadUnused(bool gameFinal)
        {
            if (m_Textures == null)
            {
                return;
            }
            TextureInfo texInfo = null;
            if (gameFinal)
            {
                m_WaitingTexs.Clear();
                for (int i = 0; i < m_Textures.Count; i++)
                {
                    texInfo = m_Textures[i];
                    if (texInfo != null && texInfo.m_Texture != null)
                    {
                        UnityEngine.Object.DestroyImmediate(texInfo.m_Texture);
                    }
                }
                m_Textures.Clear();
            }
            else
            {
                // Walks backwards so that RemoveAt does not shift the entries still to be visited.
                for (int i = m_Textures.Count - 1; i >= 0; i--)
                {
                    texInfo = m_Textures[i];
                    if (texInfo != null && texInfo.Ref <= 0 && texInfo.m_Texture != null)
                    {
                        UnityEngine.Object.DestroyImmediate(texInfo.m_Texture);
                        m_Textures.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Called only by OnUpdate after a fresh decode; a matching entry gets one more reference,
        /// and otherwise a new entry starts at 1.
        /// </summary>
        private void AddTexture(ResHandle handle, Texture2D tex)
        {
            TextureInfo texInfo = null;
            for (int i = 0; i < m_Textures.Count; i++)
            {
                if (m_Textures[i] != null && handle.Equals(m_Textures[i].m_Handle))
                {
                    texInfo = m_Textures[i];
                    break;
                }
            }
        
            if (texInfo != null)
            {
                texInfo.Ref += 1;
            }
            else
            {
                m_Textures.Add(new TextureInfo(handle, tex));
            }
        }

        /// <summary>
        /// Gives back one reference without destroying anything, leaving the release itself to
        /// OnUpdate, UnloadUnused or ForceUnloadTexture; the count can drop below zero, which the
        /// Ref setter reports.
        /// </summary>
        private bool RemoveTexture(ResHandle handle)
        {
            bool found = false;
            for (int i = 0; i < m_Textures.Count; i++)
            {
                TextureInfo texInfo = m_Textures[i];
                if (texInfo.m_Handle.Equals(handle))
                {
                    texInfo.Ref -= 1;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                Debug.LogWarning("LKFileLoader::UnloadUnpackTexture is not in m_Texture " + handle.Name);
            }

            return found;
        }

        /// <summary>
        /// Both a lookup and an acquire: a hit adds one reference that the caller must later give
        /// back.
        /// </summary>
        private Texture2D GetFromLoaded(ResHandle handle)
        {
            if (m_Textures == null)
            {
                return null;
            }

            TextureInfo texInfo = null;
            for (int i = 0; i < m_Textures.Count; i++)
            {
                if (m_Textures[i] != null && m_Textures[i].m_Handle.Equals(handle))
                {
                    texInfo = m_Textures[i];
                    break;
                }
            }

            if (texInfo != null)
            {
                texInfo.Ref += 1;
                return texInfo.m_Texture;
            }

            return null;
        }

        // 如果返回空，说明没有找到对应的文件
        private string GetFullName(ResHandle handle)
        {
            string fullname = string.Empty;
            // The loader's resource name has its extension cut the same way Init cut the archive
            // names, so "tex/a.jpg" and an archive "tex/a.png" meet at the same key.
            fullname = CurLoader.GetResFullName(handle);

            int index = fullname.LastIndexOf('.');
            if (index >= 0)
            {
                fullname = fullname.Substring(0, index);
            }
            // On a miss, TryGetValue writes null into fullname, so the method returns null;
            // callers test the result with IsNullOrEmpty.
            m_FileNames.TryGetValue(fullname.GetHashCode(), out fullname);
            return fullname;
        }

        /// <summary>
        /// Skips handles that are already cached or queued, so repeated preloads of one handle
        /// queue a single request.
        /// </summary>
        public void PreloadTexture(ResHandle handle)
        {
            bool bFind = false;
            if (m_Textures != null)
            {
                for (int i = 0; i < m_Textures.Count; i++)
                {
                    if (m_Textures[i].m_Handle.Equals(handle))
                    {
                        bFind = true;
                        break;
                    }
                }
            }
            if (!bFind && m_WaitingTexs != null)
            {
                for (int i = 0; i < m_WaitingTexs.Count; i++)
                {
                    if (m_WaitingTexs[i].Handle.Equals(handle))
                    {
                        bFind = true;
                        break;
                    }
                }
            }
            if (!bFind)
            {
                LoadTexture(handle, PreloadTexCallback);
            }
        }

        /// <summary>
        /// Releases at once the reference the load gave it, leaving the texture cached at zero
        /// references until UnloadTime passes or another user takes it.
        /// </summary>
        private void PreloadTexCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (obj != null)
            {
                UnloadTexture(handle);
            }
            else
            {
                Debug.LogWarning("LKFileLoader::PreloadTexCallback obj is null");
            }
        }

        /// <summary>
        /// On a cache hit the callback runs synchronously within this call; otherwise it runs later
        /// from OnUpdate.
        /// </summary>
        public void LoadTexture(ResHandle handle, System.Action<ResHandle, UnityEngine.Object> callback)
        {
            Texture2D tex = GetFromLoaded(handle);
            if (tex != null)
            {
                if (callback != null)
                {
                    callback(handle, tex);
                }
            }
            else
            {
                // Nothing is loaded until the next OnUpdate call reaches this entry.
                m_WaitingTexs.Add(new LoadingFile(handle, callback));
            }
        }

        /// <summary>
        /// Only decrements the count; the texture stays usable until a later sweep removes it.
        /// </summary>
        public void UnloadTexture(ResHandle handle)
        {
            bool b = RemoveTexture(handle);
            if (!b)
            {
                Debug.LogWarning("LKFileLoader::UnloadTexture faild " + handle.Name);
            }
        
        }

        /// <summary>
        /// Always returns a new texture; when the name is unknown or the bytes are missing, the 2
        /// by 2 blank is returned and cached like a real image.
        /// </summary>
        private Texture2D LoadTextureFromLK(ResHandle handle)
        {            
            string fullname = this.GetFullName(handle);
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB565, false);
            if (!string.IsNullOrEmpty(fullname))
            {
                byte[] datas = LKFileSystemMgr.GetData(m_LKPtr, fullname);
                if (datas == null)
                {
                    Debug.LogError ("LKFileLoader::LoadTextureFromLK m_LKFile.GetData Faild " + fullname);
                }
                else
                {
                    // LoadImage resizes the texture to the decoded image, and the true argument
                    // makes it non-readable after upload, freeing the CPU-side copy.
                    if (!tex.LoadImage(datas, true))
                    {
                        Debug.LogError ("LKFileLoader::LoadTextureFromLK LoadImage faild " + handle.Name);
                    }
                  
                    tex.name = handle.Name;
                }
            }
            else
            {
                Debug.LogError("LKFileLoader::LoadTextureFromLK res fullname is empty" + handle.Name);
            }

            return tex;
        }

        /// <summary>
        /// Runs two passes on each call: it serves queued requests, then destroys cache entries
        /// that have stayed unreferenced past UnloadTime; exceptions are logged as warnings.
        /// </summary>
        public void OnUpdate()
        {
            try
            {
                if (m_WaitingTexs != null)
                {
                    int loaded = 0;
                    LoadingFile loadFile = null;
                    Texture2D loadedTex = null;
                    // The index advances only through removal, since each served request is
                    // removed before its callback runs.
                    for (int i = 0; i < m_WaitingTexs.Count; )
                    {
                        loadFile = m_WaitingTexs[i];
                        if (loadFile == null)
                        {
                            m_WaitingTexs.RemoveAt(i);
                            continue;
                        }

                        // An earlier queued request for the same handle may already have loaded
                        // it, so a cache hit here shares that texture and adds a reference instead
                        // of decoding again.
                        loadedTex = GetFromLoaded(loadFile.Handle);
                        if (loadedTex == null)
                        {
                            loadedTex = LoadTextureFromLK(loadFile.Handle);
                            ++loaded;

                            // The new entry starts at one reference, which belongs to this
                            // request's callback.
                            AddTexture(loadFile.Handle, loadedTex);
                        }
                        m_WaitingTexs.RemoveAt(i);
                        loadFile.Loaded(loadedTex);

                        // The break comes only after the count exceeds the limit, so with
                        // LoadCountPerFrame 1 the loop stops after the second fresh load; cache
                        // hits do not count.
                        if (LKFileLoader.LoadCountPerFrame > 0 && loaded > LKFileLoader.LoadCountPerFrame)
                        {
                            break;
                        }
                    }
                }
                // 释放无用的
                TextureInfo tempTexInfo = null;
                if(m_Textures != null) 
                {
                    for (int i = 0; i < m_Textures.Count; )
                    {
                        tempTexInfo = m_Textures[i];
                        if (tempTexInfo == null)
                        {
                            m_Textures.RemoveAt(i);
                        }
                    
                        // For example, with the default 45 seconds, an entry released at 10
                        // seconds is destroyed on the first OnUpdate after 55 seconds unless it is
                        // taken again first.
                        if (tempTexInfo.Ref <= 0 &&
                            Time.realtimeSinceStartup - tempTexInfo.LastTime > LKFileLoader.UnloadTime)
                        {
                            if (tempTexInfo.m_Texture != null)
                            {                        
                                UnityEngine.Object.DestroyImmediate(tempTexInfo.m_Texture);
                            }
                            m_Textures.RemoveAt(i);
                        }                    
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("LKFileLoader::OnUpdate hit Exception " + e.ToString());
            }
        }

        /// <summary>
        /// Logs each cached handle with its current reference count, framed by marker lines.
        /// </summary>
        public void OutputResList()
        {
            UnityEngine.Debug.Log("========================LKFileLoader========================");
            for (int i = 0; i < m_Textures.Count; i++)
            {
                Debug.LogWarning(string.Format("LKFileLoader Loaded {0} {1}", m_Textures[i].m_Handle.Name, m_Textures[i].Ref));
            }
            UnityEngine.Debug.Log("========================LKFileLoader========================");
        }

        /// <summary>
        /// Sums TexSize pixel counts; with unuseOnly set, only entries at zero or fewer references
        /// are included.
        /// </summary>
        public int GetAllTexSize(bool unuseOnly)
        {
            int texSize = 0;
            if (m_Textures != null)
            {
                for(int i = 0; i < m_Textures.Count; i++)
                {
                    if(m_Textures[i] != null) 
                    {
                        if (unuseOnly && m_Textures[i].Ref > 0)
                        {
                            continue;
                        }

                        texSize += m_Textures[i].TexSize;
                    }
                }
            }

            return texSize;
        }

        /// <summary>
        /// Destroys a cached texture at once, skipping the UnloadTime wait, but only when it has no
        /// outstanding references; it returns false for referenced, missing, null or empty handles.
        /// </summary>
        public bool ForceUnloadTexture(ResHandle handle)
        {
            if (handle == null || handle.IsEmpty)
            {
                return false;
            }
            bool ret = false;
            TextureInfo texInfo = null;
            if (m_Textures != null)
            {
                for (int i = 0; i < m_Textures.Count; i++)
                {
                    texInfo = m_Textures[i];
                    if (texInfo != null && texInfo.m_Handle != null && texInfo.Ref <= 0 && texInfo.m_Handle.Equals(handle))
                    {
                        if (texInfo.m_Texture != null)
                        {
                            UnityEngine.Object.DestroyImmediate(texInfo.m_Texture);
                        }
                        m_Textures.RemoveAt(i);
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
