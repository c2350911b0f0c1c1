/*
 * Loads game resources along one of two paths, chosen from the file type of the handle's type id.
 * Loose png/jpg textures go to the unpack texture loader, which is asynchronous. Everything else
 * is loaded synchronously through Unity's Resources API, and its callback runs before Load
 * returns. Startup reads and loads the path config from the unpack directory before the unpack
 * loader is initialized, and shutdown tears them down in the reverse order. GetResFullName maps a
 * handle name to a Resources path using the per-type path config. The preload pass reads a CSV
 * list and sends each row through the same two paths.
 */
using UnityEngine;
using System;
using System.IO;
using Engine.Common;

namespace Engine.Resource
{
    public class ResourceLoader : BaseLoader
    {
        protected override void InitSelf()
        {
            // The path config is loaded before InitUnpackLoader, because file types and full names
            // are resolved from it.
            string pathConfig = ReadConfig(PathConfigName);
            LoadConfig(PathConfigName, pathConfig);
            InitUnpackLoader();
        }

        protected override void FinalSelf()
        {
            FinalUnpackLoader();
            UnloadConfig();
        }

        #region Default
        public override string ReadConfig(string fullPath)
        {
            // Paths are relative to the unpack directory. A missing or unopenable file yields an
            // empty string rather than null, so callers parse empty config text instead of
            // failing.
            fullPath = UnpcakDir + fullPath;
            FileStream stream = null;
            if (File.Exists(fullPath))
            {
                try
                {
                    stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                }
                catch (IOException e)
                {
                    UnityEngine.Debug.LogWarning("BaseLoader::ReadFile OpenFile Faild " + fullPath);
                    UnityEngine.Debug.LogException(e);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }

            if (stream != null)
            {
                StreamReader streamReader = new StreamReader(stream);
                string ret = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                return ret;
            }
            return string.Empty;
        }
        #endregion

        #region Starup Prelaod
        protected override void PreloadResource()
        {
            string configText = (this.ReadConfig(BaseLoader.PreloadResConfig));
            // Each CSV row becomes a PreloadResConfig; the cast inside the loop relies on the type
            // passed here.
            CSVConfig csv = new CSVConfig(BaseLoader.PreloadResConfig, configText, typeof(PreloadResConfig));
            BaseConfig[] configs = csv.ConfigArray;
            foreach (var cfg in configs)
            {
                    // preloadCfg is declared inside the loop body, so each callback captures its
                    // own row and reports that row's IsCoreRes flag.
                    PreloadResConfig preloadCfg = cfg as PreloadResConfig;
                    ResHandle handle = ResHandle.CreateResHandle(preloadCfg.ResName, (EResType)preloadCfg.ResType, 0);
                    EFileType fileType = GetFileType(preloadCfg.ResType);
                    switch (fileType)
                    {
                        case EFileType.UnpackTexture:
                        case EFileType.ForceUnpackTexture:
                            // Unpack textures are always appended to the tail of the waiting
                            // queue. Other resources pass IsCoreRes as insertHead instead.
                            LoadUnpackPngTexture(handle,
                                 delegate(ResHandle h, UnityEngine.Object obj)
                                 {
                                     SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback(h, obj, preloadCfg.IsCoreRes);
                                 },
                                 false
            );

                            break;
                        default:
                            Load(handle,
                                 delegate(ResHandle h, UnityEngine.Object obj)
                                 {
                                     SingletonMonoBehaviour<ResourceManager>.Instance.LoadCoreResCallback(h, obj, preloadCfg.IsCoreRes);
                                 },
                                 preloadCfg.IsCoreRes
            );
                            break;
                    }
               
            }
        }
        #endregion

        #region External
        public override void PreloadUnpackTexture(ResHandle handle)
        {
            // Only unpack texture types are preloaded. Other types, or a type with no loader, are
            // ignored without a message.
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.UnpackTexture:
                case EFileType.ForceUnpackTexture:
                    {
                        UnpackFileLoader loader = GetLoaderByResType((EResType)handle.TypeID);
                        if (loader != null)
                            loader.PreloadTexture(handle);
                        break;
                    }
            }
        }

        /// <summary>
        /// Example: name "ui/icon01" with HeadAdd "h_" and Path "Textures/" gives
        /// "Textures/ui/h_icon01". Name "icon01" gives "Textures/h_icon01". With no config for the
        /// type, the name is returned unchanged.
        /// </summary>
        public override string GetResFullName(ResHandle handle)
        {
            string fullName = handle.Name;
            ResPathConfig config = GetPathConfig(handle.TypeID);
            if (config != null)
            {
                if (!string.IsNullOrEmpty(config.HeadAdd))
                {
                    // The prefix goes in front of the last path segment only, not in front of the
                    // directories.
                    int pos = fullName.LastIndexOf('/');
                    if (pos >= 0)
                    {
                        fullName = fullName.Substring(0, pos + 1) + config.HeadAdd + fullName.Substring(pos + 1);
                    }
                    else
                    {
                        fullName = config.HeadAdd + fullName;
                    }
                }
                fullName = config.Path + fullName;
            }
            return fullName;
        }
        #endregion

        #region Unload
        public override void UnloadUnused(bool gameFinal)
        {
            // Base cleanup runs first, then Unity unloads every asset no longer referenced.
            base.UnloadUnused(gameFinal);
            Resources.UnloadUnusedAssets();   
        }

        #endregion

        #region Load

        /// <summary>
        /// Returns true even when the synchronous load fails or cannot resolve a path.
        /// </summary>
        protected override bool Load(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback, bool insertHead)
        {
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.UnpackTexture:
                case EFileType.ForceUnpackTexture:
                    LoadUnpackPngTexture(handle, callback, insertHead);
                    break;
                default:
                    ResourcesLoad(handle, callback);
                    break;
            }
            return true;
        }

        private bool ResourcesLoad(ResHandle handle, Action<ResHandle, UnityEngine.Object> callback)
        {
            // Script-type handles load nothing; the callback receives null at once.
            if (handle.TypeID == (int)EResType.ResTypeScript)
            {
                callback(handle, null);
                return true;
            }
            if (handle.TypeID == (int)EResType.ResommonShader)
            {
                // Shaders are looked up by shader name through Shader.Find, skipping the path
                // config.
                Shader shader = Shader.Find(handle.Name);
                callback(handle, shader);
                return true;
            }

            string fullName = GetResFullName(handle);
            // This path returns false without invoking the callback.
            if (string.IsNullOrEmpty(fullName))
            {
                Debug.LogWarning("ResourceLoader::Load fullName is empty");
                return false;
            }
            UnityEngine.Object obj = null;
            try
            {
                obj = Resources.Load(fullName);
                // A failed load is only logged. The callback still runs with null, so the caller
                // can handle the missing resource.
                if (obj == null)
                {
                    Debug.LogWarning("Resources.Load Faild " + fullName);
                }
                if (callback != null)
                {
                    callback(handle, obj);
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the callback land here as well and are only logged.
                UnityEngine.Debug.LogException(e);
            }
            return true;
        }
        #endregion
        #region Unload

        /// <summary>
        /// Unpack textures release one reference in the unpack loader. The result comes from
        /// ResourcesUnload, which returns true unconditionally.
        /// </summary>
        protected override bool Unload(ResHandle handle)
        {
            EFileType fileType = GetFileType(handle.TypeID);
            switch (fileType)
            {
                case EFileType.UnpackTexture:
                case EFileType.ForceUnpackTexture:
                    UnloadUnpackPngTexture(handle);
                    break;
                default:
                    ResourcesUnload(handle);
                    break;
            }
            return ResourcesUnload(handle);
        }

        private bool ResourcesUnload(ResHandle handle)
        {
            return true;
        }
        #endregion
    }
}
