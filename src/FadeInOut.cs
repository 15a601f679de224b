/*
 * Drives a full-screen black Image for scene transitions. It starts opaque and fades in when the
 * object starts or is re-enabled. Fade darkens to black, runs a middle action, then clears while
 * firing an end action halfway out. The fading flag queues overlapping Fade calls so that each
 * runs to completion in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeInOut : MonoBehaviour
{
	/// <summary>
	/// True while a FadeRoutine owns the image; later routines wait on it before starting.
	/// </summary>
	bool fading = false;

	UnityEngine.UI.Image image;
	// Start is called before the first frame update
	void Start()
	{
		image = image ?? GetComponent<Image>();
		image.color = new Color(0, 0, 0, 1);

		StartCoroutine(FadeIn());
	}

	private void OnEnable()
	{
		image = image ?? GetComponent<Image>();

		// A fully transparent image is left alone, so re-enabling after a finished fade does not
		// flash black.
		if (image.color.a > 0)
		{
			image.color = new Color(0, 0, 0, 1);
			StartCoroutine(FadeIn());
		}
	}

	IEnumerator FadeIn()
	{
		image.color = new Color(0, 0, 0, 1);
		yield return null;
		yield return null;

		while (image.color.a > 0)
		{
			// A rate of 3 per second clears the image in about a third of a second.
			image.color = new Color(0, 0, 0, image.color.a - Time.unscaledDeltaTime * 3);
			yield return null;
		}

		image.color = new Color(0, 0, 0, 0);
	}

	public void Fade(float fadeTime, System.Action midFadeAction, System.Action endFadeAction, MonoBehaviour couroutineInvoker = null)
	{
		if (couroutineInvoker != null)
		{
			// Running on another behaviour ties the fade's lifetime to that behaviour instead of
			// this one.
			couroutineInvoker.StartCoroutine(FadeRoutine(fadeTime, midFadeAction, endFadeAction));
		}
		else
		{
			StartCoroutine(FadeRoutine(fadeTime, midFadeAction, endFadeAction));
		}
	}

	IEnumerator FadeRoutine(float fadeTime, System.Action midFadeAction, System.Action endFadeAction)
	{
		while(fading)
		{
			yield return null;
		}

		fading = true;
		//Fade to black
		while(image.color.a < 1)
		{
			// With fadeTime 0.5 alpha rises by 2 per second, taking about half a second each way.
			this.image.color = new Color(0, 0, 0, image.color.a + (Time.unscaledDeltaTime/ fadeTime));
			yield return null;
		}
		this.image.color = new Color(0, 0, 0, 1);
		yield return null;

		midFadeAction?.Invoke();
		yield return null;
		yield return null;

		//Fade Out
		while (image.color.a > 0)
		{
			this.image.color = new Color(0, 0, 0, image.color.a - (Time.unscaledDeltaTime / fadeTime));

			// Fires the end action once, on the first frame alpha drops below 0.5, i.e. midway
			// through the fade out.
			if(image.color.a < 0.5f)
			{
				endFadeAction?.Invoke();
				endFadeAction = null;
			}

			yield return null;
		}

		this.image.color = new Color(0, 0, 0, 0);

		fading = false;
	}
}
