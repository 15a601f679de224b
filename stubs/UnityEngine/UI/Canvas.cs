// Stand-in for the Unity engine's Canvas and CanvasGroup, and the text enums: they keep the settings the game gives them; nothing is drawn.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Canvas() { }

        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }

        float m_ScaleFactor = 1f;
        /// <summary>Set by a CanvasScaler; a nested canvas takes its root's factor.</summary>
        public float scaleFactor
        {
            get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
            set { m_ScaleFactor = value; }
        }

        /// <summary>True when no parent object carries a Canvas.</summary>
        bool isRootCanvas { get { return ParentCanvas() == null; } }

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = ParentCanvas(); p != null; p = p.ParentCanvas()) c = p;
                return c;
            }
        }

        Canvas ParentCanvas()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public CanvasGroup() { }

        float m_Alpha = 1f;
        /// <summary>Opacity of the group, kept between 0 and 1.</summary>
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public enum FontStyle { Normal = 0, Bold = 1, BoldAndItalic = 3 }

    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }
}
