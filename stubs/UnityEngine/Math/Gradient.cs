// Stand-in for the Unity engine's Gradient: colour and alpha keys blended over 0..1.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only Fixed is named here, while Unity also names Blend as 0; a mode left at 0 takes the
    /// blending branch of Evaluate.
    /// </summary>
    public enum GradientMode { Fixed = 1 }

    [Serializable]
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable]
    public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = Find(ck.Length, j => ck[j].time, time);
                if (i < 0) c = ck[0].color;
                else if (i >= ck.Length - 1) c = ck[ck.Length - 1].color;
                else if (mode == GradientMode.Fixed) c = ck[i + 1].color;
                else c = Color.LerpUnclamped(ck[i].color, ck[i + 1].color, Frac(ck[i].time, ck[i + 1].time, time));
            }
            float a = 1f; var ak = m_AlphaKeys;
            if (ak != null && ak.Length > 0)
            {
                int i = Find(ak.Length, j => ak[j].time, time);
                if (i < 0) a = ak[0].alpha;
                else if (i >= ak.Length - 1) a = ak[ak.Length - 1].alpha;
                else if (mode == GradientMode.Fixed) a = ak[i + 1].alpha;
                else a = Mathf.LerpUnclamped(ak[i].alpha, ak[i + 1].alpha, Frac(ak[i].time, ak[i + 1].time, time));
            }
            c.a = a; return c;
        }
        // index of the last key at or before time; -1 when time is before the first key
        static int Find(int n, Func<int, float> t, float time) { int i = -1; while (i + 1 < n && t(i + 1) <= time) i++; return i; }
        static float Frac(float a, float b, float t) => b > a ? (t - a) / (b - a) : 1f;
    }
}
