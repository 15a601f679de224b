/*
 * Pulses a CanvasGroup's alpha every frame along a sine wave driven by unscaled time, multiplied
 * by a Fade factor and by a multiplier that eases toward TargetAlphaMultiplier. FadeIn and FadeOut
 * start coroutines that ramp Fade linearly over the given number of seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaAnimator : MonoBehaviour
{
	private CanvasGroup canvasGroup;

	public float Fade;

	public float Frequency = 2f;

	public float TimeArgument;

	public float MinAlpha = 0.1f;

	public float MaxAlpha = 0.2f;

	public float TargetAlphaMultiplier = 1f;

	private float currentMultiplier = 1f;

	private void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		currentMultiplier = TargetAlphaMultiplier;
		Fade = 1f;
	}

	private void Update()
	{
		// The sine, in -1..1, is passed to Utils.ScaleValue with the range MinAlpha..MaxAlpha.
		// With Frequency 2, one cycle lasts 0.5 s; at TimeArgument 0.125 the sine is at its peak
		// of 1.
		canvasGroup.alpha = Utils.ScaleValue(Mathf.Sin(TimeArgument * Frequency * Mathf.PI * 2f), -1f, 1f, MinAlpha, MaxAlpha) * Fade * currentMultiplier;
		currentMultiplier = Mathf.Lerp(currentMultiplier, TargetAlphaMultiplier, Utils.UnscaledDeltaLerp * 0.3f);
		TimeArgument += Time.unscaledDeltaTime;
	}

	public void FadeIn(float time)
	{
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeInRoutine(time));
		}
	}

	private IEnumerator FadeInRoutine(float time)
	{
		Fade = 1f;
		while (Fade > 0f)
		{
			Fade -= Time.unscaledDeltaTime / time;
			yield return null;
		}
		Fade = 0f;
	}

	public void FadeOut(float time)
	{
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeOutRoutine(time));
		}
	}

	private IEnumerator FadeOutRoutine(float time)
	{
		Fade = 0f;
		// Resetting TimeArgument restarts the pulse from sine zero.
		TimeArgument = 0f;
		while (Fade < 1f)
		{
			Fade += Time.unscaledDeltaTime / time;
			yield return null;
		}
		Fade = 1f;
	}
}
