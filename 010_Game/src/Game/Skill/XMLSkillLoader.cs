/*
 * Fills a SkillInfo from XML skill text. The root must be a Skill element: its attributes set
 * close-up chance and FF time, and its BeforeList child holds one element per event. Each event
 * element becomes an event object through SkillEventFactory. It is given its common fields and any
 * declared parameters from attributes and Vector3 child elements, then appended to the info's
 * BeforeList as a template. Parse errors are logged rather than thrown, so the info can come back
 * partly filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine.Common;
using Game.Common;
using UnityEngine;

namespace Game.Skill
{
    public class XmlSkillLoader
    {
        /// <summary>
        /// Loads the text through Resources.Load. A missing asset sets info to null, while an
        /// exception during parsing is logged and leaves info as far as parsing got.
        /// </summary>
        public static void Load(string path, ref SkillInfo info)
        {

            try
            {
                TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
                if (asset == null)
                {
                    Debug.Log(" not find " + path);
                    info = null;
                    return;
                }

                SkillSerialize(asset.text, ref info);
            }
            catch (Exception e)
            {
                Debug.LogWarning("XmlSkillLoader::Load faild " + path + " " + e.ToString());
            }

        }

        /// <summary>
        /// int.Parse and float.Parse throw on a missing or malformed attribute, which skips
        /// LoadBase. A root tag other than Skill leaves info untouched. FFTime is parsed with the
        /// invariant culture, so "0.5" reads the same under every system locale.
        /// </summary>
        public static void SkillSerialize(string skillText, ref SkillInfo info)
        {
            try
            {
                System.Security.SecurityElement reader = XmlParser.LoadXml(skillText);

                if (reader.Tag == "Skill")
                {
                    info.m_CloseUpChance = int.Parse(reader.Attribute(SkillInfo.ms_CloseUpChance));
                    info.m_FFTime = float.Parse(reader.Attribute(SkillInfo.ms_FFTime), CultureInfo.InvariantCulture);

                    LoadBase(reader, ref info);
                }
            }
            catch (Exception e)
            {
                GameLog.LogError("XmlSkillLoader::SkillSerialize faild " + info.ID + " " + e);
            }
        }

        /// <summary>
        /// Only the child whose tag equals the name BeforeList is read; other children are ignored.
        /// Events are appended to whatever list GetEventList returns.
        /// </summary>
        protected static void LoadBase(System.Security.SecurityElement rootElement, ref SkillInfo data)
        {
            if (rootElement.Children == null)
            {
                return;
            }

            for (int i = 0; i < rootElement.Children.Count; ++i)
            {
                System.Security.SecurityElement subElement = rootElement.Children[i] as System.Security.SecurityElement;

                if (subElement.Tag == EEventListIndex.BeforeList.ToString())
                {
                    List<SkillEventBase> list = data.GetEventList(EEventListIndex.BeforeList);
                    LoadEventList(subElement, ref list);
                }
            }
        }


        protected static void LoadEventList(System.Security.SecurityElement rootElement, ref List<SkillEventBase> evnetList)
        {
            if (rootElement.Children == null)
                return;

            for (int i = 0; i < rootElement.Children.Count; ++i)
            {
                System.Security.SecurityElement subElement = rootElement.Children[i] as System.Security.SecurityElement;

                LoadEvent(subElement, ref evnetList);
            }
        }

        /// <summary>
        /// Unknown tags are logged and skipped. Common attributes are set through properties first.
        /// Then each attribute the event declares as a parameter is converted according to the
        /// runtime type of that parameter's current value, so the event's defaults decide which
        /// parser applies. A conversion failure is logged for that attribute, and the remaining
        /// attributes are still read.
        /// </summary>
        protected static void LoadEvent(System.Security.SecurityElement reader, ref List<SkillEventBase> evnetList)
        {
            string subTag = reader.Tag;
            SkillEventBase newEvent = SkillEventFactory.GetEventReader(subTag);

            if (newEvent == null)
            {
                GameLog.LogError("XmlSkillLoader::LoadEvent unknown event " + subTag);
                return;
            }

            if (reader.Attribute(SkillEventBase.ms_Delay) != null)
                newEvent.Delay = ReadAttrFloat(reader.Attribute(SkillEventBase.ms_Delay));
            if (reader.Attribute(SkillEventBase.ms_CloseUp) != null)
                newEvent.CloseUp = ReadAttrBool(reader.Attribute(SkillEventBase.ms_CloseUp));
            if (reader.Attribute(SkillEventBase.ms_Enable) != null)
                newEvent.Enable = ReadAttrBool(reader.Attribute(SkillEventBase.ms_Enable));
            if (reader.Attribute(SkillEventBase.ms_LifeTime) != null)
                newEvent.LifeTime = ReadAttrFloat(reader.Attribute(SkillEventBase.ms_LifeTime));
            if (reader.Attribute(SkillEventBase.ms_QualityLevel) != null)
                newEvent.QualityLevel = ReadAttrInt(reader.Attribute(SkillEventBase.ms_QualityLevel));

            if (reader.Attributes != null)
            foreach (System.Collections.DictionaryEntry diction in reader.Attributes)
            {
                string diction_key = diction.Key.ToString();
                if (newEvent.HasParam(diction_key))
                {
                    object nParam = newEvent.GetParam(diction_key);
                    try
                    {
                        if (nParam is string)
                        {
                            newEvent.SetParam(diction_key, ReadAttrString(diction.Value.ToString()));
                        }
                        else if (nParam is int)
                        {
                            newEvent.SetParam(diction_key, ReadAttrInt(diction.Value.ToString()));
                        }
                        else if (nParam is float)
                        {
                            newEvent.SetParam(diction_key, ReadAttrFloat(diction.Value.ToString()));
                        }
                        else if (nParam is bool)
                        {
                            newEvent.SetParam(diction_key, ReadAttrBool(diction.Value.ToString()));
                        }
						else if (nParam.GetType().IsEnum)
						{
							// Enum.Parse is case-sensitive and throws on an unknown name, which
							// the catch below logs. It also accepts a numeric string.
							newEvent.SetParam(diction_key, ReadAttrEnum(nParam.GetType(), diction.Value.ToString()));
						}
                        else if (nParam is AnimationLine)
                        {
                            newEvent.SetParam(diction_key, ReadAttrAnimLine(nParam.GetType(), diction.Value.ToString()));
                        }
                        else
                        {
                            Debug.LogError("XmlSkillLoader::LoadEvent error type " + nParam.GetType());
                        }
                    }
                    catch (Exception e)
                    {
                        GameLog.LogError(string.Format("XmlSkillLoader::LoadEvent error {0} {1} {2}", diction.Key.ToString(), nParam.GetType(), e));
                    }
                }

            }


            // Child elements supply only Vector3 parameters, read from their x, y and z
            // attributes. Other child tags are ignored.
            if (!(reader.Children == null))
            {
                for (int childrenIndex = 0; childrenIndex < reader.Children.Count; ++childrenIndex)
                {
                    System.Security.SecurityElement childElement = reader.Children[childrenIndex] as System.Security.SecurityElement;

                    if (newEvent.HasParam(childElement.Tag))
                    {
                        object nParam = newEvent.GetParam(childElement.Tag);
                        if (nParam is Vector3)
                        {
                            newEvent.SetParam(childElement.Tag, ReadAttrVector3(childElement));
                        }
                    }
                }
            }

            // The list receives what CreateTemplate returns, not newEvent itself.
            evnetList.Add(newEvent.CreateTemplate());
        }


        /// <summary>
        /// Uses the current culture. float.TryParse writes 0 into a component whose attribute is
        /// missing or malformed, so the existing value is not kept.
        /// </summary>
        protected static void ReadAttrVector3(System.Security.SecurityElement reader, ref Vector3 outAttr)
        {
            if (reader == null)
            {
                return;
            }

            float.TryParse(reader.Attribute("x"), out outAttr.x);
            float.TryParse(reader.Attribute("y"), out outAttr.y);
            float.TryParse(reader.Attribute("z"), out outAttr.z);
        }

        /// <summary>
        /// Unlike the float and bool overloads, this keeps outAttr unchanged when parsing fails.
        /// </summary>
        protected static void ReadAttrInt(string reader, ref int outAttr)
        {
            if (reader == null)
            {
                return;
            }

            int intTemp = 0;
            if (int.TryParse(reader, out intTemp))
                outAttr = intTemp;
        }

        /// <summary>
        /// A failed parse sets outAttr to 0; only a null string keeps the old value.
        /// </summary>
        protected static void ReadAttrFloat(string reader, ref float outAttr)
        {
            if (reader == null)
            {
                return;
            }

            float.TryParse(reader, out outAttr);
        }

        private static void ReadAttrEnum<T>(string reader, ref T outAttr)
        {
            if (reader == null)
            {
                return;
            }
            outAttr = (T)Enum.Parse(typeof(T), reader);
        }

        private static void ReadAttrString(string reader, ref string outAttr)
        {
            if (reader == null)
            {
                return;
            }
            outAttr = reader;
        }

        /// <summary>
        /// A failed parse sets outAttr to false.
        /// </summary>
        private static void ReadAttrBool(string reader, ref bool outAttr)
        {
            if (reader == null)
            {
                return;
            }
            bool.TryParse(reader, out outAttr);
        }

        private static string ReadAttrString(string reader)
        {
            return reader;
        }

        /// <summary>
        /// Parses with the invariant culture and returns 0 on failure: "0.25" gives 0.25 and "abc"
        /// gives 0.
        /// </summary>
        private static float ReadAttrFloat(string reader)
        {
            float result = 0;
            float.TryParse(reader, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// Uses the current culture and returns 0 when the text is null or is not an integer.
        /// </summary>
        private static int ReadAttrInt(string reader)
        {
            int result = 0;
            int.TryParse(reader, out result);
            return result;
        }

        /// <summary>
        /// bool.TryParse accepts True or False in any letter case; anything else gives false.
        /// </summary>
        private static bool ReadAttrBool(string reader)
        {
            bool result = false;
            bool.TryParse(reader, out result);
            return result;
        }

        private static T ReadAttrEnum<T>(string reader)
        {
            T result = (T)Enum.Parse(typeof(T), reader);

            return result;
        }

		private static object ReadAttrEnum(Type type, string reader)
		{
			return Enum.Parse(type, reader);
		}

        /// <summary>
        /// A missing or malformed coordinate stays 0. An element with only x="1" and y="2" gives
        /// (1, 2, 0).
        /// </summary>
        protected static Vector3 ReadAttrVector3(System.Security.SecurityElement reader)
        {
            Vector3 vec = Vector3.zero;

            float.TryParse(reader.Attribute("x"), NumberStyles.Float, CultureInfo.InvariantCulture, out vec.x);
            float.TryParse(reader.Attribute("y"), NumberStyles.Float, CultureInfo.InvariantCulture, out vec.y);
            float.TryParse(reader.Attribute("z"), NumberStyles.Float, CultureInfo.InvariantCulture, out vec.z);

            return vec;
        }

        /// <summary>
        /// Text that is a WrapMode name sets both wrap modes. The text is then split on ';' into
        /// time,value pairs: "0,0;0.5,1" gives two points, (0,0) and (0.5,1). A malformed piece is
        /// logged and its slot keeps the array's default value.
        /// </summary>
        protected static AnimationLine ReadAttrAnimLine(Type type, string reader)
        {

            AnimationLine line = new AnimationLine();
            if (Enum.IsDefined(typeof(WrapMode), reader))
            {
                line.m_PreWrapMode = (WrapMode)Enum.Parse(typeof(WrapMode), reader);
                line.m_PostWrapMode = (WrapMode)Enum.Parse(typeof(WrapMode), reader);
            }

            string lines = reader;

            string[] strPoints = lines.Split(';');
            // Split always yields at least one piece, so m_LinePoints is always assigned. A
            // WrapMode name on its own becomes one malformed piece.
            if (strPoints.Length > 0)
            {
                AnimationLine.AnimLinePoint[] linePoints = new  AnimationLine.AnimLinePoint[strPoints.Length];
                string[] strPoint = null;
                float time = 0;
                float value = 0;
                for (int i = 0; i < strPoints.Length; i++)
                {
                    strPoint = strPoints[i].Split(',');
                    // Parses with the current culture, unlike ReadAttrFloat.
                    if (strPoint.Length != 2
                        || !float.TryParse(strPoint[0], out time)
                        || !float.TryParse(strPoint[1], out value))
                    {
                        GameLog.LogWarning("ReadAttrAnimLine Error");
                        continue;
                    }
                    linePoints[i] = new AnimationLine.AnimLinePoint(time, value);
                }
                line.m_LinePoints = linePoints;
            }
            return line;

        }
    }
}
