/*
 * Skill event that forwards a free-form parameter string to script-side callbacks when the event
 * starts, on each update and when it stops. StartEvent records the caster and the skill's LogicID,
 * so the three callbacks receive the same pair along with m_Param. The update callback is made
 * only when the Update parameter is set.
 */
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;

namespace Game.Skill
{
    public class LuaEvent : SkillEventBase
    {
        static string ms_Name = "LuaEvent";
        static string ms_ShortName = "[LU]";
        static Hashtable ms_ParamTable = null;

        string m_Param;
        bool m_Update;
        int m_Caster;
        /// <summary>
        /// The skill's logic id is captured at start. The copy constructor does not copy it, so
        /// clones get it from their own StartEvent.
        /// </summary>
        int m_LogicID;

        public LuaEvent() { }

        public LuaEvent(LuaEvent copy)
            : base(copy)
        {
            m_Param = copy.m_Param;
            m_Update = copy.m_Update;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Param = (string)GetParamFrom(param, "Param");
            m_Update = (bool)GetParamFrom(param, "Update");
        }

        public override SkillEventBase Clone()
        {
            LuaEvent lua = new LuaEvent(this);
            return lua;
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
                ms_ParamTable.Add("Param", string.Empty);
                ms_ParamTable.Add("Update", false);
            }
            return ms_ParamTable;
        }
        /// <summary>
        /// 编辑器显示
        /// </summary>
        public override string Info()
        {
            // Shows the raw Param text from the base parameter table after the short name, joined
            // by a colon.
            return string.Format("{0}:{1}", ms_ShortName, GetParamFrom(m_Params, "Param"));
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
            if (null == SkillCallbacks.ms_LuaEventBeginCallback)
            {
                Debug.Log("ms_LuaEventBeginCallback is null");
                return false;
            }

            SkillCallbacks.ms_LuaEventBeginCallback(m_Caster, m_LogicID, m_Param);
            return true;
        }

        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);

            // The update callback fires before the lifetime check, so it runs on every update,
            // including when the lifetime is negative. A missing callback only logs, on each
            // update, and does not end the event.
            if (m_Update)
            {
                if (null == SkillCallbacks.ms_LuaEventUpdateCallback)
                {
                    Debug.Log("ms_LuaEventUpdateCallback is null");
                }
                else
                {
                    SkillCallbacks.ms_LuaEventUpdateCallback(m_Caster, m_LogicID, m_Param);
                }
            }

            // A negative lifetime keeps the event running indefinitely without advancing
            // m_EventTime.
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
            // A missing end callback only logs and returns, so a begin call made earlier gets no
            // end call.
            if (null == SkillCallbacks.ms_LuaEventEndCallback)
            {
                Debug.Log("ms_LuaEventEndCallback is null");
                return;
            }

            SkillCallbacks.ms_LuaEventEndCallback(m_Caster, m_LogicID, m_Param);
        }
    }
}
