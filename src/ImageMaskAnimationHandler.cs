/*
 * Animates a mask Image's fillAmount. The four public fade calls reset the fill and pick an origin
 * and direction, and Update steps it each frame. Once a fade-out drops below zero, this object is
 * deactivated. Separately, hideMenu turns off ObjectToHide after a delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageMaskAnimationHandler : MonoBehaviour
{
	public Image	MaskImage;
	bool FadeIn;
	bool FadeOut;
	bool InvertFadeIn;
	bool InvertFadeOut;
	public float fadeSpeed = 0.025f;
	public GameObject ObjectToHide;
	public float hidetime = 0.025f;
	float fill = 1f;

	void Start()
	{
		MaskImage.fillAmount = fill;
	}

	/// <summary>
	/// The step is per frame, not per second: at 0.025 a fade-in takes about 40 frames. A fade-out
	/// ends only after fill goes below 0, and fillAmount clamps that to 0.
	/// </summary>
	void Update ()
	{
		if (FadeIn) {
			if (fill < 1f)
				fill += fadeSpeed;
			else
				FadeIn = false;
		}

		if (FadeOut)
		{
			if (fill < 0f) {
				FadeOut = false;
				this.gameObject.SetActive (false);
			} 
			else
				fill -= fadeSpeed;
		}

		if (InvertFadeIn) {
			if (fill < 1f)
				fill += fadeSpeed;
			else
				InvertFadeIn = false;
		}

		if (InvertFadeOut)
		{
			if (fill < 0f) {
				InvertFadeOut = false;
				this.gameObject.SetActive (false);
			} 
			else
				fill -= fadeSpeed;
		}
		MaskImage.fillAmount = fill;
	}

	IEnumerator HideMenuObj(float time)
	{
		yield return new WaitForSeconds(time);
		if(ObjectToHide)
			ObjectToHide.SetActive(false);
	}

	public void hideMenu()
	{
		// The coroutine is started by name, so StopCoroutine("HideMenuObj") can cancel it.
		StartCoroutine ("HideMenuObj", hidetime);
	}

	public void FadeMaskIn()
	{
		fill = 0f;
		FadeIn = true;
		FadeOut = false;
		MaskImage.fillOrigin = 1;
	}
	public void FadeMaskOut()
	{
		fill = 1;
		FadeOut = true;
		FadeIn = false;
		MaskImage.fillOrigin = 0;
	}

	public void InvertFadeMaskIn()
	{
		fill = 0f;
		InvertFadeIn = true;
		InvertFadeOut = false;
		MaskImage.fillOrigin = 0;
	}
	public void InvertFadeMaskOut()
	{
		fill = 1;
		InvertFadeOut = true;
		InvertFadeIn = false;
		MaskImage.fillOrigin = 1;
	}
}
