/*
 * Drives an allied robot that follows the player and fights what the player fights. Start loads
 * localized comments, raises health and damage from GameData, and keeps the robot kinematic for
 * 1.5 seconds. Each Update keeps the player as movement target and borrows the player's attack
 * target when its own is empty. It then lets findTarget switch once to the closest hostile, shows
 * occasional random comments, and triples speed while more than 20 units from the player.
 */
using UnityEngine;
using System.Collections;
using System;

public class RobotFriendController : AIHandler
{
    [Tooltip("If < 0 random comments are disabled")]
    public float commentDeltaTime;

    [Tooltip("Max value for random delay when comment is enable")]
    public float maxCommentRandomDelay;

    [Tooltip("Type here last ID's number, e.g.: 29")]
    public int LastIdNumber = 29;
    
    private AttackHandler _playerAttackHandler;
    private bool _allowRetargeting = false;

    private float _lastRandomComment;

    private String[] _randomComments;
    
    private float _baseSpeed;
    
    private bool _waitForCommentBeforeDelay = false;
    
    private string IdPrefix = "ROBO_COMMENTS_";

    IngameTextHandler _ingameText;
    GameObject _player;
    
    protected override void Start()
    {
        base.Start();

        _allowRetargeting = false;
        // Ids run from 0 to LastIdNumber inclusive, so 29 gives 30 strings, ROBO_COMMENTS_0
        // through ROBO_COMMENTS_29.
        _randomComments = new String[LastIdNumber+1];
        for (int i = 0; i <= LastIdNumber; i++)
        {
            _randomComments[i] = Localizer.text(IdPrefix + i);
        }
        _ingameText = GetComponent<IngameTextHandler>();

        _baseSpeed = _movementHandler.speed;
        HealthHandler health = GetComponent<HealthHandler>();
        health.setMaxHealth((int)(health.getMaxHealth() * (1f + GameData.Instance.robotHPBoost)));
        health.addOnDeathCallback(robotDied);
        
        AttackHandler attackHandler = GetComponent<AttackHandler>();
        attackHandler.dmgModifier += GameData.Instance.robotDamageBoost;
        
        spawnDelay();
    }

    private void spawnDelay()
    {
        // Grounded at y 0 and kinematic until spawnEnd runs, so physics leaves the robot in place
        // during the spawn delay.
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
        _rigidBody.isKinematic = true;
        StartCoroutine(spawnEnd(1.5f));
    }

    protected override void Update()
    {
        base.Update();

        if (_player == null)
        {
            _player = LevelController.Instance.player;
        }

        if (_attackHandler && !_attackHandler.isInAttackRange())
        {
            _attackHandler.setTarget(null);
        }
        
        if (!_movementHandler.hasTarget() && _player != null)
        {
            _movementHandler.setTarget(_player);
            _playerAttackHandler = _player.GetComponent<AttackHandler>();
        }

        if (_allowRetargeting && Time.time - _lastTargetCheckStamp > 0.5f)
        {
            findTarget();
        }

        // Borrowing the player's target opens one retargeting pass, and after the 0.5 second gate
        // findTarget may swap it for the closest priority-adjusted hostile.
        if (_attackHandler && _attackHandler.getTarget() == null)
        {
            _attackHandler.setTarget(_playerAttackHandler.getTarget());
            _allowRetargeting = true;
        }

        // COMMENTS
        if (_ingameText && !_waitForCommentBeforeDelay &&
            commentDeltaTime > 0 && Time.time - _lastRandomComment >
            UnityEngine.Random.Range(commentDeltaTime, commentDeltaTime + 3))
        {
            // The flag blocks new comments until showText ends. The threshold is redrawn every
            // frame between commentDeltaTime and commentDeltaTime+3 seconds, and 0 or less
            // disables comments.
            _waitForCommentBeforeDelay = true;
            StartCoroutine(showText());
        }
        // SPEED BOOST
        if (_player)
        {
            float dist = Vector3.Distance(transform.position, _player.transform.position);

            // Beyond 20 units the robot drops its target and moves at three times base speed to
            // catch up; closer than that it keeps base speed.
            if (dist > 20f)
            {
                // dont shoot if it's far away from player
                if (_attackHandler)
                {
                    _attackHandler.setTarget(null);
                }
                
                _movementHandler.speed = _baseSpeed * 3f;
            }
            else
            {
                _movementHandler.speed = _baseSpeed;
            }
        }
    }

    IEnumerator showText()
    {
        // The random wait comes before the stamp, so the next comment is timed from when this one
        // appears.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, maxCommentRandomDelay));
        _lastRandomComment = Time.time;
        _ingameText.showText(Utils.randomFromArray(_randomComments));

        _waitForCommentBeforeDelay = false;
    }

    protected override void findTarget()
    {
        _lastTargetCheckStamp = Time.time;
        if (!_attackHandler)
        {
            return;
        }

        // Retargets when there is no target in range or a retargeting pass is open, and either way
        // closes the pass.
        if (!(_attackHandler.getTarget() != null && _attackHandler.isInAttackRange()) ||
            _allowRetargeting)
        {
            _attackHandler.setTarget(
                LevelInfo.Instance.findClosestPriorityAdjusted(
                    transform.position,
                    false,
                    HealthType.TYPE_HOSTILE,
                    _attackHandler.getRange()));
            _allowRetargeting = false;
        }
    }

    protected override void attackedBy(GameObject attacker)
    {
    }

    public override void reset()
    {
        base.reset();
        
        // Restarting the comment clock holds back the first comment after a reset by at least
        // commentDeltaTime.
        _lastRandomComment = Time.time;

        var textHandler = GetComponent<IngameTextHandler>();
        if (textHandler)
        {
            textHandler.hideText();
        }
    }
    
    IEnumerator spawnEnd(float delay)
    {
        yield return new WaitForSeconds(delay);
        _rigidBody.isKinematic = false;
    }

    private void robotDied()
    {
        GameData.Instance.recordRobotDeath();
    }
}
