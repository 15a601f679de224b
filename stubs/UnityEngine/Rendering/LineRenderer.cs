// Stand-in for the Unity engine's LineRenderer and TrailRenderer: the points, widths and colours the game sets; nothing drawn.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public LineRenderer() { }
        public int positionCount { get => points.Length; set { var p = points; Array.Resize(ref p, Math.Max(0, value)); points = p; } }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < points.Length ? points[index] : Vector3.zero;
        // Sets the first positionCount points from the array (extra entries are ignored).
        public void SetPositions(Vector3[] positions) { if (positions != null) Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public TrailRenderer() { }
        public void Clear() { } // no trail points are recorded here
    }
}
