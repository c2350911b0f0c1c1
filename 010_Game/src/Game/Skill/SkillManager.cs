/*
 * Creates and destroys runtime skill objects and loads skill definitions asynchronously, one text
 * asset per skill ID. CreateSkill pairs a GameSkill with a clone of the definition held by the
 * SkillInfoManager singleton and tracks it in the using list until DestroySkill finalizes it.
 * PreloadInfos queues IDs that have no definition yet. Update then starts their loads through
 * AssetSpawnManager, limited per frame by InfoFramePreload, and InfoPreloadCallback parses each
 * result into the queued entry's SkillInfo, registers it and removes the entry. A single listener
 * is called once the queue empties or when it is replaced. Both PreloadSkills variants build and
 * destroy a throwaway skill per ID to warm its resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;

using Engine.Resource;
using Game.Common;

namespace Game.Skill
{
    public class SkillManager : SingletonMonoBehaviour<SkillManager>
    {
        /// <summary>
        /// One queued definition load: the asset name derived from the ID, a SkillInfo created up
        /// front for the callback to fill, and whether its load has been started. Because this is a
        /// struct, any change must be written back into the list.
        /// </summary>
        struct InfoPreload
        {
            public int id;
            public bool loading;
            public string name;
            public SkillInfo info;

            public InfoPreload(int _id)
            {
                id = _id;
                loading = false;
                name = SkillInfo.GetFillName(id);
                info = SkillInfo.CreateData(id);
            }
        }

        /// <summary>
        /// Holds skills returned by CreateSkill that have not yet been passed to DestroySkill.
        /// </summary>
        PList<GameSkill> m_UsingSkills;
        PList<GameSkill> m_UnusedSkills;

        public PList<GameSkill> UsingSkills { get { return m_UsingSkills; } }

        public SkillManager()
        {
            m_UsingSkills = new PList<GameSkill>();
            m_UnusedSkills = new PList<GameSkill>();
            m_InfoPreloads = new PList<InfoPreload>();
        }

        /// <summary>
        /// Only m_UnusedSkills is null-checked, because ClearUnused may already have released it
        /// and set it to null.
        /// </summary>
        ~SkillManager()
        {
            m_InfoPreloads.Release();
            m_InfoPreloads = null;

            m_UsingSkills.Release();
            m_UsingSkills = null;

            if (m_UnusedSkills != null)
                m_UnusedSkills.Release();
            m_UnusedSkills = null;
        }

        public override void Clear()
        {
            // The pending listener is dropped without being called, so a caller waiting on
            // PreloadInfos gets no notification after Clear.
            m_InfoPreloadListener = null;

            if (m_InfoPreloads != null)
            {
                // Always works on index 0. The counter starts at the original size and caps the
                // iterations, so the loop ends even if an entry is not removed. Only entries
                // already marked loading have a request to cancel.
                for (int i = m_InfoPreloads.Size; m_InfoPreloads.Size > 0 && i > 0; --i)
                {
                    if (m_InfoPreloads[0].loading)
                        SingletonMonoBehaviour<AssetSpawnManager>.Instance.CancelAsset(Engine.Resource.ResHandle.CreateResHandle(m_InfoPreloads[0].name, EResType.Text), InfoPreloadCallback);
                    m_InfoPreloads.RemoveAt(0);
                }
            }

            if (m_UsingSkills != null)
            {

                // DestroySkill removes the skill from this list itself, so index 0 moves on to the
                // next skill. Null entries are removed directly.
                for (int i = m_UsingSkills.Size; m_UsingSkills.Size > 0 && i > 0; --i)
                {
                    if (m_UsingSkills[0] != null)
                        DestroySkill(m_UsingSkills[0]);
                    else
                        m_UsingSkills.RemoveAt(0);
                }

            }

            ClearUnused();
        }

        public void ClearUnused()
        {
            if (m_UnusedSkills != null)
            {
                m_UnusedSkills.Release();
                m_UnusedSkills = null;
            }
        }

        /// <summary>
        /// Reuses a skill from GetFromUnusing when it returns one and otherwise builds a new one.
        /// The skill is added to the using list before Init. A missing definition only logs a
        /// warning, so Init may receive a null info.
        /// </summary>
        public GameSkill CreateSkill(int casterID, int resID, Action<GameSkill> endCallback)
        {
            GameSkill skill = GetFromUnusing(resID);

            if (skill == null)
            {
                skill = new GameSkill();
            }

            m_UsingSkills.Add(skill);

            SkillInfo info = CloneInfo(resID);
            if (info == null)
            {
                GameLog.LogWarning(string.Format("SkillManager:CreateSkill Exception!ResID = {0}", resID));
            }

            skill.Init(casterID, info, endCallback);

            return skill;
        }

        /// <summary>
        /// A skill that is not in the using list still gets Final() and is passed to AddToUnusing;
        /// the mismatch is only logged.
        /// </summary>
        public void DestroySkill(GameSkill skill)
        {
            if (skill == null)
            {
                return;
            }

            if (!m_UsingSkills.Remove(skill))
            {
                Debug.LogWarning(string.Format("DestroySkill::DestroySkill(ID:{0},caster:{1}) is not in usings", skill.ResID, skill.Caster));
            }

            skill.Final();
            AddToUnusing(skill);
        }

        /// <summary>
        /// Builds each skill against the invalid character ID, calls Preload on it and destroys it
        /// straight away. cb runs synchronously after the loop, not when any asynchronous loading
        /// started by Preload finishes. A null array returns without calling cb.
        /// </summary>
        public void PreloadSkills(int[] resIDs, Action cb)
        {
            if (resIDs == null)
            {
                return;
            }
            for (int i = 0; i < resIDs.Length; i++)
            {
                int resId = resIDs[i];
                GameSkill skill = CreateSkill(GameConst.ms_InvalidCharacterID, resId, null);
                if (skill != null)
                {
                    skill.Preload();
                    DestroySkill(skill);
                }
                else
                {
                    GameLog.LogWarning(string.Format("SkillManager:PreLoadSkill faild {0}", resId));
                }
            }

            if (cb != null)
            {
                cb();
            }
        }

        /// <summary>
        /// Instead of loading per skill, gathers every skill's resource handles into one list. It
        /// then asks the SkillCallbacks hooks to preload effects first and camera clips second, and
        /// calls cb from the innermost completion. Handles of any other type are collected but not
        /// loaded here. A null array returns without calling cb.
        /// </summary>
        public void PreloadSkills2(int[] resIDs, Action cb)
        {
            if (resIDs == null)
            {
                return;
            }

            List<Engine.Resource.ResHandle> list = new List<Engine.Resource.ResHandle>();

            for (int index = 0; index < resIDs.Length; ++index)
            {
                int id = resIDs[index];
                GameSkill skill = CreateSkill(GameConst.ms_InvalidCharacterID, id, null);
                if (skill != null)
                {
                    skill.GetPreloadResHanldes(list);
                    DestroySkill(skill);
                }
                else
                {
                    GameLog.LogWarning(string.Format("SkillManager:PreLoadSkill faild {0}", id));
                }
            }


            List<string> effectList = new List<string>();
            List<string> campClipList = new List<string>();

            int count = list.Count;

            for (int i = 0; i < count; ++i)
            {
                Engine.Resource.ResHandle res = list[i];
                if (res.TypeID == (int)EResType.EffectPrefab)
                {
                    effectList.Add(res.Name);
                }
                else if (res.TypeID == (int)EResType.CameraClip)
                {
                    campClipList.Add(res.Name);
                }
            }

            // The nesting makes camera clip loading begin only after the effect preload reports
            // completion.
            SkillCallbacks.ms_PreloadAllEffectCallback(effectList.ToArray(), delegate()
                {
                    SkillCallbacks.ms_PreloadAllCamClip(campClipList.ToArray(), delegate()
                        {
                            if (cb != null)
                                cb();
                        });
                });


        }


        void Update()
        {
            UpdateInfoPreload();
        }

        /// <summary>
        /// Each frame starts loads for entries not yet marked loading: at most InfoFramePreload of
        /// them when it is positive, and all of them otherwise. For example, with 5 pending entries
        /// and InfoFramePreload = 2, successive frames start 2, 2, then 1.
        /// </summary>
        void UpdateInfoPreload()
        {
            if (m_InfoPreloads == null)
            {
                return;
            }

            if (m_TempInfoPreloads == null)
                m_TempInfoPreloads = new PList<InfoPreload>(InfoFramePreload > 0 ? InfoFramePreload : 2);

            m_TempInfoPreloads.Clear();

            int loadCount = 0;

            for (int i = 0; i < m_InfoPreloads.Size; ++i)
            {
                InfoPreload preload = m_InfoPreloads[i];
                if (!preload.loading)
                {
                    preload.loading = true;
                    // The indexer returns a copy of the struct. Without writing it back, the entry
                    // would stay unmarked and be requested again next frame.
                    m_InfoPreloads[i] = preload;

                    m_TempInfoPreloads.Add(preload);
                    loadCount++;

                    if (InfoFramePreload > 0 && loadCount >= InfoFramePreload)
                        break;
                }
            }

            // Requests are issued after the scan because InfoPreloadCallback removes entries from
            // m_InfoPreloads. If it ran during the scan, indices would shift under the loop.
            for (int i = 0; i < m_TempInfoPreloads.Count; i++)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(Engine.Resource.ResHandle.CreateResHandle(m_TempInfoPreloads[i].name, EResType.Text), InfoPreloadCallback);
            }


            m_TempInfoPreloads.Clear();
        }

        GameSkill GetFromUnusing(int skillID)
        {
            return null;
        }

        void AddToUnusing(GameSkill skill)
        {
        }

        /// <summary>
        /// Hands each skill a Clone() of the registered info rather than the shared instance.
        /// Returns null, with a warning, when the ID has no info.
        /// </summary>
        SkillInfo CloneInfo(int id)
        {
            SkillInfo info;
            info = Singleton<SkillInfoManager>.Instance.GetInfo(id);
            if (info != null)
            {
                info = info.Clone();
            }
            else
            {
                GameLog.LogWarning("SkillManager::CloneInfo m_Infos is null id = " + id);
            }
            return info;
        }

        public bool HasInfo(int id)
        {
            return Singleton<SkillInfoManager>.Instance.HasData(id);
        }

        /// <summary>
        /// -1, or any value &lt;= 0, means there is no per-frame limit on started definition loads.
        /// </summary>
        int m_InfoFramePreload = -1;
        public int InfoFramePreload { get { return m_InfoFramePreload; } set { m_InfoFramePreload = value; } }

        PList<InfoPreload> m_InfoPreloads;
        PList<InfoPreload> m_TempInfoPreloads;
        Action<int, int> m_InfoPreloadListener;
        /// <summary>
        /// Only one listener is kept: a still-pending one is cleared and called with (0, -1) before
        /// the new one replaces it. IDs already known to SkillInfoManager are skipped, and a
        /// repeated ID is queued once per occurrence. When nothing is queued, the new listener is
        /// called at once with (0, -1). Entries still queued from an earlier call stay in the
        /// queue.
        /// </summary>
        public void PreloadInfos(int[] ids, Action<int, int> callback)
        {
            if (m_InfoPreloadListener != null)
            {
                #region debug info
                if (UnityEngine.Debug.isDebugBuild)
                    UnityEngine.Debug.Log("<<<<<SkillManager::PreloadInfos m_InfoPreloadListener not null");
                #endregion

                // The field is cleared before invoking, so a listener that calls PreloadInfos
                // again is not itself treated as pending.
                Action<int, int> temp = m_InfoPreloadListener;
                m_InfoPreloadListener = null;
                temp(0, -1);
            }

            m_InfoPreloadListener = callback;
            int preloadCount = 0;
            if (ids != null)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!Singleton<SkillInfoManager>.Instance.HasData(ids[i]))
                    {
                        m_InfoPreloads.Add(new InfoPreload(ids[i]));

                        preloadCount++;
                    }
                }
            }
            if (preloadCount == 0)
            {
                if (m_InfoPreloadListener != null)
                {
                    Action<int, int> temp = m_InfoPreloadListener;
                    m_InfoPreloadListener = null;
                    temp(0, -1);
                }
            }
        }

        public void AddInfo(SkillInfo info)
        {
            Singleton<SkillInfoManager>.Instance.AddInfo(info);
        }

        public SkillInfo GetInfo(int id)
        {

            return Singleton<SkillInfoManager>.Instance.GetInfo(id);
        }

        public void ClearAllInfo()
        {
            Singleton<SkillInfoManager>.Instance.Clear();
        }

        /// <summary>
        /// Matches the loaded asset to the first queued entry with the same name. It fills that
        /// entry's SkillInfo from either a SkillInfoAsset or an XML TextAsset, registers it unless
        /// the ID got info in the meantime, and removes the entry. A null or unrecognized object
        /// still removes the entry but registers nothing. The listener fires only once the queue is
        /// empty, with 0 and the ID of this last entry, or -1 when no entry matched.
        /// </summary>
        void InfoPreloadCallback(Engine.Resource.ResHandle handle, UnityEngine.Object obj)
        {
            if (obj == null)
            {
                GameLog.LogWarning("SkillManager::InfoPreloadCallback load faild. obj is null " + handle.Name);
            }
            if (m_InfoPreloads == null)
            {
                SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);
                GameLog.LogWarning("SkillManager::InfoPreloadCallback load faild. m_InfoPreloads is null " + handle.Name);
                return;
            }

            int id = -1;
            for (int i = 0; i < m_InfoPreloads.Size; ++i)
            {
                if (m_InfoPreloads[i].name == handle.Name)
                {
                    InfoPreload preload = m_InfoPreloads[i];
                    id = preload.id;

                    if (!HasInfo(preload.id))
                    {
                        SkillInfo info = preload.info;
                        if (obj is SkillInfoAsset)
                        {
                            SkillInfoAsset.Serialize(obj, ref info);

                            AddInfo(info);
                        }
                        else if (obj is TextAsset)
                        {
                            TextAsset o = obj as TextAsset;
                            if (o != null)
                            {
                                XmlSkillLoader.SkillSerialize(o.text, ref info);

                                AddInfo(info);
                            }
                        }
                    }

                    m_InfoPreloads.RemoveAt(i);
                    break;
                }
            }



            // The loaded object is returned to AssetSpawnManager whether or not it was parsed.
            SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);

            if (m_InfoPreloadListener != null && m_InfoPreloads.Size == 0)
            {
                Action<int, int> temp = m_InfoPreloadListener;
                m_InfoPreloadListener = null;
                temp(m_InfoPreloads.Size, id);
            }
        }

        /// <summary>
        /// Reads the registered info directly, not a clone. Collects effect names from enabled
        /// events whose quality level the current setting allows: EffectName for EffectPlay and
        /// HitEffect for CastMissile. Empty names are skipped and duplicates kept; an unknown ID
        /// gives an empty array.
        /// </summary>
        public string[] GetSkillEffects(int id)
        {
            string effectName = string.Empty;

            PList<string> effectList = new PList<string>();

            SkillInfo info = Singleton<SkillInfoManager>.Instance.GetInfo(id);

            if (info != null)
            {
                List<SkillEventBase> list = null;
                for (int index = 0; index < info.EventListCount(); index++)
                {
                    list = info.GetEventList(index);
                    if (list != null && list.Count > 0)
                    {
                        for (int j = 0; j < list.Count; j++)
                        {
                            SkillEventBase skillEvent = list[j];

                            if (skillEvent.Enable &&
                                GameQualitySetting.IsQualityEnough(skillEvent.QualityLevel))
                            {
                                if (skillEvent is EffectPlay)
                                {
                                    EffectPlay effectPlay = skillEvent as EffectPlay;
                                    effectName = effectPlay.EffectName;
                                }
                                else if (skillEvent is CastMissile)
                                {
                                    CastMissile missile = skillEvent as CastMissile;
                                    effectName = missile.HitEffect;
                                }
                                else
                                {
                                    effectName = string.Empty;
                                }

                                if (!string.IsNullOrEmpty(effectName))
                                {
                                    effectList.Add(effectName);
                                }
                            }
                        }
                    }
                }
            }

            return effectList.ToArray();
        }
    }
}
