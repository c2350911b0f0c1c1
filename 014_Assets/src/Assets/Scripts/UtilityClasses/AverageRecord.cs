/*
 * Collects float samples per tag and reports the minimum, maximum, mean and count for each tag
 * through the ProfilerRecord output callback. Tags are stored only by their hash from
 * GetHashCode(tag), and the output prints GetName of each hash.
 */
using System.Collections.Generic;
using System;

namespace Engine.Common
{
    public class AverageRecord : ProfilerRecord
    {
        Dictionary<int,AverageData> m_Datas = new Dictionary<int, AverageData>();

        public AverageRecord()
        {
            m_RecordName = typeof(AverageRecord).ToString();
        }


        public void AddData(string tag,float f)
        {
            var hash = GetHashCode(tag);
            AverageData avgDatas = null;
            // The first sample creates the entry with a count of 1, so every stored entry has at
            // least one sample.
            if (!m_Datas.TryGetValue(hash,out avgDatas))
            {
                m_Datas[hash] = new AverageData(f);
            }else
            {
                avgDatas.AddData(f);
            }
        }

        public override void Clear()
        {
            base.Clear();
            m_Datas.Clear();
        }

        public override void Output(System.Action<string> fun)
        {
            if (fun==null)
            {
                return;
            }
            // The shared builder is reset first. Every tag then goes into one string, each written
            // as tag=min,max,average,count followed by ___.
            ms_StringBuilder.Length=0;
            ms_StringBuilder.AppendFormat("<{0}>: ",m_RecordName);
            foreach (KeyValuePair<int,AverageData>  kv in m_Datas)
            {
                ms_StringBuilder.AppendFormat("{0}={1},{2},{3},{4}___",GetName(kv.Key),kv.Value.m_Min,kv.Value.m_Max,kv.Value.Average,kv.Value.m_Count);
            }
            fun.Invoke(ms_StringBuilder.ToString());
        }

        class AverageData
        {
		    public float m_Max;
		    public float m_Min;
		    public float m_Total;
		    public int	 m_Count;

		    public float Average
		    {
                get {
                    if (m_Count==0)
                    {
                        return 0;
                    }
                    // For samples 2, 6 and 4 this gives a total of 12 over a count of 3, so the
                    // average is 4, with min 2 and max 6.
                    return m_Total/((float)m_Count);
                }
		    }

		    public AverageData(float f)
		    {
			    m_Max = f;
			    m_Min = f;
			    m_Total =f;
			    m_Count = 1;
		    }

		    public void AddData(float f)
		    {
			    m_Total+=f;
			    m_Count++;
			    if (f>m_Max)
			    {
				    m_Max = f;
			    }
			    if (f<m_Min)
			    {
				    m_Min = f;
			    }
		    }
	    }
    }
}
