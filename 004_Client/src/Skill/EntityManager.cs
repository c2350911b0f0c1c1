/*
 * Keeps the list of live Entity objects for the game. It creates, destroys, ticks each frame and
 * looks up those entities by id, tag or avatar transform, and it resolves named battle-field
 * anchor transforms under the BattleRoot entity. As a LuaSingleton it exposes Lua-callable
 * functions for entity lifetime, resource preloading, equip and animation config and skill
 * settings; Lua preload callbacks are kept as registry references in the m_pfn fields and are
 * called back as loads progress or finish. ManualRegister first resets state by unloading skill
 * resources and destroying every entity. It then points the static SkillCallbacks delegates at the
 * adapter methods at the bottom, so the skill system moves entities, plays effects, camera and
 * audio, and raises Lua commands through this manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Common;
using UniLua;
using Game.Skill;
using Game.CameraCT;
using Game.Avatar;
using Engine.Effect;
using Engine.Audio;
using lua_CFunction = UniLua.LuaAPI.lua_CFunction;

/// <summary>
/// Lua reaches the manager through the static Lua_* functions below, and each expects the manager
/// itself as argument 1 (method-call syntax), so real arguments start at slot 2.
/// </summary>
public class EntityManager : LuaSingleton<EntityManager>
{
    /// <summary>
    /// Pseudo-index passed to RawGetI to read a function back out of the Lua registry, using the
    /// integer reference kept in one of the m_pfn fields.
    /// </summary>
    private const int LuaRegistryIndex = -10000;

    /// <summary>
    /// Registry references to Lua callbacks for skill-info, equip, effect and skill preloads. Zero
    /// means nothing is bound, and the callers test for a value above zero before reading the
    /// registry.
    /// </summary>
    private int m_pfnSkillInfoLoaded = 0;
    private int m_pfnEquipLoaded = 0;
    private int m_pfnEffectLoaded = 0;
    private int m_pfnSkillLoaded = 0;

    #region GetPositionTransform
    /// <summary>
    /// Formats for the named slot transforms on the battle root's avatar; {0} receives the integer
    /// value of the collapsed EBattlePosIndex. Lua can replace both through SetBattlePosFomat, and
    /// because they are static the change applies to every later lookup.
    /// </summary>
    public static string ms_RedBattlePosFormat = "red_{0}";
    public static string ms_BlueBattlePosFormat = "blue_{0}";
    /// <summary>
    /// Maps a symbolic anchor name to a transform for the given camp. The battle center is the
    /// battle root itself, self and other centers are camp root children named by GameHelper, and
    /// the two line centers defer to GetBattlePos with the camp or its opposite. index matters only
    /// for the line-center names, and any name not matched returns null.
    /// </summary>
    public Transform GetBattleTrans(string name, ECamps camp, EBattlePosIndex index)
    {
        // The root is fetched by tag on each call, so if several entities carry the BattleRoot tag
        // the one found by GetEntityByTag wins.
        Entity bRoot = this.GetEntityByTag((int)ETag.BattleRoot);
        if (null == bRoot)
        {
            GameLog.LogWarning("GetBattleTrans Get BattleRoot Error");
            return null;
        }
        if (name == GameConfig.BattleCenterName)
        {
            return bRoot.Root;
        }

        if (name == GameConfig.SelfCenterName)
        {
            return bRoot.GetEntityTrans(GameHelper.GetCampRootName(camp));
        }

        if (name == GameConfig.OtherCenterName)
        {
            return bRoot.GetEntityTrans(GameHelper.GetCampRootName(GameHelper.GetOtherComp(camp)));
        }

        if (name == GameConfig.SelfLineCenter)
        {
            return this.GetBattlePos(camp, index);
        }

        if (name == GameConfig.OtherLineCenter)
        {
            return this.GetBattlePos(GameHelper.GetOtherComp(camp), index);
        }

        return null;
    }
    /// <summary>
    /// Builds the slot transform name from camp and collapsed row index and looks it up on the
    /// battle root's avatar.
    /// </summary>
    public Transform GetBattlePos(ECamps camp, EBattlePosIndex index)
    {
        Entity bRoot = this.GetEntityByTag((int)ETag.BattleRoot);
        if (null == bRoot)
        {
            GameLog.LogWarning("EntityManager::GetBattlePos Get BattleRoot Error");
            return null;
        }

        // Mapping Index
        switch (index)
        {
            // Only one slot per row exists: any back index becomes BACK_2 and any front index
            // FRONT_2. For example FRONT_3 on the blue side yields ms_BlueBattlePosFormat filled
            // with FRONT_2's integer value.
            case EBattlePosIndex.BACK_1:
            case EBattlePosIndex.BACK_2:
            case EBattlePosIndex.BACK_3:
                {
                    index = EBattlePosIndex.BACK_2;
                } break;
            case EBattlePosIndex.FRONT_1:
            case EBattlePosIndex.FRONT_2:
            case EBattlePosIndex.FRONT_3:
                {
                    index = EBattlePosIndex.FRONT_2;
                } break;
            default:
                {
                    index = EBattlePosIndex.UNKNOW;
                } break;
        }

        // Stays empty when camp is neither blue nor red; the avatar lookup below still runs with
        // that empty name.
        string tname = string.Empty;
        switch (camp)
        {
            case ECamps.CAMP_BLUE_SIDE:
                {
                    tname = string.Format(ms_BlueBattlePosFormat, (int)index);
                } break;
            case ECamps.CAMP_RED_SIDE:
                {
                    tname = string.Format(ms_RedBattlePosFormat, (int)index);
                } break;
            default:
                {
                    Debug.LogWarning("EntityManager::GetBattlePos camp Error " + camp.ToString());
                } break;
        }

        // The slot transforms are searched on the battle root's avatar, so without an avatar the
        // result is null.
        if (null != bRoot.Avatar)
        {
            return bRoot.Avatar.GetTransform(tname);
        }

        return null;
    }
    #endregion
    #region CreateEntity
    /// <summary>
    /// Every entity created through CreateEntity and not yet destroyed. Each lookup below is a
    /// linear scan of this list, and Update walks it every frame.
    /// </summary>
    private PList<Entity> m_Usings = new PList<Entity>();
    public PList<Entity> Usings { get { return m_Usings; } }

    /// <summary>
    /// Creates an entity, takes its Lua reference, hooks its movement into the trigger logic and
    /// registers it. Any exception is logged with id and type and the caller gets null.
    /// </summary>
    public Entity CreateEntity(int id, EEntityType entityType)
    {
        Entity entity = null;
        try
        {
            entity = Entity.Create(id, entityType);
            // Paired with the UnrefLua call in DestoryEntity.
            entity.RefLua();
            // Routes this entity's moves through OnEntityMove so trigger events owned by other
            // entities can fire.
            entity.m_OnEntityMove = OnEntityMove;
            // Added last, so an exception in the steps above never leaves a half-built entity in
            // the list.
            m_Usings.Add(entity);
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("EntityManager:CreateEntity hit Exception {0} {1} {2}",id.ToString(),entityType.ToString(), e.ToString()));
            return null;
        }

        return entity;
    }

    /// <summary>
    /// Only the list removal depends on membership: an entity not found in m_Usings is still warned
    /// about, unreferenced and destroyed. Exceptions are logged and swallowed.
    /// </summary>
    public void DestoryEntity(Entity entity)
    {
        try
        {
            if (null == entity)
            {
                GameLog.LogWarning("Entity::DestoryEntity entity is null");
                return;
            }

            if (m_Usings.Contains(entity))
            {
                m_Usings.Remove(entity);
            }
            else
            {
                GameLog.LogWarning(string.Format("Entity::DestoryEntity entit({0}) is not in usings", entity.ID));
            }
            entity.UnrefLua();
            Entity.Destory(entity);
            // Clears only the local parameter; the caller's own reference is unaffected.
            entity = null;
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("EntityManager:DestoryEntity hit Exception {0}", e.ToString()));
            return;
        }
    }

    /// <summary>
    /// Ticks each live entity with the frame delta t, from the last slot down to the first.
    /// </summary>
    public void Update(float t)
    {
        try
        {
            if (null != m_Usings)
            {
                // Walking backwards means an entity that removes itself during its own Update does
                // not shift the entries still to be visited.
                for (int i = m_Usings.Size - 1; i >= 0; --i)
                {
                    // If several entries were removed during an earlier Update, i can point past
                    // the end; the pass then stops for this frame instead of reading out of range.
                    if (i >= m_Usings.Size)
                    {
                        break;
                    }

                    Entity entity = m_Usings[i];
                    if (null != entity)
                    {
                        m_Usings[i].Update(t);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // An exception from one entity ends the pass, so lower indices are not updated this
            // frame.
            GameLog.LogError(string.Format("EntityManager:Update hit Exception {0}", e.ToString()));
        }
    }

    /// <summary>
    /// Checks the moving entity against the area triggers of every other entity, comparing its
    /// stored position entity.Pos with the passed position pos.
    /// </summary>
    private void OnEntityMove(Entity entity, Vector3 pos)
    {
        if (null == entity)
        {
            return;
        }

        // No change of position means no circle boundary can be crossed.
        if (entity.Pos == pos)
        {
            return;
        }

        // Only entities flagged IsTriggerEvent can set off other entities' triggers.
        if (!entity.IsTriggerEvent)
        {
            return;
        }

        Entity target = null;
        // Each other entity is treated as a possible trigger owner; the moving entity never checks
        // its own events.
        for (int i = 0; i < this.Usings.Size; ++i)
        {
            target = this.Usings[i];

            if (null == target || target == entity)
            {
                continue;
            }

            if (null == target.Events)
            {
                continue;
            }

            PList<Entity.EntityEvent> evts = target.Events;
            for (int j = 0; j < evts.Size; ++j)
            {
                // Only TRIGGER1 and TRIGGER2 are area triggers; other event types on the owner are
                // ignored here.
                if (evts[j].m_Type != EEntityEventType.TRIGGER1 && evts[j].m_Type != EEntityEventType.TRIGGER2)
                {
                    continue;
                }

                Entity.LuaTriggerEvent evt = evts[j] as Entity.LuaTriggerEvent;
                // Both offsets are taken relative to the trigger owner, and only x and z enter the
                // distance test, so height differences never matter.
                Vector3 www = entity.Pos;
                Vector3 uuu = pos;
                www -= target.Pos;
                uuu -= target.Pos;
                if (Mathf.Abs(www.x) > evt.m_Radius && Mathf.Abs(www.z) > evt.m_Radius && Mathf.Abs(uuu.x) > evt.m_Radius && Mathf.Abs(uuu.z) > evt.m_Radius)
                {
                    continue;
                }

                // Comparing squared lengths avoids a square root. Example: radius 2 gives rr 4; an
                // offset of (3, 0) gives 9, outside, while (1, 1) gives 2, inside.
                float rr = evt.m_Radius * evt.m_Radius;
                bool inLeft = rr >= (www.x * www.x) + (www.z * www.z);
                bool inRight = rr >= (uuu.x * uuu.x) + (uuu.z * uuu.z);

                // TRIGGER1 fires when entity.Pos is outside the circle and pos is inside; TRIGGER2
                // fires in the opposite case. Staying inside or staying outside fires neither.
                if ((EEntityEventType.TRIGGER1 == evts[j].m_Type) && !inLeft && inRight)
                {
                    evt.OnEvent(entity, target);
                }
                else if (EEntityEventType.TRIGGER2 == evts[j].m_Type)
                {
                    if (inLeft && !inRight)
                    {
                        evt.OnEvent(entity, target);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first live entity with this id scanning from index 0, or null when none matches
    /// or the scan throws.
    /// </summary>
    public Entity GetEntity(int id)
    {
        Entity entity = null;
        try
        {
            if (null != Usings)
            {
                for (int i = 0; i < Usings.Size; ++i)
                {
                    if (null != Usings[i] && Usings[i].ID == id)
                    {
                        entity = Usings[i];
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("EntityManager:GetEntity hit Exception {0} {1}", e.ToString(), id.ToString()));
        }

        return entity;
    }

    /// <summary>
    /// Scans from the last slot back, so when several entities share a tag, the one at the highest
    /// index is returned.
    /// </summary>
    public Entity GetEntityByTag(int tag)
    {
        Entity entity = null;
        try
        {
            if (null != Usings)
            {
                for (int i = Usings.Size - 1; i >= 0; --i)
                {
                    if (null != Usings[i] && Usings[i].Tag == tag)
                    {
                        entity = Usings[i];
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            GameLog.LogError(string.Format("EntityManager:GetEntityByTag hit Exception {0} {1}", e.ToString(), tag.ToString()));
        }

        return entity;
    }

    /// <summary>
    /// GetComponent looks only on trans itself, not on parents or children, so the transform passed
    /// must carry the GameAvatar. The entity whose Avatar is that component is returned, or null.
    /// </summary>
    public Entity GetEntityByAvatarTransform(Transform trans)
    {
        if (null == trans)
        {
            return null;
        }

        GameAvatar ga = trans.GetComponent<GameAvatar>();
        if (null == ga)
        {
            return null;
        }

        Entity entity = null;
        for (int i = 0; i < Usings.Size; ++i)
        {
            if (Usings[i].Avatar == ga)
            {
                entity = Usings[i];
                break;
            }
        }

        return entity;
    }

    /// <summary>
    /// Resolves the entity by id and delegates the named-transform lookup to it; an unknown id logs
    /// a warning and returns null.
    /// </summary>
    public Transform GetEntityTrans(int id, string name)
    {
        Entity entity = GetEntity(id);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("GetEntityTrans GetEntity({0}) Faild", id));
            return null;
        }

        return entity.GetEntityTrans(name);
    }
    #endregion
    #region SkillResPreload
    /// <summary>
    /// Skill resource sets currently loaded, one per info id of the last SetSkillRes call (two if
    /// an id was repeated).
    /// </summary>
    private PList<SkillResources> m_SkillRes = new PList<SkillResources>();

    #region genre_combat_skill.lua
    /// <summary>
    /// Makes the loaded skill resources match infoIDs: matching sets are carried over, missing ones
    /// are loaded, and the rest are unloaded.
    /// </summary>
    public void SetSkillRes(int[] infoIDs)
    {
        if (null == m_SkillRes)
        {
            m_SkillRes = new PList<SkillResources>();
        }

        PList<SkillResources> resource = new PList<SkillResources>();
        if (null != infoIDs)
        {
            for (int i = 0; i < infoIDs.Length; ++i)
            {
                int id = infoIDs[i];
                SkillResources r = null;
                bool find = false;
                // A match is moved out of m_SkillRes into the new list, which keeps it loaded and
                // hides it from later searches. A repeated id therefore finds nothing the second
                // time and gets a fresh SkillResources loaded.
                for (int j = m_SkillRes.Size - 1; j >= 0; --j)
                {
                    r = m_SkillRes[j];
                    if (null != r && r.m_InfoID == id)
                    {
                        resource.Add(r);
                        m_SkillRes.RemoveAt(j);
                        find = true;
                        break;
                    }
                }

                // Ids not held before are loaded at once, before any old set is unloaded below.
                if (false == find)
                {
                    r = new SkillResources(id);
                    r.LoadRes();
                    resource.Add(r);
                }
            }
        }

        // unload others
        for (int i = 0; i < m_SkillRes.Size; ++i)
        {
            // Whatever is still in m_SkillRes was not requested and is unloaded. Example: held ids
            // 10 and 20, request 20 and 30: 20 is carried over, 30 is loaded, 10 is unloaded.
            if (null != m_SkillRes[i])
            {
                m_SkillRes[i].UnloadRes();
                m_SkillRes[i] = null;
            }
        }

        // The old list, now holding only nulls, is released and the new list takes its place. With
        // null input nothing is carried over, so every old set is unloaded and the result is
        // empty.
        m_SkillRes.Release();
        m_SkillRes = resource;
    }
    #endregion

    #endregion
    #region LuaInterface
    public override void UnrefLua()
    {
        base.UnrefLua();
    }

    /// <summary>
    /// Resets the manager before exposing it to Lua: unloads skill resources, destroys the live
    /// entities, installs the skill callbacks, then registers the Lua function names. Two Lua names
    /// differ from the handler names: PreloadSkillInfo maps to Lua_PreloadSkillnfo and
    /// AddEquipConfig to Lua_AddEQuipConfig.
    /// </summary>
    protected override void ManualRegister()
    {
        SetSkillRes(null);

        // remove all
        if (null != m_Usings)
        {
            // Always works on slot 0: DestoryEntity removes it from the list and null slots are
            // removed directly. The counter starts at the initial size, so the loop also ends if a
            // destroy call leaves its entry in place.
            for (int i = m_Usings.Size; m_Usings.Size > 0 && i > 0; --i)
            {
                if (null != m_Usings[0])
                {
                    DestoryEntity(m_Usings[0]);
                }
                else
                {
                    m_Usings.RemoveAt(0);
                }
            }
        }
        // Points the static SkillCallbacks delegates at this instance's adapter methods.
        SkillAdapterBegin();

        base.ManualRegister();
        AddFunction("CreateEntity", Lua_CreateEntity);
        AddFunction("DestoryEntity", Lua_DestoryEntity);
        AddFunction("ClearAllUnused", Lua_ClearAllUnused);
        AddFunction("PreloadSkill", Lua_PreloadSkill);
        AddFunction("PreloadSkill2", Lua_PreloadSkill2);
        AddFunction("PreloadSkillInfo", Lua_PreloadSkillnfo);
        AddFunction("PreloadSkillEffects", Lua_PreloadSkillEffects);
        AddFunction("PreloadEquip", Lua_PreloadEquip);
        AddFunction("AddEquipConfig", Lua_AddEQuipConfig);
        AddFunction("SetBattlePosFomat", Lua_SetBattlePosFomat);
        AddFunction("SetSkillRes", Lua_SetSkillRes);
        AddFunction("ClearAllAnimConfig", Lua_ClearAllAnimConfig);
        AddFunction("LoadAnimConfig", Lua_LoadAnimConfig);
        AddFunction("LoadFromString", Lua_LoadFromString);
        AddFunction("SetAnimState", Lua_SetAnimState);
        AddFunction("HasGroup", Lua_HasGroup);
        AddFunction("GetAnimName", Lua_GetAnimName);
        AddFunction("GetAnimList", Lua_GetAnimList);
        AddFunction("SetSkillCloseUpType", Lua_SetSkillCloseUpType);
        AddFunction("SetRuntimePreloadDelay", Lua_SetRuntimePreloadDelay);
        AddFunction("SetPreloadPrevTime", Lua_SetPreloadPrevTime);
        AddFunction("GetUnuseEquipCount", Lua_GetUnuseEquipCount);
    }

    /// <summary>
    /// Releases the registry references of any bound Lua preload callbacks before the base
    /// unregistration.
    /// </summary>
    protected override void ManualUnRegister()
    {
        UnBind(ref m_pfnSkillInfoLoaded);
        UnBind(ref m_pfnEquipLoaded);
        UnBind(ref m_pfnEffectLoaded);
        UnBind(ref m_pfnSkillLoaded);
        base.ManualUnRegister();
    }

    /// <summary>
    /// Lua: manager:CreateEntity(id, type). L_CheckInteger raises a Lua error for non-integer
    /// arguments. Returns the new entity as one value, or no value (nil in Lua) when creation
    /// failed.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_CreateEntity(IntPtr l)
    {
        EntityManager self = GetLuaObject(_Lua, 1) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        int id = _Lua.L_CheckInteger(2);
        EEntityType type = (EEntityType)_Lua.L_CheckInteger(3);

        Entity entity = self.CreateEntity(id, type);
        if (null == entity)
        {
            return 0;
        }
        entity.PushThis();
        return 1;
    }

    /// <summary>
    /// Lua: manager:DestoryEntity(entity). A second argument that does not resolve to an Entity
    /// arrives as null and only produces a warning.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_DestoryEntity(IntPtr l)
    {
        EntityManager self = GetLuaObject(_Lua, 1) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        Entity entity = GetLuaObject(_Lua, 2) as Entity;
        self.DestoryEntity(entity);

        return 0;
    }

    /// <summary>
    /// Lua: manager:ClearAllUnused(); asks the avatar spawn manager to unload what it holds unused.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_ClearAllUnused(IntPtr l)
    {
        AvatarSpawnManager.Instance.UnloadUnused();
        return 0;
    }

    /// <summary>
    /// Lua: manager:PreloadEquip(onProgress or nil, count, id1, id2, ...). Example: PreloadEquip(f,
    /// 2, 101, 102) reads f at slot 2, 2 at slot 3 and the ids at slots 4 and 5; f is then called
    /// as f(preloadCount, id).
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PreloadEquip(IntPtr l)
    {
        int index = 1;
        EntityManager self = GetLuaObject(_Lua, index) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        // get preload callback function
        System.Action<int, int> cb = null;
        // The pre-increment makes slot 2 the callback slot whether or not a function is there, so
        // the count is always read from slot 3.
        if (_Lua.Type(++index) == LuaType.FUNCTION)
        {
            // The closure reads m_pfnEquipLoaded when it runs, so a later PreloadEquip that binds
            // another function also redirects the progress of this preload.
            Bind(ref self.m_pfnEquipLoaded, index);
            cb = (preloadCount, id) =>
            {
                self.Call_PreloadCallback(self.m_pfnEquipLoaded, preloadCount, id);
            };
        }

        // if function is nil,may be not remove function in lua,so remove it
        else
        {
            UnBind(ref self.m_pfnEquipLoaded);
        }

        // load equip list
        int count = _Lua.ToInteger(++index);
        int[] ids = null;
        // A count of zero or less, including a missing count, skips the preload and the callback
        // is never called.
        if (count > 0)
        {
            ids = new int[count];
            for (int i = 0; i < count; ++i)
            {
                // Ids follow the count as separate arguments, one per slot.
                ids[i] = _Lua.ToInteger(++index);
            }
        }

        // do preload
        if (null != ids)
        {
            AvatarSpawnManager.Instance.PreloadEquips(ids, cb);
        }

        return 0;
    }

    /// <summary>
    /// Lua: manager:PreloadSkill(idTable, onDone). Unlike the equip variant the ids come as an
    /// array table in slot 2, and the callback in slot 3 receives no arguments.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PreloadSkill(IntPtr l)
    {
        EntityManager self = GetLuaObject(_Lua, 1) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        int count = _Lua.Len(2);
        int[] ids = new int[count];

        if (null != ids)
        {
            for (int i = 0; i < count; ++i)
            {
                // Reads table[i + 1] because Lua arrays start at 1; each value is popped straight
                // after conversion so the stack stays balanced.
                _Lua.RawGetI(2, i + 1);
                ids[i] = _Lua.ToInteger(-1);
                _Lua.Pop(1);
            }
        }

        // bind function
        if (self.m_pfnSkillLoaded > 0)
        {
            UnityEngine.Debug.LogWarning("Preload twice,first preload maybe lost");
        }
        // Only one completion slot exists. Binding again before the first preload finishes
        // replaces it; the first preload to complete calls the newer function, and the other finds
        // the slot empty and calls nothing.
        Bind(ref self.m_pfnSkillLoaded, 3);
        // On completion the stored function is pushed, its reference released, and only then
        // called with no arguments, so the slot is already free if the callback starts another
        // preload. A Lua error is logged and its message popped.
        SkillManager.Instance.PreloadSkills(ids, () =>
        {
            if (self.m_pfnSkillLoaded > 0)
            {
                _Lua.RawGetI(LuaRegistryIndex, self.m_pfnSkillLoaded);
                UnBind(ref self.m_pfnSkillLoaded);
                if (ThreadStatus.LUA_OK != _Lua.PCall(0, 0, 0))
                {
                    UnityEngine.Debug.LogError(_Lua.ToString(-1));
                    _Lua.Pop(1);
                }
            }
        });


        return 0;
    }

    /// <summary>
    /// Same argument layout and callback handling as Lua_PreloadSkill but runs PreloadSkills2. Both
    /// share m_pfnSkillLoaded, so a PreloadSkill and a PreloadSkill2 in flight together compete for
    /// the same slot.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PreloadSkill2(IntPtr l)
    {
        EntityManager self = GetLuaObject(_Lua, 1) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        int count = _Lua.Len(2);
        int[] ids = new int[count];

        if (null != ids)
        {
            for (int i = 0; i < count; ++i)
            {
                _Lua.RawGetI(2, i + 1);
                ids[i] = _Lua.ToInteger(-1);
                _Lua.Pop(1);
            }
        }

        // bind function
        if (self.m_pfnSkillLoaded > 0)
        {
            UnityEngine.Debug.LogWarning("Preload twice,first preload maybe lost");
        }
        Bind(ref self.m_pfnSkillLoaded, 3);
        SkillManager.Instance.PreloadSkills2(ids, () =>
        {
            if (self.m_pfnSkillLoaded > 0)
            {
                _Lua.RawGetI(LuaRegistryIndex, self.m_pfnSkillLoaded);
                UnBind(ref self.m_pfnSkillLoaded);
                if (ThreadStatus.LUA_OK != _Lua.PCall(0, 0, 0))
                {
                    UnityEngine.Debug.LogError(_Lua.ToString(-1));
                    _Lua.Pop(1);
                }
            }
        });


        return 0;
    }
        /// <summary>
        /// Lua: manager:PreloadSkillInfo(onProgress or nil, count, infoId...). Same layout and
        /// binding rules as PreloadEquip, with m_pfnSkillInfoLoaded as the slot and progress
        /// reported as (preloadCount, infoID).
        /// </summary>
        [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PreloadSkillnfo(IntPtr l)
    {
        int index = 1;
        EntityManager self = GetLuaObject(_Lua, index) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        // get preload callback function
        System.Action<int, int> cb = null;
        if (_Lua.Type(++index) == LuaType.FUNCTION)
        {
            Bind(ref self.m_pfnSkillInfoLoaded, index);
            cb = (preloadCount, infoID) =>
            {
                self.Call_PreloadCallback(self.m_pfnSkillInfoLoaded, preloadCount, infoID);
            };
        }

        // if function is nil,may be not remove function in lua,so remove it
        else
        {
            UnBind(ref self.m_pfnSkillInfoLoaded);
        }

        // load skill info list
        int count = _Lua.ToInteger(++index);
        int[] infoIDs = null;
        if (count > 0)
        {
            infoIDs = new int[count];
            for (int i = 0; i < count; ++i)
            {
                infoIDs[i] = _Lua.ToInteger(++index);
            }
        }

        // do preload
        if (null != infoIDs)
        {
            SkillManager.Instance.PreloadInfos(infoIDs, cb);
        }

        return 0;
    }

    /// <summary>
    /// Calls a bound Lua progress callback as f(preloadCount, infoID), using the Lua state fetched
    /// from LibCore when the call happens. Does nothing when pfn is zero.
    /// </summary>
    private void Call_PreloadCallback(int pfn, int preloadCount, int infoID)
    {
        if (pfn > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LuaRegistryIndex, pfn);
            lua.PushInteger(preloadCount);
            lua.PushInteger(infoID);
            // Two arguments, no results, no message handler; on failure the error message left on
            // the stack is logged and popped so the stack stays balanced.
            if (ThreadStatus.LUA_OK != lua.PCall(2, 0, 0))
            {
                UnityEngine.Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }

    /// <summary>
    /// Same as the integer overload but passes a resource name as the second argument; used for
    /// effect preload progress.
    /// </summary>
    private void Call_PreloadCallback(int pfn, int preloadCount, string name)
    {
        if (pfn > 0)
        {
            ILuaState lua = LibCore.GetLuaContex().Lua;
            lua.RawGetI(LuaRegistryIndex, pfn);
            lua.PushInteger(preloadCount);
            lua.PushString(name);
            if (ThreadStatus.LUA_OK != lua.PCall(2, 0, 0))
            {
                UnityEngine.Debug.LogError(lua.ToString(-1));
                lua.Pop(1);
            }
        }
    }
    
    /// <summary>
    /// Lua: manager:PreloadSkillEffects(onProgress or nil, count, infoId...). It does not preload
    /// the infos themselves; it collects their effect resource names and preloads those into the
    /// scene pool, with progress reported as (preloadCount, name).
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_PreloadSkillEffects(IntPtr l)
    {
        int index = 1;
        EntityManager self = GetLuaObject(_Lua, index) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        // get preload callback function
        System.Action<int, string> cb = null;
        if (_Lua.Type(++index) == LuaType.FUNCTION)
        {
            Bind(ref self.m_pfnEffectLoaded, index);
            cb = (preloadCount, name) =>
            {
                self.Call_PreloadCallback(self.m_pfnEffectLoaded, preloadCount, name);
            };
        }

        // if function is nil,may be not remove function in lua,so remove it
        else
        {
            UnBind(ref self.m_pfnEffectLoaded);
        }

        // load skill info list
        int[] infoIDs = null;
        PList<string> resources = new PList<string>();
        int count = _Lua.ToInteger(++index);
        if (count > 0)
        {
            infoIDs = new int[count];
            for (int i = 0; i < count; ++i)
            {
                infoIDs[i] = _Lua.ToInteger(++index);
            }
        }

        // get info resource
        if (infoIDs != null)
        {
            for (int i = 0; i < infoIDs.Length; ++i)
            {
                string[] ees = SkillManager.Instance.GetSkillEffects(infoIDs[i]);
                if (ees != null)
                {
                    for (int j = 0; j < ees.Length; ++j)
                    {
                        // Empty names are dropped and repeated names kept once, so two skills
                        // sharing an effect load it once. Contains scans the list linearly.
                        if (!string.IsNullOrEmpty(ees[j]) && !resources.Contains(ees[j]))
                        {
                            resources.Add(ees[j]);
                        }
                    }
                }
            }
        }
        // Runs even when no names were collected, passing an empty array.
        EffectManager.Instance.Preload(resources.ToArray(), (int)EPoolID.POOL_SCENE, cb);

        return 0;
    }
    #region genre_combat_skill.lua
    /// <summary>
    /// Lua: manager:SetSkillRes(count, id...). A count of zero or less passes null, which unloads
    /// every held skill resource set.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetSkillRes(IntPtr l)
    {
        EntityManager self = GetLuaObject(_Lua, 1) as EntityManager;
        if (null == self)
        {
            return 0;
        }

        int index = 1;

        // load skill info list
        int count = _Lua.ToInteger(++index);
        int[] ids = null;
        if (count > 0)
        {
            ids = new int[count];
            for (int i = 0; i < count; ++i)
            {
                ids[i] = _Lua.ToInteger(++index);
            }
        }
        self.SetSkillRes(ids);

        return 0;
    }

    /// <summary>
    /// Lua: manager:AddEquipConfig(id, res, equipType, parent, materialChange, effects, baseScale,
    /// animConfig), read from slots 2 to 9 in that order. The conversions do not check types, so a
    /// missing value becomes the conversion default rather than a Lua error.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_AddEQuipConfig(IntPtr l)
    {
        EquipData.EquipConfig ec = new EquipData.EquipConfig();
        int index = 1;
        ec.ID = _Lua.ToInteger(++index);
        ec.Res = _Lua.ToString(++index);
        ec.EquipType = (EEquipModelPart)_Lua.ToInteger(++index);
        ec.Parent = _Lua.ToString(++index);
        ec.MaterialChange = _Lua.ToBoolean(++index);
        ec.Effects = _Lua.ToString(++index);
        ec.BaseScale = (float)_Lua.ToNumber(++index);
        ec.AnimConfig = _Lua.ToString(++index);
        // With the old effect path off, the effects string is parsed into EffectObjs here;
        // otherwise only the raw string is stored.
        if (EquipData.UseOldEffect == false)
        {
            ec.EffectObjs = EquipData.ParseEffects(ec.Effects);
        }
        EquipData.AddConfig(ec);
        return 0;
    }

    /// <summary>
    /// The blue format is argument 2 and the red format argument 3; both replace the static formats
    /// used by GetBattlePos.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetBattlePosFomat(IntPtr l)
    {
        ms_BlueBattlePosFormat = _Lua.ToString(2);
        ms_RedBattlePosFormat = _Lua.ToString(3);
        return 0;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_ClearAllAnimConfig(IntPtr l)
    {
        AnimConfigManager.Instance.Clear();
        return 0;
    }

    /// <summary>
    /// Pushes true when AnimConfigManager returned a config for the path, false otherwise.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_LoadAnimConfig(IntPtr l)
    {
        string path = _Lua.ToString(2);
        AnimConfig ac = AnimConfigManager.Instance.LoadAnimConfig(path);
        _Lua.PushBoolean(null != ac);
        return 1;
    }

    /// <summary>
    /// Builds a config from text under a name instead of a file path; the boolean result follows
    /// the same rule as LoadAnimConfig.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_LoadFromString(IntPtr l)
    {
        string name = _Lua.ToString(2);
        string text = _Lua.ToString(3);
        AnimConfig ac = AnimConfigManager.Instance.LoadFromString(name, text);
        _Lua.PushBoolean(null != ac);
        return 1;
    }

    /// <summary>
    /// The Lua argument order is path, animID, groupID, clipName, while the manager call takes
    /// groupID before animID; the two are passed in the manager's order.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetAnimState(IntPtr l)
    {
        string path = _Lua.ToString(2);
        int animID = _Lua.ToInteger(3);
        int groupID = _Lua.ToInteger(4);
        string clipName = _Lua.ToString(5);

        bool bb = AnimConfigManager.Instance.SetAnimState(path, groupID, animID, clipName);
        _Lua.PushBoolean(bb);
        return 1;
    }

    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_HasGroup(IntPtr l)
    {
        string path = _Lua.ToString(2);
        int groupID = _Lua.ToInteger(3);
        bool bb = AnimConfigManager.Instance.HasGroup(path, groupID);
        _Lua.PushBoolean(bb);
        return 1;
    }

    /// <summary>
    /// Argument order here is path, groupID, animID, matching the manager call; the name string is
    /// pushed as the single result.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetAnimName(IntPtr l)
    {
        string path = _Lua.ToString(2);
        int groupID = _Lua.ToInteger(3);
        int animID = _Lua.ToInteger(4);
        string bb = AnimConfigManager.Instance.GetAnimName(path, groupID, animID);
        _Lua.PushString(bb);
        return 1;
    }

    /// <summary>
    /// Returns the list flattened as three values per entry: groupID, animID, clipName. Example:
    /// two entries give six results g1, a1, c1, g2, a2, c2. A missing or empty list returns no
    /// values.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetAnimList(IntPtr l)
    {
        string path = _Lua.ToString(2);        
        List<AnimConfig.EquipAnim> aa = AnimConfigManager.Instance.GetAnimList(path);
        if (null == aa || aa.Count == 0)
        {
            return 0;
        }

        for (int i = 0; i < aa.Count; ++i)
        {
            _Lua.PushInteger(aa[i].m_GroupID);
            _Lua.PushInteger(aa[i].m_State.m_AnimID);
            _Lua.PushString(aa[i].m_State.m_ClipName);
        }
        return (aa.Count * 3);
    }

    /// <summary>
    /// Sets the close-up type globally on GameSkill; the custom chance is updated only when a third
    /// argument is present, otherwise the earlier chance stays.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetSkillCloseUpType(IntPtr l)
    {
        ECloseUpType type = (ECloseUpType)_Lua.ToInteger(2);
        GameSkill.CloseUpType = type;
        if (_Lua.GetTop() > 2)
        {
            int chance = _Lua.ToInteger(3);
            GameSkill.CustomChance = chance;
        }
        return 0;
    }

    /// <summary>
    /// L_CheckNumber raises a Lua error for a non-number; the value is narrowed to float and stored
    /// globally on GameSkill.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetRuntimePreloadDelay(IntPtr l)
    {
        float delay = (float)_Lua.L_CheckNumber(2);
        GameSkill.RuntimePreloadDelay = delay;
        return 0;
    }

    /// <summary>
    /// Same checks as SetRuntimePreloadDelay; stores GameSkill.PreloadPrevTime.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_SetPreloadPrevTime(IntPtr l)
    {
        float delay = (float)_Lua.L_CheckNumber(2);
        GameSkill.PreloadPrevTime = delay;
        return 0;
    }
    #endregion
    #region avatar_pool.lua
    /// <summary>
    /// Returns the avatar spawn manager's count of unused equips as one integer.
    /// </summary>
    [MonoPInvokeCallback(typeof(lua_CFunction))]
    private static int Lua_GetUnuseEquipCount(IntPtr l)
    {
        int count = AvatarSpawnManager.Instance.UnusedEquipCount;
        _Lua.PushInteger(count);
        return 1;
    }
    #endregion

    #region SkillAdapter
    /// <summary>
    /// Each SkillCallbacks delegate set here points at one adapter method below, so skill playback
    /// moves entities, plays effects, camera and audio, and sends Lua commands through this
    /// manager.
    /// </summary>
    private void SkillAdapterBegin()
    {
        SkillCallbacks.ms_CharacterMove = OnCharacterMove;
        SkillCallbacks.ms_SetAnimState = SetAnimState;
        SkillCallbacks.ms_OnFFTimeOut = OnFFTimeOut;
        SkillCallbacks.ms_PlayCamShake = ShakeCamera;
        SkillCallbacks.ms_TimeScale = SetTimeScale;
        SkillCallbacks.ms_PlayAttachedEffect = PlayAttachedEffect;
        SkillCallbacks.ms_PlayMoveEffect = PlayMoveEffect;
        SkillCallbacks.ms_PlayFixedEffect = PlayFixedEffect;
        SkillCallbacks.ms_DestoryEntityEffect = DestoryEntityEffect;
        SkillCallbacks.ms_DestoryEffect = DestroyEffect;
        SkillCallbacks.ms_CastMissileCallback = CreateMissile;
        SkillCallbacks.ms_HideOrShowCallback = HideOrShow;
        SkillCallbacks.ms_PlayAudio = PlayAudio;
        SkillCallbacks.ms_StopAudio = StopAudio;
        SkillCallbacks.ms_DarkSceneCallBack = DarkScene;
        SkillCallbacks.ms_CameraEventBeginCallback = CameraEventBegin;
        SkillCallbacks.ms_CameraEventEndCallback = CameraEventEnd;
        SkillCallbacks.ms_UIEventBeginCallback = UIEventBegin;
        SkillCallbacks.ms_UIEventEndCallback = UIEventEnd;
        SkillCallbacks.ms_PreloadEffectCallback = PreloadEffectCallback;
        SkillCallbacks.ms_PreloadAudioCallback = PreloadAudioCallback;
        SkillCallbacks.ms_PreloadCamClip = PreloadCamClip;
        SkillCallbacks.ms_PreloadAllEffectCallback = PreloadAllEffectCallback;
        SkillCallbacks.ms_PreloadAllCamClip = PreloadAllCamClipCallback;
        SkillCallbacks.ms_LuaEventBeginCallback = LuaEventBegin;
        SkillCallbacks.ms_LuaEventUpdateCallback = LuaEventUpdate;
        SkillCallbacks.ms_LuaEventEndCallback = LuaEventEnd;
    }

    /// <summary>
    /// Nulls the SkillCallbacks delegates listed below.
    /// </summary>
    private void SkillAdapterEnd()
    {
        SkillCallbacks.ms_CharacterMove = null;
        SkillCallbacks.ms_SetAnimState = null;
        SkillCallbacks.ms_OnFFTimeOut = null;
        SkillCallbacks.ms_PlayAudio = null;
        SkillCallbacks.ms_StopAudio = null;
        SkillCallbacks.ms_PlayCamShake = null;
        SkillCallbacks.ms_TimeScale = null;
        SkillCallbacks.ms_PlayAttachedEffect = null;
        SkillCallbacks.ms_PlayMoveEffect = null;
        SkillCallbacks.ms_PlayFixedEffect = null;
        SkillCallbacks.ms_DestoryEntityEffect = null;
        SkillCallbacks.ms_DestoryEffect = null;
        SkillCallbacks.ms_CastMissileCallback = null;
        SkillCallbacks.ms_DarkSceneCallBack = null;
        SkillCallbacks.ms_CameraEventBeginCallback = null;
        SkillCallbacks.ms_CameraEventEndCallback = null;
        SkillCallbacks.ms_UIEventBeginCallback = null;
        SkillCallbacks.ms_UIEventEndCallback = null;
        SkillCallbacks.ms_PreloadEffectCallback = null;
        SkillCallbacks.ms_PreloadAudioCallback = null;
        SkillCallbacks.ms_PreloadCamClip = null;
        SkillCallbacks.ms_LuaEventBeginCallback = null;
        SkillCallbacks.ms_LuaEventUpdateCallback = null;
        SkillCallbacks.ms_LuaEventEndCallback = null;
    }

    /// <summary>
    /// for skill interface
    /// </summary>
    private void OnCharacterMove(int caster, SkillMoveData moveData, bool resetSpawnPos)
    {
        // Resolves a destination from moveData.moveTarget, then applies it according to
        // moveData.moveType. Offsets are in the local space of the chosen anchor through
        // TransformPoint, and targetPos stays Vector3.zero when no case sets it.
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:OnCharacterMove({0}) GetEntity is null", caster));
            return;
        }

        Vector3 targetPos = Vector3.zero;
        Transform target = null;

        switch (moveData.moveTarget)
        {
            case EMoveTarget.DEF_TARGET:
                // Only the first target id is used. Its avatar root is the anchor, and the
                // caster's own position is used when the target has no avatar or root.
                if (null != moveData.targetIDs && moveData.targetIDs.Length > 0)
                {
                    int id = moveData.targetIDs[0];
                    Entity e = LuaSingleton<EntityManager>.Instance.GetEntity(id);
                    if (null != e)
                    {
                        if (null != e.Avatar)
                        {
                            target = e.Avatar.Root;
                            if (null != target)
                            {
                                targetPos = target.TransformPoint(moveData.offset);
                            }
                            else
                            {
                                targetPos = entity.Pos;
                            }
                        }
                        else
                        {
                            targetPos = entity.Pos;
                        }
                    }
                    else
                    {
                        GameLog.LogWarning(string.Format("OnCharacterMove GetEntity({0}) Error", id));
                    }
                }
                break;
            case EMoveTarget.BATTLE_SIDE_CENTER:
                // This case takes the anchor's position as is and ignores moveData.offset, unlike
                // the other anchor cases.
                target = EntityManager.Instance.GetBattleTrans(GameConfig.BattleCenterName, entity.Camp, EBattlePosIndex.UNKNOW);
                if (null != target)
                {
                    targetPos = target.position;
                }
                else
                {
                    GameLog.LogWarning(string.Format("OnCharacterMove BattleCenter Error"));
                }
                break;
            case EMoveTarget.MY_BATTLE_SIDE_CENTER:
                target = EntityManager.Instance.GetBattleTrans(GameConfig.SelfCenterName, entity.Camp, EBattlePosIndex.UNKNOW);
                if (null != target)
                {
                    targetPos = target.TransformPoint(moveData.offset);
                }
                else
                {
                    GameLog.LogWarning(string.Format("OnCharacterMove SelfCenter Error"));
                }
                break;
            case EMoveTarget.THEIR_BATTLE_SIDE_CENTER:
                target = EntityManager.Instance.GetBattleTrans(GameConfig.OtherCenterName, entity.Camp, EBattlePosIndex.UNKNOW);
                if (null != target)
                {
                    targetPos = target.TransformPoint(moveData.offset);
                }
                else
                {
                    GameLog.LogWarning(string.Format("OnCharacterMove OtherCenter Error"));
                }
                break;
            // The spawn position is absolute; no offset applies.
            case EMoveTarget.TO_SPAWN_POS:
                targetPos = entity.BattleSpawnPos;
                break;
            case EMoveTarget.TAG_TARGET:
                {
                    // 目标攻击可以没有目标， 退而求其次以对面屏幕中心为移动目标
                    bool react = false;
                    if (null != moveData.targetIDs && moveData.targetIDs.Length > 0)
                    {
                        int id = moveData.targetIDs[0];
                        Entity e = LuaSingleton<EntityManager>.Instance.GetEntity(id);
                        if (null != e)
                        {
                            // Uses the target's own camp and row, so for example a target at
                            // FRONT_3 resolves through GetBattlePos to its camp's FRONT_2 slot.
                            EBattlePosIndex index = e.BattleIndex;
                            target = EntityManager.Instance.GetBattleTrans(GameConfig.SelfLineCenter, e.Camp, index);
                            if (null != target)
                            {
                                targetPos = target.TransformPoint(moveData.offset);
                                react = true;
                            }
                            else
                            {
                                Debug.LogWarning("EntityManager::OnCharacterMove TargetLineCente GetBattlePos Faild " + index.ToString());
                            }
                        }
                    }
                    
                    // The fallback anchor is taken relative to the caster's camp, so
                    // OtherCenterName resolves to the opposing camp's root.
                    if (!react)
                    {
                        Debug.LogWarning("EntityManager::OnCharacterMove TargetLineCenter target is empty use OtherCenter");
                        target = EntityManager.Instance.GetBattleTrans(GameConfig.OtherCenterName, entity.Camp, EBattlePosIndex.UNKNOW);
                        if (null != target)
                        {
                            targetPos = target.TransformPoint(moveData.offset);
                        }
                    }
                } break;
        }

        switch (moveData.moveType)
        {
            // Interpolated moves last moveTime; when resetSpawnPos is set, the entity's
            // ResetBattlePos is passed as the completion action.
            case EMoveType.INTERPOLATION:
                float tt = moveData.moveTime;
                Action call = null;
                if (resetSpawnPos)
                {
                    call = entity.ResetBattlePos;
                }
                entity.MoveInTime(tt, targetPos, moveData.lookAtTarget, false,null,call);
                break;
            // FORWARD has no handling here and leaves the entity where it is.
            case EMoveType.FORWARD:
                break;
            // TRANSPORT places the entity on the target position at once.
            case EMoveType.TRANSPORT:
                entity.SetPositon(targetPos);
                break;
            default:
                break;
        }
    }

    private void SetAnimState(int caster, int subState, float speed, float normalizeTime = 0)
    {
        // Speed is set before the sub-state is played; the entity is looked up by caster id and a
        // missing caster only logs a warning.
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:SetAnimState({0}) GetEntity is null", caster));
            return;
        }

        entity.SetAnimSpeed(speed);
        entity.PlayAnim(subState, true, true, normalizeTime);
    }

    public void OnFFTimeOut(int casterID, int logicID)
    {
        // Forwards the timeout to Lua as an FF_TimeOUT command carrying casterID and logicID.
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.FF_TimeOUT, new object[2] { casterID, logicID });
    }

    private void ShakeCamera(ECameraShakeType shakeType)
    {
        CameraManager.Instance.ShakeBegin(shakeType);
    }

    private float SetTimeScale(float scale)
    {
        // Zero or negative scales are rejected with a warning and 1.0 is returned without touching
        // time; otherwise the value returned by TimeControl.ScaleTime is passed back.
        if (scale <= 0)
        {
            GameLog.LogWarning(string.Format("SetTimeScale({0}) Error", scale));
            return 1.0f;
        }

        return TimeControl.ScaleTime(scale);
    }

    /// <summary>
    /// Plays the effect on the caster's avatar at joint from for life; to is not used. The returned
    /// list holds the caster id, not an effect handle, and is empty when from is empty or the
    /// caster is unknown.
    /// </summary>
    private PList<int> PlayAttachedEffect(int caster, string name, string from, string to, float life)
    {
        PList<int> effectIDS = new PList<int>();
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:PlayAttachedEffect({0}) GetEntity is null", caster));
            return effectIDS;
        }

        string resName = name;
        if (!string.IsNullOrEmpty(from))
        {
            effectIDS.Add(caster);
            entity.PlayAvatarEffect(resName, from, life); 
        }

        return effectIDS;
    }

    private PList<int> PlayMoveEffect(int caster, string name, string from, string to, float life, int[] targets, float moveTime)
    {
        // Plays one moving effect from the caster's from joint to each resolved destination and
        // returns the effect ids in destination order.
        PList<int> effectIDS = new PList<int>();
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:PlayMoveEffect({0}) GetEntity is null", caster));
            return effectIDS;
        }

        Transform target = null;
        target = entity.GetEntityTrans(from);
        // Falls back to the caster's position when from names no transform.
        Vector3 startPos = (null != target) ? target.position : entity.Pos;

        PList<Vector3> posList = new PList<Vector3>();
        // A battle joint name yields a single destination anchored on the caster's camp and battle
        // index; any other name yields one destination per target id, taken from that target's
        // joint.
        if (GameHelper.IsBattleJoint(to))
        {
            if (to == GameConfig.OtherLineCenter)
            {
                Entity targetEntity = null;
                if (null != targets && targets.Length > 0)
                {
                    targetEntity = LuaSingleton<EntityManager>.Instance.GetEntity(targets[0]);
                }
                if (null != targetEntity)
                {
                    target = EntityManager.Instance.GetBattleTrans(to, entity.Camp, entity.BattleIndex);
                }
                else
                {
                    Debug.LogWarning("SkillAdapter::PlayMoveEffect get first target faild");
                    target = EntityManager.Instance.GetBattleTrans(to, entity.Camp, entity.BattleIndex);
                }
            }
            else
            {
                target = EntityManager.Instance.GetBattleTrans(to, entity.Camp, entity.BattleIndex);
            }
            
            if (null != target)
            {
                posList.Add(target.position);
            }
            else
            {
                GameLog.LogWarning(string.Format("PlayMoveEffect GetBattleTrans{0} Faild", to));
            }
        }
        else
        {
            if (null != targets && targets.Length > 0)
            {
                for (int i = 0; i < targets.Length; ++i)
                {
                    int id = targets[i];
                    target = LuaSingleton<EntityManager>.Instance.GetEntityTrans(id, to);
                    if (null != target)
                    {
                        posList.Add(target.position);
                    }
                    else
                    {
                        GameLog.LogWarning(string.Format("PlayMoveEffect GetEntityTrans({0}) Faild", to));
                    }
                }
            }
            else
            {
                GameLog.LogWarning(string.Format("PlayMoveEffect TargetIDs Error"));
            }
        }

        string resName = name;
        // Example: targets 5 and 6 whose to joints both resolve give two effects and two ids;
        // unresolved targets are skipped with a warning and add nothing.
        for (int i = 0; i < posList.Size; ++i)
        {
            int effectID = entity.PlayMoveEffect(resName, startPos, posList[i], life, moveTime);
            effectIDS.Add(effectID);
        }

        return effectIDS;
    }

    /// <summary>
    /// from takes priority: when set, one effect is placed at the caster's joint with that joint's
    /// rotation. Otherwise to is resolved per target id, and with neither set only a warning is
    /// logged.
    /// </summary>
    private PList<int> PlayFixedEffect(int caster, string name, string from, string to, float life, bool oneOnly, int[] targetIDs = null)
    {
        PList<int> effectIDS = new PList<int>();
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:PlayMoveEffect({0}) GetEntity is null", caster));
            return effectIDS;
        }

        if (!string.IsNullOrEmpty(from))
        {
            Transform target = entity.GetEntityTrans(from);
            if (null != target)
            {
                string resName = name;
                int effectID = entity.PlayFixedEffect(resName, target.position, target.rotation, life);
                effectIDS.Add(effectID);
            }
        }
        else if (!string.IsNullOrEmpty(to))
        {
            // A null targetIDs with a non-empty to plays nothing and logs nothing.
            if (null != targetIDs)
            {
                int id = 0;
                Entity targetEntity = null;
                Vector3 position = Vector3.zero;
                Quaternion rotaion = Quaternion.identity;

                bool isBattleJoint = GameHelper.IsBattleJoint(to);
                for (int i = 0; i < targetIDs.Length; ++i)
                {
                    id = targetIDs[i];
                    targetEntity = LuaSingleton<EntityManager>.Instance.GetEntity(id);
                    if (null == targetEntity)
                    {
                        GameLog.LogWarning(string.Format("SkillAdapter:PlayFixedEffect targetEntity({0}) is null", id));
                        continue;
                    }

                    Transform target = null;
                    // For OtherLineCenter the row comes from the target's battle index but the
                    // camp from the caster; other battle joints use the caster's own index.
                    // Non-battle joints are looked up on the target entity itself.
                    if (isBattleJoint)
                    {
                        if (to == GameConfig.OtherLineCenter)
                        {
                            target = EntityManager.Instance.GetBattleTrans(to, entity.Camp, targetEntity.BattleIndex);
                        }
                        else
                        {
                            target = EntityManager.Instance.GetBattleTrans(to, entity.Camp, entity.BattleIndex);
                        }
                    }
                    else
                    {
                        target = targetEntity.GetEntityTrans(to);
                    }

                    if (null == target)
                    {
                        GameLog.LogWarning(string.Format("SkillAdapter:PlayFixedEffect get Trans Error " + to));
                        continue;
                    }

                    position = target.position;
                    rotaion = target.rotation;

                    int effectID = entity.PlayFixedEffect(name, position, rotaion, life);
                    effectIDS.Add(effectID);

                    // A battle joint resolves to one shared anchor, so one effect is enough;
                    // oneOnly stops after the first target that produced an effect. Skipped
                    // targets do not count toward that.
                    if (isBattleJoint || oneOnly)
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            GameLog.LogWarning(string.Format("PlayFixedEffect({0}), but form is empty", name));
        }

        return effectIDS;
    }
    
    private void CreateMissile(MissileInfo info)
    {
        // Plays the hit effect on the targets and then applies damage with the full target list,
        // whether or not any hit effect played.
        if (null == info || null == info.m_TargetIDs)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:CreateMissile info is null"));
            return;
        }

        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(info.m_CasterID);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:CreateMissile({0}) GetEntity is null", info.m_CasterID));
            return;
        }

        // preare effect hit
        if (!string.IsNullOrEmpty(info.m_HitEffect.name))
        {
            string resName = info.m_HitEffect.name;

            int id = 0;
            Entity targetEntity = null;
            Vector3 position = Vector3.zero;
            Quaternion rotaion = Quaternion.identity;
            for (int i = 0; i < info.m_TargetIDs.Length; ++i)
            {
                id = info.m_TargetIDs[i];
                targetEntity = LuaSingleton<EntityManager>.Instance.GetEntity(id);
                if (null == targetEntity)
                {
                    GameLog.LogWarning(string.Format("SkillAdapter:CreateMissile TargetEntity({0}) is null", info.m_CasterID));
                    continue;
                }

                // The hit effect sits at each target's attach joint, or at the target's position
                // with identity rotation when that joint is missing.
                Transform target = targetEntity.GetEntityTrans(info.m_HitEffect.attach);
                position = (null != target) ? target.position : targetEntity.Pos;
                rotaion = (null != target) ? target.rotation : Quaternion.identity;

                entity.PlayFixedEffect(resName, position, rotaion, info.m_HitEffect.life);

                // With m_FirstOneOnly only the first target found shows the hit effect; the damage
                // call below still receives all target ids.
                if (info.m_FirstOneOnly)
                {
                    break;
                }
            }
        }

        // play avatar action and damage
        entity.MakeDamage(info.m_Index, info.m_TargetIDs);
    }

    /// <summary>
    /// callback of effect and missile layer
    /// </summary>
    private void DestoryEntityEffect(int caster, string name)
    {
        // Stops a named effect on the caster's avatar; an unknown caster only logs a warning.
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:DestoryEffect({0}) GetEntity is null", caster));
            return;
        }

        entity.StopAvatarEffect(name);
    }

    private void DestroyEffect(int effectID)
    {
        // Stops a single effect by its EffectManager id, such as those returned by PlayMoveEffect
        // and PlayFixedEffect.
        EffectManager.Instance.StopEffect(effectID);
    }

    private void HideOrShow(int caster, uint mask, bool hide, int[] targetIDs)
    {
        // mask is a set of EHideRegion bits and each region block below is handled on its own,
        // always setting visibility to !hide. MODEL bits change local visibility with SetVisible;
        // REAL bits send CT_ShowOrHideEntity to Lua. Only a mask exactly equal to NO_HIDE returns
        // early. Example: OURSELF_MODEL plus STAGE with hide true hides the caster's model and
        // calls SetCullScene(false).
        if (mask == (int)EHideRegion.NO_HIDE)
        {
            return;
        }

        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:HideOrShow({0}) GetEntity is null", caster));
            return;
        }

        // ourself
        if ((EHideRegion.OURSELF_MODEL & (EHideRegion)mask) != 0 || (EHideRegion.OURSELF_REAL & (EHideRegion)mask) != 0)
        {
            if ((EHideRegion.OURSELF_MODEL & (EHideRegion)mask) != 0)
            {
                entity.SetVisible(!hide);
            }
            if ((EHideRegion.OURSELF_REAL & (EHideRegion)mask) != 0)
            {
                LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { entity.ID, !hide });
            }
        }
        
        // stage
        if ((EHideRegion.STAGE & (EHideRegion)mask) != 0)
        {
            CameraManager.Instance.SetCullScene(!hide);
        }
        
        // other all
        if ((EHideRegion.OTHERALL_MODEL & (EHideRegion)mask) != 0 || (EHideRegion.OTHERALL_REAL & (EHideRegion)mask) != 0)
        {
            // This block covers blue or red entities that are enemies of the caster, minus the ids
            // in targetIDs. A null targetIDs skips it entirely; an empty one affects every such
            // enemy.
            if (null != targetIDs)
            {
                Entity t = null;
                for (int i = 0; i < LuaSingleton<EntityManager>.Instance.Usings.Size; ++i)
                {
                    bool skip = false;
                    t = LuaSingleton<EntityManager>.Instance.Usings[i];
                    if (null != t && (t.Camp == ECamps.CAMP_BLUE_SIDE || t.Camp == ECamps.CAMP_RED_SIDE))
                    {
                        if (GameHelper.IsEnemy(t.Camp, entity.Camp))
                        {
                            for (int j = 0; j < targetIDs.Length; ++j)
                            {
                                if (t.ID == targetIDs[j])
                                {
                                    skip = true;
                                    break;
                                }
                            }

                            if (!skip)
                            {
                                if ((EHideRegion.OTHERALL_MODEL & (EHideRegion)mask) != 0)
                                {
                                    t.SetVisible(!hide);
                                }
                                if ((EHideRegion.OTHERALL_REAL & (EHideRegion)mask) != 0)
                                {
                                    LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { t.ID, !hide });
                                }
                            }
                        }
                    }
                }
            }
        }
        
        // Others Vice
        if ((EHideRegion.OTHERVICE_MODEL & (EHideRegion)mask) != 0 && null != targetIDs)
        {
            // Applies to the listed targets that are enemies of the caster; the MODEL bit alone
            // drives both SetVisible and the Lua command.
            Entity viceEntity = null;
            for (int i = 0; i < targetIDs.Length; ++i)
            {
                viceEntity = LuaSingleton<EntityManager>.Instance.GetEntity(targetIDs[i]);
                if (null != viceEntity && GameHelper.IsEnemy(viceEntity.Camp, entity.Camp))
                {
                    viceEntity.SetVisible(!hide);
                    LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { viceEntity.ID, !hide });
                }
            }
        }
        
        // others
        if ((EHideRegion.OTHERS_MODEL & (EHideRegion)mask) != 0 || (EHideRegion.OTHERS_REAL & (EHideRegion)mask) != 0)
        {
            Entity t = null;
            // This block covers allied blue or red entities other than the caster, excluding those
            // in the caster's CombineIDs. An empty CombineIDs excludes none, while a null one
            // skips the block.
            if (null != entity.CombineIDs)
            {
                for (int i = 0; i < LuaSingleton<EntityManager>.Instance.Usings.Size; ++i)
                {
                    t = LuaSingleton<EntityManager>.Instance.Usings[i];
                    if (null != t && t != entity && (t.Camp == ECamps.CAMP_BLUE_SIDE || t.Camp == ECamps.CAMP_RED_SIDE))
                    {
                        if (!GameHelper.IsEnemy(t.Camp, entity.Camp))
                        {
                            if(entity.CombineIDs.Size == 0)
                            {
                                if ((EHideRegion.OTHERS_MODEL & (EHideRegion)mask) != 0)
                                {
                                    t.SetVisible(!hide);
                                }
                                if ((EHideRegion.OTHERS_REAL & (EHideRegion)mask) != 0)
                                {
                                    LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { t.ID, !hide });
                                }
                            }
                            else
                            {
                                if (!entity.CombineIDs.Contains(t.ID))
                                {
                                    if ((EHideRegion.OTHERS_MODEL & (EHideRegion)mask) != 0)
                                    {
                                        t.SetVisible(!hide);
                                    }
                                    if ((EHideRegion.OTHERS_REAL & (EHideRegion)mask) != 0)
                                    {
                                        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { t.ID, !hide });
                                    }
                                }                             
                            }                           
                        }
                    }
                }
            }        
        }
        
        // my battle
        if ((EHideRegion.MYBATTLE_MODEL & (EHideRegion)mask) != 0)
        {
            Entity combineEntity = null;
            if (null != entity.CombineIDs)
            {
                // Each entity in the caster's CombineIDs gets both the local and the Lua
                // visibility change.
                for (int i = 0; i < entity.CombineIDs.Size; ++i)
                {
                    combineEntity = LuaSingleton<EntityManager>.Instance.GetEntity(entity.CombineIDs[i]);
                    if (null != combineEntity)
                    {
                        combineEntity.SetVisible(!hide);
                        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideEntity, new object[2] { combineEntity.ID, !hide });
                    }
                }
            }
        }

        // MoneyBuf
        if ((EHideRegion.MONEY_BUF & (EHideRegion)mask) != 0)
        {
            // Sends the money limit visibility flag to Lua as the only payload value.
            LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.CT_ShowOrHideMoneyLimit, new object[1] { !hide });
        }
    }

    /// <summary>
    /// callback of audio
    /// </summary>
    private void PlayAudio(int casterID, string name, bool loop, float duration)
    {
        // casterID is not used; the sound plays through AudioManager with the given loop flag and
        // duration.
        AudioManager.Instance.PlaySound(name, loop, duration, -1);
    }

    private void StopAudio(int casterID, string name)
    {
        // 此接口已废弃，使用duration进行音效控制
    }

    //用于控制场景是明是暗
    private void DarkScene(int caster, int[] targetID, bool dark)
    {
        CameraManager.Instance.SetMaskCameraState(dark);
        // The caster, its combined entities and each target id move to the HIDE layer when dark
        // and to SHOW otherwise, after the mask camera state has been switched.
        int layer = dark ? (int)ELayer.HIDE : (int)ELayer.SHOW;

        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if(null != entity)
        {
            entity.SetLayer(layer);
            if(null != entity.CombineIDs)
            {
                Entity tempEntity = null;
                for (int i = 0; i < entity.CombineIDs.Size; ++i )
                {
                    tempEntity = LuaSingleton<EntityManager>.Instance.GetEntity(entity.CombineIDs[i]);
                    if (null != tempEntity)
                    {
                        tempEntity.SetLayer(layer);
                    }
                }
            }
        }
        else
        {
            GameLog.LogWarning(string.Format("DarkScene GeetEntity({0}) error", caster));
        }
        
        if (null != targetID)
        {
            for (int i = 0; i < targetID.Length; ++i)
            {
                entity = LuaSingleton<EntityManager>.Instance.GetEntity(targetID[i]);
                if (null != entity)
                {
                    entity.SetLayer(layer);
                }
                else
                {
                    GameLog.LogWarning(string.Format("DarkScene GeetEntity({0}) error", caster));
                }
            }
        }
    }

    /// <summary>
    /// callback of camera animation
    /// </summary>
    private void CameraEventBegin(int caster, string res, string resEx, string bind, string bindEx, float life, float normalizeTime,bool changeAxis)
    {
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:CameraEventBegin({0}) GetEntity is null", caster));
            return;
        }
        string tempRes = res;
        string tempBind = bind;
        // Red-side casters with a non-empty resEx use resEx and, when set, bindEx; other camps
        // keep res and bind. The animation plays on the caster's bind transform, and nothing plays
        // when that transform is missing.
        if (entity.Camp == ECamps.CAMP_RED_SIDE && !string.IsNullOrEmpty(resEx))
        {
            if (!string.IsNullOrEmpty(resEx))
            {
                tempRes = resEx;
            }
            if (!string.IsNullOrEmpty(bindEx))
            {
                tempBind = bindEx;
            }
        }

        Transform target = entity.GetEntityTrans(tempBind);
        if (null != target)
        {
            CameraManager.Instance.PlayCameraAnimation(tempRes, target, life, normalizeTime, changeAxis);
        }
        else
        {
            GameLog.LogWarning(string.Format("SkillAdapter:CameraEventBegin({0}) GetEntityTrans({0}) error", bind));
        }
    }

    private void CameraEventEnd(int caster, string res, string resEx, string bind, string bindEx, float life,float normalizeTime,bool changeAxis)
    {
        // Stops only while the active camera is still the player-animation camera, so a camera
        // that has changed type meanwhile is left running.
        if (CameraManager.Instance.GetCameraType() == ECameraType.CAM_PLAYER_ANIM)
        {
            CameraManager.Instance.StopCurCamera();
        }
    }
    /// <summary>
    /// callback of UI animation
    /// </summary>
    private void UIEventBegin(int caster, int logicID, string res, bool follow,Vector3 offset)
    {
        Entity entity = LuaSingleton<EntityManager>.Instance.GetEntity(caster);
        if (null == entity)
        {
            GameLog.LogWarning(string.Format("SkillAdapter:UIEventBegin({0}) GetEntity is null", caster));
            return;
        }

        // Payload order is caster, res, follow, logicID, then the offset split into three floats
        // for Lua.
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.AttachUI_Skill, new object[7] { caster, res, follow, logicID,offset.x,offset.y,offset.z});
    }

    private void UIEventEnd(int caster, int logicID, string res, bool follow, Vector3 offset)
    {
        // Unlike UIEventBegin this sends its command without checking that the caster exists.
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.DestoryUI_Skill, new object[2] { caster,res });
    }
    
    private void PreloadEffectCallback(string resName)
    {
        string str = resName;
        EffectManager.Instance.Preload(str);
    }

    private void PreloadAudioCallback(string resName)
    {
        AudioManager.Instance.PreloadSound(resName);
    }

    private void PreloadCamClip(string name)
    {
        CameraManager.Instance.PreloadCamClip(name);
    }

    private void PreloadAllEffectCallback(string[] resList, Action cb)
    {
        // An empty list completes at once by calling cb directly.
        if (resList.Length <= 0)
        {
            if (null != cb)
            {
                cb();
            }
            return;
        }

        // cb runs once the first progress argument passed by EffectManager reaches zero or below;
        // the name argument is ignored.
        EffectManager.Instance.Preload(resList, (int)EPoolID.POOL_SCENE, (i, n) =>
        {
            if (i <= 0 && null != cb)
            {
                cb();
            }
        });
    }

    private void PreloadAllCamClipCallback(string[] resList, Action cb)
    {
        // Same early completion for an empty list; otherwise CameraManager is handed cb along with
        // the clip names.
        if (resList.Length <= 0)
        {
            if (null != cb)
            {
                cb();
            }
            return;
        }

        CameraManager.Instance.PreloadCamClip(resList, cb);
    }

    private void LuaEventBegin(int caster, int logicID, string param)
    {
        // Begin, update and end are forwarded to Lua as three separate commands with the same
        // (caster, logicID, param) payload.
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.LuaEventBegin, new object[3] { caster,logicID,param});
    }

    private void LuaEventUpdate(int caster, int logicID, string param)
    {
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.LuaEventUpdate, new object[3] { caster,logicID,param });
    }

    private void LuaEventEnd(int caster, int logicID, string param)
    {
        LuaSingleton<LuaCommandManager>.Instance.SendCommand(ECmdType.LuaEventEnd, new object[3] { caster,logicID,param});
    }
    #endregion
    #endregion
}
