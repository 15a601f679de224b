/*
 * Controls a stationary turret built on a ShootingHandler. When the turret has no bar, Start
 * borrows a health bar element from LevelController and wires its fills. Update drops out-of-range
 * targets, eases a servo sound's pitch, and starts or stops a looping attack sound depending on
 * whether the turret can fire. LateUpdate spins the turret while it has no target, and OnDisable,
 * kill and reset stop the loop or hide and show the bar.
 */
using UnityEngine;

public class TurretAI : AIHandler
{
    public HealthType targetType;
    public SoundIds attackSoundLoop;

    public HealthType[] explosionTargetTypes;
    [Range(0, 1)]
    [Tooltip("If damage is done to TYPE_FRIENDLY, this will adjust how much damage is reduced.")]
    public float explosionFriendlyFireReduction;
    public float explosionDamage;
    public float explosionRadius;
    public bool lockRotation = false;

    [Space(4)]
    [Header("Turret Mechanism Sounds")]
    public bool ActivateServoMechanismSound = false;
    public AudioSource ServoMovementAudioSourceRef;

    [Range(1f,3f)]
    public float ServoMechanismMovementPitchMultiplier;

    /// <summary>
    /// The servo source's pitch at Start; the pitch eases back to it whenever there is no target.
    /// </summary>
    private float _servoMechanismReferencePitch;
    private float _servoMechanismTargetPitch;
    
    public float idleRotationSpeed = 90;
    private ShootingHandler _shootingHandler;
    private AudioSource _audioSource;
    private HealthBarElement _element;
    private Vector3 _initialRotation;

    protected override void Start()
    {
        base.Start();

        _shootingHandler = GetComponent<ShootingHandler>();
        _initialRotation = _shootingHandler.rotatedTransform.forward;

        if (ActivateServoMechanismSound && ServoMovementAudioSourceRef != null)
        {
            _servoMechanismReferencePitch = ServoMovementAudioSourceRef.pitch;
        }

        // The turret borrows a bar only when it lacks its own, and OnDisable later hides that bar
        // while reset shows it again.
        if (_healthHandler.healthBarRoot == null || _healthHandler.healthbar == null)
        {
            _element = GameObject.Find("LevelController").GetComponent<LevelController>().requestHealthElement();
            // offset
            _element.offsetY = 125;
            PlayerSpawned spawner = GetComponent<PlayerSpawned>();
            if (spawner)
            {
                spawner.durationFill = _element.timerFill;
            }
            _element.assignOwner(gameObject);
            _healthHandler.healthbar = _element.healthFill;
            _healthHandler.healthBarRoot = _element.healthBase;
            _shootingHandler.reloadIndicator = _element.reloadFill;
            _shootingHandler.reloadIndicatorBase = _element.reloadBase;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!_shootingHandler.isInAttackRange())
        {
            _shootingHandler.setTarget(null);
        }
        
        // Stops the loop while the game is paused, meaning timeScale is 0 or less.
        if (_audioSource != null && Time.timeScale <= 0f)
        {
            _audioSource.Stop();
        }

        if (_shootingHandler != null &&
            ActivateServoMechanismSound &&
            ServoMovementAudioSourceRef != null)
        {
            // With no target the pitch returns to the reference. While firing, the last target
            // pitch stays, so the servo pitch rises only when a target exists and no shot is being
            // fired.
            if (_shootingHandler.getTarget() == null)
            {
                // No Target
                _servoMechanismTargetPitch = _servoMechanismReferencePitch;
            }
            else
            {
                if (!_shootingHandler.isFiring())
                {
                    // Target found
                    _servoMechanismTargetPitch = ServoMechanismMovementPitchMultiplier;
                }
            }

            // Lerping by deltaTime*10 closes about a sixth of the gap each frame at 60 fps, so the
            // pitch shifts smoothly over a fraction of a second.
            ServoMovementAudioSourceRef.pitch = Mathf.Lerp(ServoMovementAudioSourceRef.pitch,
                _servoMechanismTargetPitch, Time.deltaTime * 10f);
        }

        if (_shootingHandler.isInAttackRange() && !_shootingHandler.isReloading() &&
            _shootingHandler.isAllowedAttackAngle())
        {
            // The loop source is made once and kept in _audioSource, which marks the sound as
            // playing until the else branch stops and clears it.
            if (attackSoundLoop != SoundIds.SOUND_NONE && _audioSource == null)
            {
                _audioSource = ListConfig<SoundSpecs, SoundIds>.getSpecs(attackSoundLoop)
                    .getSource(ListConfig<SoundSpecs, SoundIds>.getSpecs(attackSoundLoop).sounds[0]);
                _audioSource.loop = true;
                AudioManager.Instance.playSound(_audioSource);
            }
        }
        else if (attackSoundLoop != SoundIds.SOUND_NONE && _audioSource != null)
        {
            _audioSource.Stop();
            _audioSource = null;
        }
    }

    private void LateUpdate()
    {
        if (_shootingHandler.getTarget() == null)
        {
            // Unlocked turrets always spin. Locked ones spin only until forward comes back within
            // a tiny squared distance of the starting direction, then they rest.
            if (!lockRotation || ( _shootingHandler.rotatedTransform.forward - _initialRotation ).sqrMagnitude > 0.001f)
            {
                _shootingHandler.rotatedTransform.Rotate(Vector3.up, idleRotationSpeed * Time.deltaTime);
            }
        }
        
    }

    private void OnDisable()
    {
        if (_audioSource != null)
        {
            _audioSource.Stop();
        }

        if (_element)
        {
            _element.gameObject.SetActive(false);
        }
    }

    protected override void kill()
    {
        base.kill();

        if (_audioSource != null)
        {
            _audioSource.Stop();
        }
    }

    /// <summary>
    /// Picks the closest target of targetType within attack range, measured from getCenter, through
    /// LevelInfo's priority-adjusted search.
    /// </summary>
    protected override void findTarget()
    {
        _attackHandler.setTarget(LevelInfo.Instance.findClosestPriorityAdjusted(
            getCenter(),
            true,
            targetType,
            _attackHandler.getRange()));
    }

    public override void reset()
    {
        base.reset();

        // Shows the borrowed bar and its health base again after OnDisable hid them.
        if (_element)
        {
            _element.gameObject.SetActive(true);
            _element.healthBase.SetActive(true);
        }
    }
}
