// Stand-in for the Unity engine's RectMask2D and GraphicRaycaster: enabled flags and settings only; nothing is clipped or hit.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectMask2D() { }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public GraphicRaycaster() { }
    }
}
