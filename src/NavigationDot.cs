/*
 * Animates a page dot between inactive and active by tweening one value from 0 to 1, which drives
 * alpha and scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationDot : MonoBehaviour
{
	public Image CircleIcon;

	private float animValue;

	private bool isActive;

	public void SetActive(bool active)
	{
		// Repeated calls with the same state do nothing; a new tween starts from the current
		// animValue, so reversing midway does not jump.
		if (active != isActive)
		{
			isActive = active;
			float targetValue = (!active) ? 0f : 1f;
			iTween.Stop(gameObject);
			iTween.ValueTo(gameObject, iTween.Hash(new object[]
			{
				"from",
				animValue,
				"to",
				targetValue,
				"time",
				0.25f,
				"onupdate",
				"updateAnimVal",
				"easetype",
				iTween.EaseType.easeInCubic
			}));
		}
	}

	private void updateAnimVal(float animVal)
	{
		// At 0 the dot is half transparent at scale 0.7; at 1 it is opaque at full scale.
		CircleIcon.color = new Color(1f, 1f, 1f, 0.5f + 0.5f * animVal);
		float scale = 0.7f + 0.3f * animVal;
		transform.localScale = new Vector2(scale, scale);
		animValue = animVal;
	}
}
