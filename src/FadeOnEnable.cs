/*
 * Fades a CanvasGroup in whenever the object is enabled. If DisableAfter is positive, it then
 * fades the group out and deactivates the object once that many unscaled seconds have passed since
 * the fade in began.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeOnEnable : MonoBehaviour
{
	CanvasGroup canvasGroup;

	public float FadeTime = 1;
	[Tooltip("Seconds to disable automatically. Set negative to not use.")]
	public float DisableAfter = 4;
	
	public void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}
	
	private void OnEnable()
	{
		FadeEnable();
	}

	public void FadeEnable()
	{
		StartCoroutine(FadeEnableRoutine());
	}

	IEnumerator FadeEnableRoutine()
	{
		float startTime = Time.unscaledTime;
		while (canvasGroup.alpha < 1)
		{
			// With FadeTime 1 alpha gains about 1 per second; a starting alpha above 0 shortens
			// the fade.
			canvasGroup.alpha += Time.unscaledDeltaTime / FadeTime;
			yield return null;
		}
		canvasGroup.alpha = 1;
		
		if (DisableAfter > 0)
		{
			var wait = new WaitForSecondsRealtime(0.1f);
			// Timed from the fade start, so FadeTime 1 and DisableAfter 4 leave the group fully
			// visible about 3 seconds.
			while (Time.unscaledTime < startTime + DisableAfter)
			{
				yield return wait;
			}
			FadeDisable();
		}
	}
	
	public void FadeDisable()
	{
		StartCoroutine(FadeDisableRoutine());
	}
	
	IEnumerator FadeDisableRoutine()
	{
		while (canvasGroup.alpha > 0)
		{
			canvasGroup.alpha -= Time.unscaledDeltaTime / FadeTime;
			yield return null;
		}
		canvasGroup.alpha = 0;
		gameObject.SetActive(false);
	}
}
