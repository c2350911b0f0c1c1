/*
 * Skill event that shows a UI resource for the caster while it runs. StartEvent captures the
 * caster and the skill's LogicID, then passes them to the begin callback with the resource path,
 * the follow flag and the offset. StopEvent calls the end callback with the same caster, logic id
 * and path. The editor table supplies the defaults: an empty path, following on and a zero offset.
 */
using System;
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;

namespace Game.Skill
{
    public class UIEvent : SkillEventBase
    {
        static string ms_Name = "UIEvent";
        static string ms_ShortName = "[UI]";
        static Hashtable ms_ParamTable = null;

        string m_Res;
        bool m_Follow;
        Vector3 m_Offset;
        int m_Caster;
        /// <summary>
        /// Cached at start for the end call. The copy constructor does not copy it, and the same
        /// holds for m_Caster.
        /// </summary>
        int m_LogicID;

        public UIEvent() { }

        public UIEvent(UIEvent copy)
            : base(copy)
        {
            m_Res = copy.m_Res;
            m_Follow = copy.m_Follow;
            m_Offset = copy.m_Offset;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Res = (string)GetParamFrom(param, "Res");
            m_Follow = (bool)GetParamFrom(param, "Follow");
            m_Offset = (Vector3)GetParamFrom(param, "Offset");
        }


        public override SkillEventBase Clone()
        {
            UIEvent anime = new UIEvent(this);
            return anime;
        }

        /// <summary>
        /// 事件名称
        /// </summary>
        public static string Name
        {
            get
            {
                return ms_Name;
            }
        }
        /// <summary>
        /// 事件参数
        /// </summary>
        public override Hashtable GetParamTable()
        {
            if (null == ms_ParamTable)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("Res", string.Empty);
                ms_ParamTable.Add("Follow", true);
                ms_ParamTable.Add("Offset", Vector3.zero);
            }
            return ms_ParamTable;
        }
        /// <summary>
        /// 编辑器显示
        /// </summary>
        public override string Info()
        {
            // Shows only the last segment of the path: "ui/hit/star" gives "star", and a path
            // without '/' is shown whole.
            var res = ((string)GetParamFrom(m_Params, "Res")).Split('/');
            string resName = res[res.Length - 1];
            string str = string.Format("{0} {1}", ms_ShortName, resName);
            return str;
        }

        public override string GetName()
        {
            return ms_Name;
        }

        public override string GetShortName()
        {
            return ms_ShortName;
        }

        public override bool StartEvent(GameSkill skill)
        {
            m_Caster = skill.Caster;
            m_LogicID = skill.LogicID;

            base.StartEvent(skill);
            if (null == SkillCallbacks.ms_UIEventBeginCallback)
            {
                Debug.Log("ms_UIEventBeginCallback is null");
                return false;
            }

            SkillCallbacks.ms_UIEventBeginCallback(m_Caster, m_LogicID, m_Res, m_Follow, m_Offset);
            return true;
        }

        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);
            // A negative lifetime keeps the event running without advancing m_EventTime.
            if (m_LifeTime < 0f)
            {
                return true;
            }

            m_EventTime += t;

            return (m_EventTime <= LifeTime);
        }

        public override void StopEvent()
        {
            base.StopEvent();
            if (null == SkillCallbacks.ms_UIEventEndCallback)
            {
                Debug.Log("ms_UIEventEndCallback is null");
                return;
            }

            // The end call passes false and Vector3.zero, not the configured follow flag and
            // offset. Only the caster, the logic id and the path carry over from the begin call.
            SkillCallbacks.ms_UIEventEndCallback(m_Caster, m_LogicID, m_Res, false, Vector3.zero);
        }
    }
}
