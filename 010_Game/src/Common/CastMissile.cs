/*
 * Turns configured hit-effect settings into a missile launch request for the game side. Settings
 * arrive as a Hashtable and InitParam reads them into typed fields, with defaults from
 * GetParamTable filling any missing key. The copy constructor carries those fields into clones.
 * When the skill runs, StartEvent packs the caster, skill id, targets, event lifetime and hit
 * effect into a MissileInfo and hands it to the registered launch callback. Before that, the hit
 * effect is reported for resource gathering and preloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine.Utility;
using Game.Common;
using Engine.Resource;
namespace Game.Skill
{
    public class CastMissile : SkillEventBase
    {
        private static string ms_Name = "CastMissile";
        private static string ms_ShortName = "[MS]";

        /// <summary>
        /// Defaults shared by every CastMissile, built on the first GetParamTable call. InitParam
        /// falls back to these when a key is missing from its input.
        /// </summary>
        static Hashtable ms_ParamTable;

        string m_HitEffect;
        string m_HitAttach;
        float m_HitLife;
        /// <summary>
        /// Passed into MissileInfo unchanged; what it does is decided by the launch callback.
        /// </summary>
        bool m_FirstOneOnly;
        public CastMissile() { }


        /// <summary>
        /// Each cast expects the value type of the matching default in GetParamTable. For example,
        /// HitLife must be a boxed float, so a boxed int or double there throws
        /// InvalidCastException.
        /// </summary>
        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_HitEffect = (string)GetParamFrom(param, "HitEffect");
            m_HitAttach = (string)GetParamFrom(param, "HitAttach");
            m_HitLife = (float)GetParamFrom(param, "HitLife");
            m_FirstOneOnly = (bool)GetParamFrom(param, "FirstOneOnly");
        }
        /// <summary>
        /// Copies the typed fields only. The source's m_Params is not carried over, so a clone
        /// works purely from these fields.
        /// </summary>
        public CastMissile(CastMissile copy)
        : base(copy)
        {
            m_HitEffect = copy.m_HitEffect;
            m_HitAttach = copy.m_HitAttach;
            m_HitLife = copy.m_HitLife;
            m_FirstOneOnly = copy.m_FirstOneOnly;
        }
        public string HitEffect
        {
            get { return m_HitEffect; }
        }
        public static string Name
        {
            get { return CastMissile.ms_Name; }
        }


        public override Hashtable GetParamTable()
        {
            if (CastMissile.ms_ParamTable == null)
            {
                CastMissile.ms_ParamTable = new Hashtable();
                CastMissile.ms_ParamTable.Add("HitEffect", String.Empty);
                CastMissile.ms_ParamTable.Add("HitAttach", GameConfig.AvatarHitName);
                CastMissile.ms_ParamTable.Add("HitLife", 1.0f);
                CastMissile.ms_ParamTable.Add("FirstOneOnly", false);
            }
            return CastMissile.ms_ParamTable;
        }
        /// <summary>
        /// Reads the typed field rather than m_Params, so it also works on a template whose
        /// m_Params is null.
        /// </summary>
        public override string Info()
        {
            return m_HitEffect;
        }

        public override string GetName()
        {
            return CastMissile.ms_Name;
        }
        public override string GetShortName()
        {
            return CastMissile.ms_ShortName;
        }

        public override float GetLifeTime()
        {
            return LifeTime;
        }

        /// <summary>
        /// With no hit effect nothing is added, not even the base handles.
        /// </summary>
        public override void GetResHandle(List<ResHandle> handles)
        {
            if (string.IsNullOrEmpty(m_HitEffect))
            {
                return;
            }
            base.GetResHandle(handles);
            handles.Add(ResHandle.CreateResHandle(m_HitEffect, EResType.EResType_GameObjectEffect));
        }

        /// <summary>
        /// An empty name skips the callback so no blank effect is requested; a missing callback is
        /// only logged.
        /// </summary>
        public override void OnPreload()
        {
            string name = m_HitEffect;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (SkillCallbacks.ms_PreloadEffectCallback != null)
            {
                SkillCallbacks.ms_PreloadEffectCallback(name);
            }
            else
                Game.Common.GameLog.LogWarning("CastMissile:Preload ms_PreloadEffectCallback is null");
        }
        /// <summary>
        /// Index and QTE point are always 0 and the event string is always empty. The effect's own
        /// life comes from HitLife, while the missile life is the event LifeTime, which is -1 when
        /// unset. If no launch callback is registered nothing is fired, yet the event still enters
        /// the Doing state and returns true.
        /// </summary>
        public override bool StartEvent(Game.Skill.GameSkill skill)
        {
            if (SkillCallbacks.ms_CastMissileCallback != null)
            {
                MissileInfo info = new MissileInfo()
                {
                    m_FirstOneOnly = m_FirstOneOnly,
                    m_Index = 0,
                    m_Life = LifeTime,
                    m_SkillID = skill.ResID,
                    m_CasterID = skill.Caster,
                    m_Events = string.Empty,
                    m_QTEPoint = 0,
                    m_HitEffect = new FixedEffect()
                    {
                        name = m_HitEffect,attach =m_HitAttach, life = m_HitLife
                    },
                    m_TargetIDs = skill.TargetIDs
                };
                SkillCallbacks.ms_CastMissileCallback(info);
            }
            base.StartEvent(skill);
            return true;
        }
        /// <summary>
        /// The clone gets this event's typed fields and base settings, which is how CreateTemplate
        /// produces runtime instances.
        /// </summary>
        public override SkillEventBase Clone()
        {
            return new CastMissile(this);
        }
    }
}
//发射子弹，子弹特效自己配表
