/*
 * Tracks the largest value seen for each name, keyed by the name's hash, and writes them as
 * name=value pairs split into chunks of about MaxRecordChars.
 */
using System.Collections.Generic;
using System;

namespace Engine.Common
{
    public class MaxValuesRecord : ProfilerRecord
    {
        Dictionary<int,float> m_Values = new Dictionary<int, float>();

        public MaxValuesRecord()
        {
            m_RecordName = typeof(MaxValuesRecord).ToString();
        }

        public void SetMaxValue(string name,float t)
        {
            var hash =GetHashCode(name);
            // Only a strictly larger value replaces the stored one: adding 3, then 1, then 5
            // leaves the entry at 3, then 3, then 5.
            if (m_Values.ContainsKey(hash))
            {
                if (m_Values[hash] < t)
                {
                    m_Values[hash] = t;
                }
            }else
            {
                m_Values[hash] = t;
            }
              
        }

        public override void Clear()
        {
            base.Clear();
            m_Values.Clear();
        }

        public override void Output(Action<string> fun)
        {
            ms_StringBuilder.Length = 0;
            ms_StringBuilder.AppendFormat("<{0}>:",m_RecordName);
            foreach (KeyValuePair<int,float> kv in m_Values)
            {
                ms_StringBuilder.AppendFormat("{0}={1}___",GetName(kv.Key),kv.Value);
                // A chunk is sent once it passes the limit after an entry is appended. The
                // remainder, at least the header, goes out at the end.
                if (ms_StringBuilder.Length>MaxRecordChars)
                {
                    fun.Invoke(ms_StringBuilder.ToString());
                    ms_StringBuilder.Length = 0;
                    ms_StringBuilder.AppendFormat("<{0}>:",m_RecordName);
                }
            }
            fun.Invoke(ms_StringBuilder.ToString());
        }
    }
}
