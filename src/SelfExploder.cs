/*
 * Explodes an object after a lifetime countdown, on collision, when its HealthHandler dies, or
 * when react is called. The explosion damages objects inside dmgRadius and applies a status effect
 * to them. Start caches components, calls reset and init, and prepares the explosion effect pool.
 * init turns inspector base values into difficulty- and skill-adjusted dmg, dmgRadius and
 * effectDuration. Update draws the growing circles, runs the countdown and plays an accelerating
 * tick sound. explode runs once per activation, clears the tick and collision state, and
 * deactivates the object until reset rearms it.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Events;

public class SelfExploder : BulletHitReaction, IResetable {

	[Tooltip("If enabled, also add a HealthHandler")]
	public bool explodeOnDeath;

	public bool explodeOnCollision;

    [Tooltip("If enabled, lifeTime will start after we collide")]
    public bool triggerOnCollision;
	/// <summary>
	/// Seconds from _lifeStart until Update explodes the object; a negative value turns the
	/// countdown off.
	/// </summary>
	public float lifeTime;

	[HideInInspector]
	public float dmg;
	public float damageBase; // minimum damage
	public bool damageScalesWithDifficulty;
	public float dmgRadius; // radius that takes damage

	[Tooltip("<= 0 to disable, normal strength is ~1")]
	public float cameraShakeStrength;
	public bool drawAtTarget;
	public bool drawLifeWarning; // draw a wiggling and lifetime related explosion radius around the Object, actually pretty useless, if the damageradius is already shown..but oh well.

    public HealthType[] targetTypes;

    /// <summary>
    /// Damage to TYPE_FRIENDLY targets is multiplied by one minus this value, so 0.25 leaves 75%.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("If damage is done to TYPE_FRIENDLY, this will adjust how much damage is reduced.")]
    public float friendlyFireReduction;

    [Tooltip("If true, effect will be scaled (scale = radius x 2)")]
    public bool scaleExplodeEffect;
	public PoolIds explodeEffect;
	public SoundIds soundEffect;

	public StatusEffectIds effect;
	public float effectDuration; // in seconds
	[HideInInspector]
	public float effectDps;
	public float dpsBase; // minimum dps
	public bool dpsScalesWithDifficulty;

    public LineRenderer lifeLineRenderer; // lifetime explosion thing

	public string sourceId = string.Empty;

	public Skill damageSkill;
	public Skill radiusSkill;
	public Skill effectDurationSkill;


	public bool isDamageFromGear;


	public SoundIds OnCollisionSoundId = SoundIds.SOUND_NONE;
	public bool CollisionSoundPlayerOnFirstCollisionOnly = true;
	bool OnCollisionSoundWasPlayed = false;

	/// <summary>
	/// Each tick divides the gap by PreBlowUpTickingSoundGapDivider, and the gap never drops below
	/// PreBlowUpTickingSoundMinimumGapTime.
	/// </summary>
	public SoundIds PreBlowUpTickingSound = SoundIds.SOUND_NONE;
	public float PreBlowUpTickingSoundStartGapTime = 0.5f;
	public float PreBlowUpTickingSoundMinimumGapTime = 0.1f;
	[Range(1.1f, 5f)]
	public float PreBlowUpTickingSoundGapDivider = 2f;

	/// <summary>
	/// NextTick is the time of the next tick sound, and 0 means ticking has not started. explode
	/// clears these three fields.
	/// </summary>
	float NextTick = 0;
	float NextTickGap = 0;
	bool FirstCollisionTookPlace = false;


	protected HealthHandler _healthHandler;
	protected MovementHandler _movementHandler;
	protected bool _hasExploded;
	protected float _lifeStart;
	protected bool _isActive;
	private GameObject _owner;
	private LineRenderer _lineRenderer;
	private float _lineRadius; // used internally to animate the blue circle around the exploding island
	/// <summary>
	/// Inspector values captured once by init before dmgRadius and effectDuration are overwritten.
	/// They are used when no skill is assigned.
	/// </summary>
	private float _baseDmg;
	private float _baseDmgRadius;
	private float _baseEffectDuration;
    private bool _initDone;
    /// <summary>
    /// Per-instance flag. The effect pool is extended once per component, and explode spawns
    /// effects only after that has happened.
    /// </summary>
    private bool isPoolCreated;


    /// <summary>
    /// Subclasses overriding Start must call this first, because it sets _healthHandler and runs
    /// reset and init.
    /// </summary>
    protected virtual void Start () {
		_healthHandler = GetComponent<HealthHandler>();
		_lineRenderer = GetComponent<LineRenderer>();
		if(_lineRenderer == null) {
			_lineRenderer = GetComponentInChildren<LineRenderer>();
		}
		if(_lineRenderer) {
			_lineRenderer.enabled = false;
			// 37 positions: 36 circle segments plus one closing point, matching the 36 passed to
			// Utils.getCirclePoints.
			_lineRenderer.positionCount = 37;

            // _movementHandler is looked up only when drawAtTarget is set and a line renderer
            // exists. Otherwise the circles are centred on this transform.
            if (drawAtTarget) {
				_movementHandler = GetComponent<MovementHandler>();
			}
		}
		if(lifeLineRenderer) {
			lifeLineRenderer.enabled = false;
			lifeLineRenderer.positionCount = 37;
		}

        reset ();
		init ();

		if(!isPoolCreated && explodeEffect != PoolIds.POOLED_UNNASSIGNED) {
			var poolSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs (explodeEffect);
			// The pool size is set to its initial size before elements are added for this effect.
			poolSpecs.poolSize = poolSpecs.initialPoolSize;
			ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool (poolSpecs);
			isPoolCreated = true;
		}
    }

    void init() {
        if (_initDone)
            return;

        // The flag must be set before the getters are called. Each getter calls init while
        // _initDone is false, so setting it later would make init and the getters call each other
        // without end.
        _initDone = true;

        // Example: damageBase 20 with a difficulty multiplier of 1.5 gives _baseDmg 30. With
        // damageScalesWithDifficulty off it stays 20.
        var dif = damageScalesWithDifficulty? GameData.Instance.getDamageDifficultyMultiplier() : 1f;

        _baseDmg = damageBase * dif;
        _baseDmgRadius = dmgRadius;
        
        var dpsDif = dpsScalesWithDifficulty ? GameData.Instance.getDamageDifficultyMultiplier() : 1f;
		effectDps = dpsBase * dpsDif; // this number has to be high since it's an averidge of the dps
		_baseEffectDuration = effectDuration;

		dmg = getDamage();
		dmgRadius = getDamageRadius();
		effectDuration = getEffectDurration();
    }

	public float getDamage() {
		if (!_initDone)
			init ();
		
		// When damageSkill is set, the skill value replaces _baseDmg instead of scaling it.
		var ret = damageSkill? GameData.Instance.getSkillValue(
            damageSkill.Id,
            0,
            GameData.Instance.getSkills().DamageIncreaseUpgrade
        ) : _baseDmg;
		return ret;
	}

	public float getDamageRadius() {
		if (!_initDone)
			init ();

        var ret = radiusSkill ? GameData.Instance.getSkillValue(radiusSkill.Id, 0, GameData.Instance.getSkills().RadiusIncreaseUpgrade) : _baseDmgRadius;
		return ret;
	}

	public float getEffectDurration() {
		if (!_initDone)
			init ();

		var skillUpgradeType = GameData.Instance.getSkills ().DurationIncreaseUpgrade;
		// Freezing uses its own upgrade type, and every other effect uses the general duration
		// upgrade.
		if(effect == StatusEffectIds.STATUS_FROZEN)
			skillUpgradeType = GameData.Instance.getSkills ().FreezeDurationUpgrade;
		
		var ret = effectDurationSkill? GameData.Instance.getSkillValue(effectDurationSkill.Id, 0, skillUpgradeType) : _baseEffectDuration;
		return ret;
	}

	protected virtual void Update() {

        // dt is the fraction of lifeTime elapsed, so 2 s into a 4 s life gives 0.5.
        var dt = (Time.time - _lifeStart) / lifeTime;
		// draws explosion radius around player
		if(lifeLineRenderer && Time.time - _lifeStart > 0 && _isActive) {
			// The life circle grows with dt. With dmgRadius 3 and dt 0.5 its radius is 1.5, and it
			// reaches full size when the countdown ends.
			float timeCircleSize = dt*dmgRadius;
			Vector3 circlePlacement = !_movementHandler || !_movementHandler.movementVector.HasValue ? transform.position : _movementHandler.movementVector.Value;
			lifeLineRenderer.SetPositions(Utils.getCirclePoints(circlePlacement, timeCircleSize, 36));
			lifeLineRenderer.enabled = true;
		}
		
		// countdown finished
		if(((lifeTime >= 0) && (Time.time - _lifeStart > lifeTime)) || (explodeOnDeath && _healthHandler && _healthHandler.isDead())) {
			// Only an active object explodes, so a triggerOnCollision object ignores both the
			// countdown and death until its first collision.
			if(_isActive) {
				explode();
            }
		}

		// draws the circles
		if(_isActive && _lineRenderer) {
			// The damage circle grows by twice dmgRadius per second, so it reaches full size after
			// 0.5 s.
			if(_lineRadius < dmgRadius) {
				_lineRadius += dmgRadius*Time.deltaTime*2f;
				_lineRadius = Mathf.Min(_lineRadius, dmgRadius);
			}
			
			Vector3 circlePlacement = !_movementHandler || !_movementHandler.movementVector.HasValue ? transform.position : _movementHandler.movementVector.Value;

			var points = Utils.getCirclePoints(circlePlacement, _lineRadius, 36);

			_lineRenderer.SetPositions(points);
			_lineRenderer.enabled = true;
		}

		// Ticking starts at the first collision, and a gap of 0 starts from
		// PreBlowUpTickingSoundStartGapTime. With start 0.5, divider 2 and minimum 0.1, the gaps
		// run 0.25, 0.125, 0.1, 0.1.
		if (PreBlowUpTickingSound != SoundIds.SOUND_NONE && NextTick > 0 && Time.time > NextTick)
		{
			float showTime = Time.time - NextTick; //has to do with2 ticks on one collision event issue
			
			if (NextTickGap == 0)
				NextTickGap = PreBlowUpTickingSoundStartGapTime;

			NextTickGap /= PreBlowUpTickingSoundGapDivider;
			NextTickGap = Mathf.Max(NextTickGap, PreBlowUpTickingSoundMinimumGapTime);
			// Subtracting how late this tick ran keeps the following ticks on schedule instead of
			// letting frame delays pile up.
			NextTick = Time.time + NextTickGap - showTime;

			AudioManager.Instance.playSound(PreBlowUpTickingSound);
		}
	}

    /// <summary>
    /// Rearms the object by restarting the lifetime clock and hiding both circles. Tick and
    /// collision-sound state are cleared by explode, not here.
    /// </summary>
    public void reset() {
		_hasExploded = false;
		_lifeStart = Time.time;
		_lineRadius = 0;

		// if we have a trigger the explosion will be active after we trigger it
		if(triggerOnCollision) {
			_isActive = false;
        } else {
			_isActive = true;
		}
		if(_lineRenderer) {
			_lineRenderer.enabled = false;
		}
		if(lifeLineRenderer) {
			lifeLineRenderer.enabled = false;
		}
	}
	
	public void explode() {
		// Stops a second explosion within one activation, for example when Update and a collision
		// both call explode.
		if(_hasExploded) {
			return;
		}
		_hasExploded = true;

        if(cameraShakeStrength > 0) {
			
			// Requires an object tagged MainCamera with a CameraFollow component whenever shaking
			// is enabled.
			GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>().shake(0.25f, cameraShakeStrength, gameObject.transform.position);
		}
		// spawn explosion particles
		if(explodeEffect != PoolIds.POOLED_UNNASSIGNED && isPoolCreated)
        {
            GameObject effectGO = ListConfig<PoolSpecs, PoolIds>.getFromPool(explodeEffect);

            if (effectGO != null)
            {
                effectGO.transform.position = transform.position + Vector3.up * 0.2f;

                // Scaled to the explosion's diameter, so dmgRadius 3 gives scale 6.
                if (scaleExplodeEffect)
                    effectGO.transform.localScale = Vector3.one * dmgRadius * 2;
            } 
		}

		var targetObjects = LevelInfo.Instance.getObjectsInArea(transform.position, dmgRadius);
		foreach(ObjectInfo t in targetObjects) {
			// Objects without a HealthHandler stay damaging and still get the status effect.
			// Objects whose type is not in targetTypes get neither damage nor effect.
			bool damaging = true;
			if(t.healthHandler) {
                if (Utils.isHealthTypeInArray(t.healthHandler.type, targetTypes)) {
					// don't damage neutrals
                    var dmgVec = (t.obj.transform.position - transform.position).normalized;
                    var dmgTmp = dmg;

                    // reduce damage taken by friendlies if its friendly fire
                    if (t.healthHandler.type == HealthType.TYPE_FRIENDLY) {
                        dmgTmp *= 1f - friendlyFireReduction;
                    }
                    // Knockback points away from the explosion centre and is scaled by 1000.
                    t.healthHandler.getHit(
                        dmgVec * 1000,
                        dmgTmp,
                        DamageType.TYPE_DEFAULT,
                        _owner,
                        isDamageFromGear,
                        sourceId
                    );
				} else {
					damaging = false;
				}
			}
			if(t.statusEffectHandler) {
				if(damaging) {
                    t.statusEffectHandler.applyStatusEffect(
                        effect,
                        effectDuration,
                        dps: effectDps,
                        attacker: _owner
                    );
				}
			}
		}
		if(soundEffect != SoundIds.SOUND_NONE) {
            AudioManager.Instance.playSoundAttenuated(soundEffect, this.transform);
		}

		FirstCollisionTookPlace = false;
		OnCollisionSoundWasPlayed = false;
		NextTick = 0;
		NextTickGap = 0;

        // The object is deactivated, not destroyed, and reset must clear _hasExploded before it
        // can explode again.
        gameObject.SetActive(false);
	}

	/// <summary>
	/// The owner is passed as the attacker of every hit and status effect, and it stays null if
	/// never assigned.
	/// </summary>
	public void assignOwner(GameObject owner) {
		_owner = owner;
	}

	/// <summary>
	/// Any bullet hit makes this object explode at its own position; the target argument is not
	/// used.
	/// </summary>
	public override void react (GameObject target) {
		// self destruct
		explode();
	}

	protected virtual void OnCollisionEnter(Collision collision) {
		// Collisions with Player-tagged objects are ignored entirely: there is no activation,
		// sound or tick scheduling.
		if (collision.gameObject.CompareTag("Player")) {
			return;
		}

        if(triggerOnCollision && !_isActive) {
            _isActive = true;
            _lifeStart = Time.time;
        }
		if (OnCollisionSoundId != SoundIds.SOUND_NONE) {
			// The sound plays on every collision unless CollisionSoundPlayerOnFirstCollisionOnly
			// is set, in which case it plays once per activation.
			if (!OnCollisionSoundWasPlayed || !CollisionSoundPlayerOnFirstCollisionOnly) {
				var playCollisionSound = true;
				if (CollisionSoundPlayerOnFirstCollisionOnly && OnCollisionSoundWasPlayed) {
					playCollisionSound = false;
				}
				if(playCollisionSound) {
					AudioManager.Instance.playSound (OnCollisionSoundId);
					OnCollisionSoundWasPlayed = true;
				}
			}
		}
		// The first collision schedules the first tick. NextTickGap is still 0 at that point, so
		// the tick fires on a following frame.
		if (!FirstCollisionTookPlace) {
			NextTick = Time.time + NextTickGap;
			FirstCollisionTookPlace = true;
		}
		// Exploding last lets explode clear the collision and tick state for the next pooled use.
		if(explodeOnCollision) {
            explode();
		}
	}
	
}
