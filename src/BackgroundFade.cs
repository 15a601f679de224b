/*
 * Fades this object's material "_TintColor" alpha in coroutines that write the colour back after
 * each step and wait in unscaled real time, so the fades still run when the game's time scale is
 * changed. FadeIn steps the alpha down to zero from wherever it is, and FadeOut raises it from
 * zero up to one.
 */
using System.Collections;
using UnityEngine;

public class BackgroundFade: MonoBehaviour
{
	MeshRenderer currentMeshRenderer;
	Color visibleColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	Color invisibleColor = new Color(1.0f, 1.0f, 1.0f, 0f);

	void Awake()
	{
		currentMeshRenderer = GetComponent<MeshRenderer>();
	}

	/// <summary>
	/// Lowers the tint alpha and writes it back to the material, in 0.1
	/// steps per wait.
	/// </summary>
	public IEnumerator FadeIn(float waitTime)
	{	
		Color objectColor = currentMeshRenderer.material.GetColor("_TintColor");
		WaitForSecondsRealtime myWait = new WaitForSecondsRealtime(waitTime);

		// With a starting alpha of 1 this takes about ten waits, and it stops once the alpha is at
		// or below zero.
		while (objectColor.a > invisibleColor.a)
		{
			objectColor.a -= 0.1f;
			currentMeshRenderer.material.SetColor("_TintColor", objectColor);
			yield return myWait;
		}
	}

	public IEnumerator FadeOut(float waitTime)
	{	
		// The rise always starts from alpha 0, not from the current tint, and 0.01 steps make a
		// full fade take about 100 waits. The r, g and b values are reread from the material on
		// every step.
		float alphaCounter = 0;
		WaitForSecondsRealtime myWait = new WaitForSecondsRealtime(waitTime);
		while (alphaCounter < visibleColor.a)
		{
			alphaCounter += 0.01f;
			currentMeshRenderer.material.SetColor("_TintColor", new Color(currentMeshRenderer.material.GetColor("_TintColor").r, currentMeshRenderer.material.GetColor("_TintColor").g, currentMeshRenderer.material.GetColor("_TintColor").b, alphaCounter));
			yield return myWait;
		}
	}
}
