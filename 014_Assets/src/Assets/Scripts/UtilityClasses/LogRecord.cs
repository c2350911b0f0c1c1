/*
 * Keeps timestamped log lines in arrival order and writes them out as one or more strings through
 * the callback. A new chunk starts once the text passes MaxRecordChars.
 */
using System.Collections.Generic;
using System;

namespace Engine.Common
{
    public class LogRecord : ProfilerRecord
    {
        List<LogMsg> m_Logs= new List<LogMsg>();

        public LogRecord()
        {
            m_RecordName = typeof(LogRecord).ToString();
        }

        public void AddLog(string log,float t)
        {
            m_Logs.Add(new LogMsg(log,t));
        }

        public override void Clear ()
        {
            base.Clear ();
            m_Logs.Clear ();
        }

        public override void Output (Action<string> fun)
        {
            if (fun==null)
            {
                return;
            }
            ms_StringBuilder.Length = 0;
            ms_StringBuilder.AppendFormat("<{0}>: ",m_RecordName);
            for (int i=0; i != m_Logs.Count; i++)
            {
                ms_StringBuilder.AppendFormat("<{0}>:{1} ",m_Logs[i].m_Time,m_Logs[i].m_Log);
                // The limit is checked after appending, so a chunk can run past it by one entry.
                // Continuation chunks begin with the record name and no trailing space.
                if (ms_StringBuilder.Length>MaxRecordChars)
                {
                    fun.Invoke(ms_StringBuilder.ToString());
                    ms_StringBuilder.Length = 0;
                    ms_StringBuilder.AppendFormat("<{0}>:",m_RecordName);
                }
            }
            // The last chunk is always sent, so an empty log still produces the header on its own.
            fun.Invoke(ms_StringBuilder.ToString());
        }

        struct LogMsg
        {
		    public string m_Log;
		    public float  m_Time;
		    public LogMsg(string log,float t)
		    {
			    m_Log  = log;
			    m_Time = t;
		    }
	    }
    }

}
