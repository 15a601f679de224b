/*
 * Drifts a ScrollRect from top toward bottom at a set fraction of its range per second. It jumps
 * back to the top each time it is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectAutoScroll : MonoBehaviour
{
    private ScrollRect _scrollRect;

    [Tooltip("Fraction of whole rect per second")]
    public float scrollSpeed;

    void Start()
    {
        _scrollRect = GetComponent<ScrollRect>();
    }

    void Update()
    {
        // For example, a speed of 0.1 at 0.02 s per frame steps 0.002. It stops once the next step
        // would reach 0, so it never quite hits the bottom.
        if (_scrollRect.verticalNormalizedPosition - scrollSpeed * Time.deltaTime > 0)
        {
            _scrollRect.verticalNormalizedPosition -= scrollSpeed * Time.deltaTime;
        }
    }

    void OnEnable()
    {
        // On the first enable, OnEnable runs before Start has fetched the ScrollRect, so the
        // reference can still be null here.
        if(_scrollRect)
        {
            _scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
