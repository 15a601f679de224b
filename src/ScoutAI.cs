/*
 * Controls a scout that wanders neutral and slow until it spots the player, then charges an alarm
 * before turning hostile. Every 0.2 seconds findTarget checks for the player inside a view cone
 * with a clear raycast, or else picks a random wander point. A sighting or a hit starts a timer
 * shown on the indicator fill. When the timer reaches scoutTimeSeconds an alarm plays, and
 * scoutingFinished makes the scout hostile and aggressive until reset restores the slow, neutral
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScoutAI : AIHandler
{
    public float scoutingAngle;
    public float scoutingDistance;
    public float scoutTimeSeconds;
    public GameObject scoutIndicator;
    public Image scoutIndicatorFill;
    public float healthIncreaseModifier;
    public int maxSpawnedSmallEnemyGroups;
    public float chanceToSpawnLargeEnemy;
    public SoundIds detectSound;
    public SoundIds alarmSound;
    
    private float _normalSpeed;
    private int _normalHealth;
    /// <summary>
    /// Time the scout spotted the player or was hit; -1 means not yet, and reset sets it back.
    /// </summary>
    private float _scoutedTimestamp;
    private bool _scoutingComplete = false;
    private GameObject _player;
    
    protected override void Start()
    {
        base.Start();
        _normalSpeed = _movementHandler.speed;
        _normalHealth = _healthHandler.getMaxHealth();

        // Normal speed and health are read first because reset uses them to slow the scout to a
        // third and restore health.
        reset();
    }

    protected override void Update()
    {
        base.Update();
        
        // Polls every 0.2 seconds only while no sighting has happened.
        if (_scoutedTimestamp < 0f && Time.time - _lastTargetCheckStamp > 0.2f)
        {
            findTarget();
        }

        if (_scoutedTimestamp > 0 && !_scoutingComplete)
        {
            // Full speed resumes once spotted. Progress is elapsed time over scoutTimeSeconds, so
            // with 4 seconds the fill shows 0.5 two seconds after spotting.
            _movementHandler.speed = _normalSpeed;
            var progress = (Time.time - _scoutedTimestamp) / scoutTimeSeconds;
            scoutIndicatorFill.fillAmount = progress;
            
            if (progress >= 1f)
            {
                AudioManager.Instance.playSoundAttenuated(alarmSound, transform);
                scoutingFinished();
            }
        }
    }

    protected void scoutingFinished()
    {
        _scoutingComplete = true;
        findTarget();

        if (_attackHandler)
        {
            _attackHandler.enabled = true;
        }
        
        // The scout turns hostile only here; before this it stays TYPE_NEUTRAL with attacks
        // disabled.
        _healthHandler.increaseMaxHealth(healthIncreaseModifier);
        _healthHandler.type = HealthType.TYPE_HOSTILE;
        TargetChaseHandler chaseHandler = GetComponent<TargetChaseHandler>();
        if (chaseHandler)
        {
            // Melee scouts close in to 1 unit and ranged ones hold at 7. Setting minDistance to -1
            // removes the 11 to 13 keep-away band that reset sets.
            if (_attackHandler && _attackHandler.getSpecs().isMeleeAttack)
            {
                chaseHandler.maxDistance = 1f;
            }
            else
            {
                chaseHandler.maxDistance = 7f;
            }
            chaseHandler.minDistance = -1f;
        }
        scoutIndicator.SetActive(false);
    }

    protected override void findTarget()
    {
        _lastTargetCheckStamp = Time.time;

        if (_player == null)
        {
            _player = GameObject.FindWithTag("Player");
        }

        if (!_scoutingComplete && _scoutedTimestamp < 0)
        {
            // look for player
            if (_player)
            {
                Vector2 diff;
                Vector3 playerPos = _player.transform.position;
                diff = new Vector2(playerPos.x - transform.position.x,
                    _player.transform.position.z - transform.position.z); 
                
                // Angle between the flat direction to the player and the flat forward vector; with
                // scoutingAngle 90 the player must be within 45 degrees to either side.
                var angle = Vector2.Angle(diff, new Vector2(transform.forward.x, transform.forward.z));
                
                if (angle < scoutingAngle / 2f)
                {
                    var direction = _player.transform.position - transform.position;
                    RaycastHit hit;
                    // The ray must hit the player itself within scoutingDistance, so any collider
                    // in between blocks detection.
                    if (Physics.Raycast(_collider.bounds.center, direction, out hit, scoutingDistance))
                    {
                        if (hit.collider.gameObject == _player)
                        {
                            _scoutedTimestamp = Time.time;
                            scoutIndicator.SetActive(true);
                            _movementHandler.movementVector = null;
                            _movementHandler.setTarget(_player);

                            AudioManager.Instance.playSoundAttenuated(detectSound, transform);
                        }
                    }
                }
            }
            
            // Heads for a point 15 to 29 units away on both x and z, since integer Range excludes
            // 30, each with a random sign.
            if (!_movementHandler.hasTarget())
            {
                _movementHandler.movementVector =
                    new Vector3(transform.position.x + UnityEngine.Random.Range(15,30) * Mathf.Sign(UnityEngine.Random.value - 0.5f),
                        transform.position.y,
                        transform.position.z + UnityEngine.Random.Range(15,30) * Mathf.Sign(UnityEngine.Random.value - 0.5f));
            }
        }
        else
        {
            base.findTarget();
        }
    }

    protected override void attackedBy(GameObject attacker)
    {
        base.attackedBy(attacker);

        if (attacker != null)
        {
            // A hit starts the alarm timer like a sighting does, but leaves the movement target
            // unset.
            if (_scoutedTimestamp < 0)
            {
                _scoutedTimestamp = Time.time;
                scoutIndicator.SetActive(true);
            }
        }
    }

    public override void reset()
    {
        _scoutedTimestamp = -1;
        if (_healthHandler)
        {
            _healthHandler.setMaxHealth(_normalHealth);
            _healthHandler.type = HealthType.TYPE_NEUTRAL;
        }

        scoutIndicatorFill.fillAmount = 0f;
        scoutIndicator.SetActive(false);

        _scoutingComplete = false;

        if (_movementHandler)
        {
            _movementHandler.speed = _normalSpeed / 3f;
            _movementHandler.setTarget(null);
        }
        TargetChaseHandler chaseHandler = GetComponent<TargetChaseHandler>();
        if (chaseHandler)
        {
            chaseHandler.minDistance = 11f;
            chaseHandler.maxDistance = 13f;
        }

        if (_attackHandler)
        {
            _attackHandler.enabled = false;
        }
    }
}
