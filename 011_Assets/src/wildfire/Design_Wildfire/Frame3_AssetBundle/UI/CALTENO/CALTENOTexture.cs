using System;
using System.Text;
using UnityEngine;
using Engine.Resource;
using UniLua;
using lua_CFunction = UniLua.LuaAPI.lua_CFunction;


namespace Engine.CALTENO
{
    //这是动态资源(厂商和应用如来自网络)是用来做显示用,如果是静态资源则要用UITexture组件
    // UMyGUITexture，用于更换图集中图片
    public class CALTENOTexture : CALTENOWidget
    {
        public string m_DefaultTex = string.Empty;
        private Engine.Resource.ResHandle m_UserTexHandle = Engine.Resource.ResHandle.Empty;
        private Engine.Resource.ResHandle m_UserMatHandle = Engine.Resource.ResHandle.Empty;
        private Engine.Resource.ResHandle m_UserTexAtlasHandle = Engine.Resource.ResHandle.Empty;
        // 当前UV,XYZW表示UV评议和宽高数据
        private Vector4 m_SpriteRect = ms_SpriteRectFull;
        private int _pfnEnable = -1;

        public UITexture m_Texture = null; // 外链资源不能是静态资源，直接操作静态路径的TextureHolder
        public LuaRenderTexture m_LuaRenderTexture = null; // 从渲染管线上来的RenderTexture要单独管理内存
        private bool m_IsIcon = false;

        private Texture m_UserTex = null;
        private Material m_UserMat = null;
        private GameObject m_UserTexAtlasObj = null;
        private String m_UserSpriteName = null;

        private static Vector4 ms_SpriteRectFull = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
        private static string ms_IconPath = "IconTexture/";

        private static bool ms_TempModify9_7 = true;

        private static StringBuilder ms_StrBuilder = new StringBuilder();

        private static Action<CALTENOTexture> ms_ReleaseRtCallback = null;

        // 图片不需要自动unload，lua表示确定自己需要动态加载，或在知道何时去unload
        public bool NotTexAutoDestroy = false; 

        public static string IconPath
        {
            get
            {
                return ms_IconPath;
            }
            set
            {
                ms_IconPath = value;
            }
        }

        public static bool TempModify9_7
        {
            get
            {
                return ms_TempModify9_7;
            }
            set
            {
                ms_TempModify9_7 = value;
            }
        }

        public UITexture UITexture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = GetComponent<UITexture>();
                }

                if (m_Texture == null)
                {
                    Debug.LogWarning("CALTENOTexture UITexture is null @ " + name, this.gameObject);
                }

                return m_Texture;
            }
            set
            {
                m_Texture = value;
            }
        }

        public LuaRenderTexture LuaRenderTexture
        {
            get { return m_LuaRenderTexture; }
            set
            {
                m_LuaRenderTexture = value;
            }
        } 

        //////////////////////////////////////////////////////////////////////////
        // public function
        protected override void OnAwake()
        {
            if (!String.IsNullOrEmpty(m_DefaultTex))
            {
                int index = m_DefaultTex.LastIndexOf('.');
                if (index > 0)
                {
                    string newStr = m_DefaultTex.Substring(0, index);
                    m_DefaultTex = newStr;
                }
            }

            base.OnAwake();

            if (UITexture == null)
            {
                UITexture = StaticWidget as UITexture;
            }
            
            if (UITexture == null)
            {
                UITexture = gameObject.GetComponent<UITexture>();
                UnityEngine.Debug.LogWarning("Static widget missing " + name);
            }
        }

		protected override void OnRefLua()
		{
			base.OnRefLua ();
		}

		protected override void OnUnrefLua()
		{
			DestroyUserTex();
			DestroyUserMat();
			DestroyUserTexAtlas();
			base.OnUnrefLua ();
		}

        protected override  void OnEnable()
        {
            base.OnEnable();

            //此处不用判断 NotTexAutoDestroy。
            //如果设置默认的图片是，是调用OnEnable方法，还没有入栈isActiveAndEnabled = false
            //所以s_LuaCallCS中检测isActiveAndEnabled时为false，不会设置该值。
            //没关系，因为加载动态资源LoadUrlPic可以在脚本中禁用。
            if (!NotTexAutoDestroy)
            { 
                if (!String.IsNullOrEmpty(m_DefaultTex))
                {
                    // 不知道资源或模型是否来自打包，所以先认为是动态加载
                    SetTexture(m_DefaultTex, EResType.TTexture, false);
                }
            }

            if (_pfnEnable > 0)
            {
                var lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(-10000, _pfnEnable);
                if (lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }

        protected override void OnDisable()
        {
            OnRTTextureHide();
            //此处不需要再判断NotTexAutoDestroy
            //如果在OnEnable中设置了有默认图标不会执行SetTexture逻辑
            //m_UserTexHandle会是Empty，这时调用ResetDefaultIcon方法无作用。
            //这里只要判断m_UserTexHandle是否为空来执行初始化图片的方法
            //但判断m_UserTexHandle.TypeID == EResType.TTexture是为了
            //如果原先是动态图片，现在又要改称静态的默认图片
            if (!NotTexAutoDestroy)
            {
                if (!m_UserTexHandle.IsEmpty && m_UserTexHandle.TypeID == (int)EResType.TTexture)
                {
                    m_DefaultTex = m_UserTexHandle.Name;
                    DestroyUserTex();
                    if (m_IsIcon)
                    {
                        m_IsIcon = false;
                        //此处防止取不到组件但又不知道有静态图片的情况
                        //所以设定为空，以免动态加载时会执行ResetDefaultIcon方法
                        m_DefaultTex = string.Empty;
                    }
                }
                else
                {
                    m_DefaultTex = string.Empty;
                }
            }
            
            base.OnDisable();
        }

        private void DestroyUserTex()
        {
            if (m_UserTex != null)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(m_UserTex);
            }
            else if (!m_UserTexHandle.IsEmpty)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.CancelAsset(m_UserTexHandle, OnTexLoadedCallback);
            }

            m_UserTex = null;
            m_UserTexHandle = ResHandle.Empty;
        }
        
        private void DestroyUserMat()
        {
            if (m_UserMat != null)
            {
                SingletonMonoBehaviour<ObjSpawnManager>.Instance.DestoryObject(m_UserMat, false);
            }
            else if (!m_UserMatHandle.IsEmpty)
            {
                SingletonMonoBehaviour<ObjSpawnManager>.Instance.CancelObject(m_UserMatHandle, OnMatLoadedCallback);
            }

            m_UserMat = null;
            m_UserMatHandle = ResHandle.Empty;
        }

        private void DestroyUserTexAtlas()
        {
            if (m_UserTexAtlasObj != null)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(m_UserTexAtlasObj);
            }
            else if (m_UserTexAtlasHandle != null && !m_UserTexAtlasHandle.IsEmpty)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.CancelAsset(m_UserTexAtlasHandle, OnUserTexAtlasLoadedCallback);
            }
            
            m_UserTexAtlasObj = null;
            m_UserTexAtlasHandle = ResHandle.Empty;
        }

        protected override void OnDestroy()
        {
            DestroyUserTex();
            DestroyUserMat();
            DestroyUserTexAtlas();

            //回收相关资源
            this.UITexture.mainTexture = null;
            this.UITexture.material = null;

            base.OnDestroy();
        }

        private Action<bool> m_TexLoaded;
        private void OnTexLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            var cb = m_TexLoaded;
            m_TexLoaded = null;

            Texture tex = obj as Texture;
            if (tex == null)
            {
                Debug.LogWarning("CALTENOTexture::OnTexLoadedCallback texture is empty " + handle.Name);
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);
                m_IsIcon = false;
            }

            if (this.gameObject == null)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);
                return;
            }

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

            if (cb != null)
            {
                cb(obj != null);
            }
        }

        private void OnIconLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            OnTexLoadedCallback(handle, obj);
            m_IsIcon = true;
        }

        private void OnMatLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (!handle.Equals(m_UserMatHandle))
            {
                DestroyUserMat();
            }
            m_UserMatHandle = handle;
            m_UserMat = obj as Material;

            UITexture.material = m_UserMat;
        }

        // 这里用prefab是因为图集功能是预制体的属性
        private void OnUserTexAtlasLoadedCallback(ResHandle handle, UnityEngine.Object obj)
        {
            if (handle == null)
            {
                Debug.LogError("CALTENOTexture::OnUserTextAtlasLoadedCallback exception,handle == null.");
                return;
            }
            // THandle是空，元素是Default
            if (!handle.IsEmpty && !handle.Equals(m_UserTexAtlasHandle))
            {
                DestroyUserTexAtlas();
            }
            m_UserTexAtlasHandle = handle;
            m_UserTexAtlasObj = obj as GameObject;

            if (m_UserTexAtlasHandle == null)
            {
                Debug.LogError("CALTENOTexture::OnUserTextAtlasLoadedCallback exception,m_UserTexAtlasHandle == null.");
                return;
            }


            if (m_UserTexAtlasObj == null)
            {
                Debug.LogError("CALTENOTexture::OnUserTextAtlasLoadedCallback exception,m_UserTexAtlasObj == null.");
                return;
            }

            UIAtlas userUIAtlas = m_UserTexAtlasObj.GetComponent<UIAtlas>();
            if (userUIAtlas == null)
            {
                Debug.LogWarning(string.Format("CALTENOTexture::OnUserAtlasLoadedCallback UIAtlas is null"));
                return;
            }

            if (m_Texture == null)
            {
                m_Texture = GetComponent<UITexture>();
            }

            if (m_Texture == null)
            {
                Debug.LogError("CALTENOTexture::OnUserTextAtlasLoadedCallback exception,m_Texture == null.");
                return;
            }

            if (m_UserMat != UITexture.material)
            {
                UITexture.material = UnityEngine.Object.Instantiate(UITexture.material);
            }


            UISpriteData uispriteData = userUIAtlas.GetSprite(m_UserSpriteName);
            if (uispriteData != null)
            {
                m_SpriteRect.x = uispriteData.x;
                m_SpriteRect.y = uispriteData.y;
                m_SpriteRect.z = uispriteData.width;
                m_SpriteRect.w = uispriteData.height;
            }
            else
            {
                Debug.LogWarning(string.Format("CALTENOTexture::ApplyUserTexAtlas canot finfd spirite {0} in atlas {1}", m_UserSpriteName, userUIAtlas.name));
            }
        }

        private void SetTexture(string name, EResType resType, bool isIcon, Action<bool> loaded = null)
        {
#if UNITY_EDITOR
            var handle = ResHandle.CreateResHandle(name, resType);
#else
            var handle = ResHandle.CreateResHandle(name, resType, 0);
#endif
            m_TexLoaded = loaded;
            if (!m_UserTexHandle.Equals(handle))
            {
                DestroyUserTex();
                m_UserTexHandle = handle;

                if (isIcon)
                {
                    SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(handle, OnIconLoadedCallback);
                }
                else
                {
                    SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(handle, OnTexLoadedCallback);
                }
            }
        }

        private void SetTextureByURL(string url, string failedTex, bool isIcon, bool clearCache = false)
        {
            if (clearCache)
            {
                SingletonMonoBehaviour<ResourceManager>.Instance.ClearCache(url);
            }
            SetTexture(url, EResType.TFile, isIcon, isSuccess =>
            {
                if (!isSuccess)
                {
                    SetTexture(failedTex, EResType.TTexture, isIcon);
                }
            });
        }

        private void ApplySpriteRect()
        {
            if (UITexture.mainTexture != null && UITexture.material != null && UITexture.material.HasProperty("_SpritePos"))
            {
                float texU = 1.0f / UITexture.mainTexture.width;
                float texV = 1.0f / UITexture.mainTexture.height;

                float newU = m_SpriteRect.x * texU;
                float newV = m_SpriteRect.y * texV;
                float newW = m_SpriteRect.z * texU;
                float newH = m_SpriteRect.w * texV;


                UITexture.material.SetVector("_SpritePos", new Vector4(newU, 1.0f - (newV + newH), newW, newH));
            }
        }

        private void OnRTTextureHide()
        {
            ReleaseRt();
        }

        public static void SetReleaseRtCallback(Action<CALTENOTexture> del)
        {
            ms_ReleaseRtCallback = del;
        }

        private void ReleaseRt()
        {
            if (LuaRenderTexture == null)
            {
                return;
            }
            if (ms_ReleaseRtCallback != null)
            {
                ms_ReleaseRtCallback(this);
            }
        }

        public void ResetMainTexture()
        {
            if (this.UITexture == null)
            {
                this.UITexture = gameObject.GetComponent<UITexture>();
            }
            if (this.UITexture != null)
            {
                this.UITexture.mainTexture = null;
            }
        }

		//////////////////////////////////////////////////////////////////////////
		// LuaObject
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("SetAutoSetTime", Lua_SetAutoSetTime);
            AddFunction("SetTexture", Lua_SetTexture);
            AddFunction("SetTextureByName", Lua_SetTextureByName);
            AddFunction("SetShaderName", Lua_SetShaderName);
            AddFunction("SetMaterialName", Lua_SetMaterialName);
            AddFunction("SetAtlasTexture", Lua_SetAtlasTexture);
            AddFunction("SetMatAnimParams", Lua_SetMatAnimParams);
            AddFunction("SetMatAnimOffset", Lua_SetMatAnimOffset);
            AddFunction("Snap", Lua_Snap);
            AddFunction("SetTexAutoDestroy", Lua_SetTexAutoDestroy);
            AddFunction("SetIconPath", Lua_SetIconPath);
            AddFunction("SetTextureAsIcon", Lua_SetTextureAsIcon);

            AddFunction("SetAtlas", Lua_SetAtlas);
            AddFunction("SetSprite", Lua_SetSprite);
			AddFunction ("SetEnableFunc", Lua_SetEnableFunc);

			AddFunction ("SetTextureByURL", Lua_SetTextureByURL);
        }

		protected override void ManualUnRegister()
		{
			LuaObject.UnBind (ref _pfnEnable);
			base.ManualUnRegister ();
		}

		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetEnableFunc(IntPtr L)
		{
			var self = LuaObject.GetLuaObject (_Lua, 1) as CALTENOTexture;
			if (self == null) {
				return LuaDLL.ThrowLuaArgumentException (_Lua, typeof(CALTENOTexture));
			}
			if (_Lua.Type(2) == LuaType.Nil) {
				LuaObject.UnBind (ref self._pfnEnable);
				return LuaDLL.Return (_Lua);
			}
			self._pfnEnable = LuaObject.Bind (2);
			return LuaDLL.Return (_Lua);
		}

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetTexAutoDestroy(IntPtr L)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (self == null)
            {
                return 0;
            }

            if (!self.isActiveAndEnabled)
            {
                Debug.LogWarning("you should not SetTexAutoDestroy while GameObject not actived");
                return 0;
            }
            //此处+给是否自动
            bool isUnload = _Lua.ToBoolean(2);
            self.NotTexAutoDestroy = !isUnload;

            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        static int Lua_Snap(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }

            var tex = self.UITexture;
            tex.MakePixelPerfect();
            return 0;
        }

        // 脚本设置lua_render_texture
        [MonoPInvokeCallback(typeof(lua_CFunction))]
        static int Lua_SetTexture(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }

            var rt = LuaBase.GetLuaObject(_Lua, 2) as LuaRenderTexture;
            if (self.UITexture == null)
            {
                self.UITexture = self.GetComponent<UITexture>();
            }

            if (rt == null)
            {
                self.UITexture.mainTexture = null;
                self.m_LuaRenderTexture = null;
                return 0;
            }

            if (self.m_LuaRenderTexture != rt)
            {
                self.ReleaseRt();
            }

            if (rt != null && self.UITexture != null)
            {
                self.UITexture.mainTexture = rt.GetTexture();
                self.m_LuaRenderTexture = rt;
            }
            else if (self.UITexture == null)
            {
                UnityEngine.Debug.Log("m_Textrure null",  self.gameObject);

            }
            return 0;
		}

		//更换贴图，根据图片名字来更换,含后缀名，渲染技术相关
		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetTextureByName(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

			if (null == self)
			{
				return 0;
			}

			string texName = _Lua.L_CheckString(2);

			if (self.UITexture == null)
			{
				UnityEngine.Debug.Log("m_Textrure null", self.gameObject);
				return 0;
			}
			if (!String.IsNullOrEmpty(texName))
			{
				self.SetTexture(texName, EResType.TTexture, false);
			}
			else
			{
				self.DestroyUserTex();
				self.UITexture.mainTexture = null;
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetShaderName(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

			if (null == self)
			{
				return 0;
			}

			string shaderName = _Lua.L_CheckString(2);

			if (string.IsNullOrEmpty(shaderName))
			{
				Debug.Log("shader name is null");
				return 0;
			}

			var sd = CoreRes.GetShader(shaderName);
			if (sd == null)
			{
				Debug.Log("shader can not find");
				return 0;
			}
			self.UITexture.shader = sd;
			self.UITexture.SetDirty();

			if (TempModify9_7)
			{
				if (self.UITexture.panel == null)
				{
					self.UITexture.CreatePanel();
				}

				if (self.UITexture.panel != null)
				{
					self.UITexture.panel.RebuildAllDrawCalls();
				}
			}

			return 0;
		}

		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetMaterialName(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

			if (null == self)
			{
				return 0;
			}

			string materialName = _Lua.L_CheckString(2);

			if (string.IsNullOrEmpty(materialName))
			{
				Debug.Log("material name is null");
				return 0;
			}
#if UNITY_EDITOR
			var handle = ResHandle.CreateResHandle(materialName, EResType.TMaterial);
#else
			var handle = ResHandle.CreateResHandle(materialName, EResType.TMaterial, 0);
#endif
			if (!handle.Equals(self.m_UserMatHandle))
			{
				SingletonMonoBehaviour<ObjSpawnManager>.Instance.CreateObject(handle, self.OnMatLoadedCallback);
			}

			return 0;
		}

		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetMatAnimParams(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;
			if (null == self)
			{
				return 0;
			}
			float param0 = (float)_Lua.L_CheckNumber(2);
			float param1 = (float)_Lua.L_CheckNumber(3);
			float param2 = (float)_Lua.L_CheckNumber(4);
			float param3 = (float)_Lua.L_CheckNumber(5);

			if (self.UITexture.material != null)
			{
				self.UITexture.material.SetVector("_AnimParams",new Vector4(param0,param1, param2, param3));
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetMatAnimOffset(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

			if (null == self)
			{
				return 0;
			}

			float param = (float)_Lua.L_CheckNumber(2);

			if (self.UITexture.material != null)
			{
				self.UITexture.material.SetFloat("_UvOffset",param);
			}
			return 0;
		}

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetAtlasTexture(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }

            string atlasName = _Lua.L_CheckString(2);

            string spriteName = _Lua.L_CheckString(3);

            string failTexName = _Lua.L_CheckString(4);

            if (!String.IsNullOrEmpty(atlasName) && !String.IsNullOrEmpty(spriteName))
            {
                self.m_UserSpriteName = spriteName;
#if UNITY_EDITOR
                ResHandle handle = ResHandle.CreateResHandle(atlasName, EResType.TUITexAtlasPrefab);
#else
                ResHandle handle = ResHandle.CreateResHandle(atlasName, EResType.TUITexAtlasPrefab, 0);
#endif
                if (!handle.Equals(self.m_UserTexAtlasHandle))
                {
                    SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(handle, self.OnUserTexAtlasLoadedCallback);
                }
            }
            else
            {
                self.m_UserSpriteName = String.Empty;
                self.m_SpriteRect = ms_SpriteRectFull;

                Debug.LogWarning("CALTENOTexture:Lua_SetAtlasTexture atlasName is empty");
            }

            if (!String.IsNullOrEmpty(failTexName))
            {
                self.SetTexture(failTexName, EResType.TUITexAtlasTexture, false);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetIconPath(IntPtr l)
        {
            IconPath = _Lua.L_CheckString(2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetTextureAsIcon(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }
            
            if (_Lua.IsString(2))
            {
                ms_StrBuilder.Length = 0;
                ms_StrBuilder.AppendFormat("{0}{1}", IconPath, _Lua.L_CheckString(2));
                string texName = ms_StrBuilder.ToString();
                if (self.UITexture == null)
                {
                    UnityEngine.Debug.Log("m_Textrure null", self.gameObject);
                    return 0;
                }
                if (!String.IsNullOrEmpty(texName))
                {
                    self.SetTexture(texName, EResType.TTexture, true);
                }
                else
                {
                    self.DestroyUserTex();
                    self.UITexture.mainTexture = null;
                }
            }
            else if (_Lua.IsTable(2))
            {
                _Lua.PushString("url");
                _Lua.GetTable(2);
                string url = _Lua.ToString(-1);
                _Lua.Pop(1);
                _Lua.PushString("failedTex");
                _Lua.GetTable(2);
                string failedTex = _Lua.ToString(-1);
                _Lua.Pop(1);
                ms_StrBuilder.Length = 0;
                ms_StrBuilder.AppendFormat("{0}{1}", IconPath, failedTex);
                string texName2 = ms_StrBuilder.ToString();
                _Lua.PushString("clearCache");
                _Lua.GetTable(2);
                bool clearCache = _Lua.ToBoolean(-1);
                _Lua.Pop(1);
                self.SetTextureByURL(url, texName2, true, clearCache);
            }
            else
            {
                return 0;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetAtlas(IntPtr l)
        {
            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetSprite(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }
            
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.AppendFormat("{0}{1}", IconPath, _Lua.L_CheckString(2));
            string texName = ms_StrBuilder.ToString();
            if (self.UITexture == null)
            {
                UnityEngine.Debug.Log("m_Textrure null", self.gameObject);
                return 0;
            }

            if (!String.IsNullOrEmpty(texName))
            {
                self.SetTexture(texName, EResType.TTexture, true);
            }
            else
            {
                self.DestroyUserTex();
                self.UITexture.mainTexture = null;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(lua_CFunction))]
        private static int Lua_SetAutoSetTime(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

            if (null == self)
            {
                return 0;
            }
			
			var uvblend = self.gameObject.GetComponent<UvBlendEffect>() as UvBlendEffect;
            uvblend.Begin();
            return 0;
        }

        /// <summary>
        /// 更换贴图，根据URL路径来加载图片并更换图片
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        [MonoPInvokeCallback(typeof(lua_CFunction))]
		private static int Lua_SetTextureByURL(IntPtr l)
		{
			var self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOTexture;

			if (null == self)
			{
				return 0;
			}
			string url = _Lua.L_CheckString(2);
            string failedTex = _Lua.L_CheckString(3);
            bool isIcon = _Lua.ToBoolean(4);
            self.SetTextureByURL(url, failedTex, isIcon);

			return 0;
		}
        //////////////////////////////////////////////////////////////////////////
    }
}
