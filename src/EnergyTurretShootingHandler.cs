/*
 * Drives a turret's beam effect: while firing, a sphere cast along the flat aim direction shortens
 * the beam to the first hit. Each frame the origin and clip length are passed to the particle
 * material. A flag makes the firing sound start once when firing begins and stop when it ends.
 */
using UnityEngine;

public class EnergyTurretShootingHandler : ShootingHandler
{
	public GameObject shootingEffect;
	public ParticleSystem particleSystem;
	Material _shootingEffectMaterial;
	float _particleMaxDistance;
	float _particleClipDistance;
	float _checkHitTime;
	int _raycastMask;

	[Space(4)]
	[Header("Energy Turret Specific Sounds")]
	public SoundIds EnergyTurretShot;
	public AudioSource LoopedEnergySoundAudioSourceRef;
	private bool _energyTurretShotSoundIsPlaying;
	
	protected override void Awake()
	{
		base.Awake();
		ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
		_shootingEffectMaterial = particleRenderer.material;
		// The mask collects these layers and is then inverted, so the cast hits everything except
		// them.
		_raycastMask = 1 << LayerMask.NameToLayer("Player");
		_raycastMask |= 1 << LayerMask.NameToLayer("RobotFriend");
		_raycastMask |= 1 << LayerMask.NameToLayer("Ignore Raycast");
		_raycastMask |= 1 << 4;
		_raycastMask = ~_raycastMask;
	}

	protected override void Start()
	{
		base.Start();
		// The beam's full length comes from getRange, once base.Start has run.
		_particleMaxDistance = getRange();
		_particleClipDistance = _particleMaxDistance;
	}

	protected override void Update()
	{
		base.Update();
		if (shootingEffect)
		{
			if (isFiring())
			{
				ActivateEnergyTurretSound();
				shootingEffect.SetActive(true);
				// The cast runs at most every 0.1 s. Between casts the last clip distance is kept.
				if (Time.time >= _checkHitTime)
				{
					_checkHitTime = Time.time + 0.1f;
					// With y flattened, the cast stays horizontal, one unit above the turret, with
					// radius 0.5.
					Vector3 dir = rotatedTransform.transform.forward;
					dir.y = 0;
					RaycastHit hitInfo;
					if (Physics.SphereCast(transform.position + Vector3.up, 0.5f, dir, out hitInfo, _particleMaxDistance, _raycastMask))
					{
						// Measured from the first bullet spawn and capped at the range. With range
						// 10 and a hit 4 away the beam is 4, or 5.25 if the hit object has health;
						// that bonus can push the beam past the range.
						_particleClipDistance = Mathf.Min((bulletSpawns[0].transform.position - hitInfo.point).magnitude, _particleMaxDistance);
						if (hitInfo.collider.gameObject.GetComponent<HealthHandler>())
						{
							// When the hit object has health, the beam reaches 1.25 units past the
							// hit point so it shows as hitting the object.
							_particleClipDistance += 1.25f;
						}
					}
					else
					{
						_particleClipDistance = _particleMaxDistance;
					}
				}
			}
			else
			{
				shootingEffect.SetActive(false);
				DeactivateEnergyTurretSound();
			}
		}

		// Set every frame, even when not firing, so the last clip length stays on the material.
		_shootingEffectMaterial.SetVector("_origin", transform.position);
		_shootingEffectMaterial.SetFloat("_clippingDistance", _particleClipDistance);
	}

	private void ActivateEnergyTurretSound()
	{
		if (!_energyTurretShotSoundIsPlaying)
		{
			AudioManager.Instance.playSoundAttenuated(EnergyTurretShot, gameObject.transform, 0);
			_energyTurretShotSoundIsPlaying = true;
			if (LoopedEnergySoundAudioSourceRef != null)
			{
				LoopedEnergySoundAudioSourceRef.Play();
			}
		}
	}

	private void DeactivateEnergyTurretSound()
	{
		if (_energyTurretShotSoundIsPlaying)
		{
			_energyTurretShotSoundIsPlaying = false;
			if (LoopedEnergySoundAudioSourceRef != null)
			{
				LoopedEnergySoundAudioSourceRef.Stop();
			}
		}
	}
}
