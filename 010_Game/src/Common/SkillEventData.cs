/*
 * Serializable record of one skill event as stored in an asset: the shared base settings, plus
 * every parameter as a name and a text value that SkillInfoAsset parses according to the type of
 * that parameter's default.
 */
using System;
using UnityEngine;
namespace Game.Skill
{
    [Serializable]
    public struct EventParamData
    {
        public string m_Name;
        public string m_ValueStr;
        public EventParamData(string name, string value)
        {
            m_Name = name;
            m_ValueStr = value;
        }
    }
    [Serializable]
    public class SkillEventData
    {
        public float m_DelayTime;
        public bool m_CloseUp;
        public bool m_Enbale;

        public string m_Name;
        public int m_QualityLevel;
        public float m_LifeTime;
        public EventParamData[] m_Params;
    }
}
