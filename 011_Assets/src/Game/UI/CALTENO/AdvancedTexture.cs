/*
 * Shows textures on an NGUI UITexture, loading them asynchronously through AssetSpawnManager by
 * resource handle and returning them when they are replaced, disabled or destroyed. SetTexture
 * records the requested handle before the load finishes. Teardown can then either cancel a pending
 * load or unspawn a texture that has arrived. On Disable, the name of the current texture is saved
 * into m_DefaultTex and the texture is released; Enable loads that name again. Setting
 * NotTexAutoDestroy skips this release and reload.
 */
using UnityEngine;
using System;
using Engine.Resource;

namespace Engine.CALTENO
{
	public class AdvanceTexture : AdvancedWidget
	{
        /// <summary>
        /// Name loaded on Enable; Disable overwrites it with the released texture's name, or empty.
        /// </summary>
        public string m_DefaultTex = string.Empty;          // 相关的一些打底图	

        // 资源相关记录
        private ResHandle               m_UserTexHandle     = ResHandle.Empty;
        private ResHandle               m_UserMatHandle     = ResHandle.Empty;       // 贴图相关材质信息
        private ResHandle               m_UserTexAtlasHandle = ResHandle.Empty;		// 贴图集

        public UITexture                m_Texture            = null;
        private bool                    m_IsIcon            = false;
        private UnityEngine.Texture     m_UserTex           = null;
        private UnityEngine.Material    m_UserMat           = null;
        private Vector4                 m_SpriteRect        = ms_SpriteRectFull;   // 需要的图片切割
        GameObject                      m_UserTexAtlasObj   = null;	

        /// <summary>
        /// When true, Enable and Disable neither reload nor release the texture.
        /// </summary>
        public bool NotTexAutoDestroy = false;

        private static Vector4                  ms_SpriteRectFull   = new Vector4(0, 0, 1, 1);
        private static string                   ms_IconPath         = "IconTexture/";
        private static System.Text.StringBuilder ms_StrBuilder = new System.Text.StringBuilder();
		
        // 图标资源位置
        public static string IconPath
        {
            get { return ms_IconPath; }
            set { ms_IconPath = value; }
        }

        public UITexture UITexture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public override void Awake(UnityEngine.Transform gameObject,string relativePath)
        {
            base.Awake(gameObject, relativePath);

		    UITexture = gameObject.GetComponent<UITexture>();                     
        }		

        /// <summary>
        /// Releases all held assets first, then detaches the texture and material from the
        /// UITexture.
        /// </summary>
        public override void Destroy()
        {			
            DestroyUserTex();
            DestroyUserMat();
            DestroyUserTexAtlas();

            UITexture.mainTexture = null;
            UITexture.material = null;  

            base.Destroy();
        }

        // 销毁
        private void DestroyUserTex()
        {
            // A loaded texture is returned to the spawn manager; a request still in flight is
            // cancelled instead. Either way the handle is reset to empty.
            if (m_UserTex != null)
            {
                AssetSpawnManager.Instance.UnspawnAsset(m_UserTex);
            }
            else if (!m_UserTexHandle.IsEmpty)
            {
                AssetSpawnManager.Instance.CancelAsset(m_UserTexHandle, OnTexLoadedCallback);
            }
            m_UserTex = null;
            m_UserTexHandle = ResHandle.Empty;
        }

        /// <summary>
        /// Same release pattern as DestroyUserTex, applied to the material through ObjSpawnManager.
        /// </summary>
        private void DestroyUserMat()
        {
            if (m_UserMat != null)
            {
                ObjSpawnManager.Instance.DestoryObject(m_UserMat, false);
            }
            else if (!m_UserMatHandle.IsEmpty)
            {
                ObjSpawnManager.Instance.CancelObject(m_UserMatHandle, OnMatLoadedCallback);
            }
            m_UserMat = null;
            m_UserMatHandle = ResHandle.Empty;
        }

        private void DestroyUserTexAtlas() 
        {
            if (m_UserTexAtlasObj != null)
                AssetSpawnManager.Instance.UnspawnAsset(m_UserTexAtlasObj);

            m_UserTexAtlasObj = null;
            m_UserTexAtlasHandle = ResHandle.Empty;
        }		

        // 资源回调
        private void OnTexLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            UnityEngine.Texture tex = obj as UnityEngine.Texture;
            // A result that is not a Texture is logged and handed straight back, leaving the
            // current state unchanged.
            if (tex == null)
            {
                UnityEngine.Debug.LogWarning("CALTENOTexture::OnTexLoadedCallback texture is empty " + handle.Name);
                AssetSpawnManager.Instance.UnspawnAsset(obj);
                return;
            }

            // 如果加载回来的和last的图片不一样，销毁原来图片
            if (m_UserTexHandle != null && !m_UserTexHandle.Equals(handle))
            {
                DestroyUserTex();
            }

            m_UserTexHandle = handle;
            m_UserTex = tex;
            if (UITexture != null)
            {
                UITexture.mainTexture = m_UserTex;
            }
            m_IsIcon = false;
        }

        /// <summary>
        /// Runs the normal texture install, then marks the texture as an icon so that Disable will
        /// not keep its name for reloading.
        /// </summary>
        private void OnIconLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            OnTexLoadedCallback(handle, obj);
            m_IsIcon = true;
        }

        private void OnMatLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            // A material for a handle other than the recorded one replaces it, and the old
            // material is released first.
            if (!handle.Equals(m_UserMatHandle))
            {
                DestroyUserMat();
            }

            m_UserMatHandle = handle;
            m_UserMat = obj as UnityEngine.Material;
            UITexture.material = m_UserMat;
        }

        // 异步加载				
        private void SetTexture(string name, EResType resType, bool isIcon)
        {
            // If this request matches the recorded handle, whether that load is pending or
            // finished, nothing is reloaded.
            ResHandle handle = ResHandle.CreateResHandle(name, resType, 0);
            if (!m_UserTexHandle.Equals(handle))
            {
                DestroyUserTex();
                m_UserTexHandle = handle;

                if (isIcon)
                {                    
                    AssetSpawnManager.Instance.SpawnAsset(handle, OnIconLoadedCallback);
                }
                else
                {
                    AssetSpawnManager.Instance.SpawnAsset(handle, OnTexLoadedCallback);
                }
            }
        }

        private void ApplySpriteRect()
        {
            // Converts the pixel rectangle m_SpriteRect (x, y, width, height) into normalized
            // coordinates and flips y. Example: a 256x128 texture with rect (64, 32, 128, 64)
            // gives x 0.25, width 0.5, and y = 1 - (0.25 + 0.5) = 0.25.
            if (UITexture.mainTexture != null && UITexture.material != null && UITexture.material.HasProperty("_SpritePos"))
            {
                float texWith = 1.0f / UITexture.mainTexture.width;
                float texHeight = 1.0f / UITexture.mainTexture.height;
                float xPos = m_SpriteRect.x * texWith;
                float yPos = m_SpriteRect.y * texHeight;
                float width = m_SpriteRect.z * texWith;
                float height = m_SpriteRect.w * texHeight;
                UITexture.material.SetVector("_SpritePos", new Vector4(xPos, 1 - (yPos + height), width, height));
            }
        }

        // 图像相关处理
        public void ResetMainTexture()
        {
            if (UITexture != null)
            {
                UITexture.mainTexture = null;
            }
        }

        public void Snap()
        {
            UITexture.MakePixelPerfect();
        }

        /// 使用标准IconTexture文件写法
        public void SetTextureByName(string path)
        {
		    // A path is prefixed with IconPath; an empty or null path releases the current texture
		    // and blanks the display.
		    if ( !string.IsNullOrEmpty(path) )
		    {			
                SetTexture(string.Format("{0}{1}", ms_IconPath, path), EResType.Texture, false);
		    }
		    else
		    {
			    DestroyUserTex();
                UITexture.mainTexture = null;
		    }        
        }

        public override void Enable()
        {
            base.Enable();

            if ( !NotTexAutoDestroy && !string.IsNullOrEmpty(m_DefaultTex)  )
            {
                SetTexture(m_DefaultTex, EResType.Texture, false);
            }
        }

        // 资源释放
        public override void Disable()
        {
            if ( !NotTexAutoDestroy )
            {
                // Only texture-typed handles are remembered, and only if they are not icons; any
                // other case leaves no name to reload.
                if ( !m_UserTexHandle.IsEmpty && m_UserTexHandle.TypeID == (int)EResType.Texture )
                {
                    m_DefaultTex = m_UserTexHandle.Name;

                    DestroyUserTex();

                    if ( m_IsIcon )
                    {
                        m_DefaultTex = string.Empty;
                    }
                }
                else
                {
                    m_DefaultTex = string.Empty;
                }                
            }

		    base.Disable();
        }
    }
}
