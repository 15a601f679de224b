// Stand-in for the Unity engine's SystemInfo: a fixed description of the machine the stand-in runs on.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string id;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int processorCount => Environment.ProcessorCount;
        /// MHz.
        public static int processorFrequency => 2000;
        public static string deviceModel => "Stand-in Device";
        public static string deviceName => Environment.MachineName;
        /// A per-process id made once (no hardware to read).
        public static string deviceUniqueIdentifier => id ??= Guid.NewGuid().ToString("N");
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string graphicsDeviceName => "Stand-in GPU";
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
