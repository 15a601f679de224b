// Stand-in for the Unity engine's event data (BaseEventData, PointerEventData) and RaycastResult: plain records of an input event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            button = InputButton.Left;
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }


        // Overlay canvases only: no camera takes part in the pointer's screen position.
        public Camera pressEventCamera { get { return null; } }
        public override string ToString() { return "PointerEventData(position " + position + ", delta " + delta + ")"; }
    }

    /// <summary>Nothing is hit here, so no result carries data.</summary>
    public struct RaycastResult { }
}
