/*
 * Keeps every value added under each name, in the order added, and writes them through the
 * callback as name= followed by each value and ___, in chunks.
 */
using System.Collections.Generic;

namespace Engine.Common
{
    public class MultiValuesRecord : ProfilerRecord
    {
        Dictionary<int,List<float>> m_Values = new Dictionary<int, List<float>>();

        public MultiValuesRecord()
        {
            m_RecordName = typeof(MultiValuesRecord).ToString();
        }

        public void AddValue(string name ,float v)
        {
            int hash = GetHashCode(name);
            List<float> vs = null;
            // A name's list is created with its first value, so no stored list is empty.
            if (m_Values.TryGetValue(hash,out vs))
            {
                vs.Add(v);
            }else
            {
                vs = new List<float>();
                vs.Add(v);
                m_Values[hash] = vs;
            }
        }

        public override void Clear()
        {
            base.Clear();
            m_Values.Clear();
        }

        public override void Output(System.Action<string> fun)
        {
            ms_StringBuilder.Length = 0;
            ms_StringBuilder.AppendFormat("<{0}>:",m_RecordName);
            foreach (KeyValuePair<int,List<float>> kv in m_Values)
            {
                ms_StringBuilder.AppendFormat("{0}=",GetName(kv.Key));
                for (int i=0; i < kv.Value.Count; i++)
                {
                    ms_StringBuilder.AppendFormat("{0}___",kv.Value[i]);
                }
                // The size check runs only after a name's whole list is written. One name's values
                // therefore always stay in the same chunk, and a chunk may exceed MaxRecordChars
                // by a full list.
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
