/*
 * Fades a top and a bottom stripe in and out together, with a caption on the bottom stripe.
 * Showing cancels any pending hide and tweens the alpha up to 1. Hiding waits a real-time delay,
 * tweens the alpha to 0, then deactivates both stripes. Both tweens call updateStripes by name,
 * which gives both stripes the same alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TalkingPortraits : MonoBehaviour
{
	public CanvasGroup BottomStripe;
	public CanvasGroup TopStripe;

	public Text BottomFadeText;

	private Coroutine delayedHideCoroutine;

	private const float animTime = 0.5f;

	public void Awake()
	{
		BottomStripe.alpha = 0;
		TopStripe.alpha = 0;
	}

	public void SetText(string text)
	{
		BottomFadeText.text = (text);
	}

	public void ShowTalkingHead()
	{
		if (delayedHideCoroutine != null)
		{
			StopCoroutine(delayedHideCoroutine);
		}

		iTween.Stop(gameObject);

		BottomStripe.gameObject.SetActive(true);
		TopStripe.gameObject.SetActive(true);

		// Starting from the current alpha means a show that cuts into an unfinished fade-out
		// carries on from that point without a jump.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", BottomStripe.alpha,
			"to", 1.0f,
			"time", animTime,
			"onupdate", "updateStripes",
			"easetype", iTween.EaseType.easeOutCubic
		));
	}

	public void HideTalkingHead(float delay=1.0f)
	{
		if (delayedHideCoroutine != null)
		{
			StopCoroutine(delayedHideCoroutine);
		}

		delayedHideCoroutine = StartCoroutine(hideCoroutine(delay));
	}

	private IEnumerator hideCoroutine(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		// Stopping the running tweens first keeps an unfinished fade-in from competing with this
		// fade-out over the alpha.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(
				"from", BottomStripe.alpha,
				"to", 0.0f,
				"time", animTime,
				"onupdate", "updateStripes",
				"easetype", iTween.EaseType.easeInCubic,
				"oncomplete", "hideAnimationCompleted"
			));
	}

	protected void hideAnimationCompleted()
	{
		TopStripe.gameObject.SetActive(false);
		BottomStripe.gameObject.SetActive(false);
	}

	protected void updateStripes(float value)
	{
		BottomStripe.alpha = value;
		TopStripe.alpha = value;
	}
	
}
