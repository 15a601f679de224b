// Stand-in for the Unity engine's layout components (layout groups, LayoutElement, ContentSizeFitter, LayoutRebuilder): they keep the settings the game sets and reads; no layout pass is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        int count = 2;
        /// <summary>At least 1.</summary>
        public int constraintCount { get { return count; } set { count = Mathf.Max(1, value); } }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing here lays out, so there is nothing to mark.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
