/*
 * Wraps one spawned avatar in an object that Lua scripts drive. Lua calls the registered Lua_
 * handlers, which read arguments off the Lua stack and forward them to instance methods that
 * place, turn, animate, equip and decorate the avatar. Movement runs through a single per-frame
 * delegate, m_MoveProcess: the move starters fill the shared MoveData and install it, Update calls
 * it with the frame time, and it is cleared once it reports completion or a stop is requested.
 * Skills made through SkillManager live in m_Skills and are ticked by Update. Target and combine
 * IDs that Lua queues beforehand are handed to the next cast. Lua callbacks are held as registry
 * keys in int fields and released after they fire or in ManualUnRegister; Create must be used so
 * Init builds the avatar and lists that Destory later tears down through Final.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Common;
using Game.Avatar;
using Game.Skill;
using UniLua;
using Engine.SimpleAI;
using Engine.Effect;

/// <summary>
/// Each instance owns one avatar taken from AvatarSpawnManager, plus its skill, event and movement
/// state. Most avatar-facing methods first check for a missing avatar and then do nothing or return
/// a default, so an entity whose avatar failed to spawn keeps working without visuals.
/// </summary>
public class Entity : LuaBase
{
    /// <summary>
    /// Assigned by Create before Init, so the avatar's object name carries it; it also identifies
    /// this entity as the caster when SkillManager creates a skill.
    /// </summary>
    private int m_ID;
    private int m_Tag;
    private Game.Common.EEntityType m_EntityType;

    /// <summary>
    /// Logical position, written by SetPositon before it is pushed to the avatar; every movement
    /// step starts from this value, not from the avatar's transform.
    /// </summary>
    private Vector3 m_Pos;
    /// <summary>
    /// Last value given to SetScale; it is the zero vector until then, and GetScale returns it even
    /// without an avatar.
    /// </summary>
    private Vector3 m_Scale;
    /// <summary>
    /// Units per second; Init sets 6, and each moving process multiplies it by the frame time, e.g.
    /// 6 * 0.016 gives 0.096 units that frame.
    /// </summary>
    private float m_MoveSpeed;
    /// <summary>
    /// Yaw in degrees, kept in the range 0 to 360 by SetRotation; MoveAtSpeedProcess and MoveLerp
    /// read it as the starting angle for turns.
    /// </summary>
    private float m_Rotate;
    /// <summary>
    /// Init sets 360; only the Lua get and set handlers touch it.
    /// </summary>
    private float m_RotateSpeed;
    /// <summary>
    /// Set together with the spawn position by the Lua SetBattlePos handler; combined with
    /// m_BattleIndex to look up battle joints in GetEntityTrans.
    /// </summary>
    private ECamps m_BattleCamp;
    private EBattlePosIndex m_BattleIndex;
    /// <summary>
    /// Spawn pose that ResetBattlePos restores; it does not move the entity when it is set.
    /// </summary>
    private Vector3 m_SpawnPos;
    private float m_SpawnRot;

    private GameAvatar m_Avatar;
    /// <summary>
    /// Active skills. Created lazily by the first CastSkill, so it stays null until then and
    /// becomes null again after Final; several skills can run at once.
    /// </summary>
    private PList<GameSkill> m_Skills = null;
    /// <summary>
    /// Entity IDs queued by AddSkillTargetID and handed to the next cast. Entries are unique and
    /// kept in insertion order; any StopSkill empties the list, as does a failed skill creation.
    /// </summary>
    private PList<int> m_SkillTargetIDs = null;
    /// <summary>
    /// IDs queued by AddCombine and emptied by any StopSkill, the same way as the target list.
    /// </summary>
    private PList<int> m_CombineIDs = null;

    /// <summary>
    /// Set from Lua; StopSkill resets the name to empty but leaves the ID.
    /// </summary>
    private string m_LastSkillName;
    private int m_LastSkillID;

    /// <summary>
    /// One instance shared by path, timed and lerp moves. Every starter overwrites its fields, so
    /// starting one kind of move discards the points and end callback of the previous one.
    /// </summary>
    private MoveData m_MoveData;
    /// <summary>
    /// Per-frame step that takes the delta time and returns true when the move is finished. Only
    /// one can be installed at a time; assigning it replaces any running move without calling that
    /// move's end callback.
    /// </summary>
    private Func<float, bool> m_MoveProcess;
    /// <summary>
    /// Trigger listeners added from Lua through AddListener; this class only stores and removes
    /// them.
    /// </summary>
    private PList<EntityEvent> m_Events;
    /// <summary>
    /// Called by SetPositon before the new position is stored, so a handler can still read the old
    /// Pos alongside the incoming value.
    /// </summary>
    public Action<Entity, Vector3> m_OnEntityMove;
    public Action m_OnSkillEnd;
    /// <summary>
    /// Set by the Lua CastSkill handler when an event function is passed, and invoked with 0 by
    /// MakeDamage.
    /// </summary>
    public Action<int> m_SkillLuaCallback;

    /// <summary>
    /// Animation sub-state numbers used by every move starter for running and for the idle return.
    /// They are static, so a change affects the next move of every entity.
    /// </summary>
    private static int ms_DefaultAnimRun = 3001;
    private static int ms_DefaultAnimIdle = 1;
    static public int DefaultAnimRun
    {
        get { return ms_DefaultAnimRun; }
        set { ms_DefaultAnimRun = value; }
    }

    static public int DefaultAnimIdle
    {
        get { return ms_DefaultAnimIdle; }
        set { ms_DefaultAnimIdle = value; }
    }
    private bool m_IsTriggerEvent;

    public bool IsTriggerEvent
    {
        get { return m_IsTriggerEvent; }
        set { m_IsTriggerEvent = value; }
    }

    public int ID { get { return m_ID; } set { m_ID = value; } }
    public int Tag { get { return m_Tag; } set { m_Tag = value; } }

    /// <summary>
    /// Null when there is no avatar; GetEntityTrans falls back to this for skill target lookups.
    /// </summary>
    public Transform Root { get { return m_Avatar != null ? m_Avatar.GetRoot() : null; } }
    public Vector3 Pos { get { return m_Pos; } }

    public PList<EntityEvent> Events { get { return m_Events; } }
    public ECamps Camp { get { return m_BattleCamp; } }
    public EBattlePosIndex BattleIndex { get { return m_BattleIndex; } set { m_BattleIndex = value; } }
    public Vector3 BattleSpawnPos { get { return m_SpawnPos; } set { m_SpawnPos = value; } }
    public GameAvatar Avatar { get { return m_Avatar; } }
    public PList<int> CombineIDs { get { return m_CombineIDs; } }

    public Game.Common.EEntityType EntityType { get { return m_EntityType; } }
    public string LastSkillName { get { return m_LastSkillName; } protected set { m_LastSkillName = value; } }
    public int LastSkillID { get { return m_LastSkillID; } protected set { m_LastSkillID = value; } }

    /// <summary>
    /// Intended way to build an entity: ID and type are set before Init so the avatar is named with
    /// the right ID.
    /// </summary>
    static public Entity Create(int id, EEntityType entityType)
    {
        Entity entity = new Entity();
        entity.m_ID = id;
        entity.m_EntityType = entityType;
        entity.Init();
        return entity;
    }

    /// <summary>
    /// Final returns the avatar to AvatarSpawnManager and releases the lists; the null assignment
    /// only clears this parameter, so callers must drop their own reference.
    /// </summary>
    static public void Destory(Entity entity)
    {
        if (entity == null)
        {
            GameLog.LogWarning("Entity::DestoryEntity entity is null");
            return;
        }

        entity.Final();
        entity = null;
    }

    public Entity() { }
    ~Entity() { }

    /// <summary>
    /// Acquires the avatar and resets movement, list and battle state. If anything throws, the
    /// error is logged with the ID and the fields not yet reached keep their default values.
    /// </summary>
    private void Init()
    {
        try
        {
            // A null avatar is logged and tolerated; the list and movement setup below still runs.
            m_Avatar = AvatarSpawnManager.Instance.CreateAvatar();
            if (m_Avatar != null)
            {
                m_Avatar.name = string.Format("Entity_{0}", ID);
                m_Avatar.Init();
                m_Avatar.SetLayer(10);
                // Hooked at creation so culling changes reach OnAvatarCullChange; nothing reaches
                // Lua until a callback is registered and m_pfnCullStateChange becomes positive.
                m_Avatar.FunOnCullVisibleChange = OnAvatarCullChange;
            }
            else
            {
                GameLog.LogWarning("AvatarSpawnManager:CreateAvatar faild");
            }

            m_MoveData = new MoveData();
            m_MoveProcess = null;
            // Defaults: 6 units per second and 360 degrees per second; Lua can change both later.
            m_MoveSpeed = 6.0f;
            m_RotateSpeed = 360.0f;

            m_Events = new PList<EntityEvent>();
            m_SkillTargetIDs = new PList<int>();
            m_CombineIDs = new PList<int>();
            m_OnSkillEnd = null;
            m_SkillLuaCallback = null;

            // Camp and index stay NONE until the Lua SetBattlePos and SetBattleIndex handlers set
            // them.
            m_BattleCamp = ECamps.ECT_NONE;
            m_BattleIndex = EBattlePosIndex.EBPI_NONE;
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:Init hit Exception {0} {1}", exception.ToString(), ID.ToString()));
        }
    }

    /// <summary>
    /// Tears down in dependency order. Skills are stopped first so SkillManager destroys each one
    /// while target lists still exist, and the avatar is unhooked from the cull callback before it
    /// is finalized and handed back. Lua registry references are not released here;
    /// ManualUnRegister handles those.
    /// </summary>
    private void Final()
    {
        try
        {
            if (m_Skills != null)
            {
                // StopAllSkills routes through StopSkill, which also empties the target and
                // combine lists before they are released.
                StopAllSkills();
                m_Skills.Release();
                m_Skills = null;
            }

            if (m_SkillTargetIDs != null)
            {
                m_SkillTargetIDs.Release();
                m_SkillTargetIDs = null;
            }

            if(m_CombineIDs != null)
            {
                m_CombineIDs.Release();
                m_CombineIDs = null;
            }

            m_SkillLuaCallback = null;
            m_OnSkillEnd = null;
            if (m_Events != null)
            {
                m_Events.Release();
                m_Events = null;
            }

            m_MoveProcess = null;
            if (m_MoveData != null)
            {
                m_MoveData = null;
            }

            if (m_Avatar != null)
            {
                // Detach first so the avatar cannot call back into this entity while it is being
                // finalized and returned to the pool.
                m_Avatar.FunOnCullVisibleChange = null;
                m_Avatar.Final();
                AvatarSpawnManager.Instance.DestoryAvatar(m_Avatar);
                m_Avatar = null;
            }

            m_OnEntityMove = null;
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:Final hit Exception {0} {1}", exception.ToString(), ID.ToString()));
        }
    }

    /// <summary>
    /// Per-frame tick with delta time t: advances the installed move and then every active skill.
    /// Exceptions are logged so one bad frame does not break the caller's loop.
    /// </summary>
    public void Update(float t)
    {
        try
        {
            if (m_MoveProcess != null)
            {
                // The process is copied first because it can replace m_MoveProcess itself, for
                // example when an end callback starts a new move. StopMove runs only if the same
                // delegate is still installed, so a move started from inside a callback survives.
                // Each method-group assignment creates a new delegate, so a newly installed
                // MoveInTimeProcess never equals the old one.
                Func<float, bool> process = m_MoveProcess;
                if (process.Invoke(t) == true && ReferenceEquals(process, m_MoveProcess))
                {
                    StopMove(true);
                    m_MoveProcess = null;
                }
            }

            if (m_Skills != null)
            {
                GameSkill skill = null;
                // Walks backwards because a skill's update can end it, and its end callback
                // removes it from m_Skills through StopSkill; lower indices stay valid after such
                // a removal. The null check stops the walk if the list was released during a
                // callback.
                for (int i = m_Skills.Size - 1; i >= 0; i--)
                {
                    if (m_Skills == null)
                    {
                        break;
                    }
                    skill = m_Skills[i];
                    if(skill != null)
                    {
                        skill.Update(t);
                    }
                }
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:Final hit Exception {0} {1}", exception.ToString(), ID.ToString()));
        }
    }

    /// <summary>
    /// Recreates the list with a warning when it is missing, e.g. after Final, so listeners added
    /// late are still stored.
    /// </summary>
    private void AddEvent(EntityEvent entityEvent)
    {
        if (m_Events == null)
        {
            m_Events = new PList<EntityEvent>();
            GameLog.LogWarning(string.Format("Entity m_Events is null {0}", ID));
        }
        m_Events.Add(entityEvent);
    }

    private void RemoveEvent(EntityEvent entityEvent)
    {
        if (m_Events != null)
        {
            m_Events.Remove(entityEvent);
        }
    }

    public void SetVisible(bool b)
    {
        if (Avatar != null)
        {
            Avatar.SetVisible(b);
        }
    }

    public void SetShadowVisible(bool isVisible)
    {
        if(Avatar != null)
        {
            Avatar.ShadowVisible = isVisible;
        }
    }

    /// <summary>
    /// Forwards the IDs and the loadNow flag to the avatar; with no avatar it only logs a warning.
    /// </summary>
    public void AddEquips(int[] equipIDs, bool loadNow)
    {
        try
        {
            if (m_Avatar == null)
            {
                GameLog.LogWarning("Entity::AddEquips m_Avatar is null");
                return;
            }

            m_Avatar.AddEquips(equipIDs, loadNow);
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:AddEquips hit Exception {0}", exception.ToString()));
        }
    }

    public void SetEquipBaseScale(int equipID,float baseScale)
    {
        if(m_Avatar != null)
        {
            m_Avatar.SetEquipBaseScale(equipID, baseScale);
        }
    }

    public void RemoveEquip(int id)
    {
        try
        {
            if (m_Avatar == null)
            {
                GameLog.LogWarning("Entity::RemoveEquips m_Avatar is null");
                return;
            }

            m_Avatar.RemoveEquip(id);
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:RemoveEquip hit Exception {0} {1}", exception.ToString(), id.ToString()));
        }
    }

    /// <summary>
    /// normalizeTime is the start point within the clip, defaulting to 0; fadeIn and autoNext pass
    /// straight to the avatar's state machine.
    /// </summary>
    public void PlayAnim(int subState, bool fadeIn, bool autoNext, float normalizeTime = 0.0f)
    {
        if (m_Avatar != null)
        {
            m_Avatar.SetAnimationState(subState, fadeIn, autoNext, normalizeTime);
        }
    }

    public void SetAnimSpeed(float speed)
    {
        if(m_Avatar != null)
        {
            m_Avatar.SetAnimSpeed(speed);
        }
    }

    public void PreloadAnim(int subState)
    {
        if (m_Avatar != null)
        {
            m_Avatar.PreloadAnimClip(subState);
        }
    }

    public void SetAnimGroup(int groupID)
    {
        if (m_Avatar != null)
        {
            m_Avatar.SetAnimGroup(groupID);
        }
    }

    public void PauseAnim(bool b)
    {
        if (m_Avatar != null)
        {
            m_Avatar.PauseAnim(b);
        }
    }

    public void SetMaterial(string matName, float lifeTime, EMaterialType matType)
    {
        if (m_Avatar != null)
        {
            m_Avatar.SetMaterial(matName, lifeTime, matType);
        }
    }

    public void RevertMaterial()
    {
        if (m_Avatar != null)
        {
            m_Avatar.RevertMaterial();
        }
    }

    public void SetLayer(int layer)
    {
        if (Avatar != null)
        {
            Avatar.SetLayer(layer);
        }
    }

    /// <summary>
    /// Plays a named effect on the avatar at the point named by attached for life seconds. A false
    /// return from the avatar and a missing avatar are only logged.
    /// </summary>
    public void PlayAvatarEffect(string name, string attached, float life)
    {
        try
        {
            if (m_Avatar != null)
            {
                bool isPlay = m_Avatar.PlayEffect(name, attached, life);
                if (isPlay == false)
                {
                    GameLog.LogWarning(string.Format("Entity::PlayAvatarEffect({0}, {1}, {2}) faild", name, attached, life));
                }
            }
            else
            {
                GameLog.LogWarning("Entity::PlayAvatarEffect faild avatar is null "+ name);
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:PlayAvatarEffect hit Exception {0} {1} {2} {3}", exception.ToString(), name, attached, life.ToString()));
        }
    }

    /// <summary>
    /// Spawns the effect through EffectManager, independent of the avatar, and moves it from one
    /// point to another. Its layer is copied from the avatar so it renders with the entity. Returns
    /// the effect GameObject's instance ID, or -1 when the effect could not be spawned or an
    /// exception was caught.
    /// </summary>
    public int PlayMoveEffect(string name, Vector3 from, Vector3 to, float life, float moveTime)
    {
        int instanceID = -1;
        try
        {
            GameObject goEffect = EffectManager.Instance.PlayEffect(name);
            if (goEffect != null)
            {
                instanceID = goEffect.GetInstanceID();
                EffectManager.Instance.Move(goEffect.transform, from, to, life, moveTime, null);
                if(Avatar != null && goEffect.layer != Avatar.GetLayer())
                {
                    Util.SetLayer(goEffect, Avatar.GetLayer(), true);
                }
            }
            else
            {
                GameLog.LogWarning(string.Format("Entity::PlayMoveEffect({0}) faild", name));
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:PlayMoveEffect hit Exception {0} {1} {2} {3} {4} {5}", exception.ToString(), name, from.ToString(), to.ToString(), life.ToString(), moveTime.ToString()));
        }

        return instanceID;
    }

    /// <summary>
    /// Same contract as PlayMoveEffect, but the effect is pinned at fixedPos and fixedRot for life
    /// seconds; returns the instance ID or -1.
    /// </summary>
    public int PlayFixedEffect(string name, Vector3 fixedPos, Quaternion fixedRot, float life)
    {
        int instanceID = -1;
        try
        {
            GameObject goEffect = EffectManager.Instance.PlayEffect(name);
            if (goEffect != null)
            {
                instanceID = goEffect.GetInstanceID();
                EffectManager.Instance.Fix(goEffect.transform, life, fixedPos, fixedRot, null);
                if(Avatar != null && goEffect.layer != Avatar.GetLayer())
                {
                    Util.SetLayer(goEffect, Avatar.GetLayer(), true);
                }
            }
            else
            {
                GameLog.LogWarning(string.Format("PlayFixedEffect PlayEffect({0}) faild", name));
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:PlayFixedEffect hit Exception {0} {1} {2} {3} {4}", exception.ToString(), name, fixedPos.ToString(), fixedRot.ToString(), life.ToString()));
        }

        return instanceID;
    }

    public void StopAvatarEffect(string name)
    {
        try
        {
            if(m_Avatar != null)
            {
                m_Avatar.StopEffect(name);
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:StopAvatarEffect hit Exception {0} {1}", exception.ToString(), name));
        }
    }

    public void StopAvatarAllEffects()
    {
        if (m_Avatar != null)
        {
            m_Avatar.StopAllEffects();
        }
    }

    private void SetEffectScale(string name, Vector3 scale)
    {
        if (m_Avatar != null)
        {
            m_Avatar.SetEffectScale(name, scale);
        }
    }

    public void SetColliderBox(Bounds box)
    {
        if (m_Avatar != null)
        {
            m_Avatar.SetColliderBox(box);
        }
    }

    public void RemoveColliderBox()
    {
        if (m_Avatar != null)
        {
            m_Avatar.RemoveColliderBox();
        }
    }

    /// <summary>
    /// Falls back to a unit cube size when there is no avatar, so callers always get a usable size.
    /// </summary>
    public Vector3 GetBoundSize()
    {
        return m_Avatar == null ? Vector3.one : m_Avatar.Bound.size;
    }

    /// <summary>
    /// Resolves a name in three ways. Battle joint names go to EntityManager's transform for this
    /// camp and index. The configured skill-target name gives the root of the first queued target,
    /// or this entity's own root when nothing is queued or the target no longer exists. Any other
    /// name is looked up on the avatar, with a warning when it is missing. The result is null when
    /// there is no avatar and the name is neither of the first two kinds.
    /// </summary>
    public Transform GetEntityTrans(string name)
    {
        
        if (GameHelper.IsBattleJoint(name))
        {
            return EntityManager.Instance.GetBattleTrans(name, m_BattleCamp, BattleIndex);
        }
        else if (GameConfig.SkillTargetName == name)
        {

            if (m_SkillTargetIDs != null && m_SkillTargetIDs.Count > 0)
            {
                int targetID = m_SkillTargetIDs[0];
                Entity target = EntityManager.Instance.GetEntity(targetID);
                if (target != null)
                {
                    return target.Root;
                }
                else
                {
                    return Root;
                }
            }
            else
            {
                return Root;
            }
        }
        else if (Avatar != null)
        {
            Transform trans = Avatar.GetTransform(name);
            if(trans == null)
            {
                Debug.LogWarning(string.Format("Entity:GetEntityTrans({0}) is null", name));
            }

            return trans;
        }

        return null;
    }

    /// <summary>
    /// Queues a target for the next cast. A duplicate ID is logged and ignored, so the list keeps
    /// the order of first insertion and index 0 stays the first target added.
    /// </summary>
    private void AddSkillTargetID(int entityID)
    {
        if (m_SkillTargetIDs == null)
        {
            m_SkillTargetIDs = new PList<int>();
            GameLog.LogWarning("AddTargetID m_TargetIDs is null");
        }
        if (m_SkillTargetIDs.Contains(entityID) == false)
        {
            m_SkillTargetIDs.Add(entityID);
        }
        else
        {
            GameLog.LogWarning(string.Format("AddTargetID target({0}) is in m_TargetIDs", entityID));
        }
    }

    /// <summary>
    /// Same de-duplication as AddSkillTargetID, applied to the combine list.
    /// </summary>
    private void AddCombine(int id)
    {
        if (m_CombineIDs == null)
        {
            m_CombineIDs = new PList<int>();
            GameLog.LogWarning("AddCombine m_CombineIDs is null");
        }
        if (m_CombineIDs.Contains(id) == false)
        {
            m_CombineIDs.Add(id);
        }
        else
        {
            GameLog.LogWarning(string.Format("AddCombine target({0}) is in m_TargetIDs", id));
        }
    }

    /// <summary>
    /// Creates a skill for this caster from resID and tags it with logicID, the key StopSkill,
    /// IsSkillCloseUp and SetSkillFastForwardTime later search by. The skill is then cast with the
    /// queued target IDs. A successful cast leaves the target list in place until some skill stops.
    /// A failed creation empties the list so stale targets do not carry over to the next attempt.
    /// </summary>
    public void CastSkill(int logicID, int resID,Action<GameSkill> endCallback)
    {
        try
        {
            GameSkill skill = SkillManager.Instance.CreateSkill(m_ID, resID,endCallback);
            if (skill == null)
            {
                m_SkillTargetIDs.Clear();
                GameLog.LogWarning("Entity::CastSkill m_CurSkill is null");
                return;
            }
            skill.LogicID = logicID;
            skill.Cast(m_SkillTargetIDs != null ? m_SkillTargetIDs.ToArray() : null);
            if (m_Skills == null)
            {
                m_Skills = new PList<GameSkill>();
            }
            m_Skills.Add(skill);
            // Diagnostic only, in debug builds: more than five concurrent skills on one entity is
            // logged but still allowed.
            if (Debug.isDebugBuild && m_Skills.Size > 5)
            {
                GameLog.LogWarning("Entity Skills more than 5");
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:CastSkill hit Exception {0} {1}", exception.ToString(), resID.ToString()));
        }
    }

    /// <summary>
    /// Only the first skill with a matching logicID decides. The answer is true when that skill is
    /// flagged close-up and also has a close-up event; it is false when no skill matches or none
    /// has been cast.
    /// </summary>
    public bool IsSkillCloseUp(int logicID)
    {
        if (m_Skills == null)
        {
            return false;
        }
        for (int i = 0; i < m_Skills.Size; i++)
        {
            if (m_Skills[i] != null && m_Skills[i].LogicID == logicID)
            {
                return m_Skills[i].IsCloseUp && m_Skills[i].HasCloseUpEvent();
            }
        }
        return false;
    }

    public void FastForwardSkill(GameSkill skill)
    {
        if (skill != null)
        {
            skill.FastForward();
        }
    }

    /// <summary>
    /// Applies the time to the first skill with a matching logicID. It needs m_Skills to exist,
    /// i.e. at least one earlier CastSkill.
    /// </summary>
    public void SetSkillFastForwardTime(int logicID, float time)
    {
        GameSkill skill = null;
        for (int i = 0; i < m_Skills.Size; i++)
        {
            if (m_Skills[i] != null && m_Skills[i].LogicID == logicID)
            {
                skill = m_Skills[i];
                break;
            }
        }
        if (skill != null)
        {
            skill.SetFastForwardTime(time);
        }
    }

    //强制停止技能
    private void StopSkill(int logicID)
    {
        try
        {
            // The target and combine lists and LastSkillName are shared by all skills, so stopping
            // any one skill empties them for every other skill still running.
            if (m_SkillTargetIDs != null)
            {
                m_SkillTargetIDs.Clear();
            }
            if (m_CombineIDs != null)
            {
                m_CombineIDs.Clear();
            }
            LastSkillName = string.Empty;
            // Only the first skill with this logicID is removed and handed to SkillManager to
            // destroy; when none matches, a warning is logged and the shared lists are still
            // cleared.
            GameSkill skill = null;
            for (int i = 0; i < m_Skills.Size; i++)
            {
                if(m_Skills[i] != null && m_Skills[i].LogicID == logicID)
                {
                    skill = m_Skills[i];
                    m_Skills.RemoveAt(i);
                    break;
                }
            }
            if(skill == null)
            {
                GameLog.LogWarning("Entity::StopSkill skill is null");
            }
            else
            {
                SkillManager.Instance.DestroySkill(skill);
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:StopSkill hit Exception {0}", exception.ToString()));
        }
    }

    /// <summary>
    /// Keeps stopping the skill at index 0. StopSkill searches from the front, so it removes
    /// exactly that entry, and null entries are dropped directly. The list therefore shrinks on
    /// every pass, and each removed skill is destroyed through SkillManager.
    /// </summary>
    private void StopAllSkills()
    {
        if (m_Skills == null) return;
        while (m_Skills.Size != 0)
        {
            if (m_Skills[0] != null)
            { 
                StopSkill(m_Skills[0].LogicID);
            }
            else m_Skills.RemoveAt(0);
        }
        m_Skills.Clear();
    }

    public void OnSkillEventsBegin(int index)
    {
    }

    /// <summary>
    /// Forwards the fixed value 0 to the Lua skill-event handler, if the last Lua CastSkill bound
    /// one.
    /// </summary>
    public void MakeDamage(int index, int[] targets)
    {
        if (m_SkillLuaCallback != null)
        {
            m_SkillLuaCallback(0);
        }
    }

    /// <summary>
    /// Builds a ground point at x and z. y is the terrain height from SimpleWorld when the spot is
    /// not blocked, and stays 0 when it is blocked.
    /// </summary>
    private Vector3 GetHeightPos(float x, float z)
    {
        Vector3 v = Vector3.zero;
        v.x = x;
        v.z = z;
        if (SimpleWorld.Instance.IsBlocked(v) == false)
        {
            v.y = SimpleWorld.Instance.GetHeightByPos(v);
        }
        return v;
    }

    /// <summary>
    /// Order matters: the move listener is notified first, while Pos still holds the old value,
    /// then the logical position and the avatar are updated.
    /// </summary>
    public void SetPositon(Vector3 pos)
    {
        if (m_OnEntityMove != null)
        {
            m_OnEntityMove.Invoke(this, pos);
        }
        m_Pos = pos;
        if (m_Avatar != null)
        {
            m_Avatar.SetPostion(pos);
        }
    }

    /// <summary>
    /// Snaps to terrain height through GetHeightPos, so a blocked spot is placed at y 0.
    /// </summary>
    public void SetPositonXZ(float x, float z)
    {
        Vector3 v = GetHeightPos(x, z);
        SetPositon(v);
    }

    /// <summary>
    /// Wraps the yaw into 0 to 360 before applying it to the avatar. For example -90 becomes 270
    /// and 725 becomes 5, while 360 itself is kept because the upper loop uses a strict comparison.
    /// </summary>
    public void SetRotation(float r)
    {
        m_Rotate = r;
        while (m_Rotate > 360)
        {
            m_Rotate -= 360;
        }
        while (m_Rotate < 0)
        {
            m_Rotate += 360;
        }

        if (m_Avatar != null)
        {
            m_Avatar.EulerAngle(m_Rotate);
        }
    }

    /// <summary>
    /// Turns to face the target on the ground plane and ignores height. The yaw is measured from +Z
    /// toward +X: acos(z / length) gives the size of the angle and the sign of x gives its side. A
    /// target one unit along +X gives 90 degrees; one unit along -Z gives -180, which SetRotation
    /// wraps to 180. A target at the same x and z leaves the yaw unchanged.
    /// </summary>
    public void LookAt(Vector3 targetPos)
    {
        float x = targetPos.x - m_Pos.x;
        float z = targetPos.z - m_Pos.z;

        if (x == 0 && z == 0)
        {
            return;
        }
        float cos = z / Mathf.Sqrt(x * x + z * z);
        float angle = Mathf.Acos(cos) * (x > 0 ? 1 : -1);
        SetRotation((180 / Mathf.PI) * angle);
    }

    public void SetScale(Vector3 scale)
    {
        m_Scale = scale;
        if (Avatar != null)
        {
            Avatar.SetScale(m_Scale);
        }
    }

    public Vector3 GetScale()
    {
        return m_Scale;
    }

    /// <summary>
    /// Starts free movement in a fixed direction. The run animation plays, the entity faces the
    /// direction, and a process is installed that never reports completion, so it runs until
    /// MoveDirEnd, StopMove or another move replaces it. Each frame it steps speed times t along
    /// the direction. A step is skipped when the target is blocked or off the grid, so the entity
    /// waits in place but keeps trying. A zero x and z normalizes to the zero vector and the entity
    /// stays where it is.
    /// </summary>
    public void MoveDirStart(float x, float z)
    {
        try
        {
            if (m_Avatar != null)
            {
                m_Avatar.SetAnimationState(DefaultAnimRun, true, true, 0.0f);
            }
            Vector3 dir = new Vector3(x, 0, z);
            dir.Normalize();
            LookAt(m_Pos + dir);  
            m_MoveProcess = (t) =>
            {
                Vector3 d = m_Pos + dir * (m_MoveSpeed * t);
                if (SimpleWorld.Instance.IsBlocked(d) == false)
                {
                    int gridIndex = SimpleWorld.Instance.GetIndexByPos(d);
                    if (gridIndex >= 0)
                    {
                        d = GetHeightPos(d.x, d.z);
                        SetPositon(d);
                    }
                }
                return false;
            };
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveDirStart hit Exception {0} {1} {2}", exception.ToString(), x.ToString(), z.ToString()));
        }
    }

    /// <summary>
    /// Clears the data and process through StopMove and returns to the idle animation; any pending
    /// path callback is dropped without being called.
    /// </summary>
    public void MoveDirEnd()
    {
        StopMove(true);
        if (m_Avatar != null)
        {
            m_Avatar.SetAnimationState(DefaultAnimIdle, true, true, 0.0f);
        }
        m_MoveProcess = null;
    }

    /// <summary>
    /// Wanders until stopped. The initial heading comes from two random integers between -180 and
    /// 179. Each frame adds t times a random integer from the int overload of Random.Range, which
    /// yields -1 or 0, to each component, then renormalizes, faces the new heading and steps as
    /// MoveDirStart does. When the step is blocked the entity holds its position this frame and the
    /// heading changes for the next.
    /// </summary>
    public void MoveRandom()
    {
        try
        {
            if (m_Avatar != null)
            {
                m_Avatar.SetAnimationState(DefaultAnimRun, true, true, 0.0f);
            }

            Vector3 dir = new Vector3(UnityEngine.Random.Range(-180, 180), 0, UnityEngine.Random.Range(-180, 180));
            m_MoveProcess = (t) =>
            {
                dir += new Vector3(UnityEngine.Random.Range(-1, 1) * t, 0, UnityEngine.Random.Range(-1, 1) * t);
                dir.Normalize();
                LookAt(m_Pos + dir);

                Vector3 d = m_Pos + dir * (m_MoveSpeed * t);
                if (SimpleWorld.Instance.IsBlocked(d) == false)
                {
                    int gridIndex = SimpleWorld.Instance.GetIndexByPos(d);
                    if (gridIndex >= 0)
                    {
                        d = GetHeightPos(d.x, d.z);
                        SetPositon(d);
                    }
                }
                else
                {
                    // Picks a new heading for the next frame when the step is blocked: the
                    // reflected direction if its step is free, otherwise the reverse of it.
                    Vector3 dir2 = Vector3.Reflect(dir, Vector3.up);
                    Vector3 d2 = m_Pos + dir2 * (m_MoveSpeed * t);
                    if (SimpleWorld.Instance.IsBlocked(d2) == false)
                    {
                        dir = dir2;
                    }
                    else
                    {
                        dir = -dir2;
                    }
                }
                // Always false, so the wander only ends through MoveRandomStop or another move
                // taking over.
                return false;
            };
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveDirStart hit Exception,{0}", exception.ToString()));
        }
    }

    public void MoveRandomStop()
    {
        StopMove(true);
        if (m_Avatar != null)
        {
            m_Avatar.SetAnimationState(DefaultAnimIdle, true, true, 0.0f);
        }
        m_MoveProcess = null;
    }

    /// <summary>
    /// Asks PathManagerEx for a path from the current position to x, z with y 0 and handles the
    /// result in its callback. A null or single-point path, or a path whose two ends are already
    /// within range of each other, completes at once: callback is called and nothing moves.
    /// Otherwise the path is loaded into MoveData and MoveAtSpeedProcess takes over with the run
    /// animation playing. callback fires when the entity arrives.
    /// </summary>
    public void MoveToStart(float x, float z,float range, Action callback)
    {
        try
        {
            Vector3 v = Vector3.zero;
            v.x = x;
            v.z = z;
            PathManagerEx.Instance.MoveToPosition(m_Pos, v, (arr) =>
            {
                if (arr == null || arr.Length == 1)
                {
                    if (callback != null) callback();
                    return;
                }
                // Compares the straight-line gap between the path's ends, not the path length. For
                // example, with range 2 and ends at (0,0,0) and (1.5,0,0), the gap 1.5 is within
                // range, so the move completes without moving.
                if (Vector3.Distance(arr[0], arr[arr.Length-1]) <= range)
                {
                    if (callback != null) callback();
                    return;
                }

                // Resets the shared data, so the previous move's end callback is discarded without
                // firing before the new path and callback are stored.
                StopMove(false);
                if (m_MoveData == null)
                {
                    m_MoveData = new MoveData();
                }
                m_MoveData.m_Range = range;
                m_MoveData.m_MoveTime = 0.0f;
                m_MoveData.m_ArrivedTime = 0;
                m_MoveData.m_LookAt = true;
                m_MoveData.SetPoints(arr);
                m_MoveData.m_MoveEndCallback = callback;
                m_MoveProcess = MoveAtSpeedProcess;
                if (m_Avatar != null)
                {
                    m_Avatar.SetAnimationState(DefaultAnimRun, true, true, 0.0f);
                }
            });
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveToStart hit Exception {0} {1} {2} {3}", exception.ToString(), x.ToString(), z.ToString(), range.ToString()));
        }
    }

    /// <summary>
    /// Moves in a straight line to targetPos over time seconds, driven by MoveInTimeProcess.
    /// Already standing exactly on the target calls callback at once. lookAt keeps the heading
    /// toward the target, and useHeight snaps each step to terrain.
    /// </summary>
    public void MoveInTime(float time,Vector3 targetPos, bool lookAt, bool useHeight,AnimationLine animLine, Action callback)
    {
        try
        {
            if (m_Pos == targetPos)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            if (m_MoveData == null)
            {
                m_MoveData = new MoveData();
            }

            m_MoveData.m_MoveTime = 0.0f;
            m_MoveData.m_UseHeight = useHeight;
            m_MoveData.m_ArrivedTime = time;
            m_MoveData.m_LookAt = lookAt;
            // Two points: SetPoints gives the first a heading toward the target and the last the
            // same heading. Points closer than MoveData.ms_MinDis collapse into a single end
            // point, so the process places the entity at the target on its first tick.
            Vector3[] points = new Vector3[]
            {
                m_Pos,
                targetPos,
            };
            m_MoveData.SetPoints(points);
            m_MoveData.m_MoveEndCallback = callback;
            m_MoveProcess = MoveInTimeProcess;
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveInTime hit Exception {0}", exception.ToString()));
        }
    }

    /// <summary>
    /// Resets the shared move data, which drops any pending end callback without calling it, and
    /// uninstalls the process; the entity stays where it is.
    /// </summary>
    public void StopMove(bool arrived)
    {
        if (m_MoveData != null)
        {
            m_MoveData.Reset();
        }
        m_MoveProcess = null;
    }

    /// <summary>
    /// Follows the loaded path at m_MoveSpeed. The frame's distance budget s is spent across
    /// segments. For example, with speed 6 and t 0.5, s is 3. Standing 0.5 into a 2-unit segment A:
    /// 3 + 0.5 &gt;= 2, so 1.5 is spent, the index moves to B and the offset resets. B is 4 long:
    /// 1.5 &lt; 4, so the offset becomes 1.5 and the position is B plus (C - B) times 1.5/4.
    /// Returns true once arrived, and Update then stops the move.
    /// </summary>
    private bool MoveAtSpeedProcess(float t)
    {
        if (m_MoveData == null || m_MoveData.IsEmpty() == true)
        {
            return true;
        }

        bool arrived = false;
        try
        {
            float s = m_MoveSpeed * t;
            MovePoint p = null;
            float curDis;
            // The loop never goes past the last point; reaching it means the whole path has been
            // consumed.
            while (m_MoveData.m_PointIndex < m_MoveData.m_MovePoints.Size - 1)
            {
                p = m_MoveData.GetCurPoint();
                curDis = p.m_DisToNext;
                if (s + m_MoveData.m_PointDis >= curDis)
                {
                    s -= (curDis - m_MoveData.m_PointDis);
                    m_MoveData.m_PointDis = 0.0f;
                    m_MoveData.m_PointIndex++;
                }
                else
                {
                    m_MoveData.m_PointDis += s;
                    break;
                }
            }

            // Arrival means the last point is reached, or, when a range was set, being within that
            // range of it. Idle plays and the stored callback fires before this frame's position
            // is applied below.
            if (m_MoveData.Arrived() == true)
            {
                if (m_Avatar != null)
                {
                    m_Avatar.SetAnimationState(DefaultAnimIdle, true, true, 0.0f);
                }
                if (m_MoveData.m_MoveEndCallback != null)
                {
                    m_MoveData.m_MoveEndCallback();
                }

                arrived = true;
            }
            else
            {
                // Blends from the current yaw toward the current segment's heading by the fraction
                // of the segment covered. Because m_Rotate is updated every frame, the turn
                // compounds, and it reaches the heading at the end of the segment, when the
                // fraction nears 1.
                if (m_MoveData.m_LookAt)
                {
                    float dstRot = m_MoveData.GetCurPoint().m_Rotate;
                    MovePoint point = m_MoveData.GetCurPoint();
                    MovePoint nextPoint = m_MoveData.GetNextPoint();
                    
                    Vector3.Distance(point.m_Point, nextPoint.m_Point);
                    float percent = m_MoveData.m_PointDis / point.m_DisToNext;
                    float rot = Mathf.LerpAngle(m_Rotate, dstRot, percent);

                    SetRotation(rot);
                }
            }

            // The interpolated point is always applied. It is snapped to terrain height only when
            // it is unblocked and on the grid; otherwise it keeps the path's own y.
            Vector3 v = m_MoveData.GetPosition();
            if (SimpleWorld.Instance.IsBlocked(v) == false)
            {
                int gridIndex = SimpleWorld.Instance.GetIndexByPos(v);
                if (gridIndex >= 0)
                {
                    v = GetHeightPos(v.x, v.z);
                }
            }
            SetPositon(v);
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveAtSpeedProcess hit Exception {0}", exception.ToString()));
        }

        return arrived;
    }

    /// <summary>
    /// Linear timed move from the first point to the last. Elapsed time builds up in m_MoveTime,
    /// and the fraction elapsed / duration drives the lerp. For example, with a 2-second move and
    /// 0.5 s elapsed, t1 is 0.25 and the entity stands a quarter of the way. A duration of zero or
    /// less counts as arrived on the first tick. On arrival the entity is placed exactly on the
    /// last point and the callback fires.
    /// </summary>
    protected bool MoveInTimeProcess(float t)
    {
        if (m_MoveData == null || m_MoveData.m_MovePoints == null)
        {
            GameLog.LogWarning("MoveInTimeProcess m_MoveData error");
            return true;
        }

        m_MoveData.m_MoveTime += t;
        // Arrival is decided before the position is computed, so the final frame lands exactly on
        // the end point instead of at a fraction near 1.
        bool reachDest = m_MoveData.m_ArrivedTime <= 0.0f ? true : (m_MoveData.m_MoveTime >= m_MoveData.m_ArrivedTime);
        try
        {
            if (!reachDest)
            {
                MovePoint firstPoint = m_MoveData.GetFirstPoint();
                MovePoint lastPoint = m_MoveData.GetLastPoint();
                if (firstPoint != null && lastPoint != null)
                {
                    Vector3 p1 = firstPoint.m_Point;
                    Vector3 p2 = lastPoint.m_Point;
                    float t1 = m_MoveData.m_MoveTime / m_MoveData.m_ArrivedTime;

                    Vector3 target = Vector3.Lerp(p1, p2, t1);

                    if (m_MoveData.m_UseHeight == true)
                    {
                        target = GetHeightPos(target.x, target.z);
                    }
                    SetPositon(target);

                    if (m_MoveData.m_LookAt == true)
                    {
                        // The start point's heading points at the target, so the entity faces its
                        // destination for the whole move.
                        SetRotation(firstPoint.m_Rotate);
                    }
                }
                else
                {
                    GameLog.LogWarning("MoveInTimeProcess getPoint error");
                }
            }
            else
            {
                MovePoint lastPoint = m_MoveData.GetLastPoint();
                if (lastPoint != null)
                {
                    Vector3 target = lastPoint.m_Point;
                    if (m_MoveData.m_UseHeight == true)
                    {
                        target = GetHeightPos(target.x, target.z);
                    }
                    SetPositon(target);

                    if (m_MoveData.m_LookAt == true)
                    {
                        SetRotation(lastPoint.m_Rotate);
                    }
                }
                else
                {
                    GameLog.LogWarning("MoveInTimeProcess getPoint error");
                }

                if (m_MoveData.m_MoveEndCallback != null)
                {
                    m_MoveData.m_MoveEndCallback();
                }
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveInTimeProcess hit Exception {0}", exception.ToString()));
        }

        return reachDest;
    }

    /// <summary>
    /// Moves to targetPos and turns to rot over time seconds, by the shortest way round. The start
    /// yaw is set to the current yaw. The end yaw is the current yaw plus the signed difference
    /// folded into the range -180 to 180, lower end excluded. For example, from 350 to 10 the
    /// difference -340 folds to +20, the end becomes 370, and SetRotation wraps that to 10 when
    /// applied.
    /// </summary>
    public void MoveLerp(float time, Vector3 targetPos, float rot, Action callback)
    {
        try
        {
            if (m_MoveData == null)
            {
                m_MoveData = new MoveData();
            }

            m_MoveData.m_MoveTime = 0.0f;
            m_MoveData.m_ArrivedTime = time;
            m_MoveData.m_LookAt = false;
            Vector3[] points = new Vector3[]
            {
                m_Pos,
                targetPos,
            };
            m_MoveData.SetPoints(points);

            MovePoint point = null;
            point = m_MoveData.GetFirstPoint();
            if(point != null)
            {
                point.m_Rotate = m_Rotate;
            }

            point = m_MoveData.GetLastPoint();
            if (point != null)
            {
                float dis = rot - m_Rotate;
                while (dis > 180)
                {
                    dis -= 360;
                }
                while (dis <= -180)
                {
                    dis += 360;
                }
                point.m_Rotate = m_Rotate + dis;
            }
            
            m_MoveData.m_MoveEndCallback = callback;
            m_MoveProcess = MoveLerpProcess;
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveLerp hit Exception {0}", exception.ToString()));
        }
    }

    /// <summary>
    /// Like MoveInTimeProcess but with no terrain snapping, and the yaw is interpolated linearly
    /// between the stored start and end angles along with the position.
    /// </summary>
    protected bool MoveLerpProcess(float t)
    {
        if (m_MoveData == null || m_MoveData.m_MovePoints == null)
        {
            GameLog.LogWarning("MoveLerpProcess m_MoveData error");
            return true;
        }

        m_MoveData.m_MoveTime += t;
        bool reachDest = m_MoveData.m_ArrivedTime <= 0.0f ? true : (m_MoveData.m_MoveTime >= m_MoveData.m_ArrivedTime);
        try
        {
            if (!reachDest)
            {
                MovePoint firstPoint = m_MoveData.GetFirstPoint();
                MovePoint lastPoint = m_MoveData.GetLastPoint();
                if(firstPoint != null && lastPoint != null)
                {
                    float t1 = m_MoveData.m_MoveTime / m_MoveData.m_ArrivedTime;
                    Vector3 p1 = firstPoint.m_Point;
                    Vector3 p2 = lastPoint.m_Point;
                    Vector3 target = Vector3.Lerp(p1, p2, t1);
                    SetPositon(target);

                    float rot = Mathf.Lerp(firstPoint.m_Rotate, lastPoint.m_Rotate, t1);
                    SetRotation(rot);
                }
                else
                {
                    GameLog.LogWarning("MoveLerpProcess getPoint Error");
                }
            }
            else
            {
                MovePoint lastPoint = m_MoveData.GetLastPoint();
                if (lastPoint != null)
                {
                    SetPositon(lastPoint.m_Point);
                    SetRotation(lastPoint.m_Rotate);
                }
                else
                {
                    GameLog.LogWarning("MoveLerpProcess getPoint Error");
                }

                if (m_MoveData.m_MoveEndCallback != null)
                {
                    m_MoveData.m_MoveEndCallback();
                }
            }
        }
        catch (System.Exception exception)
        {
            GameLog.LogError(string.Format("Entity:MoveLerpProcess hit Exception {0}", exception.ToString()));
        }

        return reachDest;
    }

    /// <summary>
    /// Restores the pose stored by the Lua SetBattlePos handler; SetPositon notifies the move
    /// listener as usual.
    /// </summary>
    public void ResetBattlePos()
    {
        SetPositon(m_SpawnPos);
        SetRotation(m_SpawnRot);
    }

    /// <summary>
    /// One path vertex: its position, the length of the segment to the next vertex (0 for the last)
    /// and the heading in degrees used when facing along the path.
    /// </summary>
    public class MovePoint
    {
        public Vector3 m_Point;
        public float m_DisToNext;
        public float m_Rotate;

        public MovePoint(Vector3 p)
        {
            m_Point = p;
            m_DisToNext = 0.0f;
        }

        /// <summary>
        /// Same heading formula as Entity.LookAt, but a zero offset stores 0 instead of keeping the
        /// previous value.
        /// </summary>
        public void LookAtRotate(Vector3 target)
        {
            float x = target.x - m_Point.x;
            float z = target.z - m_Point.z;

            if (x == 0 && z == 0)
            {
                m_Rotate = 0.0f;
                return;
            }
            float cos = z / Mathf.Sqrt(x * x + z * z);
            float angle = Mathf.Acos(cos) * (x > 0 ? 1 : -1);
            m_Rotate = (180 / Mathf.PI) * angle;
        }
    }

    /// <summary>
    /// State of one move. m_PointIndex is the current segment's start vertex and m_PointDis the
    /// distance already covered along it. m_MoveTime and m_ArrivedTime serve the timed and lerp
    /// moves, m_Range the early-arrival test, and m_MoveEndCallback fires once on arrival.
    /// </summary>
    public class MoveData
    {
        public bool m_LookAt;
        public bool m_UseHeight;
        public float m_Range;
        public float m_MoveTime;
        public float m_ArrivedTime;//秒
        public int m_PointIndex;
        public float m_PointDis;
        public System.Action m_MoveEndCallback;

        public PList<MovePoint> m_MovePoints;

        /// <summary>
        /// Consecutive input points closer than this collapse during SetPoints, which keeps every
        /// segment's length above zero for the divisions in GetPosition.
        /// </summary>
        public static float  ms_MinDis = 0.01f;
        public MoveData()
        {
            Reset();
        }

        /// <summary>
        /// Returns the point list when the finalizer runs; Reset and SetPoints reuse the same list
        /// instance until then.
        /// </summary>
        ~MoveData()
        {
            if (m_MovePoints != null)
            {
                m_MovePoints.Release();
            }
        }

        public bool IsEmpty()
        {
            if(m_MovePoints == null)
            {
                return true;
            }
            return m_MovePoints.Size == 0;
        }

        /// <summary>
        /// Out-of-range indices return null instead of throwing, so GetNextPoint at the last vertex
        /// yields null.
        /// </summary>
        public MovePoint GetPoint(int index)
        {
            if (m_MovePoints == null) return null;
            if (index < 0 || index >= m_MovePoints.Size) return null;
            return m_MovePoints[index];
        }

        public MovePoint GetCurPoint()
        {
            return GetPoint(m_PointIndex);
        }

        public MovePoint GetNextPoint()
        {
            return GetPoint(m_PointIndex + 1);
        }

        public MovePoint GetFirstPoint()
        {
            if(m_MovePoints == null || m_MovePoints.Size == 0)
            {
                return null;
            }

            return m_MovePoints[0];
        }

        public MovePoint GetLastPoint()
        {
            if (m_MovePoints == null || m_MovePoints.Size == 0)
            {
                return null;
            }

            return m_MovePoints[m_MovePoints.Size - 1];
        }

        /// <summary>
        /// Interpolates along the current segment: start + (next - start) * covered / length. On
        /// the last vertex it returns that vertex. With no current point it logs and returns the
        /// origin.
        /// </summary>
        public Vector3 GetPosition()
        {
            MovePoint point = GetCurPoint();
            if (point == null)
            {
                GameLog.LogWarning("MoveData::GetPosition CurPoint is null");
                return Vector3.zero;
            }

            if (m_PointIndex == m_MovePoints.Size - 1)
            {
                return m_MovePoints[m_MovePoints.Size - 1].m_Point;
            }
            return point.m_Point + (m_MovePoints[m_PointIndex + 1].m_Point - point.m_Point) * m_PointDis / point.m_DisToNext;
        }

        /// <summary>
        /// Empty data counts as arrived. With a positive range the move ends early once the
        /// interpolated position is within range of the last point. For example, with range 1, last
        /// point (10,0,0) and current position (9.5,0,0), the distance 0.5 ends the move.
        /// </summary>
        public bool Arrived()
        {
            if (!IsEmpty())
            {
                if (m_PointIndex == m_MovePoints.Size - 1)
                {
                    return true;
                }
                if (m_Range > 0.0f)
                {
                    MovePoint p = GetLastPoint();
                    if (p == null)
                    {
                        return true;
                    }

                    return Vector3.Distance(GetPosition(), p.m_Point) <= m_Range;
                }
                return m_PointIndex == m_MovePoints.Size - 1;
            }
            return true;
        }

        /// <summary>
        /// Builds vertices from the raw points, keeping a point only if it is at least ms_MinDis
        /// from the last kept one; the final input point is always added as the end vertex. For
        /// example, with (0,0,0), (0,0,0.005), (0,0,4), the middle point is skipped, (0,0,0) gets
        /// length 4 and heading 0, and (0,0,4) is appended with the heading from (0,0,0.005), also
        /// 0. Fewer than two points leave the existing data untouched.
        /// </summary>
        public void SetPoints(Vector3[] points)
        {
            if(points == null || points.Length < 2)
            {
                return;
            }

            if (m_MovePoints == null)
            {
                GameLog.LogWarning("MoveData::SetPoints m_MovePoints is null");
                m_MovePoints = new PList<MovePoint>();
            }
            else
            {
                m_MovePoints.Clear();
            }

            m_PointIndex = 0;
            m_PointDis = 0;
            Vector3 lastP = points[0];
            Vector3 curP = points[0];
            float dis = 0.0f;
            int index;
            
            for (index = 0; index < points.Length - 1; index++)
            {
                curP = points[index + 1];
                dis = Vector3.Distance(curP, lastP);
                if(dis < ms_MinDis)
                {
                    continue;
                }

                MovePoint point = new MovePoint(lastP);
                point.m_DisToNext = dis;
                point.LookAtRotate(curP);
                m_MovePoints.Add(point);
                lastP = curP;
            }

            lastP = points[points.Length-2];
            dis = Vector3.Distance(curP, lastP);
            MovePoint p3 = new MovePoint(curP);
            p3.m_DisToNext = 0.0f;
            // Heading for the end vertex: facing along the direction from the second-to-last input
            // point to the last one, as if continuing past the end.
            p3.LookAtRotate(curP + curP - lastP);
            m_MovePoints.Add(p3);
        }

        /// <summary>
        /// Clears the vertices but keeps the list instance, and drops the end callback without
        /// calling it; the constructor relies on this to create the list.
        /// </summary>
        public void Reset()
        {
            m_UseHeight = false;
            m_LookAt = false;
            m_Range = 0.0f;
            m_MoveTime = 0.0f;
            m_ArrivedTime = 0.0f;
            if (m_MovePoints != null)
            {
                m_MovePoints.Clear();
            }
            else
            {
                m_MovePoints = new PList<MovePoint>();
            }
            m_PointIndex = 0;
            m_PointDis = 0;
            m_MoveEndCallback = null;
        }
    }

    /// <summary>
    /// Base record for Lua listeners; m_Type lets RemoveListener pick the matching subclass.
    /// </summary>
    public class EntityEvent
    {
        public EEntityEventType m_Type;
    }

    /// <summary>
    /// Trigger listener with a radius and a Lua registry key. OnEvent calls the Lua function with
    /// the two entities; a key of 0 disables it.
    /// </summary>
    public class LuaTriggerEvent : EntityEvent
    {
        public float m_Radius;
        public int m_LuaCallback;

        public void OnEvent(Entity self, Entity other)
        {
            if (m_LuaCallback != 0)
            {
                // Stack order: function, then self, then other, called with two arguments and no
                // results. A Lua error is logged and its message popped so the stack stays
                // balanced.
                ILuaState lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(LibCore.LUA_REGISTRYINDEX, m_LuaCallback);
                self.PushThis();
                other.PushThis();
                var ret = lua.PCall(2, 0, 0);
                if (ret != UniLua.ThreadStatus.LUA_OK)
                {
                    Debug.LogError(lua.ToString(-1));
                    lua.Pop(1);
                }
            }
        }
    }

    /// <summary>
    /// Lua registry keys; a positive value means a live reference, and -1 or 0 means none is held.
    /// m_pfnSkillEndSet tracks end callbacks of skills that have not finished yet.
    /// </summary>
    private int m_pfnCullStateChange;
    private int m_pfnMoveToCb;
    private int m_pfnSkillEvent;
    private HashSet<int> m_pfnSkillEndSet;

    /// <summary>
    /// Unhooks the avatar's cull callback before the base class releases Lua state, so culling
    /// changes no longer call into Lua.
    /// </summary>
    public override void UnrefLua()
    {
        if (m_Avatar != null)
        {
            m_Avatar.FunOnCullVisibleChange = null;
        }
        base.UnrefLua();
    }

    /// <summary>
    /// Releases every registry reference this entity holds: the cull callback, a pending move
    /// callback, the skill event function, and the end functions of skills that never finished.
    /// </summary>
    override protected void ManualUnRegister()
    {
        base.ManualUnRegister();

        if (m_pfnCullStateChange > 0)
        {
            _Lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, m_pfnCullStateChange);
            m_pfnCullStateChange = -1;
        }

        UnRefMoveCb();

        LuaBase.UnBind(ref m_pfnSkillEvent);
        if(m_pfnSkillEndSet != null)
        {
            foreach (int pfnEndSkill in m_pfnSkillEndSet)
            {
                _Lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, pfnEndSkill);
            }
            m_pfnSkillEndSet = null;
        }
    }
    
    /// <summary>
    /// Releases the stored move callback and marks it empty; each move handler calls this before
    /// storing a new one, so only one is held at a time.
    /// </summary>
    private void UnRefMoveCb()
    {
        if (m_pfnMoveToCb > 0)
        {
            _Lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, m_pfnMoveToCb);
            m_pfnMoveToCb = -1;
        }
    }

    /// <summary>
    /// Maps Lua method names to static handlers; some names differ from the handlers, such as
    /// SetPosXYZ to Lua_SetPosition and SetShadow to Lua_SetShadowTypeAndRadius.
    /// </summary>
    override protected void ManualRegister()
    {
        base.ManualRegister();
        AddFunction("SetID", Lua_SetID);
        AddFunction("GetID", Lua_GetID);
        AddFunction("GetRoot", Lua_GetRoot);
        AddFunction("SetTag", Lua_SetTag);
        AddFunction("SetLayer", Lua_SetLayer);

        AddFunction("SetVisible", Lua_SetVisible);
        AddFunction("SetShadowVisible", Lua_SetShadowVisible);
        AddFunction("AddEquips", Lua_AddEquips);
        AddFunction("RemoveEquip", Lua_RemoveEquip);
        AddFunction("SetEquipBaseScale", Lua_SetEquipBaseScale);
        AddFunction("PlayAnim", Lua_PlayAnim);
        AddFunction("SetAnimGroup", Lua_SetAnimGroup);
        AddFunction("PreloadAnim", Lua_PreloadAnim);
        AddFunction("PauseAnim", Lua_PauseAnim);
        AddFunction("SetMaterial", Lua_SetMaterial);
        AddFunction("RevertMaterial", Lua_RevertMaterial);
        AddFunction("PlayAvatarEffect", Lua_PlayAvatarEffect);
        AddFunction("StopAvatarEffect", Lua_StopAvatarEffect);
        AddFunction("StopAvatarAllEffects", Lua_StopAvatarAllEffects);
        AddFunction("SetEffectScale", Lua_SetEffectScale);

        AddFunction("SetCollider", Lua_SetCollider);
        AddFunction("RemoveCollider", Lua_RemoveCollider);
        AddFunction("GetBoundSize", Lua_GetBoundSize);

        AddFunction("CastSkill", Lua_CastSkill);
        AddFunction("StopSkill", Lua_StopSkill);
        AddFunction("IsSkillCloseUp", Lua_IsSkillCloseUp);
        AddFunction("FastForwardSkill", Lua_FastForwardSkill);
        AddFunction("StopAllSkills", Lua_StopAllSkills);
        AddFunction("AddSkillTarget", Lua_AddSkillTarget);
        AddFunction("AddSkillCombine", Lua_AddSkillCombine);
        AddFunction("SetSkillName", Lua_SetSkillName);
        AddFunction("SetSkillID", Lua_SetSkillID);

        AddFunction("SetBattlePos", Lua_SetBattlePos);
        AddFunction("SetBattleIndex", Lua_SetBattleIndex);

        AddFunction("MoveTo", Lua_MoveTo);
        AddFunction("MoveInTime", Lua_MoveInTime);
        AddFunction("MoveDirStart", Lua_MoveDirStart);
        AddFunction("MoveDirEnd", Lua_MoveDirEnd);
        AddFunction("MoveLerp", Lua_MoveLerp);
        AddFunction("StopMove", Lua_StopMove);
        
        AddFunction("LookAt", Lua_LookAt);
        AddFunction("SetPosXYZ", Lua_SetPosition);
        AddFunction("SetPosXZ", Lua_SetPositionXZ);
        AddFunction("GetPosition", Lua_GetPosition);

        AddFunction("SetScale", Lua_SetScale);
        AddFunction("GetScale", Lua_GetScale);

        AddFunction("SetSpeed", Lua_SetSpeed);
        AddFunction("GetSpeed", Lua_GetSpeed);
        AddFunction("SetRotation", Lua_SetRotation);
        AddFunction("GetRotation", Lua_GetRotation);
        AddFunction("SetRotateSpeed", Lua_SetRotateSpeed);
        AddFunction("GetRotateSpeed", Lua_GetRotateSpeed);
        AddFunction("GetTransPosAndRot", Lua_GetTransPosAndRot);

        AddFunction("SetShadow", Lua_SetShadowTypeAndRadius);
        AddFunction("GetShadowType", Lua_GetShadowType);
        AddFunction("GetShadowRadius", Lua_GetShadowRadius);

        AddFunction("AddListener", Lua_AddListener);
        AddFunction("RemoveListener", Lua_RemoveListener);
        AddFunction("SetParent", Lua_SetParent);
        AddFunction("MoveRandom", Lua_MoveRandom);
        AddFunction("MoveRandomStop", Lua_MoveRandomStop);

        AddFunction("SetAvatarCullChangeEvent", Lua_SetAvatarCullChangeEvent);
        AddFunction("SetIsTriggerEvent", Lua_SetIsTriggerEvent);
        AddFunction("SetAnimSpeed", Lua_SetAnimSpeed);
    }

    #region 需要导出的方法
    /// <summary>
    /// Every handler here follows the same convention: argument 1 is the entity, a missing or wrong
    /// object returns 0 results silently, and the return value is the number of values pushed for
    /// Lua.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetAnimSpeed(IntPtr L)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        float f = (float)_Lua.ToNumber(2);
        self.SetAnimSpeed(f);

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveRandomStop(IntPtr L)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        self.MoveRandomStop();
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveRandom(IntPtr L)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        self.MoveRandom();
        return 0;
    }

    /// <summary>
    /// Changes the ID after creation; the avatar's object name still carries the ID given at
    /// Create.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetID(IntPtr L)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        self.ID = id;
        return 0;
    }

    /// <summary>
    /// Argument 2 is a Lua-wrapped object whose transform becomes the parent of the avatar.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetParent(IntPtr L)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        LuaObject transObj = LuaObject.GetLuaObject(_Lua, 2);
        self.Avatar.transform.parent = transObj.transform;
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetID(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        _Lua.PushInteger(self.ID);
        return 1;
    }


    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetTag(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int tag = _Lua.L_CheckInteger(2);
        self.m_Tag = tag;
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetLayer(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int layer = _Lua.ToInteger(2);
        self.SetLayer(layer);
        return 0;
    }

    /// <summary>
    /// Pushes the avatar's own Lua object rather than a transform, or nil with an error log when
    /// there is no avatar.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetRoot(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        if (self.m_Avatar != null)
        {
            (self.m_Avatar as LuaObject).PushThis();
        }
        else
        {
            _Lua.PushNil();
            GameLog.LogError("Lua_GetRoot m_Avatar is nil");
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_IsSkillCloseUp(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int magicLogicID = _Lua.L_CheckInteger(2);
        bool isCloseUp = self.IsSkillCloseUp(magicLogicID);
        _Lua.PushBoolean(isCloseUp);
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetVisible(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        bool v = _Lua.ToBoolean(2);
        self.SetVisible(v);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetShadowVisible(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        bool v = _Lua.ToBoolean(2);
        self.SetShadowVisible(v);
        return 0;
    }

    /// <summary>
    /// Always sends exactly three equip IDs from arguments 2 to 4, followed by the loadNow flag in
    /// argument 5.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_AddEquips(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);

        if (self == null) return 0;

        int[] ids = new int[3];
        ids[0] = _Lua.ToInteger(2);
        ids[1] = _Lua.ToInteger(3);
        ids[2] = _Lua.ToInteger(4);
        bool b = _Lua.ToBoolean(5);
        self.AddEquips(ids, b);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_RemoveEquip(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        self.RemoveEquip(id);
        return 0;
    }
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetEquipBaseScale(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        float scale = (float)_Lua.L_CheckNumber(3);
        self.SetEquipBaseScale(id, scale);
        return 0;
    }

    /// <summary>
    /// Arguments: sub-state, fadeIn, autoNext and optional normalized start time.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_PlayAnim(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int state = _Lua.L_CheckInteger(2);
        bool fadeIn = _Lua.ToBoolean(3);
        bool autoNext = _Lua.ToBoolean(4);
        float normalizeTime = (float)_Lua.ToNumber(5);
        self.PlayAnim(state, fadeIn, autoNext, normalizeTime);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetAnimGroup(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        self.SetAnimGroup(id);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_PreloadAnim(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int state = _Lua.L_CheckInteger(2);
        self.PreloadAnim(state);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_PauseAnim(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);

        if (self == null) return 0;
        bool b = _Lua.ToBoolean(2);
        self.PauseAnim(b);

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetMaterial(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        string matName = _Lua.L_CheckString(2);
        float lifeTime = (float)_Lua.L_CheckNumber(3);
        EMaterialType matType = (EMaterialType)_Lua.L_CheckInteger(4);
        self.SetMaterial(matName, lifeTime, matType);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_RevertMaterial(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.RevertMaterial();
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_PlayAvatarEffect(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        string path = _Lua.L_CheckString(2);
        string tagName = _Lua.L_CheckString(3);
        float life = (float)_Lua.L_CheckNumber(4);
        self.PlayAvatarEffect(path, tagName, life);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_StopAvatarEffect(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;

        string path = _Lua.L_CheckString(2);
        self.StopAvatarEffect(path);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_StopAvatarAllEffects(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.StopAvatarAllEffects();
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetEffectScale(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        string name = _Lua.L_CheckString(2);
        float scaleX = (float)_Lua.ToNumber(3);
        float scaleY = (float)_Lua.ToNumber(4);
        float scaleZ = (float)_Lua.ToNumber(5);
        self.SetEffectScale(name, new Vector3(scaleX, scaleY, scaleZ));
        return 0;
    }

    /// <summary>
    /// Builds a box whose bottom rests at the entity origin by raising its centre by half the
    /// height. For example, size (1,2,1) gives centre (0,1,0), spanning y from 0 to 2. Any negative
    /// dimension removes the collider instead.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetCollider(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        Vector3 size = Vector3.zero;
        size.x = (float)_Lua.L_CheckNumber(2);
        size.y = (float)_Lua.L_CheckNumber(3);
        size.z = (float)_Lua.L_CheckNumber(4);
        if (size.x >= 0.0f && size.y >= 0.0f && size.z >= 0.0f)
        {
            Bounds box = new Bounds(new Vector3(0, size.y * 0.5f, 0), size);
            self.SetColliderBox(box);
        }
        else
        {
            self.RemoveColliderBox();
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_RemoveCollider(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.RemoveColliderBox();
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetBoundSize(IntPtr l)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null) return 0;
        Vector3 size = self.GetBoundSize();
        _Lua.PushNumber(size.x);
        _Lua.PushNumber(size.y);
        _Lua.PushNumber(size.z);
        return 3;
    }

    /// <summary>
    /// Pushes x, y, z and the y Euler angle of the transform resolved by GetEntityTrans, or four
    /// zeros with a warning when it cannot be found; it always returns four values.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetTransPosAndRot(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        string name = _Lua.L_CheckString(2);

        Transform trans = self.GetEntityTrans(name);
        if (trans != null)
        {
            _Lua.PushNumber(trans.position.x);
            _Lua.PushNumber(trans.position.y);
            _Lua.PushNumber(trans.position.z);
            _Lua.PushNumber(trans.eulerAngles.y);
        }
        else
        {
            GameLog.LogWarning(string.Format("Entity:Lua_GetTransPosAndRot({0}) is null", name));
            _Lua.PushNumber(0);
            _Lua.PushNumber(0);
            _Lua.PushNumber(0);
            _Lua.PushNumber(0);
        }
        return 4;
    }
    /// <summary>
    /// Argument 2 is the shadow type as an integer and argument 3 the radius; both are ignored when
    /// there is no avatar.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetShadowTypeAndRadius(IntPtr l)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null)
            return 0;

        if (self.m_Avatar != null)
        {
            ShadowType type = (ShadowType)_Lua.ToInteger(2);
            float radius = (float)_Lua.ToNumber(3);
            self.m_Avatar.AvatarShadow = type;
            self.m_Avatar.ShadowRadius = radius;
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetShadowType(IntPtr l)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null)
            return 0;

        if (self.m_Avatar != null)
        {
            _Lua.PushInteger((int)self.m_Avatar.AvatarShadow);
        }
        else
        {
            _Lua.PushInteger((int)0);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetShadowRadius(IntPtr l)
    {
        Entity self = GetLuaObject(_Lua, 1) as Entity;
        if (self == null)
            return 0;

        if (self.m_Avatar != null)
        {
            _Lua.PushNumber(self.m_Avatar.ShadowRadius);
        }
        else
        {
            _Lua.PushNumber(0);
        }
        return 1;
    }

    /// <summary>
    /// Arguments: logic ID, skill ID, a required end function and an optional event function. The
    /// end function is referenced in the registry and tracked in m_pfnSkillEndSet so
    /// ManualUnRegister can release it if the skill never ends. The event function replaces any
    /// earlier one for this entity, so with overlapping casts the last cast's handler receives
    /// every skill's events.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_CastSkill(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int paraIndex = 2;
        int logicID = _Lua.L_CheckInteger(paraIndex++);
        int skillID = _Lua.L_CheckInteger(paraIndex++);

        if (_Lua.Type(paraIndex) != LuaType.LUA_TFUNCTION)
        {
            Debug.LogWarning("Call LuaEntity:Lua_CastSkill Failed." + _Lua.Type(paraIndex));
            return 0;
        }

        _Lua.PushValue(paraIndex);
        // L_Ref pops the copy pushed above and returns its registry key.
        int pfnEnd = _Lua.L_Ref(LuaDefine.LUA_REGISTRYINDEX);
        paraIndex++;

        Action<int> fnEventHandle = null;
        if (_Lua.Type(paraIndex) == LuaType.LUA_TFUNCTION)
        {
            LuaBase.Bind(ref self.m_pfnSkillEvent, paraIndex);
            fnEventHandle = para => { self.Call_SkillEvent(self.m_pfnSkillEvent, para); };
        }
        else
        {
            LuaBase.UnBind(ref self.m_pfnSkillEvent);
        }

        self.m_SkillLuaCallback = fnEventHandle;
        if(self.m_pfnSkillEndSet == null)
        {
            self.m_pfnSkillEndSet = new HashSet<int>();
        }

        // A key already in the set means the registry reissued a key that is still tracked; this
        // is only logged.
        if(false == self.m_pfnSkillEndSet.Contains(pfnEnd))
        { 
            self.m_pfnSkillEndSet.Add(pfnEnd);
        }
        else
        {
            Debug.LogError("Skill End May be not UnRef");
        }

        // On skill end the skill is first removed and destroyed through StopSkill, which also
        // clears the shared target lists. Only then does the Lua end function run, followed by the
        // release of its key.
        Action<GameSkill> endCallback = (skill) =>
        {
            self.StopSkill(skill.LogicID);
            self.Call_SkillEnd(pfnEnd);
            self.m_pfnSkillEndSet.Remove(pfnEnd);
            _Lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, pfnEnd);
        };

        self.CastSkill(logicID, skillID, endCallback);
        return 0;
    }

    /// <summary>
    /// Calls the Lua event function with one integer argument; errors are logged and popped.
    /// </summary>
    private void Call_SkillEvent(int pfnEvent, int para)
    {
        if (pfnEvent > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LibCore.LUA_REGISTRYINDEX, pfnEvent);
            lua.PushInteger(para);
            var ret = lua.PCall(1, 0, 0);
            if (ret != UniLua.ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    private void Call_SkillEnd(int pfnEnded)
    {
        if (pfnEnded != 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LibCore.LUA_REGISTRYINDEX, pfnEnded);
            var ret = lua.PCall(0, 0, 0);
            if (ret != UniLua.ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    /// <summary>
    /// Fast-forwards every active skill; no arguments besides the entity.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_FastForwardSkill(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        if (self.m_Skills != null)
        {
            GameSkill skill = null;
            for (int i = 0; i < self.m_Skills.Size; i++)
            {
                skill = self.m_Skills[i];
                if (skill != null)
                {
                    self.FastForwardSkill(skill);
                }
            }
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetSkillFastForwardTime(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int logicId = _Lua.L_CheckInteger(1);
        float time = (float)_Lua.L_CheckNumber(2);
        self.SetSkillFastForwardTime(logicId, time);

        return 0;
    }

    /// <summary>
    /// Logic ID comes through ToInteger, so a non-number argument stops the skill tagged 0 if there
    /// is one.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_StopSkill(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int logicID = _Lua.ToInteger(2);
        self.StopSkill(logicID);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_StopAllSkills(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.StopAllSkills();
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_AddSkillTarget(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        self.AddSkillTargetID(id);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_AddSkillCombine(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int id = _Lua.L_CheckInteger(2);
        self.AddCombine(id);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetSkillID(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.LastSkillID = _Lua.L_CheckInteger(2);
        return 0;
    }
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetSkillName(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        string name = _Lua.L_CheckString(2);
        self.LastSkillName = name;
        return 0;
    }

    /// <summary>
    /// Arguments: camp, x, y, z and rotation, the rotation read through ToInteger. Only stores the
    /// pose; ResetBattlePos applies it.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetBattlePos(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int paraIndex = 2;
        self.m_BattleCamp = (ECamps)_Lua.ToInteger(paraIndex++);
        self.m_SpawnPos.x = (float)_Lua.ToNumber(paraIndex++);
        self.m_SpawnPos.y = (float)_Lua.ToNumber(paraIndex++);
        self.m_SpawnPos.z = (float)_Lua.ToNumber(paraIndex++);
        self.m_SpawnRot = _Lua.ToInteger(paraIndex++);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetBattleIndex(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.BattleIndex = (EBattlePosIndex)_Lua.ToInteger(2);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_LookAt(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        Vector3 v = Vector3.zero;
        v.x = (float)_Lua.ToNumber(2);
        v.y = (float)_Lua.ToNumber(3);
        v.z = (float)_Lua.ToNumber(4);
        self.LookAt(v);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetSpeed(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float v = (float)_Lua.ToNumber(2);
        self.m_MoveSpeed = v;
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetSpeed(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        _Lua.PushNumber(self.m_MoveSpeed);
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetRotation(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float r = (float)_Lua.ToNumber(2);
        self.SetRotation(r);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetRotation(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        _Lua.PushNumber(self.m_Rotate);
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetRotateSpeed(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float s = (float)_Lua.ToNumber(2);
        self.m_RotateSpeed = s;
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetRotateSpeed(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        _Lua.PushNumber(self.m_RotateSpeed);
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetIsTriggerEvent(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.IsTriggerEvent = _Lua.ToBoolean(2);
        return 0;
    }

    /// <summary>
    /// Arguments: x, y, z, range and an optional callback. y is read but discarded because the path
    /// target stays on the ground plane. A new callback replaces and releases the previous stored
    /// one.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveTo(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int index = 1;
        float x = (float)_Lua.ToNumber(++index);
        _Lua.ToNumber(++index);
        float z = (float)_Lua.ToNumber(++index);
        float range = (float)_Lua.ToNumber(++index);
        Action callback = null;

        if (_Lua.Type(++index) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(index);
            self.UnRefMoveCb();
            self.m_pfnMoveToCb = _Lua.L_Ref(LuaDefine.LUA_REGISTRYINDEX);

            callback = () => { self.Call_MoveCallback(); };
        }

        self.MoveToStart(x, z, range, callback);

        return 0;
    }

    /// <summary>
    /// Arguments: duration, x, y, z, lookAt, useHeight and an optional callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveInTime(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;

        int nIndex = 2;
        float t = 0;
        Vector3 v = Vector3.zero;
        t = (float)_Lua.ToNumber(nIndex++);
        v.x = (float)_Lua.ToNumber(nIndex++);
        v.y = (float)_Lua.ToNumber(nIndex++);
        v.z = (float)_Lua.ToNumber(nIndex++);
        bool lookAt = _Lua.ToBoolean(nIndex++);
        bool useHeight = _Lua.ToBoolean(nIndex++);
        Action callback = null;
        if (_Lua.Type(nIndex) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(nIndex++);
            self.UnRefMoveCb();
            self.m_pfnMoveToCb = _Lua.L_Ref(LuaDefine.LUA_REGISTRYINDEX);

            callback = () => { self.Call_MoveCallback(); };
        }

        self.MoveInTime(t, v, lookAt, useHeight, null, callback);
        return 0;
    }

    /// <summary>
    /// Fetches the function, then releases its key and clears the field before calling it. The Lua
    /// function can therefore start another move and store a new callback without this call
    /// releasing it afterwards.
    /// </summary>
    private void Call_MoveCallback()
    {
        if (m_pfnMoveToCb > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LibCore.LUA_REGISTRYINDEX, m_pfnMoveToCb);
            lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, m_pfnMoveToCb);
            m_pfnMoveToCb = -1;
            if (lua.PCall(0, 0, 0) != ThreadStatus.LUA_OK) { Debug.LogError(lua.ToString(-1)); lua.Pop(1); }
        }
    }

    /// <summary>
    /// Sets position from x and z only; the height comes from terrain through SetPositonXZ.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetPositionXZ(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float x = (float)_Lua.ToNumber(2);
        float z = (float)_Lua.ToNumber(3);
        self.SetPositonXZ(x, z);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetPosition(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float x = (float)_Lua.ToNumber(2);
        float y = (float)_Lua.ToNumber(3);
        float z = (float)_Lua.ToNumber(4);
        self.SetPositon(new Vector3(x, y, z));
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetPosition(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        _Lua.PushNumber(self.Pos.x);
        _Lua.PushNumber(self.Pos.y);
        _Lua.PushNumber(self.Pos.z);
        return 3;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetScale(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float x = (float)_Lua.ToNumber(2);
        float y = (float)_Lua.ToNumber(3);
        float z = (float)_Lua.ToNumber(4);
        self.SetScale(new Vector3(x, y, z));
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_GetScale(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        Vector3 v = self.GetScale();
        _Lua.PushNumber(v.x);
        _Lua.PushNumber(v.y);
        _Lua.PushNumber(v.z);
        return 3;
    }

    /// <summary>
    /// Arguments are a direction x, y, z; y is read but discarded because MoveDirStart moves on the
    /// ground plane.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveDirStart(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        float x = (float)_Lua.ToNumber(2);
        _Lua.ToNumber(3);
        float z = (float)_Lua.ToNumber(4);
        self.MoveDirStart(x, z);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveDirEnd(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.MoveDirEnd();
        return 0;
    }

    /// <summary>
    /// Arguments: duration, x, y, z, final yaw and an optional callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_MoveLerp(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        int index = 2;
        float t = 0;
        Vector3 v = Vector3.zero;
        t = (float)_Lua.ToNumber(index++);
        v.x = (float)_Lua.ToNumber(index++);
        v.y = (float)_Lua.ToNumber(index++);
        v.z = (float)_Lua.ToNumber(index++);
        float r = (float)_Lua.ToNumber(index++);
        Action callback = null;
        if (_Lua.Type(index) == LuaType.LUA_TFUNCTION)
        {
            _Lua.PushValue(index++);
            self.UnRefMoveCb();
            self.m_pfnMoveToCb = _Lua.L_Ref(LuaDefine.LUA_REGISTRYINDEX);

            callback = () => { self.Call_MoveCallback(); };
        }

        self.MoveLerp(t, v, r, callback);
        return 0;
    }

    /// <summary>
    /// Stops without arriving: no Lua callback runs, and its registry key stays held until the next
    /// move call or unregistration.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_StopMove(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        self.StopMove(true);
        return 0;
    }

    /// <summary>
    /// A function replaces any earlier registered one and re-hooks the avatar, which UnrefLua may
    /// have unhooked. nil marks the field empty. Any other type is ignored.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_SetAvatarCullChangeEvent(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;

        if (LuaType.LUA_TNIL == _Lua.Type(2))
        {
            self.m_pfnCullStateChange = -1;
            return 0;
        }

        if (LuaType.LUA_TFUNCTION != _Lua.Type(2)) return 0;

        _Lua.PushValue(2);
        if (self.m_pfnCullStateChange != 0)
        {
            _Lua.L_Unref(LuaDefine.LUA_REGISTRYINDEX, self.m_pfnCullStateChange);
            self.m_pfnCullStateChange = -1;
        }

        self.m_pfnCullStateChange = _Lua.L_Ref(LuaDefine.LUA_REGISTRYINDEX);

        if (self.m_Avatar != null)
        {
            self.m_Avatar.FunOnCullVisibleChange = self.OnAvatarCullChange;
        }

        return 0;
    }

    /// <summary>
    /// Arguments: event type, callback function and, for enter or leave trigger events, a radius.
    /// The registry key is returned to Lua as the handle for RemoveListener, even when a radius of
    /// zero or less stores no event. Wind-blade events store nothing.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_AddListener(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;

        EEntityEventType type = (EEntityEventType)_Lua.ToInteger(2);
        int pfnCallback = 0;
        if (LuaType.LUA_TFUNCTION == _Lua.Type(3))
        {
            LuaBase.Bind(ref pfnCallback, 3);
        }

        if (pfnCallback > 0)
        {
            switch (type)
            {
                case EEntityEventType.EEET_ENTER_TRIGGER:
                case EEntityEventType.EEET_LEAVE_TRIGGER:
                    {
                        float radius = (float)_Lua.L_CheckNumber(4);
                        if (radius > 0.0f)
                        {
                            LuaTriggerEvent e = new LuaTriggerEvent();
                            e.m_Type = type;
                            e.m_Radius = radius;
                            e.m_LuaCallback = pfnCallback;
                            self.AddEvent(e);
                        }
                        break;
                    }
                case EEntityEventType.EEET_WINDBLADE:
                    {
                        break;
                    }
            }

            _Lua.PushInteger(pfnCallback);
            return 1;
        }
        else
        {
            GameLog.LogWarning(string.Format("Lua_AddEvent({0}) callback is null", type.ToString()));
        }
        return 0;
    }

    /// <summary>
    /// Arguments: event type and the handle returned by AddListener. The first trigger event of
    /// that type with the same key is unbound and removed; unknown handles change nothing.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    static private int Lua_RemoveListener(IntPtr l)
    {
        Entity self = (GetLuaObject(_Lua, 1) as Entity);
        if (self == null) return 0;
        if (self.Events != null)
        {
            EEntityEventType type = (EEntityEventType)_Lua.L_CheckInteger(2);
            int callback = 0;
            if (LuaType.LUA_TNUMBER == _Lua.Type(3))
            {
                callback = (int)_Lua.L_CheckNumber(3);
            }

            if (callback > 0)
            {
                EntityEvent e = null;
                for (int i = 0; i < self.Events.Size; i++)
                {
                    if (self.Events[i].m_Type == type)
                    {
                        switch (type)
                        {
                            case EEntityEventType.EEET_ENTER_TRIGGER:
                            case EEntityEventType.EEET_LEAVE_TRIGGER:
                                {
                                    LuaTriggerEvent te = self.Events[i] as LuaTriggerEvent;
                                    if (te != null &&
                                        callback == te.m_LuaCallback)
                                    {

                                        LuaBase.UnBind(ref te.m_LuaCallback);
                                        e = te;
                                    }
                                    break;
                                }
                            case EEntityEventType.EEET_WINDBLADE:
                                {
                                    break;
                                }
                        }

                        if (e != null)
                        {
                            break;
                        }
                    }
                }

                if (e != null)
                {
                    self.RemoveEvent(e);
                }
            }
        }
        else
        {
            GameLog.LogWarning("Lua_RemoveEvent Events is empty");
        }
        return 0;
    }
    #endregion

    /// <summary>
    /// Forwards avatar culling changes to Lua as a single boolean, only while a callback key is
    /// held.
    /// </summary>
    void OnAvatarCullChange(bool visible)
    {
        if (m_pfnCullStateChange > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LibCore.LUA_REGISTRYINDEX, m_pfnCullStateChange);
            lua.PushBoolean(visible);
            var ret = lua.PCall(1, 0, 0);
            if (ret != UniLua.ThreadStatus.LUA_OK)
            {
                Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
}
