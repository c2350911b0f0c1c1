// Stand-in for Unity's profiler statics (the old UnityEngine.Profiler):
// memory figures come from the .NET runtime; an object's runtime size is not tracked (0).
using System;

namespace UnityEngine
{
    public static class Profiler
    {
        public static uint GetMonoHeapSize() { return (uint)GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
        public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalAllocatedBytes(); }
        public static uint GetTotalReservedMemory() { return (uint)Environment.WorkingSet; }
        public static uint GetTotalUnusedReservedMemory() { return GetTotalReservedMemory() - Math.Min(GetTotalReservedMemory(), GetMonoUsedSize()); }
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }
}

