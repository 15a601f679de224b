/*
 * Moves a fired projectile toward a target and resolves what it hits. The shooter calls init to
 * set speed, force, damage and owner and to record the start point, then setTarget to aim,
 * optionally leading a moving target. Update retires the bullet by distance or lifetime.
 * Collisions go through collidedWith, which damages a HealthHandler of a different HealthType,
 * triggers hit reactions, and decides whether the bullet shows its hit effect, passes through,
 * ricochets or is deactivated. Static bullets reapply hits on contact at most once per fireRate
 * seconds.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MovementHandler))]
public class BulletHandler : MonoBehaviour
{
    /// <summary>
    /// Shared by every bullet: the time of the most recent hit on a living target, used to hold
    /// knockback at the minimum while hits come in quick succession.
    /// </summary>
    public static float bulletForceTimeStamp;

    private const float timeWithoutForce = 0.5f; //Seconds

    public SoundIds hitSound;
    public HealthType type ;
    public float maxLife;
    public bool removeOnHit;
    public bool staticBullet;
    public ParticleSystem hitFxPrefab;
    public bool ColorHitFxDependingOnPlanet = false;
    public PoolIds EndOfRangeExplosionEffect = PoolIds.POOLED_SPIDER_XPLO;
    public SoundIds EndOfRangeExplosionSound = SoundIds.SOUND_NONE;

    [HideInInspector]
    public float damage;

    [HideInInspector]
    public float BulletForce;

    public bool isDamageFromGear;

    [Tooltip("0 = shoot where target was at the time of shooting, 1 = shoot at the position where target will be if it doesn't change direction. Values between can be used to partially correct targeting (for example, if bullet is very slow)")]
    [Range(0.0f,1.0f)]
    public float increasePrecision;

    /// <summary>
    /// Per instance, so each bullet adds its ground-effect pool elements once, in its own Start.
    /// </summary>
    private bool isPoolCreated;

    public PoolIds effectAfterBulletOnGround ;

    [Header("For static bullet")]
    public float fireRate;
    private float lastFire;

    public BulletLookConfig BulletLookConfig;
    public ParticleSystem RootParticleSystem;
    public ParticleSystem ChildParticleSystem;

    public bool EndOfRangeExplosionEffectEnabled = false;

    /// <summary>
    /// Set through MaxRange; at -1 or 0 the bullet expires by maxLife instead. init does not reset
    /// it.
    /// </summary>
    private float maxRange = -1f;

    public MovementHandler MovementHandler
    {
        get
        {
            return _movementHandler;
        }
    }

    public float MaxRange
    {
        set
        {
            maxRange = value;
        }
    }

    private Vector3 StartPosition;

    private float _timestamp;
    private MovementHandler _movementHandler;
	private AttackHandler _owner;
    private ParticleSystem _hitFx;

    private DamageType _damageType;

     private BulletHitReaction _hitReaction;

    /// <summary>
    /// Gets the start scale. Used when bullet is disabled then another bullet is instantiated.
    /// </summary>
    /// <value>The start scale.</value>
    public Vector3 startScale { get; private set; }

    /// <summary>
    /// Each bullet owns one inactive hit effect instance, which collidedWith moves and replays. It
    /// also records its starting scale here.
    /// </summary>
    void Awake()
    {
        if (hitFxPrefab)
        {
            _hitFx = (Instantiate(hitFxPrefab.gameObject) as GameObject).GetComponent<ParticleSystem>();
            _hitFx.gameObject.SetActive(false);
        }

        startScale = transform.localScale;
    }

    void Start()
    {

       if(!isPoolCreated && effectAfterBulletOnGround != PoolIds.POOLED_UNNASSIGNED)
        {
            PoolSpecs spec=ListConfig<PoolSpecs, PoolIds>.getSpecs(effectAfterBulletOnGround);
            spec.poolSize = spec.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(spec);
            isPoolCreated = true;

        }
    }
    void Update()
    {
        // Example: with MaxRange 20 the bullet is deactivated on the first frame it is 20 units or
        // more from where init recorded it, first spawning the end-of-range effect 0.2 units up if
        // that is enabled.
        float distFromStart = Vector3.Distance(transform.position, StartPosition);
        if (maxRange > 0f)
        {
            if (distFromStart >= maxRange)
            {
                if(EndOfRangeExplosionEffectEnabled)
                {
                    GameObject epx = ListConfig<PoolSpecs, PoolIds>.getFromPool(EndOfRangeExplosionEffect);
                    if (epx != null)
                    {
                        epx.transform.position = this.transform.position + Vector3.up * 0.2f;
                    }
                    if (EndOfRangeExplosionSound != SoundIds.SOUND_NONE)
                    {
                        AudioManager.Instance.playSound(EndOfRangeExplosionSound);
                    }
                }

                    gameObject.SetActive(false);
                }
        }
        else if (Time.time - _timestamp > maxLife)
        {
            // Without a range limit, a bullet lives maxLife seconds from init.
            gameObject.SetActive(false);
        }

        if (_movementHandler.hasReachedTarget())
        {
            _movementHandler.setTarget((GameObject)null);
        }
    }

    public void setTarget(Vector3 target)
    {
        _movementHandler.setTarget(target);
        transform.LookAt(target);
    }

    /// <summary>
    /// Leading is scaled by increasePrecision: the aim point moves along the target's current
    /// direction for that fraction of the bullet's flight time. Example: 2 s to target at precision
    /// 0.5 and target speed 3 aims 3 units ahead. With any leading, the bullet then aims at that
    /// fixed point rather than following the object.
    /// </summary>
    public void setTarget(GameObject target)
    {
        _movementHandler.setTarget(target);
        // increase hit chance if the bullet is slow
        if (increasePrecision > 0f) {
            Vector3 targetPos = target.transform.position;
            float predictTime = _movementHandler.getTimeToTarget() * increasePrecision;
            MovementHandler targetMovement = target.GetComponent<MovementHandler>();
            if (targetMovement) {
                Vector3 targetMovementVector = targetMovement.getDirectionVector() * (targetMovement.speed * predictTime);
                targetPos += targetMovementVector;
            }
            setTarget(targetPos);
        }
    }

    /// <summary>
    /// The planet comes from the session unless the owner is an enemy with specs, whose planet then
    /// picks the matching LookConfig. Particle gradients are replaced outright, while hit-effect
    /// start colours take the planet colour but keep each system's own alpha.
    /// </summary>
    private void initBulletLook()
    {
        if (this.BulletLookConfig == null) return;


        PlanetIds planetId = GameData.Instance.getSessionPlanet();

        if (_owner)
        {
            AIHandler aiHandler= _owner.GetComponent<AIHandler>();

            if(aiHandler)
            {
                EnemySpecs enemySpec=ListConfig<EnemySpecs, EnemyIds>.getSpecs(aiHandler.enemyId);
                if(enemySpec!=null)
                {
                    planetId = enemySpec.planet;
                }
            }
        }

        LookConfig LookConfig = this.BulletLookConfig.lookConfigs.Find(delegate (LookConfig config)
        { return (config.planetId == planetId); });

        if(RootParticleSystem)
        {
            var col = RootParticleSystem.colorOverLifetime;
            col.color = LookConfig.RootGradient;
        }

        if(ChildParticleSystem)
        {
            var col = ChildParticleSystem.colorOverLifetime;
            col.color = LookConfig.ChildGradient;

        }

        if(_hitFx )
        {

            if (ColorHitFxDependingOnPlanet)
            {
                var col = _hitFx.main;
                LookConfig.HitFxColor.a = col.startColor.color.a;
                col.startColor = LookConfig.HitFxColor;

                for (int i = 0; i < _hitFx.transform.childCount; i++)
                {
                    ParticleSystem hitfx = _hitFx.transform.GetChild(i).GetComponent<ParticleSystem>();

                    if (hitfx)
                    {

                        col = hitfx.main;
                        LookConfig.HitFxColor.a = col.startColor.color.a;
                        col.startColor = LookConfig.HitFxColor;

                    }
                }
            }
        }
        

    }

    /// <summary>
    /// Must run on each launch, after the bullet is placed, because it records the lifetime start
    /// and the start point for range checks. A SelfExploder on the bullet requires a non-null
    /// owner. bulletNr reaches the movement only when it implements IBulletOfGroup.
    /// </summary>
    public void init(float speed, float bulletForce, float damage, DamageType type, AttackHandler owner = null, int bulletNr = 0)
    {
        _timestamp = Time.time;

        _movementHandler = GetComponent<MovementHandler>();
        _movementHandler.speed = speed;
        this.damage = damage;
        BulletForce = bulletForce;
        _damageType = type;
        _owner = owner;

        _hitReaction= GetComponent<BulletHitReaction>();
        SelfExploder selfExploder = GetComponent<SelfExploder>();
        if (selfExploder)
        {
            selfExploder.assignOwner(_owner.gameObject);
        }

        StartPosition = this.transform.position;

        initBulletLook();

        if (_movementHandler is IBulletOfGroup)
        {
            IBulletOfGroup ibullet = (IBulletOfGroup)_movementHandler;
            ibullet.SetNumber(bulletNr);
        }

    }

    public virtual DamageType getDmgType()
    {
        return _damageType;
    }

    public virtual GameObject getOwner()
    {
        return _owner ? _owner.gameObject : null;
    }

    /// <summary>
    /// Penetrating bullets pass through anything with a HealthHandler but stop on other objects.
    /// </summary>
    protected virtual bool shouldPenetrate()
    {
        return !removeOnHit;
    }

    protected virtual bool shouldRicochet()
    {
        return false;
    }

    protected virtual float getDmgModifier(GameObject target)
    {
        return 1.0f;
    }

    protected virtual void collidedWith(GameObject obj)
    {

        bool bNeedsSound = true;
        HealthType _hType = HealthType.TYPE_NONE;
        HealthHandler healthHandler = obj.GetComponent<HealthHandler>();

        if (healthHandler != null)
        {
            _hType = healthHandler.type;
            if (_hType != type)
            {
                // Hitting a differently typed object stops homing on the current target.
                _movementHandler.setTarget((GameObject)null);
                float modifier = getDmgModifier(obj);
                // Example: a modifier of 1.5 turns a normal hit critical. The changed type stays
                // for this bullet's later hits until init runs again.
                if (modifier > 1.1f && _damageType == DamageType.TYPE_NORMAL)
                {
                    _damageType = DamageType.TYPE_CRITICAL;
                }
                if (!healthHandler.isDead())
                {

                    // party members (e.g. bots in multiplayer sessions) were not originaly supposed to have physics colliders
                    // as they, therefore, didnt apply force when shot. The gamemode changed, bots now have them. This solution seems to work.

                    if (BulletForce < 1.0f)
                    {
                        BulletForce = 1.0f;
                    }

                    // Force is at least 1, and exactly 1 when any bullet landed a hit within the
                    // last half second. Example: BulletForce 3 passes forward times 1500 normally,
                    // but 500 right after another hit.
                    if (Time.time - bulletForceTimeStamp < timeWithoutForce)
                    {
                        BulletForce = 1.0f;
                    }

                    // The owner is never damaged by its own bullet, but the shared force timestamp
                    // is still updated.
                    if(_owner == null || healthHandler.gameObject != _owner.gameObject)
                    {
                        healthHandler.getHit(
                            transform.forward * BulletForce * 500, damage * modifier,
                            _damageType, _owner ? _owner.gameObject : null, isDamageFromGear );
                    }
                    bulletForceTimeStamp = Time.time;

                    // do not play sound for player or bot bullets and instead let health handle the sound play
                    if (healthHandler.playBulletHitSound())
                    {
                        // A health handler that plays its own hit sound suppresses the bullet's
                        // hitSound below.
                        bNeedsSound = false;
                    }

                }
                // Reactions and the owner's enemyHit notice run for any differently typed health
                // handler, alive or dead.
                if (_hitReaction)
                {
                    if (_owner)
                    {
                        _owner.enemyHit();
                    }
                    _hitReaction.react(obj.gameObject);
                }
            }
        }
        else
        {
            //arc dijets, which don't have a healthhandler
            if (_hitReaction)
            {
                _hitReaction.react(obj.gameObject);
            }
        }

		bool playEffect = true;
		bool disableBullet = false;

		// Bullets crossing other bullets or same-typed objects neither stop nor show an effect;
		// every other hit shows the effect.
		if (obj.tag == "Bullet") {
			disableBullet = false;
			playEffect = false;
		} else if (healthHandler && _hType == type) {
			disableBullet = false;
			playEffect = false;
		} else if (shouldPenetrate()) {
            if (healthHandler == null)
            {
                disableBullet = true;
            }
            else
            {
                disableBullet = false;
            }
        }
        else
        {
            disableBullet = true;
        }

        if (_hitFx) {
			if (playEffect) {
				_hitFx.transform.position = transform.position;
				_hitFx.time = 0;
				_hitFx.gameObject.SetActive (true);
				_hitFx.Play ();
			}
		}

		if (disableBullet) {
			// A ricochet takes the first listed hostile within 5 units whose squared distance
			// exceeds 2 (about 1.41 units). With none found, it heads one unit ahead at a random
			// whole-degree yaw from -90 to 89.
			if (shouldRicochet ()) {
				GameObject newTarget = null;
				List<ObjectInfo> nearbyObjects = LevelInfo.Instance.getObjectsInArea (transform.position, 5);
				for (int i = 0; newTarget == null && i < nearbyObjects.Count; i++) {
					if (nearbyObjects [i].healthHandler &&
					   nearbyObjects [i].healthHandler.type == HealthType.TYPE_HOSTILE &&
										(nearbyObjects [i].obj.transform.position - transform.position).sqrMagnitude > 2f) {
						newTarget = nearbyObjects [i].obj;
					}
				}
				if (newTarget) {
					_movementHandler.setTarget (newTarget);
				} else {
					Vector3 scatterDirection = Quaternion.AngleAxis (UnityEngine.Random.Range (-90, 90), Vector3.up) * transform.forward;
					scatterDirection = transform.position + scatterDirection;
					_movementHandler.setTarget (scatterDirection);
				}
			} else {
				gameObject.SetActive (false);
			}

			// The hit sound plays only when the bullet stops or ricochets, and only if no health
			// handler played its own.
			if (bNeedsSound)
			{
				AudioManager.Instance.playSound(hitSound);
			}
		}
    }

    void OnTriggerEnter(Collider other)
    {
        collidedWith(other.gameObject);

        // if we have a special effect let's place it
        if (effectAfterBulletOnGround != PoolIds.POOLED_UNNASSIGNED && !other.gameObject.name.Contains("Player") && !other.gameObject.tag.Contains("Enemy") && !(other.gameObject.tag.Contains("Objective Indicator")))
        {
            Vector3 shootpos = other.gameObject.transform.position;
            shootpos.y = 0;
            // Roughly a one-in-ten chance: only rolls above 9 in 0 to 10 spawn the ground effect,
            // placed at the hit object's position flattened to y 0.
            float i = UnityEngine.Random.Range(0.0f, 10.0f);

            if (i > 9.0f && isPoolCreated)
            {
                GameObject fx = ListConfig<PoolSpecs, PoolIds>.getFromPool(effectAfterBulletOnGround);
                fx.SetActive(true);
                fx.transform.localPosition = shootpos;
                fx.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            }

        }
    }

    void OnCollisionEnter(Collision other)
    {
        collidedWith(other.gameObject);
    }

    /// <summary>
    /// Static bullets keep damaging whatever stays in contact, once per fireRate seconds. lastFire
    /// starts at 0, so the first contact hits once Time.time exceeds fireRate.
    /// </summary>
    void OnCollisionStay(Collision other)
    {
        if (staticBullet)
        {
            if (lastFire < Time.time - fireRate)
            {
                lastFire = Time.time;
                collidedWith(other.gameObject);
            }
        }
    }

    /// <summary>
    /// Same throttle as OnCollisionStay, for trigger colliders.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (staticBullet)
        {
            if (lastFire < Time.time - fireRate)
            {
                lastFire = Time.time;
                collidedWith(other.gameObject);
            }
        }
    }
}
