/*
 * Skill event with no parameters that tells the game, through SkillCallbacks, to darken the scene
 * for the skill's caster and targets when it starts and to undo that when it stops. StartEvent
 * captures the caster and target ids from the skill and calls the callback with true. StopEvent
 * reuses those cached ids with false, so both calls refer to the same set of ids.
 */
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;
namespace Game.Skill
{
    public class DarkSceneEvent : SkillEventBase
    {
        static string ms_Name = "DarkSceneEvent";
        static string ms_ShortName = "[DK]";
        static Hashtable ms_ParamTable = null;

        int m_Caster;
        /// <summary>
        /// Target ids are cached at start. Clones begin without them because the copy constructor
        /// copies nothing beyond the base class.
        /// </summary>
        int[] m_Targets;
        public DarkSceneEvent() { }

        public DarkSceneEvent(DarkSceneEvent copy)
            : base(copy)
        {          
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);                       
        }

        public override SkillEventBase Clone()
        {
            DarkSceneEvent hide = new DarkSceneEvent(this);
            return hide;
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
            // The table stays empty, so the editor has no parameters to set for this event.
            if (null == ms_ParamTable)
            {
                ms_ParamTable = new Hashtable();                
            }
            return ms_ParamTable;
        }
        /// <summary>
        /// 编辑器显示
        /// </summary>
        public override string Info()
        {
            return ms_ShortName + "dark scene";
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
            m_Caster = skill.Caster;
            // The target array is stored by reference from the skill and handed unchanged to both
            // the start and the stop call.
            m_Targets = skill.TargetIDs;
            if (null == SkillCallbacks.ms_DarkSceneCallBack)
            {
                Debug.Log("ms_DarkSceneCallBack is null");
                return false;
            }

            SkillCallbacks.ms_DarkSceneCallBack(m_Caster, m_Targets, true);
            return true;
        }

        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);
            // A negative lifetime keeps the event alive on every update without advancing the
            // timer. Otherwise it runs until the accumulated time passes LifeTime.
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
            if (null == SkillCallbacks.ms_DarkSceneCallBack)
            {
                Debug.Log("ms_DarkSceneCallBack is null");
                return ;
            }

            SkillCallbacks.ms_DarkSceneCallBack(m_Caster,m_Targets, false);                         
        }
    }
}
