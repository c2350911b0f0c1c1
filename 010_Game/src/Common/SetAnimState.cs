/*
 * Switches the caster's animation when the event starts and, if asked, puts it back to idle when
 * the event stops. InitParam reads the state ids, speed, reset flag and start time into fields.
 * StartEvent records the caster and sends sub-state, speed and normalized time to the shared
 * animation callback. StopEvent uses the recorded caster for the optional reset, and UpdateEvent
 * only measures time against LifeTime.
 */
using System.Collections;
using UnityEngine;
using Game.Common;
namespace Game.Skill
{
    public class SetAnimState : SkillEventBase
    {
        private static string ms_Name = "SetAnimState";
        private static string ms_ShortName = "[AM]";

        static Hashtable ms_ParamTable;

        /// <summary>
        /// Set in StartEvent so that StopEvent addresses the same character; the copy constructor
        /// does not copy it.
        /// </summary>
        int m_Caster;
        int m_AnimState;
        int m_SubAnimState;
        float m_Speed;
        bool m_AutoReset;
        /// <summary>
        /// Passed to the callback as the animation start point; it defaults to 0.
        /// </summary>
        float m_NormalizeTime;
        public SetAnimState()
        {

        }
        public SetAnimState(SetAnimState copy)
            : base(copy)
        {
            this.m_AnimState = copy.m_AnimState;
            this.m_SubAnimState = copy.m_SubAnimState;
            this.m_Speed = copy.m_Speed;
            this.m_AutoReset = copy.m_AutoReset;
            this.m_NormalizeTime = copy.m_NormalizeTime;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_AnimState = (int)GetParamFrom(param, "AnimState");
            m_SubAnimState = (int)GetParamFrom(param, "SubAnimState");
            m_Speed = (float)GetParamFrom(param, "Speed");
            m_AutoReset = (bool)GetParamFrom(param, "AutoReset");
            m_NormalizeTime = (float)GetParamFrom(param, "NormalizeTime");
        }

        public override SkillEventBase Clone()
        {
            return new SetAnimState(this);
        }
        public static string Name
        {
            get { return SetAnimState.ms_Name; }
        }
        public override string GetName()
        {
            return SetAnimState.ms_Name;
        }
        public override string GetShortName()
        {
            return SetAnimState.ms_ShortName;
        }

        public override Hashtable GetParamTable()
        {
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("AnimState", 0);
                ms_ParamTable.Add("SubAnimState", 0);
                ms_ParamTable.Add("Speed", 1.0f);
                ms_ParamTable.Add("AutoReset", false);
                ms_ParamTable.Add("NormalizeTime", 0.0f);
            }
            return ms_ParamTable;
        }

        public override bool StartEvent(GameSkill skill)
        {
            // The caster is stored before the callback check, so a later StopEvent still knows
            // whom to reset. Only m_SubAnimState is sent; in this class AnimState appears only in
            // the Info label.
            m_Caster = skill.Caster;
            base.StartEvent(skill);
            if (SkillCallbacks.ms_SetAnimState == null)
            {
                Debug.LogWarning(string.Format("SetAnimState ms_SetAnimStateCallback is null"));
                return false;
            }
            SkillCallbacks.ms_SetAnimState(m_Caster, m_SubAnimState, m_Speed, m_NormalizeTime);
            return true;
        }
        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);
            if (m_LifeTime < 0)
                return true;
            m_EventTime += t;

            return m_EventTime <= LifeTime;
        }
        public override void StopEvent()
        {
            // The reset uses the idle sub-state at speed 1.0 from time 0, whatever speed the event
            // itself set.
            bool reset = m_AutoReset;
            if (reset)
            {
                SkillCallbacks.ms_SetAnimState(m_Caster,
                    (int)EAnimationSubState.eAnimState_Idle, 1.0f, 0.0f);
            }

            base.StopEvent();
        }
        //编辑辅助
        public override string Info()
        {
            // Casts the stored ints from m_Params, not the fields, to the animation enums, so the
            // label shows names in the form "[AM] state.sub".
            EAnimationState st = (EAnimationState)GetParamFrom(m_Params, "AnimState");
            EAnimationSubState sub = (EAnimationSubState)GetParamFrom(m_Params, "SubAnimState");
            return string.Format("{0} {1}.{2}", ms_ShortName, st, sub);
        }
    }
}
