/*
 * Singleton cache of SkillInfo objects keyed by ID, kept in a PList and searched linearly. Load
 * and Create build data through SkillInfo and store it with SetData, which first sorts every event
 * list by Delay and then replaces any entry with the same ID or appends. AddInfo stores the same
 * way but skips the sort. Clear releases the whole list.
 */
using UnityEngine;

namespace Game.Skill
{
    public class SkillInfoManager : Singleton<SkillInfoManager>
    {
        public PList<SkillInfo> m_Infos = new PList<SkillInfo>();

        /// <summary>
        /// A null result from loading is returned without being stored.
        /// </summary>
        public SkillInfo Load(int skillID)
        {
            SkillInfo info = SkillInfo.LoadData(skillID);
            if (info != null)
            {
                SetData(info);
            }
            return info;
        }

        /// <summary>
        /// Stores empty data, replacing any loaded skill with the same ID.
        /// </summary>
        public SkillInfo Create(int id)
        {
            SkillInfo info = SkillInfo.CreateData(id);
            SetData(info);

            Debug.Log("Create Skill Data " + id);
            return info;
        }

        public override void Clear()
        {
            m_Infos.Release();
        }

        /// <summary>
        /// Sorting here means lists stored through Load or Create are walked by GameSkill in Delay
        /// order; at most one entry per ID is kept.
        /// </summary>
        private void SetData(SkillInfo skillInfo)
        {
            // 按delay排序
            for (int i = 0; i < skillInfo.EventListCount(); ++i)
            {
                if (skillInfo.GetEventList(i) != null)
                {
                    skillInfo.GetEventList(i).Sort(SkillCommon.Sort);
                }
            }

            bool isExist = false;
            for (int i = 0; i < m_Infos.Size; i++)
            {
                if (m_Infos[i].ID == skillInfo.ID)
                {
                    isExist = true;
                    m_Infos[i] = skillInfo;
                    break;
                }
            }

            if (!isExist)
            {
                m_Infos.Add(skillInfo);
            }
        }

        public int DataCount()
        {
            if (m_Infos != null)
            {
                return m_Infos.Size;
            }
            return 0;
        }

        public bool HasData(int skillID)
        {
            bool res = false;
            for (int i = 0; i < m_Infos.Size; i++)
            {
                if (m_Infos[i].ID == skillID)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Gives null when the ID is not stored, and otherwise the stored object itself rather than
        /// a copy.
        /// </summary>
        public SkillInfo GetInfo(int skillID)
        {
            SkillInfo info = null;
            for (int i = 0; i < m_Infos.Size; i++)
            {
                if (m_Infos[i].ID == skillID)
                {
                    info = m_Infos[i];
                    break;
                }
            }
            return info;
        }

        /// <summary>
        /// Unlike SetData, it leaves the event lists unsorted, so the caller's order is kept.
        /// </summary>
        public void AddInfo(SkillInfo info)
        {
            bool exist = false;
            for (int i = 0; i < m_Infos.Size; i++)
            {
                if (m_Infos[i].ID == info.ID)
                {
                    exist = true;
                    m_Infos[i] = info;
                    break;
                }
            }

            if (!exist)
            {
                m_Infos.Add(info);
            }
        }
    }
}
