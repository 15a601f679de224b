using UnityEngine;

namespace VELVADOR
{
    /// <summary>
    /// Every query returns its documented fallback. Treat 0 as "unknown" rather than as a real
    /// amount; IsLowMemory never reports low memory.
    /// </summary>
    public static class MemHelper
    {
        static AndroidJavaClass _MemHelperClass;
        static AndroidJavaClass MemHelperClass => _MemHelperClass;

        /// <summary>
        /// Returns the total bytes of RAM of the device.
        /// 
        /// If unable to load the values returns 0.
        /// </summary>
        public static long GetTotalMemory()
        {
            return 0;
        }

        /// <summary>
        /// Returns the total bytes of free RAM of the device.
        /// 
        /// If unable to load the values returns 0.
        /// </summary>
        public static long GetAvailableMemory()
        {
            return 0;
        }

        /// <summary>
        /// Returns the total bytes of RAM of the device below which the
        /// device enter low memory state.
        /// 
        /// If unable to load the values returns 0.
        /// </summary>
        public static long GetLowMemoryThreshold()
        {
            return 0;
        }

        /// <summary>
        /// Returns true if the system is running low on memory
        /// otherwise returns false.
        /// </summary>
        public static bool IsLowMemory()
        {
            return false;
        }
    }
}
