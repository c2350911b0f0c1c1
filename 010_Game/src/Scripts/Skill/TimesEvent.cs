/*
 * Skill event that changes the game's time scale for its duration. StartEvent sends the Scale
 * parameter to the time-scale callback and keeps the value it returns in m_OldTime. StopEvent
 * passes that saved value back to the same callback. A missing callback or a zero or negative
 * lifetime makes StartEvent fail before any scaling.
 */
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;

namespace Game.Skill
{
    public class TimesEvent : SkillEventBase
    {
        static string ms_Name = "TimesEvent";
        static string ms_ShortName = "[TM]";
        static Hashtable ms_ParamTable = null;

        float m_Scale;
        /// <summary>
        /// Starts at 1, so if StartEvent failed before changing the scale, StopEvent passes 1.
        /// </summary>
        float m_OldTime = 1f;
        public TimesEvent() { }

        public TimesEvent(TimesEvent copy)
            : base(copy)
        {
            m_Scale = copy.m_Scale;
        }

        public override SkillEventBase Clone()
        {
            TimesEvent camera = new TimesEvent(this);
            return camera;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Scale = (float)GetParamFrom(param, "Scale");
        }

        public static string Name
        {
            get
            {
                return ms_Name;
            }
        }

        public override Hashtable GetParamTable()
        {
            if (null == ms_ParamTable)
            {
                ms_ParamTable = new Hashtable();
                // A default of 1.0 configures a scale of 1.
                ms_ParamTable.Add("Scale", 1.0f);
            }
            return ms_ParamTable;
        }

        public override string Info()
        {
            return ms_ShortName + GetParamFrom(m_Params, "Scale");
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
            base.StartEvent(skill);
            if (null == SkillCallbacks.ms_TimeScale)
            {
                Debug.Log("ms_TimeScale is null! can't scal.e !");
                return false;
            }

            float scale = (float)m_Scale;

            // This check runs after the callback test but before scaling, so a zero or negative
            // lifetime never leaves the scale changed.
            if (m_LifeTime <= 0f)
            {
                Debug.Log("Lifetime can't low than zero");
                return false;
            }
            if (SkillCallbacks.ms_TimeScale != null)
            {
                m_OldTime = SkillCallbacks.ms_TimeScale(scale) ;
            }
            else
            {
                GameLog.LogWarning("SkillCallbacks.ms_TimeScale is null");
            }
            return true;
        }

        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);
            // Unlike the other events here, a negative lifetime ends this one on its first update
            // instead of keeping it alive.
            if (m_LifeTime < 0f)
            {
                return false;
            }

            m_EventTime += t;

            return (m_EventTime <= LifeTime);
        }

        public override void StopEvent()
        {
            if (SkillCallbacks.ms_TimeScale != null)
            {
                // Sends back the value stored at start, before base.StopEvent runs.
                SkillCallbacks.ms_TimeScale( m_OldTime);
            }
            else
            {
                GameLog.LogWarning("SkillCallbacks.ms_TimeScale is null");
            }
            
            base.StopEvent();
        }
    }
}
