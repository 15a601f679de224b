/*
 * Plays a portal in timed stages, all started by name with Invoke. Enabling the object shows the
 * spawn effect, the portal effect follows 2.2 seconds later, and after another 0.5 seconds the
 * rumble and a looping portal sound start. Disabling cancels any pending stage and hides both
 * effects. TurnOffPortal stops emission on every child particle system, bursts ten explosion
 * particles and ends the sound loop.
 */
using UnityEngine;

public class PortalScript : MonoBehaviour
{
	[SerializeField]
	ParticleSystem spawnEffect;

	[SerializeField]
	ParticleSystem portalEffect;

	public ParticleSystem ExplosionParticles;

	void OnEnable()
	{
		spawnEffect.gameObject.SetActive(true);
		Invoke("TurnOnPortal", 2.2f);
	}

	void OnDisable()
	{
		CancelInvoke();
		spawnEffect.gameObject.SetActive(false);
		portalEffect.gameObject.SetActive(false);
	}

	void TurnOnPortal()
	{
		portalEffect.gameObject.SetActive(true);
		Invoke("TurnOnPortalSound", 0.5f);
	}

	void TurnOnPortalSound()
	{
		AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_RUMBLE);
		AudioManager.Instance.playSoundLoop(SoundIds.SOUND_ULTRA_BOSS_PORTAL_LOOP);
	}

	public void TurnOffPortal()
	{
		var emitterParticles = GetComponentsInChildren<ParticleSystem>();
		foreach (var particle in emitterParticles)
		{
			var emission = particle.emission;
			emission.enabled = false;
		}
		// Emit spawns the particles directly, so the burst still appears even if
		// ExplosionParticles is a child whose emission was just turned off.
		ExplosionParticles.Emit(10);
		AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_ULTRA_BOSS_PORTAL_LOOP);
	}
}
