/*
 * Skill event that triggers a camera shake of the configured type through SkillCallbacks when it
 * starts. Its length is derived from the shake type in GetLifeTime, and it keeps the update and
 * stop behaviour of the base class.
 */
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;

namespace Game.Skill
{
    public class ShakeEvent : SkillEventBase
    {
        static string ms_Name = "ShakeEvent";
        static string ms_ShortName = "[SK]";
        static Hashtable ms_ParamTable = null;

        ECameraShakeType m_Shake;

        public ShakeEvent() { }

        public ShakeEvent(ShakeEvent copy)
            : base(copy)
        {
            m_Shake = copy.m_Shake;
        }

        public override SkillEventBase Clone()
        {
            ShakeEvent shake = new ShakeEvent(this);
            return shake;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Shake = (ECameraShakeType)GetParamFrom(param, "Shake");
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
                // The only parameter is the shake type, which defaults to ECameraShake_VertNormal.
                ms_ParamTable.Add("Shake", ECameraShakeType.ECameraShake_VertNormal);
            }
            return ms_ParamTable;
        }
        public override string Info()
        {
            // The enum value's ToString gives its member name, so the label shows the shake type
            // by name.
            return ms_ShortName + " " + GetParamFrom(m_Params, "Shake").ToString();
        }

        public override string GetName()
        {
            return ms_Name;
        }

        public override string GetShortName()
        {
            return ms_ShortName;
        }
        /// <summary>
        /// Multiplies the enum's numeric value by 0.05 seconds, with a floor of 0.1. A value of 4
        /// gives 0.2, while a value of 1 gives 0.05, which is raised to 0.1.
        /// </summary>
        public override float GetLifeTime()
        {
            ECameraShakeType value = m_Shake;
            return Mathf.Max(((int)value) * 0.05f, 0.1f);
        }
        public override bool StartEvent(GameSkill skill)
        {
            base.StartEvent(skill);
            if (null == SkillCallbacks.ms_PlayCamShake)
            {
                Debug.Log("ms_PlayShake is null! can't shake !");
                return false;
            }

            SkillCallbacks.ms_PlayCamShake((ECameraShakeType)m_Shake);

            return true;
        }
    }
}
