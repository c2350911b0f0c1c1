/*
 * Common base for timed skill events such as effects, sounds, moves and animation changes. Each
 * event carries a delay, lifetime, enable flag, quality level and close-up flag, plus a Hashtable
 * of raw parameters used while loading or editing. Loading fills that table through SetParam;
 * CreateTemplate then clones the event and lets the subclass's InitParam turn the table into typed
 * fields, with defaults from GetParamTable. At run time a skill calls StartEvent, then UpdateEvent
 * each tick, then StopEvent, moving State from Doing to Stop.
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
    public abstract class SkillEventBase
    {
        public static string ms_Delay = "Delay";
        public static string ms_CloseUp = "CloseUp";
        public static string ms_Enable = "Enable";
        public static string ms_LifeTime = "LifeTime";
        public static string ms_QualityLevel = "QualityLevel";

        private static string ms_Name = "SkillEventBase";
        public static string ms_ShortName = "[Base]";

        /// <summary>
        /// Empty defaults for the base; each subclass keeps and returns its own table.
        /// </summary>
        private static Hashtable ms_ParamTable = null;
        //编辑相关
        //保存参数原始值
        protected float m_DelayTime;
        protected bool m_CloseUp;
        /// <summary>
        /// Raw parameter values keyed by name, filled by InitAsMaker or the loader. The copy
        /// constructor does not copy it, so templates made by CreateTemplate carry none.
        /// </summary>
        public Hashtable m_Params;
        protected EventState m_State;
        protected float m_EventTime;
        protected Game.Skill.GameSkill m_Skill;
        protected bool m_Enbale = true;

        /// <summary>
        /// Marks a lifetime with no limit. The LifeTime setter maps every negative value to it, and
        /// the UpdateEvent overrides keep such events running.
        /// </summary>
        public static float ms_EndlessLifeTime = -1.0f;
        protected float m_LifeTime = ms_EndlessLifeTime;

        protected int m_QualityLevel = 1;//@[Comment("比现有最低特效等级低时不播放")]

        public abstract SkillEventBase Clone();
        public bool IsPreloaded { get; set; }
        public SkillEventBase()
        {
            IsPreloaded = false;
        }
        //编辑丶
        public void InitAsMaker()
        {
            // Resets every base setting to its default and rebuilds m_Params as a separate copy of
            // the subclass defaults, so SetParam on this instance leaves the shared table
            // untouched.
            m_LifeTime = ms_EndlessLifeTime;
            m_DelayTime = 0;
            m_CloseUp = false;
            m_Enbale = true;
            m_QualityLevel = 1;
            m_State = EventState.Waiting;
            if (m_Params == null)
            {
                m_Params = new Hashtable();
            }
            else
            {
                m_Params.Clear();
            }
            Hashtable ht = GetParamTable();
            foreach (DictionaryEntry de in ht)
                m_Params.Add(de.Key, de.Value);
        }
        public virtual void InitParam(Hashtable param)
        {
        }
        /// <summary>
        /// Copies the base settings and State but not m_Params, m_EventTime or m_Skill. IsPreloaded
        /// is cleared so each copy preloads for itself.
        /// </summary>
        public SkillEventBase(SkillEventBase copy)
        {
            IsPreloaded = false;
            m_DelayTime = copy.m_DelayTime;
            m_CloseUp = copy.m_CloseUp;
            m_Enbale = copy.m_Enbale;
            m_LifeTime = copy.m_LifeTime;
            m_QualityLevel = copy.m_QualityLevel;
            m_State = copy.m_State;
        }
        public static string Name
        {
            get { return ms_Name; }
        }
        public virtual string GetName()
        {
            return ms_Name;
        }
        public virtual string GetShortName()
        {
            return ms_ShortName;
        }
        public float Delay
        {
            get { return m_DelayTime; }
            // A negative delay such as -0.3 is stored as 0.
            set { m_DelayTime = Mathf.Max(value, 0); }
        }

        public bool CloseUp
        {
            get { return m_CloseUp; }
            set { m_CloseUp = value; }
        }
        public bool Enable
        {
            get { return m_Enbale; }
            set { m_Enbale = value; }
        }

        public int QualityLevel
        {
            get { return m_QualityLevel; }
            set { m_QualityLevel = value; }
        }
        public Hashtable Params//运行期或编辑器才能存取
        {
            get
            {
                if (m_Params == null && m_Params == null)
                {
                    Debug.LogWarning("SkillEvent Params only use by EventReader or Template");
                    m_Params = new Hashtable();
                }
                return m_Params;
            }
        }
        public float LifeTime
        {
            get { return m_LifeTime; }
            set
            {
                // Any negative value, for example -5, becomes -1, so callers can test for an
                // endless lifetime with m_LifeTime < 0.
                if (value < 0)
                    m_LifeTime = ms_EndlessLifeTime;
                else
                    m_LifeTime = value;
            }
        }
        public EventState State
        {
            get { return m_State; }
            set { m_State = value; }
        }
        public bool HasParam(string key)
        {
            if (m_Params == null)
            {
                Debug.LogWarning("SkillEvent Params only use by EventReader or Template");
                return false;
            }
            return m_Params.ContainsKey(key);
        }
        public virtual void SetParam(string key, object value)
        {
            if (m_Params == null)
            {
                Debug.LogWarning("SkillEvent Params only use by EventReader or Template");
                return;
            }
            // An unknown key is still stored after the warning, so a misspelled name adds an entry
            // that InitParam never reads.
            if (!HasParam(key))
                Debug.LogWarning("SkillEventBase::SetParam dont contain key " + key);
            m_Params[key] = value;
        }
        public object GetParam(string key)
        {
            if (m_Params == null)
            {
                Debug.LogWarning("SkillEvent Params only use by EventReader or Template");
                return new object();
            }
            // A key absent from m_Params but present in the defaults returns the default, which is
            // how SkillInfoAsset learns the expected value type. A key found in neither returns a
            // bare object.
            if (!HasParam(key))
            {
                Debug.LogWarning("SkillEventBase::GetParam dont contain key " + key);
                Hashtable ht = GetParamTable();
                if (ht.Contains(key))
                    return ht[key];
                else
                    return new object();
            }
            return m_Params[key];
        }
        /// <summary>
        /// Marks the event as running and remembers the skill. Subclasses call this first and
        /// return their own result.
        /// </summary>
        public virtual bool StartEvent(GameSkill skill)
        {
            State = EventState.Doing;
            m_Skill = skill;
            return false;
        }
        public virtual void StopEvent()
        {
            State = EventState.Stop;
            m_Skill = null;
        }
        public virtual bool UpdateEvent(float t) { return false; }
        //编辑辅助
        public virtual Hashtable GetParamTable()
        {
            if (ms_ParamTable == null)
            {
                ms_ParamTable = new Hashtable();
            }
            return ms_ParamTable;
        }
        public virtual string Info()
        {
            return ms_Name;
        }
        public virtual float GetLifeTime()
        {
            return LifeTime;
        }
        public virtual void GetResHandle(List<ResHandle> handles)
        {

        }
        /// <summary>
        /// Runs OnPreload at most once per instance.
        /// </summary>
        public virtual void Preload()
        {
            if (IsPreloaded) return;
            IsPreloaded = true;
            OnPreload();
        }
        public virtual void OnPreload()
        {

        }
        public SkillEventBase CreateTemplate()
        {
            // The clone receives the base settings, then InitParam reads this event's m_Params
            // into the clone's typed fields. The clone itself keeps no parameter table.
            SkillEventBase evt = Clone();
            evt.InitParam(m_Params);
            return evt;
        }
        protected object GetParamFrom(Hashtable param, string key)
        {
            // A missing key falls back to the subclass default. With no default either, it returns
            // a bare object, and the caller's cast to a concrete type then throws
            // InvalidCastException.
            if (!param.ContainsKey(key))
            {
                Hashtable ht = GetParamTable();
                if (ht.Contains(key))
                {
                    return ht[key];
                }
                return new object();
            }
            return param[key];
        }
    }
}
