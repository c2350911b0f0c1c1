using System.Diagnostics;

namespace Engine.Common
{
    // One shared stopwatch: BeginWatch, then StopWatch gives the milliseconds passed.
    public static class Timer
    {
        static long ms_Start;

        public static void BeginWatch()
        {
            ms_Start = Stopwatch.GetTimestamp();
        }

        public static double StopWatch()
        {
            return (Stopwatch.GetTimestamp() - ms_Start) * 1000.0 / Stopwatch.Frequency;
        }
    }
}
