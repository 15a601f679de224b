// Stand-in for the Unity engine's layout components (layout groups, LayoutElement, ContentSizeFitter, LayoutRebuilder): a plain layout pass that places the children of an enabled group and sizes a fitted element when something changed, or on a forced rebuild.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; SetDirty(); } }

        protected RectTransform rectTransform { get { return transform as RectTransform ?? GetComponent<RectTransform>(); } }

        /// <summary>The active children that take part in layout (no LayoutElement with ignoreLayout).</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                RectTransform rt = rectTransform;
                if (rt == null) return list;
                for (int i = 0; i < rt.childCount; i++)
                {
                    RectTransform c = rt.GetChild(i) as RectTransform;
                    if (c == null || !c.gameObject.activeInHierarchy) continue;
                    LayoutElement le = c.GetComponent<LayoutElement>();
                    if (le != null && le.enabled && le.ignoreLayout) continue;
                    list.Add(c);
                }
                return list;
            }
        }

        public virtual float minWidth { get { return m_Padding.horizontal; } }
        public virtual float preferredWidth { get { return m_Padding.horizontal; } }
        public virtual float minHeight { get { return m_Padding.vertical; } }
        public virtual float preferredHeight { get { return m_Padding.vertical; } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        [System.NonSerialized] string m_LastSignature;

        protected void SetDirty() { m_LastSignature = null; }
        internal void MarkDirty() { m_LastSignature = null; }

        /// <summary>What the placement depends on: own size and the children taking part (with their sizes).</summary>
        string Signature()
        {
            RectTransform rt = rectTransform;
            if (rt == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            Rect r = rt.rect;
            sb.Append(r.width).Append('x').Append(r.height);
            foreach (RectTransform c in rectChildren) sb.Append('|').Append(c.GetInstanceID()).Append(':').Append(c.sizeDelta.x).Append(',').Append(c.sizeDelta.y);
            return sb.ToString();
        }

        /// <summary>Runs the layout pass now: fits this object when it carries a ContentSizeFitter, then places the children.</summary>
        internal void Rebuild()
        {
            if (!IsActive() || rectTransform == null) return;
            ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.IsActive()) fitter.Fit();
            SetLayoutHorizontal(); SetLayoutVertical();
            m_LastSignature = Signature();
        }

        // The engine lays out before drawing, and only when something changed (children, sizes, settings).
        protected virtual void LateUpdate() { if (Signature() != m_LastSignature) Rebuild(); }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnRectTransformDimensionsChange() { SetDirty(); }

        /// <summary>0 at the start edge, 0.5 centred, 1 at the end edge, from childAlignment (axis 0 left to right, axis 1 top to bottom).</summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)m_ChildAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float available = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            float surplus = available - required;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        /// <summary>A child's preferred size: its LayoutElement's when set, else a nested group's or a Text's, else its current size.</summary>
        internal static float PreferredSize(RectTransform child, int axis)
        {
            LayoutElement le = child.GetComponent<LayoutElement>();
            if (le != null && le.enabled)
            {
                float v = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (v >= 0f) return v;
            }
            LayoutGroup g = child.GetComponent<LayoutGroup>();
            if (g != null && g.enabled) return axis == 0 ? g.preferredWidth : g.preferredHeight;
            Text t = child.GetComponent<Text>();
            if (t != null && t.enabled) return axis == 0 ? t.preferredWidth : t.preferredHeight;
            Rect r = child.rect;
            return axis == 0 ? r.width : r.height;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth = false;
        [SerializeField] protected bool m_ChildScaleHeight = false;
        [SerializeField] protected bool m_ReverseArrangement = false;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; SetDirty(); } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; SetDirty(); } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; SetDirty(); } }
        public bool childScaleWidth { get { return m_ChildScaleWidth; } set { m_ChildScaleWidth = value; SetDirty(); } }
        public bool childScaleHeight { get { return m_ChildScaleHeight; } set { m_ChildScaleHeight = value; SetDirty(); } }
        public bool reverseArrangement { get { return m_ReverseArrangement; } set { m_ReverseArrangement = value; SetDirty(); } }

        static float OwnSize(RectTransform c, int axis) { Rect r = c.rect; return axis == 0 ? r.width : r.height; }

        float ChildSize(RectTransform c, int axis, bool controlSize)
        {
            float size = controlSize ? PreferredSize(c, axis) : OwnSize(c, axis);
            bool scale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            return scale ? size * (axis == 0 ? c.localScale.x : c.localScale.y) : size;
        }

        /// <summary>Preferred length of the group along an axis: padding plus the children (summed on the main axis with spacing, largest across).</summary>
        protected float TotalPreferred(int axis, bool isVertical)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float total = 0f;
            var children = rectChildren;
            bool main = (axis == 1) == isVertical;
            foreach (RectTransform c in children)
            {
                float s = ChildSize(c, axis, control);
                total = main ? total + s : Mathf.Max(total, s);
            }
            if (main && children.Count > 1) total += m_Spacing * (children.Count - 1);
            return total + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
        }

        /// <summary>Places the children one after another along the main axis and aligns them across it.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            RectTransform rt = rectTransform;
            var children = rectChildren;
            if (m_ReverseArrangement) children.Reverse();
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float available = (axis == 0 ? rt.rect.width - m_Padding.horizontal : rt.rect.height - m_Padding.vertical);
            bool main = (axis == 1) == isVertical;
            if (!main)
            {
                foreach (RectTransform c in children)
                {
                    float size = control && expand ? available : ChildSize(c, axis, control);
                    float start = (axis == 0 ? m_Padding.left : m_Padding.top) + (available - size) * GetAlignmentOnAxis(axis);
                    if (control) SetChildAlongAxis(c, axis, start, size);
                    else SetChildAlongAxis(c, axis, start, OwnSize(c, axis));
                }
                return;
            }
            float required = TotalPreferred(axis, isVertical) - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float extra = 0f;
            if (expand && children.Count > 0 && available > required) extra = (available - required) / children.Count;
            float pos = extra > 0f ? (axis == 0 ? m_Padding.left : m_Padding.top) : GetStartOffset(axis, required);
            foreach (RectTransform c in children)
            {
                float size = ChildSize(c, axis, control);
                if (control) { size += extra; SetChildAlongAxis(c, axis, pos, size); pos += size + m_Spacing; }
                else
                {
                    SetChildAlongAxis(c, axis, pos + extra * GetAlignmentOnAxis(axis), OwnSize(c, axis));
                    pos += size + extra + m_Spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public HorizontalLayoutGroup() { }
        public override float preferredWidth { get { return TotalPreferred(0, false); } }
        public override float preferredHeight { get { return TotalPreferred(1, false); } }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public VerticalLayoutGroup() { }
        public override float preferredWidth { get { return TotalPreferred(0, true); } }
        public override float preferredHeight { get { return TotalPreferred(1, true); } }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public GridLayoutGroup() { }

        public Corner startCorner { get { return m_StartCorner; } set { m_StartCorner = value; SetDirty(); } }
        public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; SetDirty(); } }
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; SetDirty(); } }
        /// <summary>At least 1.</summary>
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        int PreferredColumns(int n)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            return Mathf.CeilToInt(Mathf.Sqrt(n));
        }

        public override float preferredWidth
        {
            get { int c = Mathf.Max(1, PreferredColumns(rectChildren.Count)); return m_Padding.horizontal + (m_CellSize.x + m_Spacing.x) * c - m_Spacing.x; }
        }

        public override float preferredHeight
        {
            get
            {
                int n = rectChildren.Count;
                int rows;
                if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
                else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
                else
                {
                    float width = rectTransform.rect.size.x;
                    int cols = Mathf.Max(1, Mathf.FloorToInt((width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                    rows = Mathf.CeilToInt(n / (float)cols);
                }
                rows = Mathf.Max(1, rows);
                return m_Padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            }
        }

        public override void SetLayoutHorizontal() { SetCells(0); }
        public override void SetLayoutVertical() { SetCells(1); }

        /// <summary>Places the children in cells of cellSize, filling along the start axis from the start corner.</summary>
        void SetCells(int axis)
        {
            var children = rectChildren;
            int n = children.Count;
            if (n == 0) return;
            Rect r = rectTransform.rect;
            int cellCountX, cellCountY;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                cellCountY = n > cellCountX ? n / cellCountX + (n % cellCountX > 0 ? 1 : 0) : 1;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                cellCountX = n > cellCountY ? n / cellCountY + (n % cellCountY > 0 ? 1 : 0) : 1;
            }
            else
            {
                cellCountX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellCountY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.height - m_Padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int cellsPerMainAxis, actualX, actualY;
            if (m_StartAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualX = Mathf.Clamp(cellCountX, 1, n);
                actualY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualY = Mathf.Clamp(cellCountY, 1, n);
                actualX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }
            float requiredX = actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x;
            float requiredY = actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y;
            float startX = GetStartOffset(0, requiredX), startY = GetStartOffset(1, requiredY);
            for (int i = 0; i < n; i++)
            {
                int px, py;
                if (m_StartAxis == Axis.Horizontal) { px = i % cellsPerMainAxis; py = i / cellsPerMainAxis; }
                else { px = i / cellsPerMainAxis; py = i % cellsPerMainAxis; }
                if (cornerX == 1) px = actualX - 1 - px;
                if (cornerY == 1) py = actualY - 1 - py;
                if (axis == 0) SetChildAlongAxis(children[i], 0, startX + (m_CellSize.x + m_Spacing.x) * px, m_CellSize.x);
                else SetChildAlongAxis(children[i], 1, startY + (m_CellSize.y + m_Spacing.y) * py, m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout = false;
        [SerializeField] float m_MinWidth = -1;
        [SerializeField] float m_MinHeight = -1;
        [SerializeField] float m_PreferredWidth = -1;
        [SerializeField] float m_PreferredHeight = -1;

        public LayoutElement() { }

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public ContentSizeFitter() { }

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }
        public virtual void SetLayoutHorizontal() { FitAxis(0); }
        public virtual void SetLayoutVertical() { FitAxis(1); }

        /// <summary>Sets the element's size to its preferred (or minimum) size on the fitted axes.</summary>
        internal void Fit() { FitAxis(0); FitAxis(1); }

        void FitAxis(int axis)
        {
            FitMode mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            RectTransform rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null) return;
            float size = mode == FitMode.MinSize ? MinSize(rt, axis) : LayoutGroup.PreferredSize(rt, axis);
            Rect r = rt.rect;
            if (Mathf.Approximately(axis == 0 ? r.width : r.height, size)) return;
            rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        static float MinSize(RectTransform rt, int axis)
        {
            LayoutElement le = rt.GetComponent<LayoutElement>();
            if (le != null && le.enabled) { float v = axis == 0 ? le.minWidth : le.minHeight; if (v >= 0f) return v; }
            LayoutGroup g = rt.GetComponent<LayoutGroup>();
            if (g != null && g.enabled) return axis == 0 ? g.minWidth : g.minHeight;
            return 0f;
        }

        // A fitted object with a layout group is sized by that group's pass; others are fitted before drawing.
        protected virtual void LateUpdate()
        {
            LayoutGroup g = GetComponent<LayoutGroup>();
            if (g == null || !g.IsActive()) Fit();
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Runs the layout pass now over the root and everything under it (fitters and groups, top down).</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (ContentSizeFitter f in layoutRoot.GetComponentsInChildren<ContentSizeFitter>())
                if (f.IsActive() && f.GetComponent<LayoutGroup>() == null) f.Fit();
            foreach (LayoutGroup g in layoutRoot.GetComponentsInChildren<LayoutGroup>()) g.Rebuild();
        }

        /// <summary>The pass runs before the next drawing: the groups under the rect check for changes in their LateUpdate.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            foreach (LayoutGroup g in rect.GetComponentsInParent<LayoutGroup>()) g.MarkDirty();
        }
    }
}
