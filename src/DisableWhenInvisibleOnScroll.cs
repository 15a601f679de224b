/*
 * Hides horizontally scrolled elements that lie outside the viewport plus a margin, and shows them
 * again when they scroll back. Init caches a padding per element and the viewport width;
 * LateUpdate checks each element against them every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableWhenInvisibleOnScroll : MonoBehaviour
{
    public RectTransform Viewport;
    public RectTransform ScrollContent;
    public List<RectTransform> ElementsToDisable;

    private Dictionary<RectTransform, CachedElement> elements;

    private float viewportWidth;

    protected virtual void Start()
    {
        Init();
    }

    public virtual void Init()
    {
        float ReturnForwardMargin = 50f;

        elements = new Dictionary<RectTransform, CachedElement>();
        for (int i = 0; i < ElementsToDisable.Count; i++)
        {
            CachedElement element = new CachedElement();
            element.RectTransform = ElementsToDisable[i].GetComponent<RectTransform>();
            // Padding is 50 plus half the width: a 200-wide element gets 150, so with an 800-wide
            // viewport it stays active while content x plus its x is between -150 and 950.
            element.Padding = ReturnForwardMargin + element.RectTransform.rect.width / 2f;

            // A duplicate entry in ElementsToDisable makes Add throw.
            elements.Add(ElementsToDisable[i], element);
        }

        // Cached once, so later viewport resizes are ignored until Init runs again.
        viewportWidth = Viewport.rect.width;
    }

    protected virtual void LateUpdate()
    {
        float scrollContentPosition = ScrollContent.localPosition.x;
        foreach (var kvp in elements)
        {
            float rectPosition = kvp.Value.RectTransform.anchoredPosition.x;
            bool shouldBeActive = true;

            if (scrollContentPosition + rectPosition < -kvp.Value.Padding
                || scrollContentPosition + rectPosition > viewportWidth + kvp.Value.Padding
                )
            {
                shouldBeActive = false;
            }

            if (kvp.Key.gameObject.activeSelf != shouldBeActive)
            {
                kvp.Key.gameObject.SetActive(shouldBeActive);
            }
        }
    }

    private struct CachedElement
    {
        public float Padding;
        public RectTransform RectTransform;
    }
}
