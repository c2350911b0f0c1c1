/*
 * Moves the skill caster over the event's duration. InitParam reads the configured options
 * (facing, move kind, target choice, offset and spawn reset) into fields. StartEvent packs these
 * into a SkillMoveData, together with the skill's targets and LifeTime as the move time, and hands
 * it to the registered character-move callback. After that, UpdateEvent only measures elapsed time
 * against LifeTime, and StopEvent adds nothing to the base.
 */
using System.Collections;
using UnityEngine;
using Game.Common;
namespace Game.Skill
{
    public class MoveEvent : SkillEventBase
    {
        private static string ms_Name = "MoveEvent";
        private static string ms_ShortName = "[MV]";

        static Hashtable ms_ParamTable;

        /// <summary>
        /// Static, so it holds the caster of whichever MoveEvent started most recently, shared
        /// across all instances.
        /// </summary>
        static int m_CasterID;
        bool m_LookAtTarget;
        EMoveType m_MoveType;
        EMoveTarget m_Target;
        Vector3 m_Offset;
        /// <summary>
        /// Sent as a separate argument to the move callback rather than inside SkillMoveData.
        /// </summary>
        bool m_ResetSpawnPos;
        public MoveEvent()
        {
        }

        public MoveEvent(MoveEvent copy)
            : base(copy)
        {
            this.m_LookAtTarget = copy.m_LookAtTarget;
            this.m_MoveType = copy.m_MoveType;
            this.m_Target = copy.m_Target;
            this.m_Offset = copy.m_Offset;
            m_ResetSpawnPos = copy.m_ResetSpawnPos;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_LookAtTarget = (bool)GetParamFrom(param, "LookAtTarget");
            m_MoveType = (EMoveType)GetParamFrom(param, "MoveType");
            m_Target = (EMoveTarget)GetParamFrom(param, "Target");
            m_Offset = (Vector3)GetParamFrom(param, "Offset");
            m_ResetSpawnPos = (bool)GetParamFrom(param, "ResetSpawnPos");
        }
        public override SkillEventBase Clone()
        {
            return new MoveEvent(this);
        }
        public static string Name
        {
            get { return MoveEvent.ms_Name; }
        }

        public override float GetLifeTime()
        {
            return LifeTime;
        }
        /// <summary>
        /// With no callback registered, the caster is not stored and the event never enters the
        /// Doing state. Otherwise the result is whatever base.StartEvent returns.
        /// </summary>
        public override bool StartEvent(Game.Skill.GameSkill skill)
        {
            if (SkillCallbacks.ms_CharacterMove == null)
            {
                Debug.Log("MoveEvent::SkillCallbacks.ms_MoveToTarget is null");
                return false;
            }

            m_CasterID = skill.Caster;

            SkillMoveData md = default(SkillMoveData);
            md.lookAtTarget = m_LookAtTarget;
            md.moveType = m_MoveType;
            md.moveTarget = m_Target;
            md.targetIDs = skill.TargetIDs;
            md.offset = m_Offset;
            // The move time is the event lifetime, so an unset lifetime sends -1.
            md.moveTime = LifeTime;

            SkillCallbacks.ms_CharacterMove(skill.Caster, md, m_ResetSpawnPos);
            return base.StartEvent(skill);
        }
        /// <summary>
        /// An endless lifetime keeps the event running on every tick; otherwise it stays active
        /// until the accumulated time passes LifeTime.
        /// </summary>
        public override bool UpdateEvent(float t)
        {
            if (m_LifeTime < 0)
                return true;
            m_EventTime += t;

            return m_EventTime <= LifeTime;
        }
        public override void StopEvent()
        {
            base.StopEvent();
        }
        //编辑辅助
        public override Hashtable GetParamTable()
        {
            // Built once and shared. The zero Offset default is a boxed Vector3, which tells
            // SkillInfoAsset to parse that asset text with ReadVector3.
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("LookAtTarget", true);
                ms_ParamTable.Add("ResetSpawnPos", false);
                ms_ParamTable.Add("MoveType", EMoveType.MoveInTime);
                ms_ParamTable.Add("Target", EMoveTarget.MT_Target);
                ms_ParamTable.Add("Offset", Vector3.zero);
            }
            return ms_ParamTable;
        }
        public override string Info()
        {
            // Reads MoveType from m_Params and shortens MoveInTime so the label reads "[MV]
            // InTime".
            string mt = GetParamFrom(m_Params, "MoveType").ToString();
            if (mt == "MoveInTime")
                mt = "InTime";
            return string.Format("{0} {1}", ms_ShortName, mt);
        }

        public override string GetName()
        {
            return MoveEvent.ms_Name;
        }
        public override string GetShortName()
        {
            return MoveEvent.ms_ShortName;
        }
    }
}
