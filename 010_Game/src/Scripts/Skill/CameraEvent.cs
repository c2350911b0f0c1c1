/*
 * Skill timeline event that, when its chance roll succeeds, asks the game through SkillCallbacks
 * to start a camera clip and later to end it. The clip is described by a main and an extra
 * resource plus two bind names. The parameter defaults come from the shared table built in
 * GetParamTable, InitParam reads the values into fields, and Clone copies those fields into a
 * fresh instance. StartEvent rolls the chance and records in play whether the begin callback was
 * made, and StopEvent sends the end callback only when it was. OnPreload and GetResHandle expose
 * the clip resources so they can be loaded before playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Engine.Resource;
using UnityEngine;
using Game.Common;


namespace Game.Skill
{
    public class CameraEvent : SkillEventBase
    {
        static string ms_Name = "CameraEvent";
        static string ms_ShortName = "[CM]";
        static Hashtable ms_ParamTable = null;

        string m_Res;
        string m_ResEx;
        string m_Bind;
        string m_BindEx;
        /// <summary>
        /// Percentage compared against a roll in StartEvent: 100 always plays and 0 never does.
        /// </summary>
        int m_Chance;
        bool m_MaxCamera;
        float m_NormalizeTime;
        int m_Caster;
        /// <summary>
        /// Set once the begin callback fires, so that StopEvent sends an end call only for a clip
        /// that began. Clones start with false because the copy constructor does not copy it.
        /// </summary>
        bool play = false;

        public CameraEvent() { }

        /// <summary>
        /// Copies only the configured parameters. m_Caster and play are filled in by StartEvent on
        /// each run.
        /// </summary>
        public CameraEvent(CameraEvent copy)
            : base(copy)
        {
            m_Res = copy.m_Res;
            m_ResEx = copy.m_ResEx;
            m_Bind = copy.m_Bind;
            m_BindEx = copy.m_BindEx;
            m_Chance = copy.m_Chance;
            m_MaxCamera = copy.m_MaxCamera;
            m_NormalizeTime = copy.m_NormalizeTime;
        }

        /// <summary>
        /// Each cast mirrors the type of the default stored under the same key in GetParamTable,
        /// such as int for Chance and float for NormalizeTime.
        /// </summary>
        public override void InitParam(Hashtable param)
        {
            base.InitParam(param);
            m_Res = (string)GetParamFrom(param, "Res");
            m_ResEx = (string)GetParamFrom(param, "ResEx");
            m_Bind = (string)GetParamFrom(param, "Bind");
            m_BindEx = (string)GetParamFrom(param, "BindEx");
            m_Chance = (int)GetParamFrom(param, "Chance");
            m_MaxCamera = (bool)GetParamFrom(param, "MaxCamera");
            m_NormalizeTime = (float)GetParamFrom(param, "NormalizeTime");
        }

        public override SkillEventBase Clone()
        {
            CameraEvent camera = new CameraEvent(this);
            return camera;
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
            // Built on first request and then shared by every CameraEvent, so its keys and
            // defaults are common to all instances.
            if (null == ms_ParamTable)
            {
                ms_ParamTable = new Hashtable();
                ms_ParamTable.Add("Res", string.Empty);
                ms_ParamTable.Add("ResEx", string.Empty);
                ms_ParamTable.Add("Bind", string.Empty);
                ms_ParamTable.Add("BindEx", string.Empty);
                ms_ParamTable.Add("Chance", 100);
                ms_ParamTable.Add("MaxCamera", true);
                ms_ParamTable.Add("NormalizeTime", 0f);
            }
            return ms_ParamTable;
        }
        /// <summary>
        /// 编辑器显示
        /// </summary>
        public override string Info()
        {
            // Reads Res from the base parameter table m_Params, not from the m_Res field.
            return string.Format("{0} {1}", ms_ShortName, GetParamFrom(m_Params, "Res"));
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
            // The caster is captured here so that StopEvent can pass the same id to the end
            // callback.
            m_Caster = skill.Caster;
            base.StartEvent(skill);
            if (null == SkillCallbacks.ms_CameraEventBeginCallback)
            {
                Debug.Log("ms_CameraEventBeginCallback is null");
                return false;
            }

            // Random.Range with int bounds returns 0 to 99, so a Chance of 30 plays on rolls 0 to
            // 29, which is 30 of the 100 values. A failed roll still returns true, so the event
            // keeps running without a camera clip.
            if (m_Chance > UnityEngine.Random.Range(0, 100))
            {
                play = true;
                SkillCallbacks.ms_CameraEventBeginCallback(m_Caster, m_Res, m_ResEx, m_Bind, m_BindEx, LifeTime, m_NormalizeTime, m_MaxCamera);
                
            }
            return true;
        }

        public override bool UpdateEvent(float t)
        {
            base.UpdateEvent(t);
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
            if (play)
            {
                if (null == SkillCallbacks.ms_CameraEventEndCallback)
                {
                    Debug.Log("ms_CameraEventEndCallback is null");
                    return;
                }
                // NormalizeTime is passed as 0 on the end call. The other arguments match the
                // begin call.
                SkillCallbacks.ms_CameraEventEndCallback(m_Caster, m_Res, m_ResEx, m_Bind, m_BindEx, LifeTime, 0f, m_MaxCamera);
            }
        }

        public override void GetResHandle(List<ResHandle> handles)
        {
            base.GetResHandle(handles);

            // Only the main Res is registered as a camera resource. ResEx is handled only by
            // OnPreload.
            handles.Add(ResHandle.CreateResHandle(m_Res, EResType.ECamera, 0));
        }

        public override void OnPreload()
        {
            if (null != SkillCallbacks.ms_PreloadCamClip)
            {
                if (!string.IsNullOrEmpty(m_Res))
                {
                    SkillCallbacks.ms_PreloadCamClip(m_Res);
                }

                // ResEx is skipped when it equals Res, so the same clip is not preloaded twice.
                if (!string.IsNullOrEmpty(m_ResEx) && m_Res != m_ResEx)
                {
                    SkillCallbacks.ms_PreloadCamClip(m_ResEx);
                }
            }
            else
            {
                GameLog.LogWarning("CameraEvent:Preload ms_PreloadCamClip is null");
            }
        }
    }
}
