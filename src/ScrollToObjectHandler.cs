/*
 * Smoothly scrolls a horizontal ScrollRect so that a given child sits in the viewport's middle.
 * The tween sends its values back through updateAnim and fires onCompleteScrolling when it ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScrollToObjectHandler : MonoBehaviour
{
	public Vector2 Offset;
    public float time = 0.5f;
	ScrollRect scrollRect;

    public System.Action onCompleteScrolling;

	float scrollWidth;
	float contentWidth;

    protected virtual void Awake()
    {
		scrollRect = GetComponent<ScrollRect>();
	}

	public void ScrollHorizontally(RectTransform rectTransform)
	{
		// Besides returning the target, this call refreshes contentWidth, which the check below
		// reads.
		float horizontalNormalizedPosition = GetHorizontalNormalizedPosition(rectTransform);

		
		// A negative value means the content is narrower than the viewport, so there is nothing to
		// scroll.
		if (contentWidth < 0)
		{
			return;
		}

        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash("from", scrollRect.horizontalNormalizedPosition,
												"to", horizontalNormalizedPosition,
												"time", time,
												"easeType", iTween.EaseType.easeOutCubic,
												"onupdate", "updateAnim",
                                                "oncomplete", "onComplete"));
	}

	/// <summary>
	/// Returns (anchoredX + Offset.x/2 - viewportWidth/2) / (contentWidth - viewportWidth), clamped
	/// to 0..1. For example, x 700, offset 0, viewport 400 and content 1400 give (700 - 200) / 1000
	/// = 0.5. The widths are stored as a side effect.
	/// </summary>
	public float GetHorizontalNormalizedPosition(RectTransform rectTransform)
	{
		float pos;
		pos = rectTransform.anchoredPosition.x + Offset.x * 0.5f;

		scrollWidth = scrollRect.GetComponent<RectTransform>().rect.width;
		contentWidth = scrollRect.content.GetComponent<RectTransform>().sizeDelta.x;

		pos -= scrollWidth * 0.5f;
		contentWidth -= scrollWidth;

        pos = pos / contentWidth;

        pos = Mathf.Clamp(pos, 0, 1);

		return pos;
	}

	/// <summary>
	/// iTween calls this and onComplete by name, so renaming either stops the scroll updates or the
	/// completion callback.
	/// </summary>
	protected void updateAnim(float value)
	{
		scrollRect.horizontalNormalizedPosition = value;
	}

    private void onComplete()
    {
        if (onCompleteScrolling != null)
        {
            onCompleteScrolling();
        }
    }
}
