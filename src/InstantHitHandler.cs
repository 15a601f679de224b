/*
 * Fires a hitscan volley once each time the object is enabled. On the first Update it casts
 * numberOfHits rays, fanned evenly across hitSpreadAngle in the horizontal plane, out to _range.
 * Hostile HealthHandler targets take the BulletHandler's damage. Particle effects created in Awake
 * are moved to each hit point and restarted. The movement overrides report instant arrival time
 * and never report reaching the target; target storage mirrors the linear handler.
 */
using UnityEngine;

public class InstantHitHandler : MovementHandler
{
	[Tooltip("If true, even if setTarget() is called with a GameObject only the direction will be saved")]
	public bool preventTargetLock;

	public GameObject target;	
	
	public WeaponIds weaponId;
	protected Collider _targetCollider;
	protected Vector3 _direction;
	
	private ParticleSystem[] _hitFx;
	private bool _fired;
	private float _damage;
	private float _range;
	
	public int numberOfHits = 3;
	public float hitSpreadAngle = 15;

	// -----------------------------------
	//  functions
	// -----------------------------------

	void Awake()
	{
		// A BulletHandler is required on the same object; without a hit prefab, _hitFx stays null
		// and no effects play.
		ParticleSystem hitFx = GetComponent<BulletHandler>().hitFxPrefab;
		if (hitFx)
		{
			// One effect instance is made for each ray, indexed by ray number, so every ray in a
			// volley can show its own effect.
			_hitFx = new ParticleSystem[numberOfHits];
			for (int i = 0; i < numberOfHits; i++)
			{
				_hitFx[i] = Instantiate(hitFx.gameObject).GetComponent<ParticleSystem>();
				_hitFx[i].gameObject.SetActive(false);
			}
		}
	}

	void OnEnable()
	{
		// Re-enabling the object arms another volley for the next Update.
		_fired = false;
	}

	void Start()
	{
		PioneerSkills skills = GameData.Instance.getSkills();
		WeaponSpecs specs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(weaponId);
		// Example: a base range of 10 with an upgrade value of 0.2 gives a range of 12.
		_range = specs.range * (1 + specs.getUpgradeValue(skills.WeaponRange));
		_damage = GetComponent<BulletHandler>().damage;
		if (target)
			setTarget(target);
	}

	void Update()
	{
		Vector3 hitPos = Vector3.zero;
		if (!_fired)
		{
			_fired = true;
			for (int i = 0; i < numberOfHits; i++)
			{
				var spread = new Vector3(transform.forward.x, 0, transform.forward.z);
				if (numberOfHits > 1)
					spread = Quaternion.Euler(0, i * (hitSpreadAngle / (numberOfHits - 1)) - (hitSpreadAngle * 0.5f), 0) * spread;

				RaycastHit hit;
				if (Physics.Raycast(transform.position, spread, out hit, _range))
				{
					HealthHandler health = hit.transform.gameObject.GetComponent<HealthHandler>();
					if (health != null)
					{
						if (health.type == HealthType.TYPE_HOSTILE)
							health.getHit(transform.forward * 1000, _damage, DamageType.TYPE_CRITICAL);
					}
					// The effect goes to the hit object's origin, not to the ray's contact point.
					hitPos = hit.transform.position;
				}
				else
				{
					hitPos = transform.position + spread.normalized * _range;
				}

				// spawn fx
				if (_hitFx != null)
				{
					_hitFx[i].transform.position = hitPos;
					// Rewinding the particle time and playing it restarts the effect when it is reused.
					_hitFx[i].time = 0;
					_hitFx[i].gameObject.SetActive(true);
					_hitFx[i].Play();
				}
			}
		}
	}

	public override Vector3 getDirectionVector()
	{
		if (_targetCollider != null)
		{
			var targetPos = _targetCollider.bounds.center;
			var directionVector = (targetPos - transform.position).normalized;
			return directionVector;
		}
		else if (movementVector.HasValue)
		{
			var directionVector = (movementVector.Value - transform.position).normalized;
			return directionVector;
		}
		return Vector3.zero;
	}

	public override float getTimeToTarget()
	{
		return 0f;
	}

	public override void setTarget(GameObject target)
	{
		this.target=target;
		if (!target)
		{
			_targetCollider = null;
			return;
		}

		Vector3 targetPosition = target.transform.position;

		_targetCollider = target.GetComponent<Collider>();
		if (_targetCollider != null)
		{
			targetPosition = _targetCollider.bounds.center;
		}

		setTarget(targetPosition);
		// The direction stays stored, but tracking is dropped, so getDirectionVector falls back to
		// movementVector.
		if (preventTargetLock)
		{
			this.target = null;
			_targetCollider = null;
		}
	}

	public override void setTarget(Vector3 target)
	{
		movementVector = target;
		_direction = (movementVector.Value - transform.position).normalized;
	}

	public override bool hasTarget()
	{
		if (target || movementVector.HasValue)
			return true;
		else
			return false;
	}

	public override bool hasReachedTarget()
	{
		return false;
	}
}
