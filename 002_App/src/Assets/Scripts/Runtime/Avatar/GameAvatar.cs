/*
 * Builds a character avatar from separately loaded equip parts and exposes it to Lua scripts.
 * AddEquips records requested IDs in a loading list and passes them to AvatarSpawnManager. Each
 * delivered part comes back through EquipLoaded, which moves it into the equip list, applies the
 * stored material, animation group and state, parents it to its joint through BindEquip, and
 * starts its configured effects. Parts and effects stay hidden while any ID is still loading or
 * any part is not ready, and a callback is told when the camera-culling visibility changes. Init
 * must run before equips or effects are used, Final tears everything down, and Update ages timed
 * effects each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Game.Common;
using UniLua;
using GameCommon;

namespace Game.Avatar
{
    /// <summary>
    /// A component that inherits its Lua binding from LuaObject. ManualRegister publishes the
    /// static Lua_ handlers below, and each handler reads the target avatar from Lua stack slot 1.
    /// </summary>
    public class GameAvatar : LuaObject
    {
        /// <summary>
        /// Cached in OnAwake and cleared in OnDestroy. Root and GetRoot return it, so calls that
        /// work on the root transform outside that window see null.
        /// </summary>
        private Transform m_Transform;
        /// <summary>
        /// Parts already delivered by EquipLoaded. The list is created in Init and set to null by
        /// Final, and it may hold null entries, which the loops here skip.
        /// </summary>
        private List<Equip> m_Equips;
        /// <summary>
        /// Created on demand by SetColliderBox and destroyed by RemoveColliderBox or Final.
        /// </summary>
        private Collider m_Collider;
        private Bounds m_Bounds = new Bounds();
        /// <summary>
        /// IDs handed to the loader that EquipLoaded has not yet received. While the list is
        /// non-empty, CanVisible and CamVisible both return false. AddEquips creates it on first
        /// use.
        /// </summary>
        private PList<int> m_LoadingEquipIDs;
        /// <summary>
        /// Returned by the AnimState property. No method in this class writes it, so it keeps its
        /// Invalid start value.
        /// </summary>
        private EAnimationState m_AnimState = EAnimationState.Invalid;
        private int m_SubAnimState = 5;// AnimConfig.stand;
        /// <summary>
        /// Fade-in and auto-next flags from the last SetAnimationState call. EquipLoaded replays
        /// them to each new part when Temp9_2 is true.
        /// </summary>
        private bool m_AnimFadeIn = true;
        private bool m_AnimAutoNext = true;
        /// <summary>
        /// Group applied to each newly loaded part in EquipLoaded and pushed to all current parts
        /// by SetAnimGroup.
        /// </summary>
        private int m_AnimGroupID = AnimConfig.DefaultGroupID;
        //for process
        private PList<AvatarEffect> m_Effects;
        /// <summary>
        /// Per-frame step delegates run by DoUpdate. Each one is set back to null after it returns
        /// true.
        /// </summary>
        private Process m_SpawnProcess;
        private Process m_DieProcss;
        /// <summary>
        /// Read and written only through ShadowRadius and its Lua getter and setter.
        /// </summary>
        private float m_ShadowRadius = 1.5f;

        /// <summary>
        /// Written by SetVisible and Init. While it is false, Update skips DoUpdate entirely, so
        /// timed effects stop aging and visibility changes are not checked.
        /// </summary>
        private bool m_Active = true;           // Is Avatar Active

        /// <summary>
        /// Static, so it is shared by every avatar. It chooses whether EquipLoaded and SetAnimGroup
        /// pass the stored fade-in and auto-next flags to parts, or fixed values instead.
        /// </summary>
        private static bool ms_Temp9_2 = true;

        public static bool Temp9_2
        {
            get { return ms_Temp9_2; }
            set { ms_Temp9_2 = value; }
        }

        /// <summary>
        /// The setter forces CheckVisible, so a newly assigned listener is called at once with the
        /// current CamVisible value, even when that value has not changed.
        /// </summary>
        public System.Action<bool> FunOnCullVisibleChange
        {
            get { return m_CullVisibleChange; }
            set
            {
                m_CullVisibleChange = value;
                CheckVisible(true);
            }
        }

        public Transform Root
        {
            get { return m_Transform; }
        }

        public EAnimationState AnimState
        {
            get { return m_AnimState; }
        }

        public int SubAnimState
        {
            get { return m_SubAnimState; }
        }

        public List<Equip> Equips
        {
            get { return m_Equips; }
        }

        public PList<AvatarEffect> Effects
        {
            get { return m_Effects; }
        }

        public float ShadowRadius
        {
            get { return m_ShadowRadius; }
            set { m_ShadowRadius = value; }

        }

        public bool ShadowVisible
        {
            get { return m_ShadowVisible; }
            set { m_ShadowVisible = value; }
        }

        //ShadowPattern
        private ShadowType m_ShadowType = ShadowType.None;
        /// <summary>
        /// Registration with ShadowManager follows this value. Final sets it to None, which removes
        /// the shadow.
        /// </summary>
        public ShadowType AvatarShadow
        {
            get
            {
                return m_ShadowType;
            }
            set
            {
                // Assigning the same type again does nothing. Any real change first removes the
                // old shadow and then adds a new one only if the type is not None, so the manager
                // holds at most one registration per avatar.
                if (m_ShadowType != value)
                {
                    m_ShadowType = value;
                    ShadowManager.Instance.RemoveShadow(this);
                    if (ShadowType.None != m_ShadowType)
                    {
                        ShadowManager.Instance.AddShadow(this, m_ShadowType);
                    }
                }

            }
        }

        /// <summary>
        /// Stricter than CanVisible. Besides needing no pending loads and every part ready, each
        /// part must also report CamCullVisible. The first part that fails ends the loop with
        /// false. An avatar with no parts and nothing loading counts as visible.
        /// </summary>
        public bool CamVisible
        {
            get
            {
                if (null != m_LoadingEquipIDs && m_LoadingEquipIDs.Size > 0)
                    return false;
                bool ret = true;
                if (m_Equips != null)
                {
                    Equip equip = null;
                    for (int i = 0; i < m_Equips.Count; ++i)
                    {
                        equip = m_Equips[i];
                        if (equip == null)
                            continue;
                        if (!equip.CamCullVisible() || !m_Equips[i].CanVisible)
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                return ret;
            }
        }

        public Bounds Bound
        {
            get { return m_Bounds; }
        }

        /// <summary>
        /// The transform is cached after the base awake logic runs. GetRoot and every root-based
        /// method depend on this cache.
        /// </summary>
        override protected void OnAwake()
        {
            base.OnAwake();
            m_Transform = this.transform;
        }

        override protected void OnDestroy()
        {
            // The cache is cleared before the base teardown runs.
            m_Transform = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Must be called before AddEquips, PlayEffect or HasEquip, because those methods use
        /// m_Equips or m_Effects without creating them. It makes fresh lists but leaves the loading
        /// list untouched.
        /// </summary>
        public void Init()
        {
            try
            {
                m_Active = true;
                m_Effects = new PList<AvatarEffect>();
                m_Equips = new List<Equip>();
                m_CamVisible = true;
                // Only the reference is dropped here. Any collider component still on the
                // GameObject is not destroyed by this line.
                m_Collider = null;
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:Init hit Exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Undoes Init. It removes the shadow, the collider, pending and loaded parts, and effects.
        /// Exceptions are logged, not rethrown, so a failure part-way leaves the remaining steps
        /// undone.
        /// </summary>
        public void Final()
        {
            try
            {
                m_IsChangeMat = false;
                m_CullVisibleChange = null;
                // Going through the property setter makes ShadowManager drop this avatar.
                this.AvatarShadow = ShadowType.None;
                if (m_Collider != null)
                {
                    GameObject.DestroyImmediate(m_Collider);
                    m_Collider = null;
                }
                // Pending IDs are drained before m_Equips is nulled. RemoveEquip returns at once
                // when m_Equips is null, so only this order lets each call shrink the loading
                // list.
                if (m_LoadingEquipIDs != null)
                {
                    while (m_LoadingEquipIDs.Size > 0)
                    {
                        // Each call removes index 0 from the loading list and cancels that load
                        // with AvatarSpawnManager.
                        this.RemoveEquip(m_LoadingEquipIDs[0]);
                    }
                    m_LoadingEquipIDs.Release();
                    m_LoadingEquipIDs = null;
                }
                if (m_Equips != null)
                {
                    // RemoveEquip takes the part out of the list, so the loop moves forward. A
                    // null entry has no ID to remove by, so it is dropped directly.
                    while (m_Equips.Count > 0)
                    {
                        if (m_Equips[0] != null)
                        {
                            this.RemoveEquip(m_Equips[0].ID);
                        }
                        else
                        {
                            m_Equips.RemoveAt(0);
                        }
                    }
                    m_Equips = null;
                }
                if (m_Effects != null)
                {
                    // Every effect is stopped before the pooled list is released.
                    for (int i = 0; i < m_Effects.Size; ++i)
                    {
                        m_Effects[i].Stop();
                    }
                    m_Effects.Release();
                    m_Effects = null;
                }

            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:Final hit Exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Duplicate, invalid and already pending IDs are skipped with a warning or silently. The
        /// remaining IDs go to AvatarSpawnManager in one batch. A null or empty array returns
        /// before the loading list is created.
        /// </summary>
        public void AddEquips(int[] ids, bool loadNow)
        {
            try
            {
                if (ids == null || ids.Length == 0)
                    return;
                if (m_LoadingEquipIDs == null)
                    m_LoadingEquipIDs = new PList<int>(ids.Length);

                int equipID;
                PList<int> loadEquipIds = new PList<int>(ids.Length);
                for (int i = 0; i < ids.Length; ++i)
                {
                    // The invalid-ID sentinel marks an empty slot in the input array, so it is
                    // skipped.
                    if (ids[i] == GameConst.ms_InvalidEquipID)
                        continue;
                    equipID = ids[i];
                    // HasEquip checks both the loaded parts and the pending IDs, so a part that is
                    // still in flight is not requested twice.
                    if (HasEquip(equipID))
                    {
                        GameLog.LogWarning("Avatar::AddEquips avatar already has equip" + equipID);
                        continue;
                    }
                    else
                    {
                        // Only IDs with a non-empty resource name are tracked as loading. Other
                        // IDs still go to the loader but never hold back CanVisible.
                        if (!string.IsNullOrEmpty(EquipData.GetDataRes(equipID))) m_LoadingEquipIDs.Add(equipID);
                        loadEquipIds.Add(equipID);
                    }

                }

                // loadNow is passed on unchanged. Lua_AddEquip always passes true.
                AvatarSpawnManager.Instance.LoadEquips(this, loadEquipIds.ToArray(), loadNow);
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:AddEquips hit Exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Callback from the spawn manager when a part finishes loading. It attaches the part,
        /// syncs its visibility, material, animation, layer and parent, then plays the part's
        /// configured effects.
        /// </summary>
        public void EquipLoaded(Equip equip)
        {
            try
            {
                if (equip == null)
                {
                    Debug.LogError("EqiupLoaded equip is null");
                    return;
                }
                // A part whose ID is no longer pending, because it was removed or cancelled after
                // the request or was never tracked, goes back to the spawn manager instead of
                // being attached.
                if (m_LoadingEquipIDs == null || !m_LoadingEquipIDs.Contains(equip.ID))
                {
                    AvatarSpawnManager.Instance.RecoverEquip(equip);
                    return;
                }

                if (m_Equips == null)
                    m_Equips = new List<Equip>();
                m_Equips.Add(equip);
                // The ID is dropped from the pending list before the visibility calls below. If it
                // was the last pending ID, CanVisible can now become true.
                m_LoadingEquipIDs.Remove(equip.ID);

                // Reapplies the current active flag to every part and effect, using the updated
                // CanVisible result.
                SetVisible(m_Active);
                ApplyEquipMaterial(equip);
                equip.SetAnimGroup(m_AnimGroupID);

                GameObject goEquip = equip.gameObject;
                // The layer is applied recursively only when it differs, so the new part renders
                // and culls with the avatar.
                if (goEquip.layer != gameObject.layer)
                {
                    Util.SetLayer(equip.gameObject, gameObject.layer, true);
                }

                // OnEquipCanVisible is passed as the callback, so the avatar re-evaluates its
                // visibility when this part becomes ready. When Temp9_2 is false, fade-in is
                // forced off and auto-next forced on.
                if (Temp9_2)
                    equip.OnLoaded(m_SubAnimState, OnEquipCanVisible, m_AnimFadeIn, m_AnimAutoNext);
                else
                    equip.OnLoaded(m_SubAnimState, OnEquipCanVisible, false, true);

                // Binds the new part. It also retries any part whose ParentID is still invalid,
                // which can find a joint on the part that just arrived.
                RebindAll();
                if (m_Effects != null)
                {
                    for (int i = 0; i < m_Effects.Size; ++i)
                    {
                        if (m_Effects[i] == null)
                            continue;
                        // Effects can only show once the avatar is active and nothing is pending
                        // or unready.
                        m_Effects[i].SetVisible(m_Active && CanVisible());
                    }
                }

                // Each configured effect is attached at its listed joint with a life of -1.
                PList<EquipData.EquipEffect> equipData = EquipData.GatEffects(equip.ID);
                if (equipData != null)
                {
                    for (int i = 0; i < equipData.Size; ++i)
                    {
                        PlayEffect(equipData[i].effect, equipData[i].attach, -1.0f);
                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:EqiupLoaded hit Exception " + ex.ToString());
            }
        }

        /// <summary>
        /// The last SetMaterial arguments are kept so that parts loading later get the same
        /// override through ApplyEquipMaterial.
        /// </summary>
        private EMaterialType m_CurrMatType = EMaterialType.Invalid;
        private float m_CurrMatLifeTime = -1.0f;
        private string m_CurrMatName = string.Empty;
        /// <summary>
        /// Does nothing unless a SetMaterial override is in force. RevertMaterial clears that
        /// state.
        /// </summary>
        void ApplyEquipMaterial(Equip eqp)
        {
            if (eqp == null) return;
            if (!m_IsChangeMat) return;

            eqp.SetMaterial(m_CurrMatName, m_CurrMatLifeTime, m_CurrMatType);
        }


        /// <summary>
        /// A pending ID has its load cancelled. A loaded part has its configured effects stopped,
        /// is unbound from its children, and goes back to the spawn manager. Does nothing before
        /// Init or after Final, when m_Equips is null.
        /// </summary>
        public void RemoveEquip(int id)
        {
            try
            {
                if (m_Equips == null)
                    return;
                // A pending ID is not yet in m_Equips, so only the pending record and the loader
                // request are undone.
                if (m_LoadingEquipIDs != null && m_LoadingEquipIDs.Contains(id))
                {
                    m_LoadingEquipIDs.Remove(id);
                    AvatarSpawnManager.Instance.CancelLoadEquip(this, id);
                    return;
                }

                Equip eqp = null;
                // Searches from the end and stops at the first match, so only one part with this
                // ID is removed per call.
                for (int i = m_Equips.Count - 1; i >= 0; --i)
                {
                    if (m_Equips[i] != null && m_Equips[i].ID == id)
                    {
                        eqp = m_Equips[i];
                        PList<EquipData.EquipEffect> equipData = EquipData.GatEffects(eqp.ID);
                        if (equipData != null)
                        {
                            for (int j = 0; j < equipData.Size; ++j)
                            {
                                // StopEffect removes only the most recently added effect with each
                                // name.
                                StopEffect(equipData[j].effect);
                            }
                        }
                        // The part is taken out of the list before UnbindEquip, so the children
                        // that get rebound cannot find joints on the removed part and attach
                        // elsewhere or to the root.
                        m_Equips.RemoveAt(i);
                        UnbindEquip(eqp);

                        AvatarSpawnManager.Instance.RecoverEquip(eqp);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:RemoveEquip hit Exception " + ex.ToString() + " " + id);
            }
        }

        /// <summary>
        /// True only when nothing is pending and every non-null part reports CanVisible. Unlike
        /// CamVisible, camera culling is ignored.
        /// </summary>
        public bool CanVisible()
        {
            if (null != m_LoadingEquipIDs && m_LoadingEquipIDs.Size > 0)
                return false;
            bool ret = true;
            if (m_Equips != null)
            {
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] != null && !m_Equips[i].CanVisible)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Fired by each part when it becomes ready. Once the whole avatar is ready, everything is
        /// shown. The forced CheckVisible then tells the cull listener the current state.
        /// </summary>
        void OnEquipCanVisible(Equip equip)
        {
            if (CanVisible())
            {
                BecomeVisible();
            }
            CheckVisible(true);
        }

        /// <summary>
        /// Called only after CanVisible has returned true, so the active flag alone decides what
        /// each part and effect shows.
        /// </summary>
        void BecomeVisible()
        {
            if (m_Equips != null)
            {
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] != null)
                    {
                        m_Equips[i].SetVisible(m_Active);
                    }
                }
            }
            if (m_Effects != null)
            {
                for (int i = 0; i < m_Effects.Size; ++i)
                {
                    if (m_Effects != null)
                    {
                        m_Effects[i].SetVisible(m_Active);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an attach-point name to a transform and returns the ID of the part that owns
        /// it, or the invalid ID when the transform is the avatar root. The trans output is never
        /// null when the root is set, because the lookup falls back to the root.
        /// </summary>
        int FindEquipByTransName(string transName, out Transform trans)
        {
            int resID = GameConst.ms_InvalidEquipID;
            trans = null;
            if (transName == GameConfig.AvatarRootName)
            {
                trans = this.GetRoot();
            }
            else if (transName == GameConfig.AvatarOrMount)
            {
                // The mount joint is looked up on the parts first. If no part has it, the root is
                // used without the warning below.
                string fullName = GameHelper.ChangeToAvatarJoint(GameConfig.MountJoint);
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] == null)
                        continue;
                    if (m_Equips[i].GetTransform(fullName, out trans))
                    {
                        resID = m_Equips[i].ID;
                        break;
                    }
                }
                if (trans == null)
                {
                    trans = this.GetRoot();
                }
            }
            else
            {
                //来自LUA的挂点需要加前缀
                string fullName = GameHelper.ChangeToAvatarJoint(transName);
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] == null)
                        continue;
                    if (m_Equips[i].GetTransform(fullName, out trans))
                    {
                        resID = m_Equips[i].ID;
                        break;
                    }
                }
            }
            // Reached for an unknown joint name. The returned ID stays invalid, so BindEquip
            // treats the part as attached to the root.
            if (trans == null)
            {
                GameLog.LogWarning(string.Format("Avatar::FindEquipByTransName({0}) int ({1})faild", transName, this.name));
                trans = this.GetRoot();
            }
            return resID;
        }

        /// <summary>
        /// The part's BaseScale is divided by the BaseScale of each ancestor in turn. For example,
        /// BaseScale 2 under a parent with 4 gives 0.5 on every axis. If that parent sits under
        /// another with 2, the result is 0.25.
        /// </summary>
        public Vector3 CalculateEquipScale(Equip equip)
        {
            Vector3 result = Vector3.one * equip.BaseScale;
            try
            {
                Equip parentEquip = GetParentEquip(equip);
                // The walk is capped at the number of parts, so a ParentID cycle cannot loop
                // forever.
                int count = m_Equips.Count;
                while (parentEquip != null && count-- > 0)
                {
                    // A zero ancestor scale ends the walk instead of dividing by zero, and the
                    // value computed so far is kept.
                    if (parentEquip.BaseScale == 0)
                        break;
                    result.x /= parentEquip.BaseScale;
                    result.y /= parentEquip.BaseScale;
                    result.z /= parentEquip.BaseScale;
                    parentEquip = GetParentEquip(parentEquip);
                }
            }
            catch (Exception ex)
            {
                // The warning is logged and the scale computed so far is returned. For example,
                // with m_Equips null the unscaled BaseScale comes back.
                GameLog.LogWarning(string.Format("Avatar::CalculateEquipScale hit Exception  {0}, {1}, {2}", this.name, equip.ID, ex.ToString()));
            }
            return result;
        }

        /// <summary>
        /// Every part is recomputed because one base-scale change alters the divisions for all its
        /// descendants.
        /// </summary>
        void OnEquipBaseScaleChange()
        {
            if (m_Equips == null)
                return;
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] == null)
                    continue;
                m_Equips[i].EquipTrans.localScale = CalculateEquipScale(m_Equips[i]);
            }
        }

        /// <summary>
        /// An unknown or invalid ID is ignored.
        /// </summary>
        public void SetEquipBaseScale(int equipID, float scale)
        {
            Equip equip = this.FindEquip(equipID);
            if (equip != null)
            {

                equip.BaseScale = scale;
                OnEquipBaseScaleChange();
            }
        }

        Equip GetParentEquip(Equip equip)
        {
            // A part with an invalid ParentID is attached to the root and has no parent part.
            if (m_Equips == null || equip == null || equip.ParentID == GameConst.ms_InvalidEquipID)
                return null;
            Equip pEquip = null;
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] == null)
                    continue;
                if (m_Equips[i].ID == equip.ParentID)
                {
                    pEquip = m_Equips[i];
                    break;
                }
            }
            return pEquip;
        }

        /// <summary>
        /// Finds the configured parent attach point, records which part owns it, and places the
        /// part there with zero local offset, identity rotation and the computed scale. It must run
        /// after the part is already in m_Equips, because the scale walk looks up parents in that
        /// list.
        /// </summary>
        void BindEquip(Equip equip)
        {
            try
            {
                string parentName = EquipData.GateParentName(equip.ID);
                Transform parentTrans = null;
                int resID = this.FindEquipByTransName(parentName, out parentTrans);
                // Stays invalid when the part lands on the root, so RebindAll will try this part
                // again later.
                equip.ParentID = resID;
                equip.EquipTrans.parent = parentTrans;
                equip.EquipTrans.localPosition = Vector3.zero;
                equip.EquipTrans.localRotation = Quaternion.identity;
                equip.EquipTrans.localScale = CalculateEquipScale(equip);
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:BindEquip hit Exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Clears this part's parent link. Any part hanging on it is detached and rebound, which
        /// finds a new attach point among the remaining parts or falls back to the root.
        /// </summary>
        void UnbindEquip(Equip equip)
        {
            try
            {
                equip.ParentID = GameConst.ms_InvalidEquipID;
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] == null || m_Equips[i] == equip)
                        continue;
                    if (m_Equips[i].ParentID == equip.ID)
                    {
                        m_Equips[i].ParentID = GameConst.ms_InvalidEquipID;
                        m_Equips[i].EquipTrans.parent = null;
                        BindEquip(m_Equips[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:UnbindEquip hit Exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Binds only parts whose ParentID is invalid. This includes parts attached to the root, so
        /// their local position and rotation are reset again on each call.
        /// </summary>
        void RebindAll()
        {
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] != null && m_Equips[i].ParentID == GameConst.ms_InvalidEquipID)
                    BindEquip(m_Equips[i]);
            }
        }

        /// <summary>
        /// Returns the first part with this ID, or null for the invalid ID, before Init or after
        /// Final.
        /// </summary>
        public Equip FindEquip(int id)
        {
            if (m_Equips == null || id == GameConst.ms_InvalidEquipID)
                return null;
            Equip eqp = null;
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] == null)
                    continue;
                if (m_Equips[i].ID == id)
                {
                    eqp = m_Equips[i];
                    break;
                }

            }
            return eqp;
        }

        /// <summary>
        /// Reads m_Equips without a null check, so it must be called between Init and Final.
        /// </summary>
        public bool HasEquip(int id)
        {
            bool exist = false;
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] != null && m_Equips[i].ID == id)
                {
                    exist = true;
                    break;
                }
            }
            if (!exist && m_LoadingEquipIDs != null)
                exist |= m_LoadingEquipIDs.Contains(id);
            return exist;
        }

        #region Lua控制接口
        /// <summary>
        /// Needs the root GameObject to be active both on its own and in its hierarchy, the active
        /// flag to be set, and the CamVisible checks to pass.
        /// </summary>
        public override bool LuaObjVisible()
        {
            return Root.gameObject.activeSelf && Root.gameObject.activeInHierarchy && IsActive() && CamVisible;
        }

        /// <summary>
        /// The root's local position, rotation and scale are reset, so the avatar sits exactly on
        /// the new parent's origin. A null parent is ignored.
        /// </summary>
        public void SetParent(Transform parentTrans)
        {
            if (parentTrans == null || GetRoot() == null)
                return;

            GetRoot().parent = parentTrans;
            GetRoot().localPosition = Vector3.zero;
            GetRoot().localRotation = Quaternion.identity;
            GetRoot().localScale = Vector3.one;
        }

        /// <summary>
        /// The position is local, relative to the current parent, while GetPosition returns the
        /// world position.
        /// </summary>
        public void SetPostion(Vector3 localPos)
        {
            if (GetRoot() == null)
                return;
            GetRoot().localPosition = localPos;
        }

        public Vector3 GetPosition()
        {
            if (GetRoot() == null)
                return Vector3.zero;
            return GetRoot().position;
        }

        /// <summary>
        /// Sets the world rotation to yaw only, so X and Z rotation become zero.
        /// </summary>
        public void EulerAngle(float eulerY)
        {
            if (GetRoot() == null)
                return;
            Vector3 euler = Vector3.zero;
            euler.y = eulerY;
            GetRoot().eulerAngles = euler;
        }

        public float GetEulerAngle()
        {
            if (GetRoot() == null)
                return 0.0f;
            return GetRoot().eulerAngles.y;

        }

        public void LookAt(Vector3 lookAt)
        {
            if (GetRoot() != null) GetRoot().LookAt(lookAt);

        }

        /// <summary>
        /// Assigns the scale only when it differs. Unlike the other root methods, it uses Root
        /// without a null check.
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            if (Root.localScale != scale)
            {
                Root.localScale = scale;
            }
        }

        public Vector3 GetScale()
        {
            return Root.localScale;
        }

        public bool IsActive()
        {
            return m_Active;
        }

        /// <summary>
        /// Stores the active flag and shows each part and effect only when the avatar is active and
        /// CanVisible is true. For example, SetVisible(true) while a part is still loading keeps
        /// everything hidden until OnEquipCanVisible.
        /// </summary>
        public void SetVisible(bool b)
        {
            m_Active = b;
            bool camVisible = CanVisible();
            if (m_Equips != null)
            {
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] != null)
                    {
                        m_Equips[i].SetVisible(m_Active ? camVisible : false);
                    }
                }
            }
            if (m_Effects != null)
            {
                for (int i = 0; i < m_Effects.Size; ++i)
                {
                    if (m_Effects[i] != null)
                    {
                        m_Effects[i].SetVisible(m_Active ? camVisible : false);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Step function for the spawn and die delegates. It receives the frame delta and returns
        /// true when finished.
        /// </summary>
        private delegate bool Process(float t);

        /// <summary>
        /// The listener is called when CamVisible differs from the cached value, or always when
        /// force is true. The cache is updated after the call.
        /// </summary>
        void CheckVisible(bool force = false)
        {
            bool visible = CamVisible;
            if (force || m_CamVisible != visible)
            {
                if (m_CullVisibleChange != null) m_CullVisibleChange(visible);
                m_CamVisible = visible;
            }
        }

        /// <summary>
        /// Runs once per frame as a Unity message, and only while the avatar is active.
        /// </summary>
        public void Update()
        {
            if (IsActive())
            {
                DoUpdate(Time.deltaTime);
            }
        }

        /// <summary>
        /// Visibility is checked first, then effects are aged, then the spawn and die steps run.
        /// One exception is logged and ends the rest of this frame's steps.
        /// </summary>
        void DoUpdate(float t)
        {
            try
            {

                CheckVisible();
                UpdateEffect(t);

                if (m_SpawnProcess != null && m_SpawnProcess(t))
                {
                    m_SpawnProcess = null;
                }
                if (m_DieProcss != null && m_DieProcss(t))
                {
                    m_DieProcss = null;
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:Update hit Exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Grows m_Bounds to include each part's bounds. This method does not reset m_Bounds, so
        /// repeated calls can only enlarge it.
        /// </summary>
        void CalculateBounds()
        {
            if (m_Equips != null)
            {
                for (int i = 0; i < m_Equips.Count; ++i)
                {
                    if (m_Equips[i] != null)
                        m_Bounds.Encapsulate(m_Equips[i].EquipBounds);
                }
            }
        }
        //外部调用
        public void SetColliderBox(Bounds box)
        {
            // The collider is added once and reused. Only a BoxCollider gets the center and size,
            // so a collider of another type is left as it is.
            if (null == m_Collider)
            {
                m_Collider = gameObject.AddComponent<BoxCollider>();
            }
            BoxCollider boxCollider = m_Collider as BoxCollider;
            if (boxCollider != null)
            {
                boxCollider.center = box.center;
                boxCollider.size = box.size;
            }
        }
        //外部调用
        public void RemoveColliderBox()
        {
            if (null != m_Collider)
            {
                GameObject.DestroyImmediate(m_Collider);
                m_Collider = null;
            }
        }

        public Transform GetRoot()
        {
            return m_Transform;
        }

        /// <summary>
        /// Looks up a named transform. The root name returns the root, joint-style names are
        /// converted first, an empty name returns the root with a debug warning, and other names
        /// are searched as given. Any miss falls back to the root with a warning.
        /// </summary>
        public Transform GetTransform(string name)
        {
            Transform target = null;
            try
            {
                if (name == GameConfig.AvatarRootName)
                {
                    target = GetRoot();
                }
                else if (GameHelper.IsAvatarJoint(name))
                {
                    string trueName = GameHelper.ChangeToAvatarJoint(name);
                    for (int i = 0; i < m_Equips.Count; ++i)
                    {
                        if (m_Equips[i] != null && m_Equips[i].GetTransform(trueName, out target))
                            break;
                    }
                }
                else if (string.IsNullOrEmpty(name))
                {
                    if (Debug.isDebugBuild)
                        Debug.LogWarning("CharacterAvatar::GetTransform name is empty" + this.name);
                    target = GetRoot();
                }
                else
                {
                    for (int i = 0; i < m_Equips.Count; ++i)
                    {
                        if (m_Equips[i] != null && m_Equips[i].GetTransform(name, out target))
                            break;
                    }
                }
                if (null == target)
                {
                    string joint = name;
                    string animClipName = "";
                    // The name of the root's first child goes into the warning to help identify
                    // which model lacked the joint.
                    if (m_Transform.childCount > 0)
                    {
                        animClipName = m_Transform.GetChild(0).name;
                    }
                    GameLog.LogWarning(string.Format("Avatar::GetTransform（{0}） from {1} faild,pls ask [Art->Animation student] for help.{2}", joint, this.name, animClipName));
                    target = GetRoot();
                }
            }
            catch (Exception ex)
            {
                // After an exception, target may still be null, so callers such as GetTransPos
                // must handle null.
                GameLog.LogError("Avatar:GetTransform hit Exception " + ex.ToString() + " " + name);
            }
            return target;
        }

        public Vector3 GetTransPos(string name)
        {
            Transform trans = GetTransform(name);
            if (trans != null)
                return trans.position;
            GameLog.LogWarning(string.Format("GetTransPos({0}) faild", name));
            return Vector3.zero;
        }


        void OnClick()
        {
            Debug.Log("Click " + this.name);
        }
        private bool m_IsChangeMat = false;

        /// <summary>
        /// Records the override so later parts get it too, then applies it to the loaded parts that
        /// have a transform. lifeTime and matType are passed to each part unchanged.
        /// </summary>
        public void SetMaterial(string matName, float lifeTime = 0.0f, EMaterialType matType = default(EMaterialType))
        {
            m_IsChangeMat = true;
            this.m_CurrMatName = matName;
            this.m_CurrMatLifeTime = lifeTime;
            this.m_CurrMatType = matType;
            for (int i = m_Equips.Count - 1; i >= 0; --i)
            {
                if (m_Equips[i] != null && m_Equips[i].EquipTrans != null)
                {
                    ApplyEquipMaterial(m_Equips[i]);
                }
            }
        }

        /// <summary>
        /// Clears the override flag so parts loading later keep their own material, then asks each
        /// loaded part to revert.
        /// </summary>
        public void RevertMaterial()
        {
            m_IsChangeMat = false;
            for (int i = m_Equips.Count - 1; i >= 0; --i)
            {
                if (m_Equips[i] != null && m_Equips[i].EquipTrans != null)
                {
                     m_Equips[i].RevertMaterial();
                }
            }
        }

        #region 动作

        //GameAvatar::SetAnimationState 如果是子动作，那么将SubAniState设为同等大小
        public void SetAnimationState(int subState, bool fadeIn, bool autoNext, float normalizeTime = 0.0f)
        {
            // The sub-state and flags are stored for parts that load later. normalizeTime is
            // passed only to the parts loaded now.
            m_SubAnimState = subState;
            m_AnimFadeIn = fadeIn;
            m_AnimAutoNext = autoNext;

            for (int i = m_Equips.Count - 1; i >= 0; --i)
            {
                if (m_Equips[i] != null && m_Equips[i].EquipTrans != null)
                {
                    m_Equips[i].SetAnimationState(m_SubAnimState, fadeIn, autoNext, normalizeTime);
                }
            }

        }

        /// <summary>
        /// Switches every loaded part to the new group and replays the current sub-state without
        /// fade-in. When Temp9_2 is false, auto-next is forced on.
        /// </summary>
        public void SetAnimGroup(int groupID)
        {
            this.m_AnimGroupID = groupID;
            for (int i = 0; i < m_Equips.Count; i++)
            {
                if (m_Equips[i] != null)
                {
                    m_Equips[i].SetAnimGroup(groupID);
                    
                    if (Temp9_2)
                        m_Equips[i].SetAnimationState(m_SubAnimState, false, m_AnimAutoNext);
                    else
                        m_Equips[i].SetAnimationState(m_SubAnimState, false, true);
                }
            }
        }
        public int GetCurAnimGroupID()
        {
            return this.m_AnimGroupID;
        }

        /// <summary>
        /// Passes the sub-state on to each loaded part. Does nothing before Init or after Final.
        /// </summary>
        public void PreloadAnimClip(int subState)
        {
            if (m_Equips == null)
                return;
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] != null)
                {
                    m_Equips[i].PreloadAnimClip(subState);
                }
            }
        }

        /// <summary>
        /// Applies to loaded parts only, and the speed is not stored, so parts loading later do not
        /// receive it.
        /// </summary>
        public void SetAnimSpeed(float speed)
        {
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] != null)
                {
                    m_Equips[i].SetAnimSpeed(speed);
                }
            }
        }

        /// <summary>
        /// Like the speed, the pause is not stored for parts that load later.
        /// </summary>
        public void PauseAnim(bool b)
        {
            for (int i = 0; i < m_Equips.Count; ++i)
            {
                if (m_Equips[i] != null)
                {
                    m_Equips[i].PauseAnim(b);
                }
            }
        }

        #endregion

        #region 特效



        //外部调用
        public bool PlayEffect(string name, string attached, float life)
        {
            // Resolves the attach point, which falls back to the root, and starts the effect
            // there. On success the effect gets the avatar's layer and current visibility and is
            // tracked for aging and stopping. Before Init, the Add throws and false is returned.
            bool ret = false;
            try
            {
                AvatarEffect effect = new AvatarEffect();
                Transform trans = null;
                int equipID = FindEquipByTransName(attached, out trans);
                if (!effect.Play(equipID, name, trans, life, null))
                {
                    // A failed effect is stopped so that whatever Play set up is torn down, and it
                    // is not tracked.
                    effect.Stop();
                    effect = null;
                    ret = false;
                }
                else
                {
                    effect.SetLayer(this.gameObject.layer);
                    effect.SetVisible(m_Active && CanVisible());
                    m_Effects.Add(effect);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:PlayEffect hit Exception " + ex.ToString());
            }
            return ret;
        }
        //外部调用
        public bool StopAllEffects()
        {
            // Stops effects from the end of the list and clears it. Returns true even if an
            // exception was logged.
            try
            {
                AvatarEffect effect = null;
                for (int i = m_Effects.Size - 1; i >= 0; --i)
                {
                    effect = m_Effects[i];
                    if (effect != null)
                    {
                        effect.Stop();
                    }
                }
                m_Effects.Clear();
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:StopAllEffect hit Exception " + ex.ToString() + "!");
            }
            return true;
        }
        //外部调用
        public bool StopEffect(string name)
        {
            // Searching backward means the most recently started effect with this name is the one
            // stopped and removed. Returns whether one was found.
            AvatarEffect effect = null;
            bool ret = false;
            try
            {
                for (int i = m_Effects.Size - 1; i >= 0; --i)
                {
                    effect = m_Effects[i];
                    if (effect != null && effect.Name == name)
                    {
                        effect.Stop();
                        m_Effects.RemoveAt(i);
                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:StopEffect hit Exception " + ex.ToString() + " " + name);
            }
            return ret;
        }
        //时间驱动
        void UpdateEffect(float t)
        {
            // Only effects with a non-negative MaxLife are aged. Life drops by the frame delta,
            // and the effect is stopped and removed once it is below zero. For example, Life 0.5
            // with two 0.3 s frames gives 0.2, then -0.1, so it is removed on the second frame.
            if (null == m_Effects)
                return;
            AvatarEffect effect = null;
            // Iterating backward keeps RemoveAt from skipping the next element.
            for (int i = m_Effects.Size - 1; i >= 0; --i)
            {
                effect = m_Effects[i];
                if (effect != null && effect.MaxLife >= 0)
                {
                    effect.Life -= t;
                    if (effect.Life < 0)
                    {
                        effect.Stop();
                        m_Effects.RemoveAt(i);
                    }
                }
            }
        }
        //外部调用
        public void SetEffectScale(string name, Vector3 scale)
        {
            // Scales only the most recently started effect with this name.
            AvatarEffect effect = null;
            try
            {
                for (int i = m_Effects.Size - 1; i >= 0; --i)
                {
                    effect = m_Effects[i];
                    if (effect != null && effect.Name == name)
                    {
                        effect.SetEffectScale(scale);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GameLog.LogError("Avatar:SetEffectScale hit Exception " + ex.ToString() + " " + name);
            }
        }

        #endregion

        /// <summary>
        /// Layers outside Unity's 0 to 31 range are ignored. The GameObject tree is relayered only
        /// on change, but every effect is relayered on each call.
        /// </summary>
        public void SetLayer(int layer)
        {
            if (layer < 0 || layer > 31)
                return;
            if (this.gameObject.layer != layer)
                Util.SetLayer(this.gameObject, layer, true);
            for (int i = 0; i < m_Effects.Size; ++i)
            {
                m_Effects[i].SetLayer(layer);
            }
        }

        public int GetLayer()
        {
            return gameObject.layer;
        }

        /// <summary>
        /// Maps the Lua-visible names to the static handlers. Some names differ from the C#
        /// methods, such as LookAtPos calling LookAt, SetEquipScale calling SetEquipBaseScale, and
        /// IsVisible reporting only the active flag.
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();
            AddFunction("GetAnimState", Lua_GetAnimState);
            AddFunction("GetLoadedEquipIDs", Lua_GetLoadedEquipIDs);
            AddFunction("AddEquip", Lua_AddEquip);
            AddFunction("RemoveEquip", Lua_RemoveEquip);
            AddFunction("GetEquip", Lua_GetEquip);
            AddFunction("SetEquipScale", Lua_SetEquipScale);
            AddFunction("GetLoadingEquipIDs", Lua_GetLoadingEquipIDs);
            AddFunction("GetEffectNames", Lua_GetEffectNames);
            AddFunction("GetShadowRadius", Lua_GetShadowRadius);
            AddFunction("SetShadowRadius", Lua_SetShadowRadius);
            AddFunction("GetShadowVisible", Lua_GetShadowVisible);
            AddFunction("SetShadowVisible", Lua_SetShadowVisible);
            AddFunction("GetTypeShadow", Lua_GetTypeShadow);
            AddFunction("SetTypeShadow", Lua_SetTypeShadow);
            AddFunction("SetAvatarParent", Lua_SetAvatarParent);
            AddFunction("SetPosition", Lua_SetPosition);
            AddFunction("GetPosition", Lua_GetPosition);
            AddFunction("GetTransPos", Lua_GetTransPos);
            AddFunction("SetEulerAngle", Lua_SetEulerAngle);
            AddFunction("GetEulerAngle", Lua_GetEulerAngle);
            AddFunction("LookAtPos", Lua_LookAtPos);
            AddFunction("SetScale", Lua_SetScale);
            AddFunction("GetScale", Lua_GetScale);
            AddFunction("SetVisible", Lua_SetVisible);
            AddFunction("IsVisible", Lua_IsVisible);

            AddFunction("SetMaterial", Lua_SetMaterial);
            AddFunction("RevertMaterial", Lua_RevertMaterial);
            AddFunction("SetAnimationState", Lua_SetAnimationState);
            AddFunction("SetAnimGroup", Lua_SetAnimGroup);
            AddFunction("PreloadAnimClip", Lua_PreloadAnimClip);
            AddFunction("SetAnimSpeed", Lua_SetAnimSpeed);
            AddFunction("PauseAnim", Lua_PauseAnim);
            AddFunction("PlayEffect", Lua_PlayEffect);
            AddFunction("StopAllEffects", Lua_StopAllEffects);
            AddFunction("StopEffect", Lua_StopEffect);
            AddFunction("SetEffectScale", Lua_SetEffectScale);

            AddFunction("SetLayer", Lua_SetLayer);
            AddFunction("GetLayer", Lua_GetLayer);
        }
        #region Lua接口
        /// <summary>
        /// Each Lua handler follows the same pattern. The avatar comes from stack slot 1 of the
        /// shared _Lua state, a missing avatar returns 0 values, and the return value is the number
        /// of results pushed.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetAnimState(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushInteger(avatar.SubAnimState);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetLoadedEquipIDs(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            // Pushes one integer per list slot, with the invalid ID for a null slot, so the
            // returned count always equals the list length.
            if (avatar == null || avatar.Equips == null)
                return 0;
            int count = avatar.Equips.Count;
            for (int i = 0; i < count; ++i)
            {
                if (avatar.Equips[i] != null)
                    _Lua.PushInteger(avatar.Equips[i].ID);
                else
                    _Lua.PushInteger(GameConst.ms_InvalidEquipID);
            }
            return count;
        }


        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_AddEquip(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int id = _Lua.ToInteger(2);
            // One ID is sent through AddEquips with an immediate load, so duplicates and invalid
            // IDs are filtered there.
            avatar.AddEquips(new int[] { id }, true);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_RemoveEquip(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int id = _Lua.ToInteger(2);
            // In debug builds only, an unknown ID is reported through a Lua global named warn. If
            // that global is not a function, it is popped and nothing more happens.
            if (avatar.HasEquip(id))
            {
                avatar.RemoveEquip(id);
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(string.Format("Lua_Avatar::Lua_RemoveEquip avt({0}) not conatain equipID({1})", avatar.name, id));
                    _Lua.GetGlobal("warn");
                    if (_Lua.Type(-1) != UniLua.LuaType.Function)
                    {
                        _Lua.Pop(1);
                        return 0;
                    }
                    _Lua.PushString("------------------------Lua卸载错误");
                    // If the warn call fails, the error message left on the stack is logged and
                    // popped, so the stack stays balanced.
                    if (_Lua.PCall(1, 0, 0) != ThreadStatus.OK)
                    {
                        Debug.LogError(_Lua.ToString(-1));
                        _Lua.Pop(1);
                    }

                }
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetEquip(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int id = _Lua.ToInteger(2);
            Equip eqp = avatar.FindEquip(id);
            if (eqp == null)
            {
                _Lua.PushNil();
            }
            else
            {
                // Either a nil or the part's own Lua object is pushed, so one result is always
                // returned.
                eqp.PushThis();
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetEquipScale(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;

            int id = _Lua.ToInteger(2);
            float scale = (float)_Lua.ToNumber(3);
            avatar.SetEquipBaseScale(id, scale);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetLoadingEquipIDs(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null || avatar.m_LoadingEquipIDs == null)
                return 0;
            // Pushes pending IDs in list order. An avatar with no loading list returns no values.
            int count = avatar.m_LoadingEquipIDs.Count;
            for (int i = 0; i < count; ++i)
            {
                _Lua.PushInteger(avatar.m_LoadingEquipIDs[i]);
            }
            return count;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetEffectNames(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null || avatar.m_Effects == null)
                return 0;
            // A null effect slot is pushed as nil to keep the positions aligned with the list.
            int count = avatar.m_Effects.Count;
            for (int i = 0; i < count; ++i)
            {
                if (avatar.m_Effects[i] == null)
                    _Lua.PushNil();
                else
                    _Lua.PushString(avatar.m_Effects[i].Name);
            }
            return count;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetShadowRadius(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushNumber(avatar.ShadowRadius);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetShadowRadius(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            avatar.ShadowRadius = (float)_Lua.ToNumber(2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetShadowVisible(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushBoolean(avatar.ShadowVisible);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetShadowVisible(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            avatar.ShadowVisible = _Lua.ToBoolean(2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetTypeShadow(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushInteger((int)avatar.m_ShadowType);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetTypeShadow(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            // The integer is cast to the enum and assigned through the AvatarShadow setter, so the
            // shadow is re-registered only on change.
            avatar.AvatarShadow = (ShadowType)_Lua.ToInteger(2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAvatarParent(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            // The parent is any LuaObject at slot 2, and its cached transform is used. A missing
            // object leaves the parent unchanged.
            LuaObject luaObj = GetLuaObject(_Lua, 2);
            if (luaObj != null)
            {
                avatar.SetParent(luaObj.CachedTrans);
            }
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetPosition(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            float px = (float)_Lua.ToNumber(2);
            float py = (float)_Lua.ToNumber(3);
            float pz = (float)_Lua.ToNumber(4);
            avatar.SetPostion(new Vector3(px, py, pz));
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetPosition(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            Vector3 pos = avatar.GetPosition();
            _Lua.PushNumber(pos.x);
            _Lua.PushNumber(pos.y);
            _Lua.PushNumber(pos.z);
            // Returns the world position as three separate numbers, not a table.
            return 3;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetTransPos(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            string targetName = _Lua.ToString(2);
            // An unknown name resolves to the root position, with a warning from GetTransform.
            Vector3 target = avatar.GetTransPos(targetName);
            _Lua.PushNumber(target.x);
            _Lua.PushNumber(target.y);
            _Lua.PushNumber(target.z);
            return 3;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetEulerAngle(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            float eulerY = (float)_Lua.ToNumber(2);
            avatar.EulerAngle(eulerY);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetEulerAngle(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushNumber(avatar.GetEulerAngle());
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_LookAtPos(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            float lookAtX = (float)_Lua.ToNumber(2);
            float lookAtY = (float)_Lua.ToNumber(3);
            float lookAtZ = (float)_Lua.ToNumber(4);
            avatar.LookAt(new Vector3(lookAtX, lookAtY, lookAtZ));
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetScale(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            float sx = (float)_Lua.ToNumber(2);
            float sy = (float)_Lua.ToNumber(3);
            float sz = (float)_Lua.ToNumber(4);
            avatar.SetScale(new Vector3(sx, sy, sz));
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetScale(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            Vector3 scale = avatar.GetScale();
            _Lua.PushNumber(scale.x);
            _Lua.PushNumber(scale.y);
            _Lua.PushNumber(scale.z);
            return 3;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetVisible(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            bool b = _Lua.ToBoolean(2);
            avatar.SetVisible(b);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_IsVisible(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            // Reports the stored active flag, not LuaObjVisible, so a hidden or still-loading
            // avatar can still report true.
            _Lua.PushBoolean(avatar.IsActive());
            return 1;
        }

        #region 材质

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetMaterial(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null) return 0;
            string strName = _Lua.ToString(2);
            float fltLifeTime = (float)_Lua.ToNumber(3);
            // The integer at slot 4 is cast straight to EMaterialType.
            EMaterialType matType = (EMaterialType)_Lua.ToInteger(4);
            avatar.SetMaterial(strName, fltLifeTime, matType);
            return 0;

        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_RevertMaterial(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null) return 0;
            avatar.RevertMaterial();
            return 0;
        }
        #endregion

        #region 动作相关
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimationState(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int subState = _Lua.ToInteger(2);
            bool fadeIn = _Lua.ToBoolean(3);
            bool autoNext = _Lua.ToBoolean(4);
            // A missing fifth argument reads as 0, so playback starts from the beginning.
            float normalizeTime = (float)_Lua.ToNumber(5);
            avatar.SetAnimationState(subState, fadeIn, autoNext, normalizeTime);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimGroup(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int groupID = _Lua.ToInteger(2);
            avatar.SetAnimGroup(groupID);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_PreloadAnimClip(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int subState = _Lua.ToInteger(2);
            avatar.PreloadAnimClip(subState);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetAnimSpeed(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            float speed = (float)_Lua.ToNumber(2);
            avatar.SetAnimSpeed(speed);
            return 0;
        }


        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_PauseAnim(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            bool b = _Lua.ToBoolean(2);
            avatar.PauseAnim(b);
            return 0;
        }

        #endregion

        #region 特效相关
        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_PlayEffect(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            string name = _Lua.ToString(2);
            string attached = _Lua.ToString(3);
            float life = (float)_Lua.ToNumber(4);
            // The success flag is pushed back so Lua can tell whether the effect was attached.
            bool b = avatar.PlayEffect(name, attached, life);
            _Lua.PushBoolean(b);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_StopAllEffects(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            avatar.StopAllEffects();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_StopEffect(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            string name = _Lua.ToString(2);
            bool b = avatar.StopEffect(name);
            _Lua.PushBoolean(b);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetEffectScale(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            string name = _Lua.ToString(2);
            float sx = (float)_Lua.ToNumber(3);
            float sy = (float)_Lua.ToNumber(4);
            float sz = (float)_Lua.ToNumber(5);
            avatar.SetEffectScale(name, new Vector3(sx, sy, sz));
            return 0;
        }
        #endregion

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetLayer(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            int layer = _Lua.ToInteger(2);
            // The range check happens inside SetLayer, so out-of-range values from Lua are
            // silently ignored.
            avatar.SetLayer(layer);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_GetLayer(IntPtr l)
        {
            GameAvatar avatar = GetLuaObject(_Lua, 1) as GameAvatar;
            if (avatar == null)
                return 0;
            _Lua.PushInteger(avatar.GetLayer());
            return 1;
        }
        #endregion

        /// <summary>
        /// Listener called by CheckVisible with the new CamVisible value. Final clears it.
        /// </summary>
        private Action<bool> m_CullVisibleChange;           // CamVisible改变时的callback

        /// <summary>
        /// The last CamVisible value reported, which CheckVisible compares against to detect
        /// changes.
        /// </summary>
        private bool m_CamVisible = true;

        /// <summary>
        /// Stored and returned through ShadowVisible and its Lua handlers. No other method here
        /// reads it.
        /// </summary>
        private bool m_ShadowVisible = true;
    }
}
