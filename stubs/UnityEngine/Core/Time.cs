// Stand-in for the Unity engine's Time: frame and fixed-step clocks advanced by a fixed step per frame, so runs repeat.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float frameDelta, unscaledDelta, smooth;
        static double scaledTime, unscaled, fixedT, levelLoad;
        static bool inFixed;
        static float scale = 1f;

        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float time => (float)(inFixed ? fixedT : scaledTime);
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static float unscaledDeltaTime => unscaledDelta;
        public static float unscaledTime => (float)unscaled;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)fixedT;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        /// <summary>
        /// realtimeSinceStartup here is the sum of the per-frame steps, so it always equals
        /// unscaledTime, unlike Unity, where it is the wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaled;
        public static float timeSinceLevelLoad => (float)(scaledTime - levelLoad);
        public static float smoothDeltaTime => smooth;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDelta = step;
            unscaled += step;
            frameDelta = Math.Min(step, maximumDeltaTime) * scale;
            scaledTime += frameDelta;
            smooth = frameCount == 1 ? frameDelta : smooth + (frameDelta - smooth) * 0.2f;
        }
        internal static void BeginFixed() { fixedT += fixedDeltaTime; inFixed = true; }
        internal static void EndFixed() { inFixed = false; }
        internal static void SyncFixed() { fixedT = scaledTime; }
        internal static void LevelLoaded() { levelLoad = scaledTime; }
        internal static void Reset()
        {
            frameDelta = unscaledDelta = smooth = 0f; scaledTime = unscaled = fixedT = levelLoad = 0;
            inFixed = false; scale = 1f; frameCount = 0; fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }
    }
}
