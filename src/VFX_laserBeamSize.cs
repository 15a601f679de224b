/*
 * Drives a beam strike effect. Callers shrink the beam's cone radius through setRadiusOfEffect,
 * and once the radius is 0.5 or less, two coroutines start. One turns on the shoot effect 0.35
 * seconds before the given delay. The other, at the delay, swaps the spikes for the ground burn,
 * impact and explosion effects, shakes the camera and plays the explosion sound. reset hides the
 * beam and impact effects for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VFX_laserBeamSize : MonoBehaviour
{
	public ParticleSystem laserBeamEffect;
	public ParticleSystem shootEffect;
	public ParticleSystem burnGround;
	public ParticleSystem spikes;
	public ParticleSystem impact;
	public ParticleSystem impactSmall;
	public ParticleSystem explosion;

	ParticleSystem.ShapeModule particleShape;
	float soundTimeStamp;
	CameraFollow mainCamera;
	/// <summary>
	/// Blocks a second pair of coroutines until the explosion step clears it, so repeated
	/// small-radius calls during one countdown don't stack.
	/// </summary>
	bool _coroutineStarted;

	float playSoundDelay = 1.0f;
	public float Dealy;

	void OnEnable()
	{
		laserBeamEffect.gameObject.SetActive(true);
		// The shape module is cached here, and setRadiusOfEffect writes the radius through it, so
		// radius changes take effect only after OnEnable has run.
		particleShape = laserBeamEffect.shape;
		particleShape.shapeType = ParticleSystemShapeType.Cone;
		mainCamera = CameraMain.main.GetComponent<CameraFollow>();
	}

	public void setRadiusOfEffect(float newRadius, float explosionDelay)
	{
		if (laserBeamEffect != null)
		{
			laserBeamEffect.gameObject.SetActive(true);
			particleShape.radius = newRadius;
		}

		if (laserBeamEffect != null && particleShape.radius <= 0.5f && !_coroutineStarted)
		{
			_coroutineStarted = true;
			StartCoroutine(turnOnShootEffect(explosionDelay - 0.35f));
			StartCoroutine(turnSetProperEffects(explosionDelay));
		}
	}

	public void reset()
	{
		laserBeamEffect.gameObject.SetActive(false);
		burnGround.gameObject.SetActive(false);
		impact.gameObject.SetActive(false);
		impactSmall.gameObject.SetActive(false);
		explosion.gameObject.SetActive(false);
	}

	IEnumerator turnOnShootEffect(float delay)
	{
		yield return new WaitForSeconds(delay);
		shootEffect.gameObject.SetActive(true);
	}

	IEnumerator turnSetProperEffects(float delay)
	{
		yield return new WaitForSeconds(delay);
		spikes.gameObject.SetActive(false);
		burnGround.gameObject.SetActive(true);
		impact.gameObject.SetActive(true);
		impactSmall.gameObject.SetActive(true);
		explosion.gameObject.SetActive(true);
		// A null check on the UnityEngine.Object, so the shake is skipped when no CameraFollow was
		// found on the main camera.
		if (mainCamera)
		{
			mainCamera.shake(0.1f, 1.0f);
		}
		
		// Explosion sound plays at most once per second.
		if (Time.time - soundTimeStamp > playSoundDelay)
		{
			AudioManager.Instance.playSound(SoundIds.SOUND_ORBITAL_STRIKE_EXPLOSION);
			soundTimeStamp = Time.time;
		}
		_coroutineStarted = false;
	}
}
