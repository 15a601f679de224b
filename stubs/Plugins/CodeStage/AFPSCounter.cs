// Stand-in for CodeStage Advanced FPS Counter: samples the frame rate each frame and answers its median.
using System;
using System.Collections.Generic;
using CodeStage.AdvancedFPSCounter.CountersData;
using CodeStage.AdvancedFPSCounter.Modules.Fps;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public enum OperationMode { Disabled, Background, Normal }

    public class AFPSCounter : MonoBehaviour
    {
        private const int MaxSamples = 1000;

        public static AFPSCounter Instance { get; private set; }

        public OperationMode OperationMode = OperationMode.Normal;
        public bool AutoScale;
        public FPSCounterData fpsCounter = new FPSCounterData();
        public DeviceInfoCounterData deviceInfoCounter = new DeviceInfoCounterData();

        private readonly List<float> samples = new List<float>();

        /// <summary>Creates the counter's object once; later calls answer the existing one.</summary>
        public static AFPSCounter AddToScene(bool keepAlive)
        {
            if (Instance != null) return Instance;
            var go = new GameObject("Advanced FPS Counter");
            var counter = go.AddComponent<AFPSCounter>();
            Instance = counter;
            if (keepAlive) DontDestroyOnLoad(go);
            return counter;
        }

        private void Awake()
        {
            if (Instance == null) Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            if (OperationMode == OperationMode.Disabled) return;
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f) return;
            if (samples.Count >= MaxSamples) samples.RemoveAt(0);
            samples.Add(1f / dt);
        }

        /// <summary>Median of the frame rates sampled so far (0 before the first sample).</summary>
        public int CountFPSMedian()
        {
            if (samples.Count == 0) return 0;
            var sorted = new List<float>(samples);
            sorted.Sort();
            int mid = sorted.Count / 2;
            float median = sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2f;
            return (int)Math.Round(median);
        }
    }
}

namespace CodeStage.AdvancedFPSCounter
{
    public class BaseCounterData
    {
        public bool Enabled = true;
    }
}

namespace CodeStage.AdvancedFPSCounter.CountersData
{
    public class DeviceInfoCounterData : BaseCounterData
    {
        public DeviceInfoCounterData() { Enabled = false; }
    }
}

namespace CodeStage.AdvancedFPSCounter.Modules.Fps
{
    public class FPSCounterData : BaseCounterData
    {
        public bool Render;
        public bool RenderAutoAdd;
        public bool RenderNewLine;
    }
}
