/*
 * Unity asset holding a skill's settings and event list, together with the loader that turns it
 * into runtime events. Serialize first copies the skill-level values. Then, for each
 * SkillEventData, it gets a blank event by name, sets the base settings and parses every text
 * parameter into the type of that parameter's current value. Finally it adds a template made by
 * CreateTemplate to the skill's BeforeList.
 */
using System;
using UnityEngine;


namespace Game.Skill
{
    [Serializable]
    public class SkillInfoAsset : ScriptableObject
    {
        public int m_ID;
        public int m_CloseUpChance;
        public float m_FFTime;
        public SkillEventData[] m_Events;

        public static void Serialize(UnityEngine.Object obj, ref SkillInfo info)
        {
            SkillInfoAsset asset = obj as SkillInfoAsset;
            if (asset == null)
            {
                Debug.Log("SkillAsset::Serialize obj is not  SkillAsset");
                return;
            }
            info.m_CloseUpChance = asset.m_CloseUpChance;
            info.m_FFTime = asset.m_FFTime;

            // Every event from the asset is added to this one list.
            var list = info.GetEventList(EEventListIndex.BeforeList);
            for (int i = 0; i < asset.m_Events.Length; i++)
            {
                SkillEventData evt = asset.m_Events[i];
                SkillEventBase evtObj = SkillEventFactory.GetEventReader(evt.m_Name);
                evtObj.CloseUp = evt.m_CloseUp;
                evtObj.Delay = evt.m_DelayTime;
                evtObj.Enable = evt.m_Enbale;
                evtObj.QualityLevel = evt.m_QualityLevel;
                evtObj.LifeTime = evt.m_LifeTime;

                for (int p = 0; p < evt.m_Params.Length; p++)
                {
                    EventParamData param = evt.m_Params[p];
                    // The current value, or the subclass default, decides how the text is parsed.
                    // An unknown key gives a bare object and ends in the error-type branch.
                    object obj1 = evtObj.GetParam(param.m_Name);
                    string key = param.m_Name;
                    string val = param.m_ValueStr;
                    try
                    {//@[Comment("实际载入")]
                        if (obj1 is string)
                        {
                            evtObj.SetParam(key, val);
                        }
                        else if (obj1 is System.Int32)
                        {
                            evtObj.SetParam(key, (int.Parse(val)));
                        }
                        else if (obj1 is System.Single)
                        {
                            evtObj.SetParam(key, (float.Parse(val)));
                        }
                        else if (obj1 is bool)
                        {
                            evtObj.SetParam(key, bool.Parse(val));
                        }
                        else if (obj1.GetType().IsEnum)
                        {
                            evtObj.SetParam(key, System.Enum.Parse(obj1.GetType(), val));
                        }
                        else if (obj1 is AnimationLine)
                        {
                            Debug.LogError("SkillInfoAsset::Serialize Not Support AnimationLine yet");
                        }
                        else if (obj1 is Vector3)
                        {
                            evtObj.SetParam(key, ReadVector3(val));
                        }
                        else
                        {
                            Debug.LogError("SkillInfoAsset::Serialize error type " + obj1.GetType());
                        }
                    }
                    catch (Exception e)
                    {
                        // A bad value is only logged: the parameter keeps its earlier value and
                        // the event is still added.
                        Game.Common.GameLog.LogError(string.Format("SkillInfoAsset::Serialize error {0} {1} {2}", key, obj1.GetType(), e));
                    }
                }
                // The template is built only after every parameter is set, because InitParam reads
                // them just once, at this point.
                list.Add(evtObj.CreateTemplate());
            }
        }

        /// <summary>
        /// Parses semicolon-separated components in x, y, z order: "1;2.5;0" gives (1, 2.5, 0) and
        /// "4" gives (4, 0, 0). A fourth part makes the Vector3 indexer throw, which Serialize
        /// catches and logs.
        /// </summary>
        protected static Vector3 ReadVector3(string val)
        {
            Vector3 re = new Vector3();
            string[] strVal = val.Split(new char[] { ';' });
            for (int i = 0; i < strVal.Length; i++)
            {
                re[i] = float.Parse(strVal[i]);
            }

            return re;
        }
    };

}
