// Stand-in for the Unity engine's RectTransform: anchors, pivot, size and the rectangle they give, over Transform.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        /// <summary>
        /// Unity also declares Vertical = 1, which is missing here; SetSizeWithCurrentAnchors sizes
        /// the height for any value other than Horizontal.
        /// </summary>
        public enum Axis { Horizontal = 0 }

        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);

        public RectTransform() { }

        public Vector2 anchorMin { get => aMin; set => aMin = value; }
        public Vector2 anchorMax { get => aMax; set => aMax = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        // Point of the parent's rectangle the anchored position is measured from.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                float ax = aMin.x + (aMax.x - aMin.x) * piv.x, ay = aMin.y + (aMax.y - aMin.y) * piv.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference; var l = localPosition; return new Vector2(l.x - r.x, l.y - r.y); }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = size.x + pr.width * (aMax.x - aMin.x), h = size.y + pr.height * (aMax.y - aMin.y);
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float s)
        {
            var pr = ParentRect;
            if (axis == Axis.Horizontal) size.x = s - pr.width * (aMax.x - aMin.x);
            else size.y = s - pr.height * (aMax.y - aMin.y);
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal void CopyRect(RectTransform o) { aMin = o.aMin; aMax = o.aMax; piv = o.piv; size = o.size; }
    }
}
