/*
 * Holds a skill's static data: its ID, close-up chance, fast-forward time and a single event list,
 * plus helpers that build its data file path. Instances come only from CreateData, Clone or
 * LoadData, which creates an empty one and lets XmlSkillLoader fill it. GameSkill reads the list
 * by index and asks for list lengths, which are computed from each event's Delay and LifeTime.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Game.Skill
{
    public class SkillInfo
    {
        public static string ms_FolderName = "DataSkill";
        public static string ms_NameKeyWord = "sk";
        public static int ms_NameFormatLength = 8;
        /// <summary>
        /// Built once during static initialisation as "{0:D8}"; later changes to
        /// ms_NameFormatLength do not update it.
        /// </summary>
        public static string ms_NameFormat = "{0:D" + ms_NameFormatLength + "}";

        /// <summary>
        /// Shared by the three name helpers; each one resets it and finishes ToString before the
        /// next use, so GetFilePath can nest GetFillName and IDFormat without mixing their text.
        /// </summary>
        private static StringBuilder ms_StrBuilder = new StringBuilder(64);

        public static string ms_ID = "ID";

        public static string ms_Name = "Name";

        public static string ms_Desc = "Desc";

        public static string ms_TargetType = "TargetType";

        public static string ms_EffectType = "EffectTpye";

        public static string ms_SpellJoint = "SpellJoint";

        public static string ms_HitJoint = "HitJoint";

        public static string ms_HitEffect = "HitEffect";

        public static string ms_Icon = "Icon";

        public static string ms_CloseUpChance = "CloseUpChance";

        public static string ms_FFTime = "FFTime";

        public static string ms_MaxEnergy = "MaxEnergy";

        public static int ms_InvalidID = -1;

        /// <summary>
        /// Percentage read by GameSkill for close-up chance; 100 by default.
        /// </summary>
        public int m_CloseUpChance = 100;

        /// <summary>
        /// Copied into GameSkill by Init; -1 means no fast-forward.
        /// </summary>
        public float m_FFTime = -1f;
        private int m_ID;
        protected List<SkillEventBase> m_BeforeEvents;

        public int ID
        {
            get { return m_ID; }
        }

        private SkillInfo()
        {
        }

        #region public

        /// <summary>
        /// For example, id 42 gives "DataSkill/sk00000042".
        /// </summary>
        public static string GetFilePath(int id)
        {
            string name = GetFillName(id);
            ms_StrBuilder.Length = 0;
            return ms_StrBuilder.AppendFormat("{0}/{1}", ms_FolderName, name).ToString();
        }

        public static string GetFillName(int id)
        {
            string name = IDFormat(id);
            ms_StrBuilder.Length = 0;
            return ms_StrBuilder.AppendFormat("{0}{1}", ms_NameKeyWord, name).ToString();
        }

        public static SkillInfo LoadData(int skillID)
        {
            SkillInfo info = CreateData(skillID);
            XmlSkillLoader.Load(GetFilePath(skillID), ref info);
            return info;
        }

        public static SkillInfo CreateData(int skillID)
        {
            SkillInfo info = new SkillInfo();
            info.Init();
            info.m_ID = skillID;
            return info;
        }

        /// <summary>
        /// Zero-pads to ms_NameFormatLength digits, so 42 becomes "00000042"; longer IDs are
        /// printed in full.
        /// </summary>
        public static string IDFormat(int id)
        {
            ms_StrBuilder.Length = 0;
            return ms_StrBuilder.AppendFormat(ms_NameFormat, id).ToString();
        }

        public List<SkillEventBase> GetEventList(EEventListIndex index)
        {
            EEventListIndex id = index;
            switch (id)
            {
                case EEventListIndex.BeforeList:
                    return m_BeforeEvents;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Only index 0 has a list; every other index, -1 included, gives null, which GameSkill
        /// treats as no events.
        /// </summary>
        public List<SkillEventBase> GetEventList(int index)
        {
            if (index == 0)
            {
                return m_BeforeEvents;
            }
            return null;
        }

        /// <summary>
        /// Fixed at one list, matching GetEventList.
        /// </summary>
        public int EventListCount()
        {
            return 1;
        }

        /// <summary>
        /// Length of list 0 without its close-up-only events.
        /// </summary>
        public float GetSkillFullTime()
        {
            float time = 0f;
            for (int i = 0; i < 1; i++)
            {
                time += GetEventListTime((EEventListIndex)i, false);
            }
            return time;
        }

        /// <summary>
        /// This overload includes close-up-only events.
        /// </summary>
        public float GetEventListTime(EEventListIndex index)
        {
            return GetEventListTime(index, true);
        }

        /// <summary>
        /// Gives the latest end time among enabled events, using Delay + LifeTime, or just Delay
        /// when LifeTime is 0 or below. For example, events (0.2, 1.0), (1.5, 0) and a close-up (2,
        /// 1) give 1.5 without close-up and 3 with it, while an empty or missing list gives 0.
        /// </summary>
        public float GetEventListTime(EEventListIndex index, bool closeUp)
        {
            float res = 0;
            float tmp = 0;
            List<SkillEventBase> list = GetEventList(index);
            if (list == null)
            {
                return 0;
            }
            for (int i = 0; i < list.Count; ++i)
            {
                if (!list[i].Enable)
                {
                    continue;
                }

                if (list[i].CloseUp == false || closeUp == true)
                {
                    if (list[i].LifeTime > 0)
                    {
                        tmp = list[i].Delay + list[i].LifeTime;
                    }
                    else
                    {
                        tmp = list[i].Delay;
                    }
                    res = Mathf.Max(res, tmp);
                }
            }
            return res;
        }
        #endregion

        #region private
        /// <summary>
        /// Called by CreateData before the ID is set, and gives an empty, non-null list.
        /// </summary>
        protected void Init()
        {
            m_BeforeEvents = new List<SkillEventBase>();
        }

        /// <summary>
        /// Copies the scalar fields and fills a new list with each event's Clone() result instead
        /// of the same list.
        /// </summary>
        public SkillInfo Clone()
        {
            SkillInfo res = new SkillInfo();
            res.m_ID = ID;
            res.m_CloseUpChance = m_CloseUpChance;
            res.m_FFTime = m_FFTime;
            res.m_BeforeEvents = new List<SkillEventBase>();
            for (int i = 0; i < m_BeforeEvents.Count; ++i)
            {
                res.m_BeforeEvents.Add(m_BeforeEvents[i].Clone());
            }

            return res;
        }
        #endregion
    }
}
