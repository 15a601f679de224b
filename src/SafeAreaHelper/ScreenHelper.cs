/*
 * Computes the screen's safe-area rectangle on first use and a flag telling whether any edge is
 * inset. Both public properties share one cache: each read checks that a value exists for the
 * current Screen.orientation, and otherwise recomputes every cached field together.
 */
using UnityEngine;

namespace SafeAreaHelper
{
    public static class ScreenHelper
    {
        private static bool IsCached = false;
        private static ScreenOrientation CachedSafeAreaOrientation;
        private static Rect CachedSafeArea;
        private static bool NeedsToAdjust = false;

        public static Rect SafeArea
        {
            get
            {
                if (!IsSafeAreaCached())
                    CacheSafeArea();
                return CachedSafeArea;
            }
        }
        
        public static bool IsAnyAdjustmentNeeded
        {
            get
            {
                if (!IsSafeAreaCached())
                    CacheSafeArea();
                return NeedsToAdjust;
            }
        }

        /// <summary>
        /// A cached value only counts for the orientation it was computed under, so turning the
        /// device forces a recompute on the next read.
        /// </summary>
        private static bool IsSafeAreaCached() => IsCached && CachedSafeAreaOrientation == Screen.orientation;

        private static void CacheSafeArea()
        {
            int SafeAreaLeft, SafeAreaRight, SafeAreaTop, SafeAreaBottom;
            SafeAreaHelper_GetSafeAreaInsets(out SafeAreaLeft, out SafeAreaRight, out SafeAreaTop, out SafeAreaBottom);

            CachedSafeArea = new Rect(SafeAreaLeft, SafeAreaTop, Screen.width - SafeAreaLeft - SafeAreaRight, Screen.height - SafeAreaTop - SafeAreaBottom);
            CachedSafeAreaOrientation = Screen.orientation;
            // True when any single inset is nonzero; insets of 0, 0, 44 and 34 make it true.
            NeedsToAdjust = (SafeAreaLeft != 0 || SafeAreaRight != 0 || SafeAreaTop != 0 || SafeAreaBottom != 0);
            IsCached = true;
        }

        private static void SafeAreaHelper_GetSafeAreaInsets(out int left, out int right, out int top, out int bottom)
        {
            // Every inset is written as zero, so the cached rect spans the whole screen and
            // NeedsToAdjust comes out false.
            left = right = top = bottom = 0;
        }
    }
}
