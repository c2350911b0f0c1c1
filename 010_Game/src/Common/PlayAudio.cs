/*
 * Plays a sound on the skill caster for the event's duration. The clip path from the Audio setting
 * is reported for resource loading and preloading. StartEvent hands the caster, path, loop flag
 * and LifeTime to the play callback and remembers the caster. StopEvent uses that caster to stop
 * the same clip when the lifetime is finite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine.Resource;
namespace Game.Skill
{
    public class PlayAudio : SkillEventBase
    {
        private static string ms_Name = "PlayAudio";
        private static string ms_ShortName = "[AU]";

        static Hashtable ms_ParamTable;

        string m_Audio;
        bool m_Loop;
        /// <summary>
        /// Set in StartEvent and read by StopEvent. The copy constructor leaves it at zero.
        /// </summary>
        int caster;

        public PlayAudio() { }
        public PlayAudio(PlayAudio copy)
            : base(copy)
        {
            this.m_Audio = copy.m_Audio;
            this.m_Loop = copy.m_Loop;
        }

        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Audio = (string)GetParamFrom(param, "Audio");
            m_Loop = (bool)GetParamFrom(param, "Loop");
        }
        public override SkillEventBase Clone()
        {
            return new PlayAudio(this);
        }
        public static string Name
        {
            get { return PlayAudio.ms_Name; }
        }

        public override void GetResHandle(List<ResHandle> handles)
        {
            if (string.IsNullOrEmpty(AudioName))
            {
                return;
            }
            base.GetResHandle(handles);
            handles.Add(ResHandle.CreateResHandle(AudioName, EResType.EResType_AudioClip));
        }

        public override void OnPreload()
        {
            if (string.IsNullOrEmpty(AudioName))
            {
                return;
            }
            if (SkillCallbacks.ms_PreloadAudioCallback != null)
            {
                SkillCallbacks.ms_PreloadAudioCallback(AudioName);
            }
            else
                Game.Common.GameLog.LogWarning("CastMissile:Preload ms_PreloadAudioCallback is null");
        }

        /// <summary>
        /// Returns false only when no play callback is registered; the base call has already set
        /// the state to Doing either way.
        /// </summary>
        public override bool StartEvent(Game.Skill.GameSkill skill)
        {
            base.StartEvent(skill);
            caster = skill.Caster;
            if (SkillCallbacks.ms_PlayAudio != null)
            {
                bool loop = m_Loop;
                SkillCallbacks.ms_PlayAudio(caster, AudioName, loop, LifeTime);
                return true;
            }

            return false;
        }
        public override bool UpdateEvent(float t)
        {
            // The base result is discarded. With an endless lifetime the event keeps running on
            // every tick.
            base.UpdateEvent(t);
            if (m_LifeTime < 0)
                return true;
            m_EventTime += t;

            return m_EventTime <= LifeTime;
        }
        public override void StopEvent()
        {
            base.StopEvent();
            // Only a positive lifetime leads to a stop call. With the endless -1 or with zero,
            // nothing is stopped here, even for a looping clip.
            if (m_LifeTime > 0 && SkillCallbacks.ms_StopAudio != null)
            {
                SkillCallbacks.ms_StopAudio(caster, AudioName);
            }
        }
        string AudioName
        {
            get
            {
                return m_Audio;
            }
        }
        //编辑辅助
        public override string Info()
        {
            // Keeps the last path segment as the label: "sfx/skill/hit" gives "[AU]hit", with no
            // space after the tag.
            string[] str = AudioName.Split(new char[] { '/' });
            string info = PlayAudio.ms_ShortName + str[str.Length - 1];
            return info;
        }

        public override string GetName()
        {
            return PlayAudio.ms_Name;
        }
        public override string GetShortName()
        {
            return PlayAudio.ms_ShortName;
        }
        public override float GetLifeTime()
        {
            return LifeTime;
        }

        /// <summary>
        /// The boxed bool default for Loop tells SkillInfoAsset to parse that asset value with
        /// bool.Parse.
        /// </summary>
        public override Hashtable GetParamTable()
        {
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("Audio", String.Empty);
                ms_ParamTable.Add("Loop", false);
            }
            return ms_ParamTable;
        }
    }
}
