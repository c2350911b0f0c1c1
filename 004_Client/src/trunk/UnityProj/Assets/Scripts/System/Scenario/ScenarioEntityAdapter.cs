/*
 * Links scenario mark ids to live game entities. Create records the mark id with -1 and asks Lua
 * to spawn a monster, passing the mark id along. Lua later reports back through MessageListener,
 * which was registered in GetInterface, with message type 1 carrying the new instance id, and
 * SetInstanceID stores it. Every per-entity command first looks up the instance id and is dropped
 * while the mapping is missing or still -1. Destroy sends the destroy command and removes the
 * mapping.
 */
using Engine;
using Engine.Utility;
using System.Collections.Generic;
using Game.Avatar;
using Game.Common;
using UnityEngine;

public class ScenarioEntityAdapter : Singleton<ScenarioEntityAdapter>, IEntityAdapter
{
    public override void Clear()
    {
    }

    public IEntityAdapter GetInterface()
    {
        // Each call to GetInterface registers the listener. It must run before spawn replies
        // arrive, or their instance ids are never recorded.
        LuaCommandManager.Instance.AddMessageListener(MessageListener);
        return this;
    }

    public void MessageListener(int msgType, int markId, int insId)
    {
        // Only message type 1, which carries an instance id, is handled; all other types are
        // ignored.
        if (msgType == 1)
        {
            SetInstanceID(markId, insId);
        }
    }

    public bool SetInstanceID(int markId, int insId)
    {
        // Instance ids of zero or below are rejected, so the mark keeps its -1 value.
        if (insId <= 0)
        {
            return false;
        }

        // Only mark ids already recorded by Create are accepted, so replies for unknown marks are
        // dropped.
        if (!m_CompareIdDict.ContainsKey(markId))
        {
            return false;
        }

        m_CompareIdDict[markId] = insId;
        return true;
    }

    public bool RemoveInstanceID(int markId)
    {
        if (!m_CompareIdDict.ContainsKey(markId))
        {
            return false;
        }

        m_CompareIdDict.Remove(markId);
        return true;
    }

    private int GetInstanceId(int markId)
    {
        if (m_CompareIdDict.ContainsKey(markId))
        {
            return m_CompareIdDict[markId];
        }

        // -1 is returned both for unknown marks and for marks still waiting on Lua.
        return -1;
    }

    public void Create(int markId, int tableId)
    {
        // An invalid table id records nothing and sends no command.
        if (tableId == ScenarioValue.ms_TableInvalidID)
        {
            return;
        }

        // Recreating an existing mark resets it to -1, and its previous instance id is no longer
        // tracked.
        m_CompareIdDict[markId] = -1;

        LuaCommandManager.Instance.SendCommand(ECmdType.eCreateMonsterByID, tableId, markId, (int)MonsterCreateType.SCENARY_MONSTER, 0, -1);
    }

    public void Destroy(int markId)
    {
        int instanceId = GetInstanceId(markId);
        // A mark still waiting on Lua is not destroyed, and its -1 entry stays in the dictionary.
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eDestoryEntity, instanceId);
            RemoveInstanceID(markId);
        }
    }

    public Transform GetTransform(int markId)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId == -1)
        {
            return null;
        }

        // The mapping can exist after the entity itself is gone, so a null entity also returns
        // null.
        Entity entity = EntityManager.Instance.GetEntity(instanceId);
        if (entity == null)
        {
            return null;
        }

        return entity.Root;
    }



    public void SetVisible(int markId, bool isShow, bool isShadowVisible)
    {
        int instanceId = GetInstanceId(markId);
        if(instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_EntityVisible, instanceId, isShow, isShadowVisible);
        }
    }

    public void MoveToImmediate(int markId, Vector3 pos, Vector3 rot)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            // Only the yaw, rot.y, is sent; rot.x and rot.z are not used.
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_MoveImmediate, instanceId, pos.x, pos.y, pos.z, rot.y);
        }
    }

    public void MoveToLerp(int markId, Vector3 pos, Vector3 rot, float duration)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_MoveToLerp, instanceId, pos.x, pos.y, pos.z, rot.y, duration);
        }
    }

    public void SetMaterial(int markId, string matName, float lifeTime, EMaterialType matType)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_SetMat, instanceId, matName, lifeTime, (int)matType);
        }
    }

    public void PlayAnimation(int markId, int subState, bool fadeIn, bool autoNext)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_PlayAnimation, instanceId, subState, fadeIn, autoNext);
        }
    }

    public void PreloadAvatarAnim(int markId, int subState)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eCreateMonState, instanceId, subState);
        }
    }

    public void PlayEffect(int markId, string effName, string attach, float lifeTime)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_PlayEff, instanceId, effName, attach, lifeTime);
        }
    }

    public void StopEffect(int markId, string effName)
    {
        int instanceId = GetInstanceId(markId);
        if (instanceId != -1)
        {
            LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_StopEff, instanceId, effName);
        }
    }

    /// <summary>
    /// Not tied to any mark; the arguments go straight to Lua.
    /// </summary>
    public void ScenarioPreload(int ty, int idInfo, string strInfo)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenarioCmdPreload, ty, idInfo, strInfo);
    }


    public void PreloadResurce( string name , int typeID )
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenarioCmdPreloadResurce, name, typeID  );
    }

    /// <summary>
    /// Mark id to instance id; -1 means the spawn has been requested but no instance id has been
    /// reported yet.
    /// </summary>
    private Dictionary<int, int> m_CompareIdDict = new Dictionary<int, int>();
}
