// Stand-in for the Unity engine's Selectable, Button and Slider: interactable state, pointer and selection handling, click and value events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Unity's enum also has Highlighted. With no pointer-enter or pointer-exit handling here,
        /// hovering never changes the state.
        /// </summary>
        protected enum SelectionState { Normal, Pressed, Selected, Disabled }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        [NonSerialized] bool m_GroupsAllowInteraction = true;
        bool isPointerDown { get; set; }
        bool hasSelection { get; set; }

        public Selectable() { }

        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        /// <summary>Interactable itself and not blocked by a CanvasGroup on this object or a parent (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable()
        {
            m_GroupsAllowInteraction = true;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) m_GroupsAllowInteraction = false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (!m_GroupsAllowInteraction || stop) break;
            }
            return m_GroupsAllowInteraction && m_Interactable;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                return SelectionState.Normal;
            }
        }

        void OnSetProperty() { DoStateTransition(currentSelectionState, false); }

        /// <summary>No tint or sprite swap is shown here; subclasses may react to the state.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        protected virtual void InstantClearState()
        {
            isPointerDown = false; hasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
        }

        protected override void OnEnable() { base.OnEnable(); DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { InstantClearState(); base.OnDisable(); }



        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity also skips selecting when the navigation mode is None. This stub has no
            // navigation, so a left press always selects an interactable object.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            OnSetProperty();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            OnSetProperty();
        }

        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; OnSetProperty(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; OnSetProperty(); }
    }

    /// <summary>
    /// Unity's Button also treats a submit event from keyboard or gamepad as a click. Here only a
    /// left pointer click reaches Press.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public Button() { }

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>Runs the click listeners when the button is active and interactable.</summary>
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click here, while Unity's Button would throw on
            // it.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler
    {
        /// <summary>
        /// Unity also has BottomToTop.
        /// </summary>
        public enum Direction { LeftToRight, RightToLeft, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers = false;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public Slider() { }

        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); } } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Kept between minValue and maxValue (rounded when wholeNumbers); a change raises onValueChanged.</summary>
        public virtual float value { get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }


        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return wholeNumbers ? Mathf.Round(v) : v;
        }

        void Set(float input) { Set(input, true); }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            // Unlike Unity, setting the value does not move the fill or handle rects.
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        bool reverseValue { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        int axis { get { return (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1; } }

        /// <summary>Sets the value from where the pointer lies along the handle's (else the slider's) rectangle.</summary>
        void UpdateDrag(PointerEventData eventData)
        {
            RectTransform area = m_HandleRect != null ? m_HandleRect.parent as RectTransform : (m_FillRect != null ? m_FillRect.parent as RectTransform : null);
            // Unity does nothing without a handle or fill container. This stub falls back to the
            // slider's own rect.
            if (area == null) area = transform as RectTransform;
            if (area == null) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            Rect r = area.rect;
            float size = axis == 0 ? r.width : r.height;
            if (size <= 0f) return;
            float n = Mathf.Clamp01(((axis == 0 ? local.x - r.xMin : local.y - r.yMin)) / size);
            normalizedValue = reverseValue ? 1f - n : n;
        }

        bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // Unity keeps a press that lands on the handle from moving the value. Here every press
            // jumps the value to the pointer.
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData)) UpdateDrag(eventData); }
    }
}
