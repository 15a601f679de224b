// Stand-in for the Unity engine's AnimationCurve, Keyframe and WrapMode: keyed float curves evaluated by cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WrapMode also has Once and Clamp, both 1, which this stub leaves out.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    [Serializable]
    public struct Keyframe
    {
        // Field names as the engine writes a curve to JSON: time, value, inSlope, outSlope.
        public float time, value;
        [SerializeField] float inSlope, outSlope;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inSlope = 0; outSlope = 0; }
        public float inTangent { get => inSlope; set => inSlope = value; }
        public float outTangent { get => outSlope; set => outSlope = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];
        // Wrap outside the keys as the engine serializes it: 0 loop, 1 ping-pong, 2 clamp.
        [SerializeField] int m_PreInfinity = 2, m_PostInfinity = 2;
        static WrapMode ToMode(int i) => i == 0 ? WrapMode.Loop : i == 1 ? WrapMode.PingPong : WrapMode.ClampForever;
        static int FromMode(WrapMode m) => m == WrapMode.Loop ? 0 : m == WrapMode.PingPong ? 1 : 2;

        /// <summary>
        /// Unity also has a constructor taking params Keyframe[]; here only the empty one exists.
        /// </summary>
        public AnimationCurve() { }
        public Keyframe[] keys
        {
            get => (Keyframe[])(m_Curve ?? new Keyframe[0]).Clone();
            set { var l = new List<Keyframe>(value ?? new Keyframe[0]); l.Sort((a, b) => a.time.CompareTo(b.time)); m_Curve = l.ToArray(); }
        }
        public int length => m_Curve?.Length ?? 0;
        public WrapMode preWrapMode { get => ToMode(m_PreInfinity); set => m_PreInfinity = FromMode(value); }
        public WrapMode postWrapMode { get => ToMode(m_PostInfinity); set => m_PostInfinity = FromMode(value); }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            var l = new List<Keyframe>(m_Curve ?? new Keyframe[0]);
            foreach (var k in l) if (k.time == key.time) return -1;
            int i = 0; while (i < l.Count && l[i].time < key.time) i++;
            l.Insert(i, key); m_Curve = l.ToArray(); return i;
        }

        public float Evaluate(float t)
        {
            var k = m_Curve;
            if (k == null || k.Length == 0) return 0f;
            if (k.Length == 1) return k[0].value;
            float t0 = k[0].time, t1 = k[k.Length - 1].time, len = t1 - t0;
            if (t < t0) t = Wrap(t, t0, len, preWrapMode);
            else if (t > t1) t = Wrap(t, t0, len, postWrapMode);
            if (t <= t0) return k[0].value;
            if (t >= t1) return k[k.Length - 1].value;
            int i = 0; while (i < k.Length - 2 && t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
        static float Wrap(float t, float t0, float len, WrapMode m)
        {
            if (len <= 0f) return t0;
            if (m == WrapMode.Loop) return t0 + Mathf.Repeat(t - t0, len);
            if (m == WrapMode.PingPong) return t0 + Mathf.PingPong(t - t0, len);
            return t;
        }
    }
}
