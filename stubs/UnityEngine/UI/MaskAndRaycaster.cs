// Stand-in for the Unity engine's Mask, RectMask2D and GraphicRaycaster: enabled flags and settings only; nothing is clipped or hit.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public Mask() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectMask2D() { }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public GraphicRaycaster() { }


        // Nothing is drawn on a screen here, so a raycast finds no graphics.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
