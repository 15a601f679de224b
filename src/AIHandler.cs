/*
 * Runs one unit's behaviour every frame. It decides which of its sibling movement and attack
 * handlers are enabled, when to look for a new target, which animation plays, and when the unit
 * dies. Start connects the health handler's attacked callback to attackedBy, so a hit can pull
 * nearby units of the same health type onto the attacker. Update runs the spawn sequence once
 * (animation, pooled effect, optional sound) and keeps the decision logic locked until the spawn
 * animation ends. Animation goes either through legacy Animation clips or through an Animator's
 * bool parameters, chosen by isAnimationControllerActive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIHandler : MonoBehaviour, IResetable
{
	public bool isAnimationControllerActive;
	public AnimationClip run;
	public float runAnimationSpeed = 1.0f;
	public AnimationClip idle;
	public AnimationClip spawn;
	public SoundIds SpawnSoundEffect = SoundIds.SOUND_NONE;
	/// <summary>
	/// The spawn sound plays when a uniform roll in 0..1 is at or below this value, so 1 plays it
	/// on every spawn.
	/// </summary>
	[Range(0f, 1f)]
	public float SpawnSoundEffectProbability = 1.0f;
	public PoolIds spawnEffect;
	public EnemyIds enemyId;
	public bool isPlayerOwned;
	public float BossModeScaler = 2.5f;
	/// <summary>
	/// Priority of the current target. findTarget sets it from AttackTarget.defaultPriority (0 if
	/// the target has none), and attackedBy raises it. A unit only switches to an attacker whose
	/// attackerPriority is strictly greater.
	/// </summary>
	protected int _targetPriority;
	protected HealthHandler _healthHandler;
	protected AttackHandler _attackHandler;
	protected MovementHandler _movementHandler;
	protected StatusEffectHandler _statusHandler;
	protected Animation _animation;
	protected Collider _collider;
	protected Rigidbody _rigidBody;
	/// <summary>
	/// Unscaled transform height at which the BoxCollider's bottom sits at world y = 0; isGrounded
	/// multiplies it by localScale.y.
	/// </summary>
	protected float _groundedY;
	public SoundIds deathSound;
	protected bool _spawnPlayed;
	protected bool _spawnFinished;
	protected float _lastTargetCheckStamp;
	/// <summary>
	/// While true, Update skips the handler enabling and retargeting logic. The spawn sequence and
	/// lockInternalState set it.
	/// </summary>
	protected bool _lockInternalState;
	Animator currentAnimator;
	Coroutine _stateRoutine;

	/// <summary>
	/// Makes sure the spawn-effect pool is grown only once per component; Update only takes an
	/// effect from the pool when this is set.
	/// </summary>
	bool isPoolCreated;

	protected virtual void Awake()
	{
		_rigidBody = GetComponent<Rigidbody>();
		// The Animator is looked up on both paths; on the legacy path it is disabled so only the
		// Animation component drives the model.
		if (isAnimationControllerActive)
		{
			currentAnimator = GetComponentInChildren<Animator>();
		}
		else
		{
			currentAnimator = GetComponentInChildren<Animator>();
			if (!!currentAnimator)
			{
				currentAnimator.enabled = false;
			}
		}

	}

	protected virtual void OnEnable()
	{
		if (_rigidBody != null)
		{
			// Lets a re-enabled unit fall again; Update re-freezes Y once isGrounded holds.
			_rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
		}
		// Example: size.y 2 and center.y 0.5 give 2 * 0.5 - 0.5 = 0.5, the pivot height at which
		// the box bottom touches y = 0.
		_groundedY = GetComponent<BoxCollider>().size.y * .5f - GetComponent<BoxCollider>().center.y;
	}

	protected virtual void Start()
	{
		_healthHandler = GetComponent<HealthHandler>();
		if (!!_healthHandler)
		{
			_healthHandler.attackedCallback = attackedBy;
		}
		_attackHandler = GetComponent<AttackHandler>();
		_movementHandler = GetComponent<MovementHandler>();
		_statusHandler = GetComponent<StatusEffectHandler>();
		_animation = GetComponentInChildren<Animation>();
		_collider = GetComponent<Collider>();
		
		if (!!_movementHandler && !!run && !isAnimationControllerActive) 
		{
			// The Animation indexer needs the run clip to exist on the child Animation component.
			_animation [run.name].speed = runAnimationSpeed;
		}

		_lockInternalState = false;
		_lastTargetCheckStamp = 0;

		if(!isPoolCreated && spawnEffect != PoolIds.POOLED_UNNASSIGNED)
        {
			PoolSpecs Specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(spawnEffect);
			// The pool is grown by the spec's initial size the first time this unit starts.
			Specs.poolSize = Specs.initialPoolSize;
			ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(Specs);
			isPoolCreated = true;
        }
	}

	bool isGrounded()
    {
        Vector3 Position = transform.position;
        // The tolerance is tiny, so the unit counts as grounded only when it sits almost exactly
        // on the expected height. With _groundedY 0.5 and scale 2, y must lie within 0.0001 of
        // 1.0.
        return Mathf.Abs(Position.y - _groundedY * transform.localScale.y) < 0.0001f;
    }

	protected virtual void Update()
	{
		// A unit beyond ±1000 on y is killed through its health handler, so the death path runs on
		// a later frame. Without a health handler it is just deactivated.
		if (Mathf.Abs(transform.position.y) > 1000f)
		{
			if (!!_healthHandler)
			{
				_healthHandler.setHealth(0f);
				
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		// Y stays free only until the unit lands; after that it is frozen.
		if (_rigidBody != null && ((_rigidBody.constraints & RigidbodyConstraints.FreezePositionY) == 0))
		{
			if (isGrounded())
			{
				_rigidBody.constraints |= RigidbodyConstraints.FreezePositionY;
			}
		}
		if (!_healthHandler || !_healthHandler.isDead()) {			
			if (!_lockInternalState) {				
				
				if (_movementHandler && _movementHandler.movementVector != null) {
					_movementHandler.enabled = true;
				} else if (_attackHandler) {
					_attackHandler.enabled = true;
				}
				// While attacking, movement is switched off. A zero-priority attack lets movement
				// resume and still looks for a better target.
				if (_attackHandler && _attackHandler.isAttacking()) {
					if (_movementHandler) {
						_movementHandler.enabled = false;
					}
					if (_attackHandler.isZeroPriority()) {
						if (_movementHandler) {
							_movementHandler.enabled = true;
						}
						if (Time.time - _lastTargetCheckStamp > 0.5f) {
							findTarget();
						}
					}
				} else {
					if (_movementHandler) {
						_movementHandler.enabled = true;
					}
					// Retargeting is needed when the mover is idle with no target, or when the
					// attack target is gone, inactive, has its health handler disabled, or has no
					// health left. Checks are throttled to one per 0.5 s through
					// _lastTargetCheckStamp.
					if ((_movementHandler && _movementHandler.enabled && _movementHandler.movementVector == null &&
						!_movementHandler.hasTarget()) ||
							(_attackHandler && _attackHandler.enabled &&
							 (_attackHandler.getTarget() == null || !_attackHandler.getTarget().activeSelf ||
							 !_attackHandler.getTarget().GetComponent<HealthHandler>().enabled ||
							 _attackHandler.getTarget().GetComponent<HealthHandler>().getHealth() <= 0))) {
						if (Time.time - _lastTargetCheckStamp > 0.5f) {
							findTarget();
						}
					}
				}
			}			
		} else {
			kill();
		}
		// Runs once until reset clears _spawnPlayed.
		if (!_spawnPlayed) {
			// Start spawn...
			if (spawn != null && _animation != null) {
				AnimationClip spawnClip = _animation.GetClip(spawn.name);
				if (spawnClip != null) {
					_animation.Play(spawn.name);
				}
				// The lock and the disabled handlers keep the unit inert until the spawn animation
				// stops playing.
				_lockInternalState = true;
				if (!!_movementHandler) {
					_movementHandler.enabled = false;
				}
				if (!!_attackHandler) {
					_attackHandler.enabled = false;
				}
			}
			if (spawnEffect != PoolIds.POOLED_UNNASSIGNED && isPoolCreated) {
				ListConfig<PoolSpecs,PoolIds>.getFromPool(spawnEffect).transform.position = transform.position;
			}
			if (SpawnSoundEffect != SoundIds.SOUND_NONE)
			{
				float Prob = UnityEngine.Random.Range(0f, 1f);
				if (Prob <= SpawnSoundEffectProbability)
				{
					AudioManager.Instance.playSoundAttenuated(SpawnSoundEffect, transform);
				}
			}
			_spawnPlayed = true;
		} 
		if (_spawnPlayed && !_spawnFinished) {
			// With no Animation component the spawn finishes on the same frame it started.
			if (_animation == null || !_animation.isPlaying) {
				_spawnFinished = true;
				if (!!_movementHandler) {
					_movementHandler.enabled = true;
				}
				if (!!_attackHandler) {
					_attackHandler.enabled = true;
				}
				_lockInternalState = false;
			}
		} else if (_movementHandler && _movementHandler.enabled) {
			if (_movementHandler.hasReachedTarget() || !_movementHandler.hasTarget()) {
				if (idle != null && !isAnimationControllerActive) {
					_animation.Play(idle.name);
				}
				else if (isAnimationControllerActive)
                {
					currentAnimator.SetBool("IsWalking", false);
				}
			} else if (run != null && !isAnimationControllerActive) {
				_animation.Play(run.name);
			}
            else if (isAnimationControllerActive)
			{
				currentAnimator.SetBool("IsWalking", true);
			}
		} else if (_attackHandler && !_attackHandler.isAttacking()) {
			if (idle != null && !isAnimationControllerActive) {
				_animation.Play(idle.name);
			}
            else if (isAnimationControllerActive)
			{
				currentAnimator.SetBool("IsWalking", false);
			}
		}
	}

	/// <summary>
	/// On the Animator path this also disables the Animator; startAnimation undoes that.
	/// startAnimation does nothing for legacy clips.
	/// </summary>
	public void stopAnimation() {
		if (_animation != null && !isAnimationControllerActive) {
			_animation.Stop();
		}
        else if (isAnimationControllerActive)
		{
			currentAnimator.SetBool("IsStopped", true);
			currentAnimator.enabled = false;
		}
	}

	public void startAnimation()
	{
		if (isAnimationControllerActive)
		{
			currentAnimator.SetBool("IsStopped", false);
			currentAnimator.enabled = true;
		}
	}

	/// <summary>
	/// Each call restarts the countdown, so the lock lasts time seconds from the latest call.
	/// </summary>
	public void lockInternalState(float time) {
		_lockInternalState = true;
		if (_stateRoutine != null) {
			StopCoroutine(_stateRoutine);
		}
		_stateRoutine = StartCoroutine(unlockState(time));
	}

	IEnumerator unlockState(float delay) {
		yield return new WaitForSeconds(delay);
		_stateRoutine = null;
		_lockInternalState = false;
	}

	/// <summary>
	/// Falls back to the pivot when there is no collider.
	/// </summary>
	protected Vector3 getCenter() {
		if (_collider) {
			return _collider.bounds.center;
		}
		return transform.position;
	}

#region State Machine Methods
	
	protected virtual void findTarget() {
		// The stamp is set before searching, so a search that finds nothing still counts toward
		// the 0.5 s throttle.
		_lastTargetCheckStamp = Time.time;
		GameObject priorityTarget = LevelInfo.Instance.findClosestPriorityAdjusted(getCenter(),
		                                                                           HealthType.TYPE_FRIENDLY);
		if (priorityTarget != null) {
			AttackTarget targetInfo = priorityTarget.GetComponent<AttackTarget>();
			if (targetInfo != null) {
				_targetPriority = targetInfo.defaultPriority;
			} else {
				_targetPriority = 0;
			}
			if (!!_attackHandler) {
				_attackHandler.setTarget(priorityTarget);
			}
			if (!!_movementHandler) {
				_movementHandler.setTarget(priorityTarget);
			}
		}
	}
	
	protected virtual void kill() {

		kill(true, true);
	}

	/// <summary>
	/// recordKill false lowers the enemy spawn count instead of recording a kill. The health
	/// handler's kill path is used when one exists; otherwise the object is deactivated.
	/// </summary>
	public virtual void kill(bool playDeathSound, bool recordKill)
	{

		if (isAnimationControllerActive)
		{
			currentAnimator.SetBool("IsDeath", true);
		}
		if (recordKill)
		{
			GameData.Instance.recordKill(enemyId, gameObject);
		}
		else
		{
			GameData.Instance.DecreaseEnemySpawnCount();
		}
		if (playDeathSound && deathSound != SoundIds.SOUND_NONE)
		{
			AudioManager.Instance.playSoundAttenuated(deathSound, transform);
		}
		if (!!_movementHandler)
		{
			_movementHandler.enabled = false;
			_movementHandler.setTarget(null);
		}
		if (!!_attackHandler)
		{
			_attackHandler.enabled = false;
			_attackHandler.StopAllCoroutines();
			_attackHandler.setTarget(null);
		}
		if (!!_healthHandler)
		{
			_healthHandler.kill();
			if (_healthHandler.isLastDamageFromPlayer && LevelController.Instance && LevelController.Instance.AIKillCallback != null)
			{
				LevelController.Instance.AIKillCallback();
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
		// Stopping the unlock coroutine here leaves _lockInternalState at whatever value it has.
		if (_stateRoutine != null)
		{
			StopCoroutine(_stateRoutine);
			_stateRoutine = null;
		}
	}

	/// <summary>
	/// Each AI of the same health type returned for the area joins in with a chance that shrinks
	/// with distance: it passes when a roll in 0..4 is at or above its distance. A neighbour at
	/// distance 1 passes about three times in four; one at 3 passes about once in four. It then
	/// retargets only if its priority is below the attacker's and it is not attacking.
	/// </summary>
	protected virtual void attackedBy(GameObject attacker) {
		if (attacker == null) {
			return;
		}
		List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(transform.position, 4);
		for (int i = 0; i < objects.Count; i++) {
			if (objects[i].aiHandler == null || objects[i].healthHandler == null ||
			    objects[i].healthHandler.type != _healthHandler.type) {
			    continue;
			}
			if (Random.Range(0.0f, 4.0f) >= Vector3.Distance(objects[i].obj.transform.position, transform.position)) {
				AttackTarget attackInfo = attacker.GetComponent<AttackTarget>();
				int attackerPriority = (attackInfo != null) ? attackInfo.attackerPriority : 0;
				if (objects[i].aiHandler._targetPriority < attackerPriority) {
					if (objects[i].aiHandler._attackHandler == null || !objects[i].aiHandler._attackHandler.isAttacking()) {
						objects[i].aiHandler._targetPriority = attackerPriority;
						AttackHandler attackHandler = objects[i].aiHandler._attackHandler;
						if (!!attackHandler) {
							attackHandler.setTarget(attacker);
						}
						MovementHandler movementHandler = objects[i].aiHandler._movementHandler;
						if (!!movementHandler) {
							movementHandler.setTarget(attacker);
						}
					}
				}
			}
		}
	}

#endregion
	/// <summary>
	/// Clearing both spawn flags makes the next Update replay the spawn sequence, which locks the
	/// unit again. The legacy spawn clip is also started at once.
	/// </summary>
	public virtual void reset()
	{
		_spawnPlayed = false;
		_spawnFinished = false;
		if (_animation != null) {
			_animation.Stop();
			if (spawn != null) {
				AnimationClip spawnClip = _animation.GetClip(spawn.name);
				if (spawnClip != null) {
					_animation.Play(spawn.name);
				}
			}
		}
		if (_stateRoutine != null) {
			StopCoroutine(_stateRoutine);
		}
		_stateRoutine = null;
	}

}
