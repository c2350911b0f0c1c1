/*
 * Static front for the engine's profiling records. Callers add logs, reference counts, averages,
 * multi-values and timings by name, and each is dropped unless Enable is true. Output later writes
 * every record through a callback and empties it. Timings go in start/stop pairs: StartTimeWatch
 * stores a timestamp, and StopTimeWatch turns it into milliseconds kept as a per-name maximum.
 * StopTimeWatch does not check Enable itself, but it finds a start only if one was stored while
 * Enable was true.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Engine.Common
{
    // Engine-side profiling records; collects only while Enable is set.
    public static class EngineProfiler
    {
        public static bool Enable = false;

        static Dictionary<string, long> ms_Watches = new Dictionary<string, long>();
        static AverageRecord ms_Average = new AverageRecord();
        static LogRecord ms_Logs = new LogRecord();
        static MaxValuesRecord ms_MaxValues = new MaxValuesRecord();
        static MultiValuesRecord ms_MultiValues = new MultiValuesRecord();
        static ValueRefRecord ms_ValueRefs = new ValueRefRecord();

        // every record's text through fun, then the records start anew
        public static void Output(System.Action<string> fun)
        {
            // The order of the output is logs, averages, max values, multi-values, then reference
            // counts.
            foreach (ProfilerRecord record in new ProfilerRecord[] { ms_Logs, ms_Average, ms_MaxValues, ms_MultiValues, ms_ValueRefs })
            {
                record.Output(fun);
                record.Clear();
            }
        }

        public static void AddLog(string log)
        {
            if (Enable)
            {
                // Stamped with realtimeSinceStartup, in seconds, which is not affected by the time
                // scale.
                ms_Logs.AddLog(log, UnityEngine.Time.realtimeSinceStartup);
            }
        }

        public static void AddValueRef(string tag, string name, int refAdd)
        {
            if (Enable)
            {
                ms_ValueRefs.AddRefRecord(tag, name, refAdd);
            }
        }

        public static void SetAverage(string name, float value)
        {
            if (Enable)
            {
                ms_Average.AddData(name, value);
            }
        }

        public static void SetMutilValue(string name, float value)
        {
            if (Enable)
            {
                ms_MultiValues.AddValue(name, value);
            }
        }

        public static void StartTimeWatch(string name)
        {
            if (Enable)
            {
                // Starting a name again overwrites its earlier start, so only the latest start is
                // timed.
                ms_Watches[name] = Stopwatch.GetTimestamp();
            }
        }

        // milliseconds since StartTimeWatch(name); 0 when it was not started
        public static float StopTimeWatch(string name)
        {
            long start;
            if (!ms_Watches.TryGetValue(name, out start))
            {
                return 0f;
            }
            // Removed, so a second stop without a new start returns 0.
            ms_Watches.Remove(name);
            // Converts ticks to milliseconds: 5,000,000 ticks at a frequency of 10,000,000 per
            // second give 500 ms.
            float ms = (float)((Stopwatch.GetTimestamp() - start) * 1000.0 / Stopwatch.Frequency);
            ms_MaxValues.SetMaxValue(name, ms);
            return ms;
        }
    }
}
