/*
 * Makes every target of the skill play a given animation sub-state at a configured speed when the
 * event starts. InitParam reads the ids and speed into fields, and the copy constructor carries
 * them into clones. StartEvent sends them through the same animation callback that SetAnimState
 * uses, once per target id. With no UpdateEvent or StopEvent of its own, nothing is reset when the
 * event ends.
 */
using System.Collections;
using UnityEngine;
using Game.Common;
namespace Game.Skill
{
    public class TargetAnim : SkillEventBase
    {
        private static string ms_Name = "TargetAnim";
        private static string ms_ShortName = "[TAM]";

        static Hashtable ms_ParamTable;

        int m_AnimState;
        int m_SubAnimState;
        float m_Speed;
        public static string Name
        {
            get { return TargetAnim.ms_Name; }
        }
        public TargetAnim()
            : base()
        {

        }
        public TargetAnim(TargetAnim copy)
            : base(copy)
        {
            this.m_AnimState = copy.m_AnimState;
            this.m_SubAnimState = copy.m_SubAnimState;
            this.m_Speed = copy.m_Speed;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_AnimState = (int)GetParamFrom(param, "AnimState");
            m_SubAnimState = (int)GetParamFrom(param, "SubAnimState");
            m_Speed = (float)GetParamFrom(param, "Speed");
        }

        public override SkillEventBase Clone()
        {
            return new TargetAnim(this);
        }

        /// <summary>
        /// The int, int and float defaults also tell SkillInfoAsset how to parse asset strings for
        /// these keys.
        /// </summary>
        public override Hashtable GetParamTable()
        {
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("AnimState", 0);
                ms_ParamTable.Add("SubAnimState", 0);
                ms_ParamTable.Add("Speed", 1.0f);
            }
            return ms_ParamTable;
        }

        public override bool StartEvent(GameSkill skill)
        {
            // Each target starts the clip from time 0. If TargetIDs is null no target is touched,
            // yet the event still returns true; only a missing callback gives false.
            base.StartEvent(skill);
            if (SkillCallbacks.ms_SetAnimState == null)
            {
                Debug.LogWarning(string.Format("TargetAnim ms_SetAnimStateCallback is null"));
                return false;
            }
            int sub = m_SubAnimState;
            float value = m_Speed;
            //目标主动播放自己的动作不应设置skill.m_Speed
            if (skill.TargetIDs != null)
            {
                for (int i = 0; i < skill.TargetIDs.Length; i++)
                {
                    SkillCallbacks.ms_SetAnimState(skill.TargetIDs[i], sub, value, 0);
                }
            }
            return true;
        }


        public override string GetName()
        {
            return TargetAnim.ms_Name;
        }
        public override string GetShortName()
        {
            return TargetAnim.ms_ShortName;
        }
        //编辑辅助
        public override string Info()
        {
            // Shows the event's Delay and the raw AnimState number from m_Params, for example
            // "[TAM] 0.5 3".
            return string.Format("{0} {1} {2}", ms_ShortName, Delay, (int)GetParamFrom(m_Params, "AnimState"));
        }
    }
}
