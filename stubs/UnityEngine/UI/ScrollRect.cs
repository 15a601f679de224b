// Stand-in for the Unity engine's ScrollRect: moves its content by drags and by the normalized position, with inertia and clamping, and reports position changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this one takes no scroll-wheel events and has no scrollbars, so
    /// the content moves only by drags, inertia and the normalized position.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] Vector2 m_PointerStartLocalCursor;
        [NonSerialized] protected Vector2 m_ContentStartPosition;
        [NonSerialized] Vector2 m_Velocity;
        [NonSerialized] bool m_Dragging;
        [NonSerialized] Vector2 m_PrevPosition;
        [NonSerialized] Vector2 m_PrevNormalized;
        [NonSerialized] bool m_HasPrev;

        public ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (transform as RectTransform ?? GetComponent<RectTransform>()); }
        }

        /// <summary>The content's rectangle in the view's local space.</summary>
        void ContentBounds(out Vector2 min, out Vector2 max)
        {
            Rect r = m_Content.rect;
            RectTransform view = viewRect;
            Vector3 a = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
            Vector3 b = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
            min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            max = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            Vector2 cMin, cMax;
            ContentBounds(out cMin, out cMax);
            Rect v = viewRect.rect;
            float viewMin = axis == 0 ? v.xMin : v.yMin;
            float viewSize = axis == 0 ? v.width : v.height;
            float contentMin = cMin[axis], contentSize = cMax[axis] - cMin[axis];
            float hidden = contentSize - viewSize;
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        /// <summary>Moves the content so the given fraction of its hidden part lies before the view on that axis.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Vector2 cMin, cMax;
            ContentBounds(out cMin, out cMax);
            Rect v = viewRect.rect;
            float viewMin = axis == 0 ? v.xMin : v.yMin;
            float viewSize = axis == 0 ? v.width : v.height;
            float hidden = (cMax[axis] - cMin[axis]) - viewSize;
            float newMin = viewMin - value * hidden;
            float delta = newMin - cMin[axis];
            if (Mathf.Abs(delta) < 0.001f) return;
            Vector3 lp = m_Content.localPosition;
            if (axis == 0) lp.x += delta; else lp.y += delta;
            m_Content.localPosition = lp;
            m_Velocity[axis] = 0f;
            // The value change is reported at once from here, rather than only from the next
            // LateUpdate as in Unity's ScrollRect.
            ReportIfMoved();
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }


        bool IsActiveScroll() { return IsActive() && m_Content != null; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActiveScroll()) return;
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActiveScroll()) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
            Vector2 pos = m_ContentStartPosition + (local - m_PointerStartLocalCursor);
            // Elastic content follows the pointer one to one past the edge here, while Unity's
            // ScrollRect damps the overshoot during the drag; Clamped content is pulled back
            // inside only after being moved.
            SetContentAnchoredPosition(pos);
        }

        /// <summary>Moves the content on the enabled axes only, clamped into the view when the movement is Clamped.</summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 cur = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = cur.x;
            if (!m_Vertical) position.y = cur.y;
            if (position != cur)
            {
                m_Content.anchoredPosition = position;
                if (m_MovementType == MovementType.Clamped) ClampContent();
            }
        }

        void ClampContent()
        {
            for (int axis = 0; axis < 2; axis++)
            {
                float n = GetNormalized(axis);
                if (n < 0f || n > 1f) SetNormalizedPosition(Mathf.Clamp01(n), axis);
            }
        }

        /// <summary>Tracks the drag velocity, carries the content on by inertia after a drag, and reports a moved content through onValueChanged.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 pos = m_Content.anchoredPosition;
            if (m_Dragging)
            {
                if (m_HasPrev && dt > 0f) m_Velocity = Vector2.Lerp(m_Velocity, (pos - m_PrevPosition) / dt, dt * 10f);
            }
            else if (m_Velocity != Vector2.zero && dt > 0f)
            {
                if (m_Inertia)
                {
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                    if (Mathf.Abs(m_Velocity.x) < 1f) m_Velocity.x = 0f;
                    if (Mathf.Abs(m_Velocity.y) < 1f) m_Velocity.y = 0f;
                    SetContentAnchoredPosition(pos + m_Velocity * dt);
                }
                else m_Velocity = Vector2.zero;
            }
            // Out of bounds after a drag: Clamped stops at the edge, Elastic springs back (at once here).
            if (!m_Dragging && m_MovementType != MovementType.Unrestricted) ClampContent();
            m_PrevPosition = m_Content.anchoredPosition;
            ReportIfMoved();
        }

        void ReportIfMoved()
        {
            Vector2 n = normalizedPosition;
            if (m_HasPrev && n == m_PrevNormalized) return;
            bool first = !m_HasPrev;
            m_PrevNormalized = n;
            m_HasPrev = true;
            if (!first) m_OnValueChanged.Invoke(n);
        }

        protected override void OnEnable() { base.OnEnable(); m_HasPrev = false; }
        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }
    }
}
