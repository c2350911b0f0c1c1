/*
 * Plays a named visual effect during a skill, in one of three ways chosen by MoveType: fixed in
 * place, attached to characters, or travelling between two points. InitParam copies the configured
 * settings into fields. StartEvent asks the matching SkillCallbacks function to spawn the effect
 * and keeps the ids it returns. UpdateEvent measures elapsed time against LifeTime, and StopEvent
 * uses the kept ids to remove the effects again. Fixed and Move share one id list and Attach uses
 * the other, so removal depends on the mode the event was started in.
 */
using Engine.Resource;
using Game.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Skill
{
    public class EffectPlay : SkillEventBase
    {
        /// <summary>
        /// When loaded from an asset, values pass through Enum.Parse by name or number. None is the
        /// GetParamTable default and falls into the unsupported branch of StartEvent.
        /// </summary>
        public enum EMoveType
        {
            None = -1,
            Fixed = 0,
            Attach = 2,
            Move = 3,
        }
        private static string ms_Name = "EffectPlay";
        public static string ms_ShortName = "[FX]";

        string m_EffectName;
        EMoveType m_MoveType;
        string m_From;
        string m_To;
        float m_MoveTime;
        bool m_OneOnly;

        static Hashtable ms_ParamTable;
        /// <summary>
        /// Ids returned by the attach callback. StopEvent uses them to detach the effect, by name,
        /// from each character.
        /// </summary>
        PList<int> m_CharacterIDs;
        /// <summary>
        /// Ids returned by the fixed or move callback. StopEvent uses them to destroy each spawned
        /// effect.
        /// </summary>
        PList<int> m_FixIDs;
        public EffectPlay()
            : base()
        {
            // Starts with a one-second lifetime instead of the endless -1 inherited from the base.
            this.LifeTime = 1.0f;
        }
        /// <summary>
        /// Both id lists stay null in the copy, so each clone tracks only the effects it spawned
        /// itself.
        /// </summary>
        public EffectPlay(EffectPlay copy)
            : base(copy)
        {
            m_EffectName = copy.m_EffectName;
            m_MoveType = copy.m_MoveType;
            m_From = copy.m_From;
            m_To = copy.m_To;
            m_MoveTime = copy.m_MoveTime;
            m_OneOnly = copy.m_OneOnly;
        }
        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_EffectName = (string)GetParamFrom(param, "Name");
            m_MoveType = (EMoveType)GetParamFrom(param, "MoveType");
            m_From = (string)GetParamFrom(param, "From");
            m_To = (string)GetParamFrom(param, "To");
            m_MoveTime = (float)GetParamFrom(param, "MoveTime");
            m_OneOnly = (bool)GetParamFrom(param, "OneOnly");
        }
        public override SkillEventBase Clone()
        {
            return new EffectPlay(this);
        }
        public static string Name
        {
            get { return EffectPlay.ms_Name; }
        }

        public string EffectName
        {
            get { return m_EffectName; }
        }

        public override void GetResHandle(List<ResHandle> handles)
        {
            if (string.IsNullOrEmpty(m_EffectName))
            {
                return;
            }
            base.GetResHandle(handles);
            handles.Add(ResHandle.CreateResHandle(m_EffectName, EResType.EResType_GameObjectEffect));
        }

        public override void OnPreload()
        {
            string name = m_EffectName;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (SkillCallbacks.ms_PreloadEffectCallback != null)
            {
                SkillCallbacks.ms_PreloadEffectCallback(name);
            }
            else
                Game.Common.GameLog.LogWarning("EffectPlay:Preload ms_PreloadEffectCallback is null");
        }

        /// <summary>
        /// base.StartEvent runs first, so the event is in the Doing state even when it returns
        /// false for an empty name. Every other path returns true, including an unsupported mode or
        /// a missing callback, which are only logged.
        /// </summary>
        public override bool StartEvent(Game.Skill.GameSkill skill)
        {
            base.StartEvent(skill);
            string name = m_EffectName;
            if (string.IsNullOrEmpty(name))
            {
                Game.Common.GameLog.LogWarning(string.Format("CreateGameObj({0}) Name is empty", skill.ResID));
                return false;
            }
            EMoveType mode = m_MoveType;
            string from = m_From;
            string to = m_To;
            bool one = m_OneOnly;
            float time;
            switch (mode)
            {
                case EMoveType.Fixed:
                    {
                        if (SkillCallbacks.ms_PlayFixedEffect != null)
                        {
                            time = LifeTime;
                            // A lifetime of zero or the endless -1 means the effect lasts until
                            // the event list ends. With an event list time of 2.0 and a Delay of
                            // 0.5, time becomes 1.5. If the delay reaches past the end of the
                            // list, time is not positive and no effect is spawned.
                            if (LifeTime <= 0)
                            {
                                time = skill.GetEventListTime() - Delay;
                            }
                            if (time <= 0)
                            {
                                Debug.LogWarning("EffectPlay LifeTime < 0 in " + skill.ResID);
                            }
                            else
                            {
                                m_FixIDs = SkillCallbacks.ms_PlayFixedEffect(skill.Caster,
                                    name, from, to, time, one,
                                    skill.TargetIDs);
                            }
                        }
                        else
                        {
                            Game.Common.GameLog.LogWarning("EffectPlay ms_PlayFixedEffect is null");
                        }
                        break;
                    }
                case EMoveType.Attach:
                    {
                        // Unlike Fixed, the raw LifeTime is passed on, so an endless -1 reaches
                        // the callback unchanged.
                        if (SkillCallbacks.ms_PlayAttachedEffect == null)
                            Game.Common.GameLog.LogWarning("ms_PlayAttachedEffect is null");
                        else
                            m_CharacterIDs = SkillCallbacks.ms_PlayAttachedEffect(skill.Caster, name, from, to, LifeTime);
                        break;
                    }
                case EMoveType.Move:
                    {
                        // MoveTime travels as its own argument next to LifeTime; its default is
                        // -1.
                        if (SkillCallbacks.ms_PlayMoveEffect != null)
                        {
                            time = m_MoveTime;//需要每帧速度都一样，而非一样时间，移动特效
                            m_FixIDs = SkillCallbacks.ms_PlayMoveEffect(skill.Caster, name, from, to, LifeTime,
                                skill.TargetIDs, time);
                        }
                        break;
                    }
                default:
                    {
                        Game.Common.GameLog.LogWarning(string.Format("{0} is not surported!", mode));
                        break;
                    }
            }
            return true;
        }
        public override void StopEvent()
        {
            base.StopEvent();
            //@[Comment("z强制删除，因为lifetime配置不是已播放合计，只是滞留时间，需兼容以前的值格式所以如此修改")]
            if (SkillCallbacks.ms_DestoryEntityEffect == null)
            {
                Game.Common.GameLog.LogWarning("ms_DestoryEffect is null");
                return;
            }
            string name = m_EffectName;
            EMoveType mode = m_MoveType;
            switch (mode)
            {
                // Fixed and Move both stored their ids in m_FixIDs, so they share this destroy
                // loop. Nothing happens if the event never spawned anything or the name is empty.
                case EMoveType.Fixed:
                case EMoveType.Move:
                    {
                        if (m_FixIDs != null && !string.IsNullOrEmpty(name))
                        {
                            for (int i = 0; i < m_FixIDs.Size; i++)
                            {
                                SkillCallbacks.ms_DestoryEffect(m_FixIDs[i]);
                            }
                        }
                        break;
                    }
                case EMoveType.Attach:
                    {
                        if (m_CharacterIDs != null && !string.IsNullOrEmpty(name))
                        {
                            for (int i = 0; i < m_CharacterIDs.Size; i++)
                            {
                                SkillCallbacks.ms_DestoryEntityEffect(m_CharacterIDs[i], name);
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// An endless lifetime keeps the event running on every tick. Otherwise time accumulates:
        /// with LifeTime 0.5 and ticks of 0.2, it reads 0.2 and 0.4 (true), then 0.6 (false).
        /// m_EventTime is set neither here nor in StartEvent, and the copy constructor does not
        /// copy it, so each clone counts from zero.
        /// </summary>
        public override bool UpdateEvent(float t)
        {
            if (m_LifeTime < 0)
                return true;
            m_EventTime += t;

            return m_EventTime <= LifeTime;
        }
        //编辑辅助
        public override string Info()
        {
            // Reads Name from m_Params rather than the field, so the label follows the current
            // edited value; GetParam logs and falls back to the default when the key is absent.
            string name = (string)GetParam("Name");
            string info = EffectPlay.ms_ShortName + " " + name;
            return info;
        }

        public override float	GetLifeTime()
        {
	        return LifeTime;
        }

        public override string GetName()
        {
            return EffectPlay.ms_Name;
        }
        public override string GetShortName()
        {
            return EffectPlay.ms_ShortName;
        }

        /// <summary>
        /// These defaults also guide how SkillInfoAsset parses asset strings: string entries stay
        /// text, MoveTime is parsed as float, and MoveType goes through Enum.Parse.
        /// </summary>
        public override Hashtable GetParamTable()
        {
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("Name", string.Empty);
                ms_ParamTable.Add("MoveType", EMoveType.None);
                ms_ParamTable.Add("From", string.Empty);
                ms_ParamTable.Add("To", string.Empty);
                ms_ParamTable.Add("MoveTime", -1.0f);
                ms_ParamTable.Add("OneOnly", false);
            }
            return ms_ParamTable;
        }
    }
}
