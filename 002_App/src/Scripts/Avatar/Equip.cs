/*
 * Wraps an equipment model's GameObject so that C# callers and Lua scripts can control its
 * visibility, animation and materials. Init caches the child Transforms by name hash and collects
 * the SkinnedMeshRenderers and MeshRenderers under it into RendererInfo entries. It then loads the
 * named AnimConfig and, when that config has animations, builds an EquipAnimation over an
 * Animation component before asking to be shown. Visibility has two stages: m_ShouldVisible
 * records what was requested, while m_Visible only turns true once CanVisible reports loaded
 * clips, and OnAnimClipLoaded then replays the pending request and fires a one-shot load callback.
 * ManualRegister exposes the public methods to Lua as static callbacks that fetch the Equip from
 * stack slot 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Game.Common;
using UniLua;

namespace Game.Avatar
{
    public class Equip :LuaObject
    {
        private int m_ID = 0;
        private EEquipModelPart m_ModelPart;
        private float m_BaseScale;

        /// <summary>
        /// Maps the hash of a child Transform's name to that Transform. Init rebuilds it and Final
        /// empties it, so GetTransform only finds names that existed when Init ran.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Transform> m_TransCatches = new System.Collections.Generic.Dictionary<int, Transform>();
        private EquipAnimation m_Anim = null;
        /// <summary>
        /// Holds one entry per renderer that FindRenders found. It stays null until the first
        /// FindRenders call; later calls clear and refill the same list.
        /// </summary>
        private PList<RendererInfo> m_RenderInfos = null;
        private Transform m_Transform = null;
        private GameObject m_GameObj = null;
        /// <summary>
        /// Only CalculateBounds grows this, through Encapsulate, starting from whatever it already
        /// holds; by default that is a zero-size box at the origin, so the origin is always
        /// included.
        /// </summary>
        private Bounds m_Bounds;

        /// <summary>
        /// Serialized so the name can come from the saved object, but Init overwrites it with the
        /// config's AnimConfig value.
        /// </summary>
        [SerializeField]
        private string m_AnimConfigName;
        /// <summary>
        /// Loaded through AnimConfigManager by name; it stays null while the name is empty, which
        /// makes HasAnim false.
        /// </summary>
        private AnimConfig m_AnimConfig = null;
        /// <summary>
        /// Selects which group of the config's clips is active; it starts at group 0.
        /// </summary>
        private int m_CurAnimGroupID = 0;
        public string AnimConfigName { get { return m_AnimConfigName; } set { m_AnimConfigName = value; } }
        public int CurAnimGroupID { get { return m_CurAnimGroupID; } }

        /// <summary>
        /// Gives the clips of the current group, or null without a config; EquipAnimation receives
        /// this list when it is created and on every Reset.
        /// </summary>
        private AnimState[] ActiveAnimClips
        {
            get
            {
                if (m_AnimConfig != null)
                {
                    return m_AnimConfig.GetGroupAnims(this.CurAnimGroupID);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the component's transform once and returns the cached reference on later reads.
        /// </summary>
        public Transform EquipTrans
        {
            get
            {
                if (m_Transform == null)
                {
                    m_Transform = this.transform;
                }
                return m_Transform;
            }
        }
        public GameObject GameObj
        {
            get
            {
                if (m_GameObj == null)
                {
                    m_GameObj = this.gameObject;
                }
                return m_GameObj;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy; a reference taken before Init keeps
        /// pointing at the old dictionary, because Init assigns a new one.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, Transform> AllTrans
        {
            get
            {
                return m_TransCatches;
            }
        }
        private PList<RendererInfo> RenderInfos
        {
            get
            {
                return m_RenderInfos;
            }
        }

        /// <summary>
        /// m_Visible is the state applied to the renderers, while m_ShouldVisible is the last value
        /// passed to SetVisible, which may still be waiting for clips to load.
        /// </summary>
        private bool m_Visible = false;
        private bool m_ShouldVisible = false;
        /// <summary>
        /// Set by OnLoaded, invoked once when the clips are ready, then cleared.
        /// </summary>
        private Action<Equip> m_CanVisibleCallback = null;

        public bool GetVisible()
        {
            return m_Visible;
        }

        #region  Properties
        /// <summary>
        /// Showing takes effect only if CanVisible holds and the equip is not already shown;
        /// otherwise the request waits in m_ShouldVisible. Example: SetVisible(true) before the
        /// clips load leaves the renderers off with m_ShouldVisible true; OnAnimClipLoaded later
        /// sees true != false, calls this again, and it now enables them.
        /// </summary>
        public void SetVisible(bool vsb)
        {
            m_ShouldVisible = vsb;
            if (vsb)
            {
                if (CanVisible && (m_Visible != vsb))
                {
                    m_Visible = vsb;
                    AllRenderersVisible(m_Visible);

                    if (m_Anim != null)
                    {
                        // This runs only on a hidden-to-shown transition, so repeated
                        // SetVisible(true) calls do not call it again.
                        m_Anim.AsyncPlayAnimation();
                    }
                }
            }
            else
            {
                // Hiding skips the CanVisible check and disables the renderers even when they are
                // already hidden.
                m_Visible = vsb;
                AllRenderersVisible(m_Visible);
            }
        }
        public Bounds EquipBounds
        {
            get
            {
                return m_Bounds;
            }
        }
        public int ID { get { return m_ID; } }
        public EEquipModelPart ModelPart { get { return m_ModelPart; } }

        public float BaseScale { get { return m_BaseScale; } set { m_BaseScale = value; } }

        private int m_ParentID;
        public int ParentID { get { return m_ParentID; } set { m_ParentID = value; } }
        public bool HasAnim
        {
            get
            {
                return ((m_AnimConfig != null) && m_AnimConfig.HasAnim);
            }
        }
        /// <summary>
        /// An equip without animations can always be shown. One with animations is ready only when
        /// its EquipAnimation exists and reports its clips as loaded, so a missing EquipAnimation
        /// counts as not ready.
        /// </summary>
        public bool CanVisible
        {
            get
            {
                if (HasAnim)
                {
                    if (m_Anim != null)
                    {
                        if(m_Anim.HasAnimLoaded())
                            return true;
                    }
                    return false;
                }
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Final releases the caches, renderers and animation before the base LuaObject teardown
        /// runs.
        /// </summary>
        protected override void OnDestroy()
        {
            this.Final();
            base.OnDestroy();
        }

        /// <summary>
        /// The order matters: transforms and renderers are gathered before InitAnim, and
        /// SetVisible(true) comes last so that CanVisible can see the animation state. Any
        /// exception is logged and swallowed, which leaves the remaining steps undone.
        /// </summary>
        public void Init(EquipData.EquipConfig equipData)
        {
            try
            {
                m_ID = equipData.ID;
                m_ModelPart = equipData.EquipType;
                m_BaseScale = equipData.BaseScale;
                // A configured scale of 0 is replaced by 1 with a warning, so BaseScale is never 0
                // after Init.
                if (m_BaseScale == 0)
                {
                    GameLog.LogWarning("Equip::Init m_BaseScale is 0 in Equip " + m_ID.ToString());
                    m_BaseScale = 1f;
                }
                m_AnimConfigName = equipData.AnimConfig;

                // A new equip starts without a parent, marked by the invalid-ID constant.
                this.ParentID = GameConst.ms_InvalidEquipID;

                // Passing true includes inactive children, and the result also includes the root's
                // own Transform.
                Transform[] all_trans = this.GameObj.GetComponentsInChildren<Transform>(true);

                m_TransCatches = new System.Collections.Generic.Dictionary<int, Transform>(all_trans.Length);
                for (int i = 0; i < all_trans.Length; ++i)
                {
                    int hashCode = all_trans[i].name.GetHashCode();
                    // Only the first Transform for each name hash is kept. If two children share a
                    // name, the one that comes first in GetComponentsInChildren order wins and the
                    // second only logs a warning.
                    if (m_TransCatches.ContainsKey(hashCode))
                    {
                        GameLog.LogWarning(string.Format("Equip({0}) has the same name Transform", all_trans[i].name));

                    }
                    else
                        m_TransCatches.Add(hashCode, all_trans[i]);
                }

                FindRenders();
                InitAnim();
                SetVisible(true);
            }
            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:Init hit Exception {0}", ex.ToString()));
            }

        }

        /// <summary>
        /// Empties the transform cache, drops any pending load callback, calls Final on each
        /// RendererInfo and releases the animation. An exception is logged rather than thrown,
        /// which skips the steps after it.
        /// </summary>
        public void Final()
        {
            try
            {
              m_TransCatches.Clear();
              m_CanVisibleCallback = null;
              ResetRenders();
              FinalAnim();
            }
            catch(System.Exception e)
            {
                GameLog.LogError(string.Format("Equip:Final hit Exception {0}", e.ToString()));
            }
        }

        /// <summary>
        /// With animations, the callback fires at once if the clips are already loaded; otherwise
        /// it is stored and EquipAnimation's OnClipLoaded is pointed at OnAnimClipLoaded to fire it
        /// later. Without animations the callback fires at once and is never stored. In every case
        /// the requested sub-state is applied afterwards.
        /// </summary>
        public void OnLoaded(int subAnimState, Action<Equip> canVisibleCallback, bool fadeIn, bool autoNext)
        {
            if (HasAnim)
            {
                m_CanVisibleCallback = canVisibleCallback;
                
                if (m_Anim != null)
                {
                    if (m_Anim.HasAnimLoaded())
                    {
                        if (m_CanVisibleCallback != null)
                            m_CanVisibleCallback(this);
                        // Cleared so that OnAnimClipLoaded cannot fire it a second time.
                        m_CanVisibleCallback = null;
                    }
                    else
                        m_Anim.OnClipLoaded = OnAnimClipLoaded;
                }	
            }
            else
            {
                if (canVisibleCallback != null)
                    canVisibleCallback(this);
            }

            if (m_Anim != null)
            {
                m_Anim.SetAnimationState(subAnimState, fadeIn, autoNext);
            }
        }
        #region  Animation Controller
        /// <summary>
        /// With animations, this reuses the object's Animation component or adds one, then builds
        /// an EquipAnimation on the active group's clips. Without animations it calls
        /// OnAnimClipLoaded straight away, so a pending visibility request or callback is not left
        /// waiting.
        /// </summary>
        private void InitAnim(string animCfg="")
        {
            if (!string.IsNullOrEmpty(m_AnimConfigName))
            {
                m_AnimConfig = AnimConfigManager.Instance.LoadAnimConfig(m_AnimConfigName);
            }

            if (HasAnim)
            {
                Animation a = GameObj.GetComponent<Animation>();
                if (a == null)
                {
                    a = GameObj.AddComponent<Animation>();
                    // Culling by renderers lets the Animation skip work while none of its
                    // renderers is visible, and turning off playAutomatically keeps any clip from
                    // starting on its own.
                    a.cullingType = AnimationCullingType.BasedOnRenderers;
                    a.playAutomatically = false;
                }

                m_Anim = new Game.Avatar.EquipAnimation(a, this.ActiveAnimClips, OnAnimClipLoaded);
            }
            else
            {
                // HasAnim is false at this point, so CanVisible is true and any pending
                // SetVisible(true) request is applied right here.
                this.OnAnimClipLoaded();
                m_Anim = null;
            }
        }

        /// <summary>
        /// Drops the config and lets the EquipAnimation release its resources before the reference
        /// is cleared.
        /// </summary>
        private void FinalAnim()
        {
            m_AnimConfig = null;
            if (m_Anim != null)
            {
                m_Anim.FinalAnim();
                m_Anim = null;
            }
        }

		/// <summary>
		/// Unlike InitAnim, this keeps an existing EquipAnimation and Resets it onto the new
		/// group's clips instead of rebuilding it. An empty name keeps the previously loaded
		/// m_AnimConfig, and a config without animations leaves the current EquipAnimation
		/// untouched.
		/// </summary>
		public void SetAnimConfig(string cfgName)
		{
			if (cfgName != m_AnimConfigName)
            {
				m_AnimConfigName = cfgName;
            }
            if (!string.IsNullOrEmpty(m_AnimConfigName))
            {
                m_AnimConfig = AnimConfigManager.Instance.LoadAnimConfig(m_AnimConfigName);
            }

			if(HasAnim) 
			{
				if(m_Anim == null)
				{
					Animation a = GameObj.GetComponent<Animation>();
					if(a == null)
					{
						a = GameObj.AddComponent<Animation>();
						a.cullingType = AnimationCullingType.BasedOnRenderers;
						a.playAutomatically = false;
					}
					m_Anim = new Game.Avatar.EquipAnimation(a, this.ActiveAnimClips, OnAnimClipLoaded);
				}
				else
				{
					m_Anim.Reset(this.ActiveAnimClips);
				}
			}
		}

        /// <summary>
        /// Installs a function that takes an int animation ID and returns an int. It is ignored
        /// while there is no EquipAnimation, so it has to be set after one exists.
        /// </summary>
        public void SetAnimListener(System.Func<int,int> listener)
        {
            if (m_Anim != null)
            {
                m_Anim.m_SetAnimListener = listener;
            }
        }

        public void PreloadAnimClip(int subState)
        {
            if(m_Anim!=null)
            {
                m_Anim.PreloadAnimClip(subState);
            }
        }

        /// <summary>
        /// Passed to EquipAnimation as its load callback and also called directly by InitAnim when
        /// there are no animations. It first reapplies a visibility request that could not take
        /// effect earlier, then fires and clears the one-shot OnLoaded callback.
        /// </summary>
        private void OnAnimClipLoaded()
        {
            if (m_ShouldVisible != m_Visible)
            {
                SetVisible(m_ShouldVisible);
            }

            if (m_CanVisibleCallback != null)
            {
                m_CanVisibleCallback(this);
                m_CanVisibleCallback = null;
            }
        }
        /// <summary>
        /// The same group returns early so Reset is not repeated. Without an EquipAnimation only
        /// the ID is stored, and it takes effect when one is later built from ActiveAnimClips.
        /// </summary>
        public void SetAnimGroup(int groupID)
        {
            if (m_CurAnimGroupID == groupID)
                return;
            m_CurAnimGroupID = groupID;
            if (m_Anim != null)
            {
                m_Anim.Reset(this.ActiveAnimClips);
            }
        }
        public void OnRecover()
        {
            if (m_Anim != null)
            {
                m_Anim.OnRecover();
            }
        }
        #endregion Animation Controller

        #region Material Change Controller

        /// <summary>
        /// Adds skinned mesh renderers first and mesh renderers second, and inactive children are
        /// included. Example: 2 skinned and 3 mesh renderers give a capacity of 5, with entries 0
        /// and 1 skinned and entries 2 to 4 mesh.
        /// </summary>
        private void FindRenders()
        {
            try
            {
                SkinnedMeshRenderer[] m1 = GameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                MeshRenderer[] m2 = GameObj.GetComponentsInChildren<MeshRenderer>(true);

                // A null array counts as zero renderers.
                int num = (m1 == null ? 0 : m1.Length) + (m2 == null ? 0 : m2.Length);

                // The list is created once with a matching capacity; later calls clear and refill
                // it, so existing references to it stay valid.
                if (m_RenderInfos == null)
                {
                    if (num > 0)
                        m_RenderInfos = new PList<RendererInfo>(num);
                    else
                        m_RenderInfos = new PList<RendererInfo>();
                }
                else
                {
                    m_RenderInfos.Clear();
                }

                RendererInfo renderInfo = null;
                if (m1!= null &&m1.Length > 0)
                {
                    for (int i = 0; i < m1.Length; ++i)
                    {
                        if (m1[i] == null)
                            continue;
                        renderInfo = new RendererInfo();
                        renderInfo.Init(m1[i]);
                        m_RenderInfos.Add(renderInfo);
                    }
                }

                if (m2 != null && m2.Length > 0)
                {
                    for (int i = 0; i < m2.Length; ++i)
                    {
                        if (m2[i] == null)
                            continue;

                        renderInfo = new RendererInfo();
                        renderInfo.Init(m2[i]);
                        m_RenderInfos.Add(renderInfo);
                    }
                }

                renderInfo = null;
            }
            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:Final hit Exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Calls Final on each entry from last to first. The entries stay in the list, and the next
        /// FindRenders call clears them.
        /// </summary>
        private void ResetRenders()
        {
            try
            {
                if (RenderInfos != null)
                {
                    for (int i = RenderInfos.Size - 1; i >= 0; --i)
                    {
                        if (RenderInfos[i] != null)
                        {
                            RenderInfos[i].Final();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:FinalRenders hit Exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Switches the enabled flag of every underlying renderer, skipping entries or renderers
        /// that are null.
        /// </summary>
        private void AllRenderersVisible(bool b)
        {
            if (RenderInfos != null)
            {
                for (int i = 0; i < RenderInfos.Size; ++i)
                {
                    if (RenderInfos[i] != null && RenderInfos[i].m_Renderer != null)
                    {
                        RenderInfos[i].m_Renderer.enabled = b;
                    }
                }
            }
        }

        /// <summary>
        /// Materials advance before the animation, both by the same Time.deltaTime. An exception in
        /// UpdateMaterials skips UpdateAnim for that call; it is logged rather than thrown.
        /// </summary>
        public void Update()
        {
            try
            {
                float dt = UnityEngine.Time.deltaTime;
                UpdateMaterials(dt);
                UpdateAnim(dt);
            }
            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:Update hit Exception {0}", ex.ToString()));
            }
        }

        private void UpdateMaterials(float t)
        {
            if (RenderInfos != null)
            {
                for (int i = 0; i < RenderInfos.Size; ++i)
                {
                    if (RenderInfos[i] != null)
                    {
                        RenderInfos[i].UpdateRenderInfos(t); 
                    }
                }
            }
        } 
        private void UpdateAnim(float t)
        {
            if (m_Anim != null)
            {
                m_Anim.UpdateAnim(t);
            }
        }

        /// <summary>
        /// Skinned renderers add their localBounds, which are in the mesh's local space, and other
        /// renderers add their world-space bounds. m_Bounds is not reset first, so repeated calls
        /// can only grow it.
        /// </summary>
        private void CalculateBounds()
        {

            SkinnedMeshRenderer s = null;
            if (RenderInfos == null)
                return;
            for (int i = 0; i < RenderInfos.Size; ++i)
            {
                if (RenderInfos[i].m_Renderer != null)
                {
                    if (RenderInfos[i].m_Renderer is SkinnedMeshRenderer)
                    {
                        s = RenderInfos[i].m_Renderer as SkinnedMeshRenderer;
                        m_Bounds.Encapsulate(s.localBounds);
                    }
                    else
                    {
                        m_Bounds.Encapsulate(RenderInfos[i].m_Renderer.bounds);
                    }
                }
            }
        }
        #endregion Material Change Controller

        #region Camera Cull Controller

        /// <summary>
        /// Stays false until OnBecameVisible runs; the two handlers below only record the latest
        /// state, and CamCullVisible returns it.
        /// </summary>
        private bool m_CameraVisible = false;
        void OnBecameInvisible()
        {
            m_CameraVisible = false;
        }

        void OnBecameVisible()
        {
            m_CameraVisible = true;
        }
        
        public bool CamCullVisible()
        {
            return m_CameraVisible;
        }
        #endregion Camera Cull Controller

        /// <summary>
        /// Forwards the same name, lifetime and type to every RendererInfo; how those values are
        /// used is decided inside RendererInfo. Errors are logged together with the name and
        /// lifetime.
        /// </summary>
        public void SetMaterial(string matName, float lifeTime, EMaterialType matType)
        {
            try
            {
                for (int i = 0; i < RenderInfos.Size; ++i)
                {
                    RendererInfo info = RenderInfos[i];
                    if (info != null)
                    {
                        info.SetMaterial(matName, lifeTime, matType);
                    }
                }
            }

            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:SetMaterial hit Exception {0} {1} {2}", ex.ToString(), matName, lifeTime.ToString()));

            }
        }

        /// <summary>
        /// Asks each RendererInfo to restore its material; an exception is logged rather than
        /// thrown.
        /// </summary>
        public void RevertMaterial()
        {
            try
            {
                for (int i = 0; i < RenderInfos.Size; ++i)
                {
                    RendererInfo info = RenderInfos[i];
                    info.RevertMaterial();
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError(string.Format("Equip:RevertMaterial hit Exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Does nothing without an EquipAnimation; normalizeTime defaults to 0.
        /// </summary>
        public void SetAnimationState(int subState, bool fadeIn, bool autoNext, float normalizeTime=0)
        {
            if (m_Anim != null)
                m_Anim.SetAnimationState(subState, fadeIn, autoNext, normalizeTime);
        }
        /// <summary>
        /// Looks up by name hash, so it only finds Transforms cached by Init, and for names sharing
        /// a hash only the one kept there. On a miss, trans is null and the result is false.
        /// transName must not be null, since its hash is taken directly.
        /// </summary>
        public bool GetTransform(string transName, out Transform trans)
        {
            trans = null;
            if (m_TransCatches == null)
                return false;
            if (m_TransCatches.TryGetValue(transName.GetHashCode(), out trans))
            {
                return true;
            }
            return false;
        }

        public void SetAnimSpeed(float speed)
		{
			if(m_Anim!=null)
            {
                m_Anim.SetSpeed(speed);
            }
		}

        /// <summary>
        /// Returns 1 when there is no EquipAnimation.
        /// </summary>
        public float GetAnimSpeed()
        {
            if (m_Anim != null)
            {
                return m_Anim.GetSpeed();
            }
            return 1;
        }

		/// <summary>
		/// true pauses and false resumes; without an EquipAnimation nothing happens.
		/// </summary>
		public void PauseAnim(bool b)
		{
            if (m_Anim != null)
			{
				if(b)
					m_Anim.Pause();
				else 
					m_Anim.Resume();
            }
		}

        /// <summary>
        /// Overridden with an empty body, so this class adds no work at this point.
        /// </summary>
        protected override void OnUnrefLua()
        {

        }

        /// <summary>
        /// Releases the Lua reference held for the animation listener before the base class
        /// unregisters.
        /// </summary>
        protected override void ManualUnRegister()
        {
            LuaObject.UnBind(ref m_pfnAnimListener);
            base.ManualUnRegister();
        }

        /// <summary>
        /// Lua reference handle for the listener function; 0 means none is bound, and
        /// Call_SetAnimListener checks for that.
        /// </summary>
        int m_pfnAnimListener = 0;

        /// <summary>
        /// The base registrations run first, then each Lua name is mapped to the static callback of
        /// the same-named method.
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("GetID", Lua_GetID);
            AddFunction("SetVisible", Lua_SetVisible);
            AddFunction("GetVisible", Lua_GetVisible);
            AddFunction("CanVisible", Lua_CanVisible);
            AddFunction("SetAnimConfig", Lua_SetAnimConfig);
            AddFunction("GetAnimConfigName", Lua_GetAnimConfigName);
            AddFunction("SetAnimListener", Lua_SetAnimListener);
            AddFunction("PreloadAnimClip", Lua_PreloadAnimClip);
            AddFunction("SetAnimGroup", Lua_SetAnimGroup);
            AddFunction("SetMaterial",Lua_SetMaterial);
            AddFunction("RevertMaterial", Lua_RevertMaterial);
            AddFunction("SetAnimationState", Lua_SetAnimationState);
            AddFunction("SetAnimSpeed", Lua_SetAnimSpeed);
            AddFunction("GetAnimSpeed", Lua_GetAnimSpeed);
            AddFunction("PauseAnim", Lua_PauseAnim);
        }

        /// <summary>
        /// Each Lua_ callback reads the Equip from argument 1 through _Lua rather than the l
        /// parameter, and returns the number of values it pushed. When argument 1 is not an Equip
        /// it returns 0 and the Lua caller gets no result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetID(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            _Lua.PushInteger(self.ID);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetVisible(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            // Lua truthiness applies here: nil and false give false, and any other value gives
            // true.
            bool v0 = _Lua.ToBoolean(2);
            self.SetVisible(v0);
            return 0;

        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_CanVisible(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            _Lua.PushBoolean(self.CanVisible);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetVisible(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            _Lua.PushBoolean(self.GetVisible());
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimConfig(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }
            // Argument 2 is passed on as the config name; see SetAnimConfig for how an empty name
            // behaves.
            string name = _Lua.ToString(2);
            self.SetAnimConfig(name);
            return 0;

        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetAnimConfigName(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }
            _Lua.PushString(self.m_AnimConfigName);
            return 1;

        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimListener(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            // A function in argument 2 is stored in m_pfnAnimListener through Bind, and
            // Call_SetAnimListener becomes the C# delegate. Any other value sets the handle to 0
            // and removes the delegate.
            if (_Lua.Type(2) == LuaType.Function)
            {
                Bind(ref self.m_pfnAnimListener, 2);
                self.SetAnimListener(self.Call_SetAnimListener);
            }
            else
            {
                self.m_pfnAnimListener = 0;
                self.SetAnimListener(null);
            }

            return 0;
        }

        /// <summary>
        /// Bridges the delegate to Lua by calling the bound function in protected mode with one
        /// argument and one result, and returning that result as the ID. Example: a function
        /// returning id+100 turns 5 into 105. On a Lua error the message is logged and the original
        /// ID comes back; with no function bound the ID is returned unchanged.
        /// </summary>
        int Call_SetAnimListener(int animID)
        {
            if (m_pfnAnimListener != 0)
            {
                ILuaState luaState = LibCore.GetLuaContex().Lua;
                // Pushes the function saved under the m_pfnAnimListener handle.
                luaState.RawGetI(-10000, m_pfnAnimListener);
                luaState.PushInteger(animID);
                // Both branches pop exactly one value, either the error message or the result, so
                // the stack ends as it was before the push.
                if (luaState.PCall(1, 1, 0) != ThreadStatus.LUA_OK)
                {
                    Debug.LogError(luaState.ToString(-1));
                    luaState.Pop(1);
                }
                else
                {
                    animID = luaState.L_CheckInteger(-1);
                    luaState.Pop(1);
                }              

            }
            return animID;
        }


        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_PreloadAnimClip(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            int v0 = _Lua.ToInteger(2);
            self.PreloadAnimClip(v0);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimGroup(IntPtr l)
        {

            Game.Avatar.Equip   self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            int v0 = _Lua.ToInteger(2);
            self.SetAnimGroup(v0);
            return 0;

        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetMaterial(IntPtr l)
        {
            Game.Avatar.Equip self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            string matName = _Lua.ToString(2);
            // The lifetime is read as a Lua number and narrowed to float. The type comes from an
            // integer cast to EMaterialType, and C# accepts any integer in that cast.
            float lifeTime = (float)_Lua.ToNumber(3);
            EMaterialType type = (EMaterialType)_Lua.ToInteger(4);

            self.SetMaterial(matName, lifeTime, type);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_RevertMaterial(IntPtr l)
        {
            Game.Avatar.Equip self = LuaObject.GetLuaObject(_Lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            self.RevertMaterial();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimationState(IntPtr l)
        {
            ILuaState lua = _Lua;
            Game.Avatar.Equip self = LuaObject.GetLuaObject(lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }


            int subState = lua.ToInteger(2);
            bool fadeIn = lua.ToBoolean(3);
            bool autoNext = lua.ToBoolean(4);
            // The normalized time is optional. Following the usual Lua number conversion, a
            // missing value should give 0, the same as the C# default.
            float normalizedTime = (float)lua.ToNumber(5);

            self.SetAnimationState(subState, fadeIn, autoNext, normalizedTime);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimSpeed(IntPtr l)
        {
            ILuaState lua = _Lua;

            Game.Avatar.Equip self = LuaObject.GetLuaObject(lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            // The speed is read as a Lua number and narrowed to float.
            float speed = (float)lua.ToNumber(2);

            self.SetAnimSpeed(speed);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetAnimSpeed(IntPtr l)
        {
            ILuaState lua = _Lua;

            Game.Avatar.Equip self = LuaObject.GetLuaObject(lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }

            // Pushes 1 when the equip has no EquipAnimation.
            lua.PushNumber(self.GetAnimSpeed());

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_PauseAnim(IntPtr l)
        {
            ILuaState lua = _Lua;

            Game.Avatar.Equip self = LuaObject.GetLuaObject(lua, 1) as Equip;
            if (self == null)
            {
                return 0;
            }
            // true pauses, while false or nil resumes.
            bool b = lua.ToBoolean(2);

            self.PauseAnim(b);

            return 0;
        }
    }
}
