/*
 * Skill event that hides or shows groups of objects and UI while it runs. MakeMask packs ten
 * boolean editor parameters into a bit mask. StartEvent sends that mask, the value true and the
 * skill's target ids to the hide/show callback, and StopEvent sends the recomputed mask with
 * false. The fields do not change between the two calls, so both calls carry the same mask. A zero
 * or negative LifeTime makes StartEvent decline without hiding anything.
 */
using System.Collections;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;
namespace Game.Skill
{
    public class HideEvent : SkillEventBase
    {
        static string ms_Name = "HideEvent";
        static string ms_ShortName = "[HD]";
        static Hashtable ms_ParamTable = null;

        /// <summary>
        /// Read from the parameter key "Caster". It is a flag, separate from m_Caster, which holds
        /// the caster id.
        /// </summary>
        bool m_CasterEntity = false;
        bool m_Scene = false;
        bool m_TargetEnemy = false;
        bool m_OtherEnemy = false;
        bool m_UnCombline = false;  //脱离战斗隐藏
        bool m_Combline = false; //在战斗中显示
        bool m_UnComblineUI = false;//脱离战斗隐藏UI
        bool m_OtherEnemyUI = false;//隐藏其他敌人的UI
        bool m_CasterUI = false; //隐藏或显示自身UI
        bool m_BattleUI = false; //隐藏或显示战斗UI
        /// <summary>
        /// The caster id is captured in StartEvent and reused in StopEvent. The copy constructor
        /// does not copy it.
        /// </summary>
        int m_Caster;

        public HideEvent() { }

        public HideEvent(HideEvent copy)
            : base(copy)
        {
            m_CasterEntity = copy.m_CasterEntity;
            m_Scene = copy.m_Scene;
            m_TargetEnemy = copy.m_TargetEnemy;
            m_OtherEnemy = copy.m_OtherEnemy;
            m_UnCombline = copy.m_UnCombline;
            m_Combline = copy.m_Combline;

            m_UnComblineUI = copy.m_UnComblineUI;
            m_OtherEnemyUI = copy.m_OtherEnemyUI;
            m_CasterUI = copy.m_CasterUI;
            m_BattleUI = copy.m_BattleUI;

        }

        public override SkillEventBase Clone()
        {
            HideEvent hide = new HideEvent(this);
            return hide;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_CasterEntity = (bool)GetParamFrom(param, "Caster");
            m_Scene = (bool)GetParamFrom(param, "Scene");
            m_TargetEnemy = (bool)GetParamFrom(param, "TargetEnemy");
            m_OtherEnemy = (bool)GetParamFrom(param, "OtherEnemy");
            m_UnCombline = (bool)GetParamFrom(param, "UnCombline");
            m_Combline = (bool)GetParamFrom(param, "Combline");

            m_UnComblineUI = (bool)GetParamFrom(param, "UnComblineUI");
            m_OtherEnemyUI = (bool)GetParamFrom(param, "OtherEnemyUI");
            m_CasterUI = (bool)GetParamFrom(param, "CasterUI");
            m_BattleUI = (bool)GetParamFrom(param, "BattleUI");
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
            // Shared default table in which most flags start false. UnComblineUI and OtherEnemyUI
            // default to true, so a newly placed event already sets bits 0x80 and 0x40, giving
            // mask 0xC0.
            if (null == ms_ParamTable)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("Caster", false);
                ms_ParamTable.Add("Scene", false);
                ms_ParamTable.Add("TargetEnemy", false);
                ms_ParamTable.Add("OtherEnemy", false);
                ms_ParamTable.Add("UnCombline", false);
                ms_ParamTable.Add("Combline", false);

                ms_ParamTable.Add("UnComblineUI", true);
                ms_ParamTable.Add("OtherEnemyUI", true);
                ms_ParamTable.Add("CasterUI", false);
                ms_ParamTable.Add("BattleUI",false);
            }
            return ms_ParamTable;
        }
        /// <summary>
        /// 编辑器显示
        /// </summary>
        public override string Info()
        {
            return ms_ShortName;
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
        /// Builds one uint by OR-ing a fixed bit for each set flag. The bit order differs from the
        /// field order: TargetEnemy uses 0x20, and OtherEnemyUI uses 0x40, below UnComblineUI at
        /// 0x80. For example, Caster and Scene set together with the defaults give 0x1 | 0x2 | 0x40
        /// | 0x80 = 0xC3. The callback receives these bits as they are, so any change to them
        /// changes what it is told.
        /// </summary>
        uint MakeMask()
        {
            bool bHideCaster = m_CasterEntity;
            bool bHideScene = m_Scene;
            bool bHideTargetEnemy = m_TargetEnemy;
            bool bHideOtherEnemy = m_OtherEnemy;
            bool bHideUnCombline = m_UnCombline;
            bool bComblineShow = m_Combline;

            bool bHideUnComblineUI = m_UnComblineUI;
            bool bOtherEnemyUI = m_OtherEnemyUI;
            bool bHideCasterUI = m_CasterUI;

            bool bHideBattleUI = m_BattleUI;
            uint mask = 0;
            if (bHideCaster)
            {
                mask |= 0x00000001;
            }

            if (bHideScene)
            {
                mask |= 0x00000002;
            }           

            if (bHideOtherEnemy)
            {
                mask |= 0x00000004;
            }

            if (bHideTargetEnemy)
            {
                mask |= 0x00000020;
            }

            if (bHideUnCombline)
            {
                mask |= 0x00000008;
            }

            if (bComblineShow)
            {
                mask |= 0x00000010;
            }

            if(bHideUnComblineUI)
            {
                mask |= 0x00000080;
            }

            if(bOtherEnemyUI)
            {
                mask |= 0x00000040;
            }

            if(bHideCasterUI)
            {
                mask |= 0x00000100;
            }

            if(bHideBattleUI)
            {
                mask |= 0x00000200;
            }
            return mask;
        }

        public override bool StartEvent(GameSkill skill)
        {
            base.StartEvent(skill);
            // Stores the skill so that StopEvent can read its TargetIDs. StopEvent therefore
            // relies on StartEvent having run first.
            m_Skill = skill;
            m_Caster = skill.Caster;
            if (null == SkillCallbacks.ms_HideOrShowCallback)
            {
                Debug.Log("ms_HideCallback is null");
                return false;
            }

            // With a zero or negative LifeTime the event reports failure and the hide callback is
            // never made.
            if (LifeTime > 0f)
            {
                if (null != SkillCallbacks.ms_HideOrShowCallback)
                {
                    SkillCallbacks.ms_HideOrShowCallback(m_Caster, MakeMask(), true, m_Skill.TargetIDs);
                }
                return true;
            }
            else
            {
                return false;
            }         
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
            // Recomputes the mask and sends it with false before base.StopEvent runs.
            if (null != SkillCallbacks.ms_HideOrShowCallback)
            {
                SkillCallbacks.ms_HideOrShowCallback(m_Caster, MakeMask(), false, m_Skill.TargetIDs);
            }
            base.StopEvent();
        }
    }
}
