/*
 * Base for the named profiling records. Subclasses key their data by a string's hash code and map
 * it back to the name for output, sharing one StringBuilder and a 1024-character limit.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace Engine.Common
{
    public abstract class ProfilerRecord
    {
        protected const int MaxRecordChars = 1024;
        protected static StringBuilder ms_StringBuilder = new StringBuilder();
        protected string m_RecordName;
        Dictionary<int, string> m_Names = new Dictionary<int, string>();

        protected int GetHashCode(string name)
        {
            int hash = name.GetHashCode();
            m_Names[hash] = name;
            return hash;
        }

        protected string GetName(int hash)
        {
            string name;
            // Falls back to the number as text when the name was never registered or has been
            // cleared.
            return m_Names.TryGetValue(hash, out name) ? name : hash.ToString();
        }

        public virtual void Clear()
        {
            m_Names.Clear();
        }

        public abstract void Output(Action<string> fun);
    }
}
