// Stand-in for the Unity engine's Profiler (UnityEngine.Profiling): memory figures read from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        static uint U(long v) => (uint)Math.Clamp(v, 0, uint.MaxValue);
        public static uint GetTotalAllocatedMemory() => U(GC.GetTotalMemory(false));
        public static uint GetTotalReservedMemory() => U(GC.GetGCMemoryInfo().HeapSizeBytes);
        public static uint GetMonoHeapSize() => U(GC.GetGCMemoryInfo().HeapSizeBytes);
        public static uint GetMonoUsedSize() => U(GC.GetTotalMemory(false));
    }
}
