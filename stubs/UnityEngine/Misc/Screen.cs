// Stand-in for the Unity engine's Screen: a fixed-size display (1080x1920 portrait) that the host or a test can resize.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static int w = 1080, h = 1920;
        public static int width => w;
        public static int height => h;
        public static float dpi { get; set; } = 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int width, int height, bool fullscreen) { SetSize(width, height); }

        // ---- stand-in controls (host / tests) ----
        public static void SetSize(int width, int height) { w = Math.Max(1, width); h = Math.Max(1, height); }
    }
}
