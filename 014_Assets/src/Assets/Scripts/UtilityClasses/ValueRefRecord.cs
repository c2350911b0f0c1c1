/*
 * Counts references per name inside separate tag groups, using a two-level map from tag hash to
 * name hash to count. It writes one string per tag through the callback.
 */
using System.Collections.Generic;
using System;

namespace Engine.Common
{
    public class ValueRefRecord : ProfilerRecord
    {
        Dictionary<int, Dictionary<int,int>> m_RefValue = new Dictionary<int,Dictionary<int,int>>();

        public ValueRefRecord()
        {
            m_RecordName = typeof(ValueRefRecord).ToString();
        }

        /// <summary>
        /// Creates a tag's inner map on first use, so callers can always add to the result.
        /// </summary>
        Dictionary<int,int> GetByTag(string name)
        {
            var hash = GetHashCode(name);
            Dictionary<int, int> vs = null;
            if (!m_RefValue.TryGetValue(hash,out vs))
            {
                vs = new Dictionary<int,int>();
                m_RefValue.Add(hash, vs);
            }
            return vs;
        }

        public void AddRefRecord(string tag,string name,int refAdd =1)
        {
            // The name check comes before GetByTag, so an empty name creates no tag group.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var hash = GetHashCode(name);
            var vs = GetByTag(tag);
            if (vs.ContainsKey(hash))
            {
                // refAdd may be negative: adding 1, then 1, then -1 leaves the count at 1.
                vs[hash] = vs[hash] + refAdd;
            }
            else
            {
                vs[hash] = refAdd;
            }
        }

        public override void Clear()
        {
            base.Clear();
            m_RefValue.Clear();
        }

        public override void Output(Action<string> fun)
        {
            // Each tag resets the builder and is sent on its own, so an empty record never invokes
            // the callback.
            foreach (KeyValuePair<int,Dictionary<int,int>> vv in m_RefValue)
            {
                ms_StringBuilder.Length = 0;
                ms_StringBuilder.AppendFormat("<{0}>{1}:",m_RecordName,GetName(vv.Key));
                foreach (KeyValuePair<int,int> kv in vv.Value)
                {
                    ms_StringBuilder.AppendFormat("{0}={1}___",GetName(kv.Key),kv.Value);
                }
                fun.Invoke(ms_StringBuilder.ToString());
            }
        }
    }
}
