/*
 * Manages the resources for one skill ID. LoadRes starts an async load of the skill's info asset,
 * or skips straight to holding its effect prefabs if SkillManager already has that info. When the
 * load finishes, OnInfoLoaded parses the asset as either a SkillInfoAsset or XML text. It then
 * registers the result, returns the spawned asset and holds the effects. UnloadRes cancels a
 * pending info load, or otherwise releases every effect hold, and m_InfoLoading decides which of
 * these it does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Skill;
using Engine.Resource;
using Engine.Utility;
using Game.Common;

public class SkillResources
{

    public int m_InfoID;
    public ResHandle m_InfoHandle;
    private List<ResHandle> m_SkillEffects;
    /// <summary>
    /// True only from the start of the async info load until its callback runs; it is what makes
    /// UnloadRes cancel the load instead of releasing effects.
    /// </summary>
    private bool m_InfoLoading;

    public SkillResources(int infoID)
    {
        m_InfoID = infoID;
        m_InfoHandle = ResHandle.CreateResHandle(global::Game.Skill.SkillInfo.GetFillName(m_InfoID), EResType.SkillInfo, 0);
        m_SkillEffects = new List<ResHandle>();
        m_InfoLoading = false;
    }

    public void LoadRes()
    {
        if(!SkillManager.Instance.HasInfo(m_InfoID))
        {
            m_InfoLoading = true;
            AssetSpawnManager.Instance.SpawnAsset(this.m_InfoHandle, new Action<ResHandle, UnityEngine.Object>(this.OnInfoLoaded));
        }
        else
        {
            LoadEffects();
        }
    }

    public void UnloadRes()
    {
        if(m_InfoLoading)
        {
            AssetSpawnManager.Instance.CancelAsset(this.m_InfoHandle, new Action<ResHandle, UnityEngine.Object>(this.OnInfoLoaded));
        }
        else
        {
            UnloadEffects();
        }
    }

    private void OnInfoLoaded(ResHandle handle, UnityEngine.Object obj)
    {
        this.m_InfoLoading = false;
        // On a null asset the flag is still cleared, but no effects are held. A later UnloadRes
        // then just walks an empty list.
        if (obj == null)
        {
            GameLog.LogWarning("SkillResources::OnInfoLoaded load faild. obj is null " + handle.Name);
        }
        else
        {
            var SkillInfo = global::Game.Skill.SkillInfo.CreateData(this.m_InfoID);
            // Only these two asset types are parsed. Any other type is still unspawned and its
            // effects are still loaded, but no info is added.
            if (obj is SkillInfoAsset)
            {
                SkillInfoAsset.Serialize(obj, ref SkillInfo);
                Game.Skill.SkillInfoManager.Instance.AddInfo(SkillInfo);
            }
            else if (obj is TextAsset)
            {
                TextAsset ta = obj as TextAsset;
                if (ta != null)
                {
                    XmlSkillLoader.SkillSerialize(ta.text, ref SkillInfo);
                    Game.Skill.SkillInfoManager.Instance.AddInfo(SkillInfo);
                }
            }
            // The spawned asset is returned once its contents have been parsed into SkillInfo.
            AssetSpawnManager.Instance.UnspawnAsset(obj);
            LoadEffects();
        }
    }

    private void LoadEffects()
    {
        var effects = SkillManager.Instance.GetSkillEffects(this.m_InfoID);
        if (effects != null && effects.Length > 0)
        {
            // UnloadEffects sets the list to null, so loading again after an unload recreates it
            // here.
            if (this.m_SkillEffects == null)
            {
                this.m_SkillEffects = new List<ResHandle>();
            }
            for (int i = 0; i < effects.Length; ++i)
            {
                // A linear search by name skips effects that are already held, so each distinct
                // name gets one handle. For example, effects {"a","b","a"} yields two handles, and
                // calling LoadEffects again adds none.
                bool find = false;
                for (int j = 0; j < this.m_SkillEffects.Count; ++j)
                {
                    if (this.m_SkillEffects[j] != null
                        && this.m_SkillEffects[j].Name == effects[i])
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    ResHandle handle = ResHandle.CreateResHandle(effects[i], EResType.PFX, 0);
                    // Each hold added here is paired with exactly one RemoveResHold in
                    // UnloadEffects.
                    ResourceManager.Instance.AddResHold(handle);
                    this.m_SkillEffects.Add(handle);
                }
            }
        }
    }

    private void UnloadEffects()
    {
        if (this.m_SkillEffects != null)
        {
            for (int i = 0; i < this.m_SkillEffects.Count; ++i)
            {
                ResHandle handle = this.m_SkillEffects[i];
                if (handle != null)
                {
                    ResourceManager.Instance.RemoveResHold(handle);
                }
            }
            this.m_SkillEffects.Clear();
            this.m_SkillEffects = null;
        }
    }
}
