/*
 * Stores a list of (group id, animation id, clip name) entries and converts it to and from a
 * compact text form. In that text the first line lists the distinct clip names separated by
 * commas, and every later line is "group,anim,index", where the index points into the first line.
 * LoadFromString replaces the entries by parsing such text, and SaveToString writes them back in
 * the same layout. GetGroupAnims, SetAnim and HasGroup read and edit the list in place.
 * GetGroupAnims falls back to the group held in the static DefaultGroupID, which every instance
 * shares.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Game.Common;

namespace Game.Avatar
{
    /// <summary>
    /// like 1_101.anim, 1_102.anim
    /// </summary>
    [Serializable]
    public struct AnimState
    {
        public int m_AnimID;
        public string m_ClipName;
        /// <summary>
        /// Value type, so each copy of an AnimState is independent; an id with its clip resource
        /// name.
        /// </summary>
        public AnimState(int animID, string resName)
        {
            m_AnimID = animID;
            m_ClipName = resName;
        }
    }

    /// <summary>
    /// 动画状态配置
    /// 动作组 : 动作状态 : 动作资源文件名(如1.anim)
    /// </summary>
    [Serializable]
    public class AnimConfig
    {
        #region Property
        //动作状态的归属组
        public static int ms_DefaultGroupID = 0;
        /// <summary>
        /// Static, so one value is shared by every AnimConfig; GetGroupAnims uses it as the
        /// fallback group when the requested group has no entries.
        /// </summary>
        public static int DefaultGroupID
        {
            get { return ms_DefaultGroupID; }
            set { ms_DefaultGroupID = value; }
        }

        /// <summary>
        /// Stays null until LoadFromString reaches a data line or SetAnim is first called, so
        /// AnimList can return null.
        /// </summary>
        List<EquipAnim> m_AnimList;
        public List<EquipAnim> AnimList
        {
            get { return m_AnimList; }
        }

        /// <summary>
        /// 动画配置文件中定义了动画资源
        /// </summary>
        public bool HasAnim
        {
            get
            {
                if (AnimList == null)
                    return false;
                return AnimList.Count > 0;
            }
        }
        #endregion

        /// <summary>
        /// 外部字符串所定义的动画资源列表读取
        /// </summary>
        public bool LoadFromString(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            // Forcing a trailing newline gives the last data line a '\n' like the others; the line
            // loop below only visits text that is followed by '\n'.
            if (str[str.Length - 1] != '\n') str += "\n";

            // Old entries are cleared before any parsing, so a load that fails afterwards leaves
            // the config empty.
            if (m_AnimList != null)
                m_AnimList.Clear();

            //像 “1,2,3\n1,101,1\n1,102,2\n1,103,3”
            try
            {
                //解析数据
                int lineLen = 0;
                int startIndex = 0;
                int lineendIndex = str.IndexOf("\n");	// 行末的索引
                if (lineendIndex < 0)
                {
                    Debug.LogWarning("EquipAnimConfig:LoadFromString error " + str);
                    return false;
                }
                lineLen = lineendIndex;
                // Dropping a '\r' keeps Windows line endings out of the last clip name.
                if (str[lineendIndex - 1] == '\r') lineLen--;

                List<string> animNames = new List<string>();

                int tempBegin = startIndex;
                int tempEnd = str.IndexOf(',', startIndex);
                bool jumpOut = false;
                // Each pass takes the text from tempBegin up to the next comma. When that comma
                // lies past the header line, the piece is cut at the line end and the loop stops.
                // For "a,b\n1,101,1\n" this yields "a", then "b", which is cut at index 3 because
                // the next comma is at index 5. A string with no comma at all never enters the
                // loop and fails the count check below.
                while (tempEnd >= 0)
                {
                    if (tempEnd >= startIndex + lineLen)
                    {
                        tempEnd = startIndex + lineLen;
                        jumpOut = true;
                    }
                    animNames.Add(str.Substring(tempBegin, tempEnd - tempBegin));
                    if (jumpOut) break;
                    tempBegin = tempEnd + 1;
                    tempEnd = str.IndexOf(",", tempBegin);
                }
                if (animNames.Count == 0)
                {
                    Debug.LogWarning("EquipAnimConfig:LoadFromString animNames error ");
                    return false;
                }

                startIndex = lineendIndex + 1;
                lineendIndex = str.IndexOf("\n", startIndex);
                // Visits each line after the header up to its '\n'; lines that are empty after
                // removing '\r' are skipped.
                while (lineendIndex >= 0)
                {
                    if (m_AnimList == null)
                    {
                        // Capacity is the number of '\n' in the whole string, which is at least
                        // the number of data lines, so the list does not need to grow while
                        // loading this string.
                        int count = 0;
                        for (int i = 0; i < str.Length; i++)
                        {
                            if (str[i] == '\n')
                                count++;
                        }

                        m_AnimList = new List<EquipAnim>(count);
                    }

                    lineLen = lineendIndex - startIndex;
                    if (str[lineendIndex - 1] == '\r') lineLen--;
                    if (lineLen > 0)
                    {
                        int begin = startIndex;

                        int groupID = -1;
                        int animID = -1;
                        int resIndex = -1;

                        string groupValue = "";
                        string animValue = "";
                        string value = "";

                        //groupID
                        tempBegin = begin;
                        tempEnd = str.IndexOf(',', begin);
                        groupValue = str.Substring(tempBegin, tempEnd - tempBegin);
                        begin = tempEnd + 1;

                        //animID
                        tempBegin = begin;
                        tempEnd = str.IndexOf(',', begin);
                        animValue = str.Substring(tempBegin, tempEnd - tempBegin);
                        begin = tempEnd + 1;

                        //resIndex
                        tempBegin = begin;
                        tempEnd = str.IndexOf(',', begin);
                        // The third field ends at the next comma only if that comma is inside this
                        // line, otherwise at the line end. In "1,101,1\n2,102,0" the comma after
                        // "1" belongs to the next line, so the field is cut to "1".
                        if (tempEnd < 0 || tempEnd > startIndex + lineLen)
                            tempEnd = startIndex + lineLen;
                        value = str.Substring(tempBegin, tempEnd - tempBegin);

                        //解析字段
                        if (int.TryParse(groupValue, out groupID) && int.TryParse(animValue, out animID) && int.TryParse(value, out resIndex))
                        {
                            // With header "a,b", the line "1,101,1" adds group 1, id 101, clip
                            // "b". A line like "1,102,5" is logged with its start index and
                            // skipped, as is any line whose fields are not integers.
                            if (resIndex < 0 || resIndex >= animNames.Count)
                                Debug.LogWarning("EquipAnimConfig id resIndex error: " + startIndex);
                            else
                            {
                                value = animNames[resIndex];
                                //addAnim
                                m_AnimList.Add(new EquipAnim(groupID, animID, value));
                            }
                        }
                        else
                            Debug.LogWarning("EquipAnimConfig id error: " + startIndex);
                    }

                    startIndex = lineendIndex + 1;
                    lineendIndex = str.IndexOf("\n", startIndex);
                }

                if (m_AnimList == null)
                    return false;
                // Succeeds only when at least one entry was added.
                return m_AnimList.Count != 0;
            }
            catch (Exception e)
            {
                // Entries added before the exception stay in the list, but the load reports
                // failure.
                GameLog.LogError("EquipAnimConfig::LoadFromString hit Exception " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 序列化组件(字符串形式)
        /// //像 “1,2,3\n1,101,1\n1,102,2\n1,103,3\n......”
        /// </summary>
        public string SaveToString()
        {
            // An empty result is what LoadFromString rejects as a failed load.
            if (m_AnimList == null || m_AnimList.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            // Maps each distinct non-empty clip name to its header position in first-appearance
            // order. For example, (1,101,"x"), (1,102,"y"), (2,101,"x") give
            // "x,y\n1,101,0\n1,102,1\n2,101,0\n".
            Dictionary<string, int> tempList = new Dictionary<string, int>();
            for (int i = 0; i < m_AnimList.Count; ++i)
            {
                if (!tempList.ContainsKey(m_AnimList[i].m_State.m_ClipName) && !string.IsNullOrEmpty(m_AnimList[i].m_State.m_ClipName))
                {
                    tempList.Add(m_AnimList[i].m_State.m_ClipName, tempList.Count);

                    if (sb.Length == 0)
                        sb.Append(m_AnimList[i].m_State.m_ClipName);
                    else
                        sb.AppendFormat(",{0}", m_AnimList[i].m_State.m_ClipName);
                }
            }

            sb.Append("\n");

            for (int i = 0; i < m_AnimList.Count; ++i)
            {
                // Entries with an empty clip name are left out here as well as from the header,
                // since they have no index in tempList.
                if (!string.IsNullOrEmpty(m_AnimList[i].m_State.m_ClipName))
                    sb.AppendFormat("{0},{1},{2}\n", m_AnimList[i].m_GroupID, m_AnimList[i].m_State.m_AnimID, tempList[m_AnimList[i].m_State.m_ClipName]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 根据动作组ID，获取该组下的所有动作
        /// 组名DefaultGroupID不存在时，加载该组内默认的动作
        /// </summary>
        /// <param name="groupID"> 动作组ID </param>
        /// <returns></returns>
        public AnimState[] GetGroupAnims(int groupID)
        {
            if (m_AnimList == null)
                return null;

            //获取动作组中的动作个数
            int count = 0;
            int i;
            // The first pass counts the matches so that the returned array has exactly one slot
            // per matching entry.
            for (i = 0; i < m_AnimList.Count; ++i)
            {
                if (m_AnimList[i].m_GroupID == groupID)
                    ++count;
            }

            int j;
            if (count == 0)
            {
                // With DefaultGroupID 0, asking for group 3 when it has no entries returns the
                // states of group 0. Null comes back when the requested group is already the
                // default, or when the default group is empty too.
                if (DefaultGroupID == groupID)
                    return null;

                for (j = 0; j < m_AnimList.Count; ++j)
                {
                    if (m_AnimList[j].m_GroupID == DefaultGroupID)
                        ++count;
                }

                if (count == 0)
                    return null;
                groupID = DefaultGroupID;
            }

            //存储动作组中的动作
            AnimState[] array = new AnimState[count];
            int index = 0, sIndex = 0;
            //获取某一动作组中的所有动作
            //m_animList是存储策划生成的anim动作文件列表
            for (; index < m_AnimList.Count; index++)
            {
                if (m_AnimList[index].m_GroupID == groupID)
                {
                    ref AnimState state = ref array[sIndex++];
                    state = m_AnimList[index].m_State;
                }
            }

            return array;
        }

        /// <summary>
        /// 设置某动作状态名对应的动画文件
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="animID"></param>
        /// <param name="resName"></param>
        public void SetAnim(int groupID, int animID, string resName)
        {
            if (m_AnimList == null)
                m_AnimList = new List<EquipAnim>();

            bool check = false;
            // Every entry matching both ids is updated, not just the first one. A new entry is
            // appended only when none matched.
            for (int i = 0; i < m_AnimList.Count; ++i)
            {
                if (m_AnimList[i].m_GroupID == groupID && m_AnimList[i].m_State.m_AnimID == animID)
                {
                    // EquipAnim is a struct, so the element is copied and changed; writing the
                    // copy back into the list is what stores the new clip name.
                    EquipAnim equipAnim = m_AnimList[i];
                    equipAnim.m_State.m_ClipName = resName;
                    m_AnimList[i] = equipAnim;

                    check = true;
                }
            }

            if (!check)
            {
                m_AnimList.Add(new EquipAnim(groupID, animID, resName));
            }
        }

        /// <summary>
        /// 是否有特定动作组
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public bool HasGroup(int groupID)
        {
            // Returns false for a null list as well as for a group that has no entries.
            bool check = false;
            if (m_AnimList != null)
            {
                for (int i = 0; i < m_AnimList.Count; ++i)
                {
                    if (m_AnimList[i].m_GroupID == groupID)
                    {
                        check = true;
                        break;
                    }
                }
            }

            return check;
        }

        /// <summary>
        /// One list entry: a group id plus the state it holds. It is a value type, so changes must
        /// be written back into the list.
        /// </summary>
        public struct EquipAnim
        {
            public int m_GroupID;
            public AnimState m_State;
            public EquipAnim(int groupID, int animID, string resName)
            {
                m_GroupID = groupID;
                m_State = new AnimState(animID, resName);
            }
        }
    }
}
