/*
 * Drives one attacker's weapon. Each frame Update drops a dead or inactive target. When the fire
 * interval has passed, the target is in range (or forceFire was called) and the facing angle is
 * allowed, it plays the attack animation, records _attackStamp and starts delayedAttack, which
 * applies damage after the contact delay. LateUpdate turns rotatedTransform toward the target
 * while attacking or when keepRotated is set. Weapon stats come from the WeaponSpecs looked up by
 * weaponId in Start, and dmgModifier is rebuilt from difficulty and multiplayer scaling on every
 * reset.
 */
using System.Collections;
using UnityEngine;

public abstract class AttackHandler : MonoBehaviour, IResetable
{
    public WeaponIds weaponId;
    /// <summary>
    /// Loaded in Start via equipWeapon or lazily by getSpecs. isFiring treats null as not firing,
    /// while getRange, isInAttackRange and isAllowedAttackAngle read it directly.
    /// </summary>
    protected WeaponSpecs _specs;
    public float damageBase;
    public bool damageScalesWithDifficulty;
    public bool damageScalesInMultiplayer = true;

    [HideInInspector]
    [Tooltip("Used to increase damage. Mostly used to increase damage for different skills but can be also used to adjust damage values for different enemies without having to create a new weapon profile if the other stats are the same.")]
    public float dmgModifier;

    protected GameObject _attackTarget;
    protected MovementHandler _targetMovementHandler;
    private AttackTarget _targetAttackTarget;
    protected HealthHandler _targetHealthHandler;
    protected float _attackTargetColliderRadius;
    protected float _selfColliderRadius;

	//Callback function being called on attack
	[HideInInspector] public SimpleCallback attackCallback;

    [Tooltip("Optional animation to play.")]
    public AnimationClip attackAnimation;
    [Tooltip("How long should the attack animation be played until the actual attack happens")]
    [Range(0, 1)]public float attackContactDelay;
    [Tooltip("The object we should rotate towards the target we are attacking")]
    public Transform rotatedTransform;
    [Tooltip("If true, we'll keep ourselves rotated towards the target even if we are not attacking.")]
    public bool keepRotated;
    [Tooltip("How much we can rotate in a second. Melee attacks should be -1 or there'll be some strange behaviour")]
    public float maxAngleDelta;
    [Tooltip("If true, we'll attempt to rotate towards the position where target will be when our attack would hit. Only for ranged attacks.")]
    public bool accountForTargetMovement;
    [Tooltip("If true, attack animation will not be reset when new attack is started.")]
    public bool attackIsLooping;
    [Tooltip("How long is interval between attacks")]
    public float attackIntervalModifier = 1.0f;
    public float attackAnimationSpeed = 1.0f;
    public bool preventAttacks;
    public bool allowAttack = true;
    public SoundIds attackSound;
    public float attackSoundDelay;
    public Skill damageIncreaseSkill;
    /// <summary>
    /// Time.time of the last started attack. At -1 it lies in the past, so isFiring turns false
    /// once Time.time + 1 reaches the fire interval.
    /// </summary>
    protected float _attackStamp;

    protected Animation _animation;
    protected Vector3 _localForward;
    /// <summary>
    /// Length of the attack clip divided by playback speed. It stays 0 without an animation, which
    /// makes isAttacking in this class always false.
    /// </summary>
    protected float _attackDuration;
    protected float _contactDelay;
    protected float _currentAttackAngle;
    protected bool _isAttackStarted;
    protected float currentAttackDuration;

    private Collider _collider;
    private bool _forceFire;

    private string _attackAnimName;

    /// <summary>
    /// reset runs here so dmgModifier is ready before Start. The clip name is cached because Start
    /// and Update index the Animation component by name.
    /// </summary>
    protected virtual void Awake()
    {

        reset ();

        _attackAnimName = attackAnimation == null ? string.Empty : attackAnimation.name;
    }
    
    protected virtual void Start ()
	{
        _collider = GetComponent<Collider>();
        _selfColliderRadius = _collider.bounds.extents.x;

	    _forceFire = false;
        _animation = GetComponentInChildren<Animation>();
        if (attackAnimation != null && _animation == null)
        {
            Debug.LogWarning("Attack animation is set but cannot be played as the Animation component is missing.");
        }
        _attackStamp = -1f;
        equipWeapon(ListConfig<WeaponSpecs,WeaponIds>.getSpecs(weaponId));
        if (rotatedTransform != null)
        {
            _localForward = rotatedTransform.forward;
        }

        // Lead aiming is turned off for melee weapons.
        if(accountForTargetMovement && _specs.isMeleeAttack)
        {
            accountForTargetMovement = false;
        }

        if (attackAnimation && _animation != null)
        {
            _animation[_attackAnimName].speed = attackAnimationSpeed;
            // Example: a 1.2 s clip at speed 2 lasts 0.6 s, and an attackContactDelay of 0.5 puts
            // the damage 0.3 s after the attack starts.
            _attackDuration = _animation[_attackAnimName].length / attackAnimationSpeed;
            _contactDelay = _attackDuration * attackContactDelay;
        }
    }

    /// <summary>
    /// Example: damageBase 2, a difficulty multiplier of 1.5 and a multiplayer multiplier of 1.2
    /// give dmgModifier 3.6. Each multiplier stays 1 when its scaling flag is off or the session
    /// does not qualify, and a live event session takes its difficulty multiplier from the event
    /// instead of the global setting.
    /// </summary>
    private void initDamageModifier()
    {
        float difficultyMultiplier = 1f;
        if (damageScalesWithDifficulty)
        {
            if (GameData.Instance.isLiveEventSession())
            {
                difficultyMultiplier = GameData.Instance.getSessionLiveEvent().difficultyDamageMultiplier;
            }
            else
            {
                difficultyMultiplier = GameData.Instance.getDamageDifficultyMultiplier();
            }
        }

        float multiplayerMultiplier = 1f;
        if (damageScalesInMultiplayer && GameData.Instance.isMultiplayerSession())
        {
            multiplayerMultiplier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "MultiplayerDamageMultiplier", GameData.Instance.multiplayerEnemyDamageScale);
        }

        dmgModifier = damageBase * difficultyMultiplier * multiplayerMultiplier;
    }

    /// <summary>
    /// Returns the handler to an idle state for reuse: damage scaling is recomputed for the current
    /// session, the attack stamp is cleared and attacks are re-enabled.
    /// </summary>
    public virtual void reset ()
    {
        initDamageModifier();
        _attackStamp = -1f;
        preventAttacks = false;
        setTarget (null);
    }

    public float getAttackTimestamp ()
    {
        return _attackStamp;
    }

    public float getCurrentAngle ()
    {
        return _currentAttackAngle;
    }

    /// <summary>
    /// Multiplies the weapon's firerate in isFiring; subclasses can override it to change the
    /// interval.
    /// </summary>
    protected virtual float getFirerateModifier(){
        return attackIntervalModifier;
    }
    
    public virtual void enemyKilled()
    {}

    public virtual void enemyHit()
    {}

    public Vector3 getLocalForward()
    {
        return _localForward;
    }

    protected virtual void Update()
    {
        if (_attackTarget)
        {
            // Dropping a dead or deactivated target here keeps the rest of Update from attacking
            // or turning toward it.
            if(!_attackTarget.activeSelf || _targetHealthHandler.isDead())
            {
                setTarget (null);
            }
        }
        // -1 marks the angle as not measured this frame, so isAllowedAttackAngle refuses until the
        // branch below computes it.
        _currentAttackAngle = -1f;

        if(!preventAttacks){

            if (!isFiring ())
            {
                // && binds tighter than ||, so a pending forceFire skips both the range check and
                // allowAttack, though not preventAttacks or the fire interval. The flag stays set
                // until this branch is entered.
                if (isInAttackRange() && allowAttack || _forceFire)
                {
                    _forceFire = false;
                    // With no rotatedTransform or no target the angle stays 0, so the angle check
                    // always passes.
                    _currentAttackAngle = 0f;
                    if(rotatedTransform && _attackTarget)
                    {
                        // The angle is measured on the horizontal plane only, so height
                        // differences between attacker and target are ignored.
                        Vector2 targetVector = new Vector2(_attackTarget.transform.position.x - rotatedTransform.position.x,
                            _attackTarget.transform.position.z - rotatedTransform.position.z);
                        _currentAttackAngle = Vector2.Angle (targetVector, 
                            new Vector2 (rotatedTransform.forward.x, rotatedTransform.forward.z));
                    }

                    if (isAllowedAttackAngle ())
                    {
                        if (attackAnimation && _animation != null)
                        {
                            if(!attackIsLooping)
                            {
                                _animation[_attackAnimName].time = 0f;
                            }
                            _animation.Play (_attackAnimName);
                        }
                        StartCoroutine(delayedAttack());
                        _attackStamp = Time.time;

                        playAttackSound(false, 1f);
                    }
                }
            }
        }

        // currentAttackDuration only grows between attackStarted and attackEnded, which this class
        // never calls itself; subclasses drive that window.
        if (_isAttackStarted)
        {
            currentAttackDuration += Time.deltaTime;
        }
    }

    protected virtual void attackStarted()
    {
        if (!_isAttackStarted)
        {
            _isAttackStarted = true;
        }
    }

    protected virtual void attackEnded()
    {
        _isAttackStarted = false;
        currentAttackDuration = 0f;
    }

    public void forceFire()
    {
        _forceFire = true;
    }

    public bool isAllowedAttackAngle()
    {
        if (_currentAttackAngle < 0f)
        {
            return false;
        }
        // Ranged weapons must face within 2.5 degrees of the target, while melee weapons accept
        // anything under 90. Example: at 40 degrees a melee weapon attacks, but a ranged one waits
        // for LateUpdate to turn it.
        return _currentAttackAngle < 2.5f || (_specs.isMeleeAttack && _currentAttackAngle < 90f);
    }

    protected virtual void playAttackSound(bool Attenuation = false, float AttenuationPercentage = 1f)
    {
        if (attackSound != SoundIds.SOUND_NONE)
        {
            SoundSpecs sound = ListConfig<SoundSpecs, SoundIds>.getSpecs(attackSound);

            // With the default false, as Update calls it, the sound goes through
            // playSoundAttenuated at this transform. With true, the spec plays at the given
            // percentage. Both first wait attackSoundDelay seconds.
            if (!Attenuation)
            {
                StartCoroutine(PlaySoundAttenuatedDelayed(attackSoundDelay, attackSound, transform));
            }
            else
            {
                StartCoroutine(PlaySoundDelayed(attackSoundDelay, sound, false, AttenuationPercentage));
            }
        }
    }

    IEnumerator PlaySoundAttenuatedDelayed(float Delay, SoundIds ids, Transform target)
    {
        yield return new WaitForSeconds(Delay);
        AudioManager.Instance.playSoundAttenuated(ids, target);
    }

    IEnumerator PlaySoundDelayed(float Delay, SoundSpecs specs, bool IsLoop, float Att)
    {
        yield return new WaitForSeconds(Delay);
        AudioManager.Instance.playSound(specs, IsLoop, Att);
    }

    private void LateUpdate()
    {
        if (rotatedTransform && _attackTarget && (isAttacking() || keepRotated))
        {
            Vector3 targetForward = (_attackTarget.transform.position - rotatedTransform.position).normalized;

            if (accountForTargetMovement && _targetMovementHandler != null)
            {

            }

            // A negative maxAngleDelta snaps straight at the target, including any vertical tilt.
            // Otherwise the turn is flattened and limited to maxAngleDelta degrees per second; for
            // example, 180 at 50 frames a second is 3.6 degrees a frame.
            if (maxAngleDelta < 0f)
            {
                _localForward = targetForward;
            }
            else
            {
                targetForward.y = 0;
                _localForward = Vector3.RotateTowards(_localForward, targetForward, Mathf.Deg2Rad * Time.deltaTime * maxAngleDelta, 0f);
            }

            rotatedTransform.forward = _localForward;
        }

    }

     /// <summary>
     /// Caches the target's collider radius and components so per-frame checks avoid lookups, which
     /// means a non-null target must have a Collider. Clearing the target leaves those cached
     /// references as they were.
     /// </summary>
     public virtual void setTarget (GameObject target)
    {
        _attackTarget = target;
        if (target != null)
        {
            _attackTargetColliderRadius = _attackTarget.GetComponent<Collider>().bounds.extents.x;
            _targetMovementHandler = target.GetComponent<MovementHandler>();
            _targetAttackTarget = target.GetComponent<AttackTarget>();
            _targetHealthHandler = target.GetComponent<HealthHandler>();
        }
        if (rotatedTransform)
        {
            _localForward = rotatedTransform.forward;
        }
    }

    /// <summary>
    /// Hostile targets within weapon range are preferred, and neutral ones are searched only when
    /// no hostile is found. Returns null before Start has cached the collider or when there is no
    /// LevelInfo.
    /// </summary>
    public GameObject getClosestTarget()
    {
        if (LevelInfo.Instance != null && _collider != null) {
            GameObject target = LevelInfo.Instance.findClosestPriorityAdjusted(_collider.bounds.center, true, HealthType.TYPE_HOSTILE, getRange());
            if (target == null)
            {
                target = LevelInfo.Instance.findClosestPriorityAdjusted(_collider.bounds.center, true, HealthType.TYPE_NEUTRAL, getRange());
            }
            return target;
        }
        return null;
    }

    public void setClosestTarget()
    {
        setTarget(getClosestTarget());
    }

    public virtual GameObject getTarget ()
    {
        return _attackTarget;
    }

    public WeaponSpecs getSpecs ()
    {
        if (_specs == null) {
            _specs = ListConfig<WeaponSpecs,WeaponIds>.getSpecs(weaponId);
        }
        return _specs;
    }

    public virtual void equipWeapon (WeaponSpecs specs)
    {
        weaponId = specs.id;
        _specs = specs;
        setRange (specs.range);
    }

    /// <summary>
    /// Waits the contact delay, then rechecks the target against a looser distance. Example: range
    /// 5 and radii of 0.5 each start the attack under 6 units and still hit under 8.5. The callback
    /// fires whenever a target remains, even one out of reach.
    /// </summary>
    public virtual IEnumerator delayedAttack ()
    {
        yield return new WaitForSeconds(_contactDelay);

        // recheck the target
        if (_attackTarget) {
            if (Vector3.Distance (_attackTarget.transform.position, transform.position) < _specs.range * 1.5f + _attackTargetColliderRadius + _selfColliderRadius) {
                _attackTarget.GetComponent<HealthHandler>().getHit (Vector3.zero, getDamage() * dmgModifier, _specs.damageType, gameObject);
            }

            if (attackCallback != null)
            {
                attackCallback();
            }
        }
    }

    /// <summary>
    /// True only while the attack animation window since the last stamp is running, which is also
    /// when LateUpdate turns toward the target.
    /// </summary>
    public virtual bool isAttacking ()
    {
        if (_attackTarget == null)
        {
            return false;
        }

        return Time.time - _attackStamp < _attackDuration;
    }

    /// <summary>
    /// Example: firerate 2 with a modifier of 0.5 blocks a new attack for 1 s after each stamp.
    /// </summary>
    public bool isFiring ()
    {
        if (_specs == null)
        {
            return false;
        }
        return Time.time - _attackStamp < _specs.firerate * getFirerateModifier();
    }

    public virtual float getRange ()
    {
        return _specs.range;
    }

    public void setRange (float range)
    {
        _specs.range = range;
    }

    /// <summary>
    /// With a damage skill, the skill's upgraded value times the weapon's damageMultiplier replaces
    /// the weapon's flat damage.
    /// </summary>
    public float getDamage ()
    {
        if (damageIncreaseSkill == null)
        {
            return _specs.damage;
        }
        return GameData.Instance.getSkillValue (
            damageIncreaseSkill.Id, 0, GameData.Instance.getSkills().DamageIncreaseUpgrade) * _specs.damageMultiplier;
    }

    /// <summary>
    /// Distance is measured between pivots, so both collider radii (x extents of their bounds) are
    /// added to the weapon range.
    /// </summary>
    public virtual bool isInAttackRange ()
    {
        if (_attackTarget == null)
        {
            return false;
        }
        return (Vector3.Distance (transform.position, _attackTarget.transform.position) < _specs.range + _attackTargetColliderRadius + _selfColliderRadius);
    }

    public virtual bool isTargetingAllowed()
    {
        if(preventAttacks)
        {
            return false;
        }
        return true;
    }

    public bool isZeroPriority()
    {
        return _targetAttackTarget == null || _targetAttackTarget.defaultPriority == 0;
    }

    private void onDestroy()
    {
        StopAllCoroutines();
    }
}
