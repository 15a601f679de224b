/*
 * Drives a computer-controlled character that follows the object named "Player", fights nearby
 * hostiles, works on objectives and fires skills. Each Update runs the same steps in order.
 * setGhostAction may replace the current action, and useSkills fires skill slots whose timers and
 * conditions allow it. executeCurrentAction then runs the handler for _currentAction, which sets
 * or clears the movement target. Finally moveTowardsTarget steers toward that target using sphere
 * casts and the Pathfinder. Almost all timing is held in fields that store an absolute Time.time,
 * and a handler acts once Time.time passes that value.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds on TapToMove and uses its setTarget, movementVector, _controller, _attackHandler and
/// Move, but replaces moveTowardsTarget with steering that avoids obstacles.
/// </summary>
public class GhostMovementHandler : TapToMove
{
    /// <summary>
    /// The value held in _currentAction. IDLE is where most new decisions are made, and the other
    /// handlers return to it through finishCurrentAction, directly or via STAND.
    /// </summary>
    public enum AIAction
    {
        AI_ACTION_IDLE,
        AI_ACTION_STAND,
        AI_ACTION_ATTACK,
        AI_ACTION_MOVE_TOWARDS_PLAYER,
        AI_ACTION_RETREAT,
        AI_ACTION_RECON,
        AI_ACTION_DO_OBJECTIVE,
    }
    
    /// <summary>
    /// Chosen once at random in Start. MAX only bounds Random.Range, so a ghost gets one of the
    /// first three values. STAND waits inside the objective, while RECON and ALWAYS_MOVE walk to
    /// random points in the capture ring; ALWAYS_MOVE skips the pause at each point.
    /// </summary>
    public enum AICaptureObjectiveBehavior
    {
        AI_CAPTURE_BEHAVIOR_STAND,
        AI_CAPTURE_BEHAVIOR_RECON,
        AI_CAPTURE_BEHAVIOR_ALWAYS_MOVE,
        AI_CAPTURE_BEHAVIOR_MAX
    }
    
    public string ghostTag;
    /// <summary>
    /// Read only by initializeSkills, which runs inside Start, so setGhostLevel affects skill
    /// choice only if called before Start.
    /// </summary>
    private int _ghostLevel;
    /// <summary>
    /// _minDistance is where following the player stops; _maxDistance, and 1.5 times it, are where
    /// setGhostAction starts following again. Both are randomized per ghost in Start.
    /// </summary>
    private float _minDistance;
    private float _maxDistance;
    private GameObject _player;
    private HealthHandler _playerHealthHandler;
    private float _distanceToPlayer;
    private bool _active;
    private AIAction _currentAction;
    private float _reconNextTime;
    private Vector3 _reconTarget;
    private float _standTime;
    private Vector3 _moveTarget;
    private float _attackRetreatNextTime;
    private float _attackLosCheckNextTime;
    private float _retreatNextTime;
    /// <summary>
    /// Set for 3 seconds when the attack target leaves the line of sight during an attack. While it
    /// is set, setAttackAction clears the target and the idle handler looks for objectives even
    /// with enemies near.
    /// </summary>
    private bool _preventsAttacks;
    private float _preventsAttackEndTime;
    private float _nextThinkTime;
    /// <summary>
    /// Stuck detection: the anchor position of the current 2-second window, the largest squared
    /// distance from it seen so far, and when the window ends.
    /// </summary>
    private Vector3 _ghostStuckPosition;
    private float _ghostStuckPositionMaxSqrDiff;
    private float _ghostCheckStuckTime;
    private float _setTargetObjectiveNextTime;
    private Vector3 _currentObjectivePosition;
    /// <summary>
    /// True while the ghost walks to, or waits at, a random point around its objective;
    /// _objectiveReconNextTime is when that wait ends.
    /// </summary>
    private bool _objectiveReconAction;
    private float _objectiveReconNextTime;
    private Vector3 _objectiveReconTarget;
    private ObjectiveCircle[] _objectiveList;
    private GameObject _currentObjective;
    private GameObject _goalObjective;
    private GameObject _goalAttackTarget;
    private GameObject _beacon;
    private SkillSlot _turretSkillSlot;
    private SkillSlot _medkitSkillSlot;
    private SkillSlot _grenadeSkillSlot;
    private SkillSlot _orbitalStrikeSkillSlot;
    private SkillSlot _minefieldSkillSlot;
    /// <summary>
    /// A value of zero means the skill has not been armed yet. For the turret, orbital strike and
    /// minefield, the first check that qualifies only schedules a 0.5–3 s delay.
    /// </summary>
    private float _turretSkillUsageNextTime;
    private float _medkitSkillUsageNextTime;
    private float _grenadeSkillUsageNextTime;
    private float _orbitalStrikeSkillUsageNextTime;
    private float _minefieldSkillUsageNextTime;
    private bool _useTurret;
    private bool _useMedkit;
    private bool _useGrenade;
    private bool _useOrbitalStrike;
    private bool _useMinefield;
    private HealthHandler _healthHandler;
    private bool _disableSkills;
    private bool _isBossFight;
    private float _losCheckNextTime;
    private Collider _collider;
    private float _sphereCastRadius;
    /// <summary>
    /// Waypoints from the Pathfinder, and the destination they were computed for.
    /// </summary>
    private List<Vector3> _path;
    private Vector3 _pathDestination;
    /// <summary>
    /// The last non-zero turn angle from the obstacle probe, so later probes keep turning toward
    /// the same side.
    /// </summary>
    private float _freeRouteAngle;
    private Vector3 _movementDirection;
    private AICaptureObjectiveBehavior _captureBehavior;

    /// <summary>
    /// Order matters here: the collider must be fetched before the sphere radius is derived, and
    /// _healthHandler before skills are chosen. The method ends with a 1–1.5 s stand and
    /// activation.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        shootingMovementModifier = 1.0f;
        _collider = GetComponent<Collider>();
        // This is a quarter of the collider's world-space width times the local x scale. Example:
        // width 2 and scale 1 give a radius of 0.5.
        _sphereCastRadius = _collider.bounds.size.x / 4f * transform.localScale.x;
        _isBossFight = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());
        _objectiveList = FindObjectsOfType<ObjectiveCircle>();
        _minDistance = Random.Range(4f, 6f);
        _maxDistance = Random.Range(7f, 11f);
        // Integer Random.Range excludes its maximum, so the result is 0, 1 or 2.
        _captureBehavior = ((AICaptureObjectiveBehavior)Random.Range(0, (int)AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_MAX));
        var playerController = GetComponent<PlayerController>();
        playerController.setAutoTargeting(true);
        playerController.setShowingEndResults(false);
        _healthHandler = GetComponent<HealthHandler>();
        initializeSkills();
        transform.Find("ObjectiveIndicators").gameObject.SetActive(false);
        GetComponent<PlayerShootingHandler>().setAutoAttack(true);
        GetComponent<PlayerHealthHandler>().disableLowHPEffect();
        setStandAction(1f, 1.5f);
        activateGhost();
    }

    /// <summary>
    /// For each chosen skill, the shared pool for its specs is created if missing before a
    /// SkillSlot component bound to this object is added. A slot whose flag is false stays null, so
    /// useSkills checks the flag before touching it.
    /// </summary>
    private void createSkillPools()
    {
        if (_useTurret)
        {
            if (!ListConfig<SkillSpecs, SkillIds>.PoolExists(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_TURRET_BASIC)))
            {
                ListConfig<SkillSpecs, SkillIds>.AddNewElementsToPool(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_TURRET_BASIC));
            }
            _turretSkillSlot = gameObject.AddComponent<SkillSlot>();
            _turretSkillSlot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_TURRET_BASIC), gameObject);
        }
        if (_useMedkit)
        {
            if (!ListConfig<SkillSpecs, SkillIds>.PoolExists(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_HEALTH_PACK)))
            {
                ListConfig<SkillSpecs, SkillIds>.AddNewElementsToPool(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_HEALTH_PACK));
            }
            _medkitSkillSlot = gameObject.AddComponent<SkillSlot>();
            _medkitSkillSlot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_HEALTH_PACK), gameObject);
        }
        if (_useGrenade)
        {
            if (!ListConfig<SkillSpecs, SkillIds>.PoolExists(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_GRENADE)))
            {
                ListConfig<SkillSpecs, SkillIds>.AddNewElementsToPool(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_GRENADE));
            }
            _grenadeSkillSlot = gameObject.AddComponent<SkillSlot>();
            _grenadeSkillSlot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_GRENADE), gameObject);
        }
        if (_useOrbitalStrike)
        {
            if (!ListConfig<SkillSpecs, SkillIds>.PoolExists(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_AIR_STRIKE)))
            {
                ListConfig<SkillSpecs, SkillIds>.AddNewElementsToPool(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_AIR_STRIKE));
            }
            _orbitalStrikeSkillSlot = gameObject.AddComponent<SkillSlot>();
            _orbitalStrikeSkillSlot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_AIR_STRIKE), gameObject);
        }
        if (_useMinefield)
        {
            if (!ListConfig<SkillSpecs, SkillIds>.PoolExists(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_FRAG_MINEFIELD)))
            {
                ListConfig<SkillSpecs, SkillIds>.AddNewElementsToPool(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_FRAG_MINEFIELD));
            }
            _minefieldSkillSlot = gameObject.AddComponent<SkillSlot>();
            _minefieldSkillSlot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_FRAG_MINEFIELD), gameObject);
        }
    }

    private void initializeSkills()
    {
        // Only the five ids tested below turn into flags; any other id in the returned set has no
        // effect.
        var ghostSkills = GhostController.Instance.pickRandomSkills(_ghostLevel, 3);
        _useTurret = ghostSkills.Contains(SkillIds.PLAYER_SKILL_TURRET_BASIC);
        _useMedkit = ghostSkills.Contains(SkillIds.PLAYER_SKILL_HEALTH_PACK);
        _useGrenade = ghostSkills.Contains(SkillIds.PLAYER_SKILL_GRENADE);
        _useOrbitalStrike = ghostSkills.Contains(SkillIds.PLAYER_SKILL_AIR_STRIKE);
        _useMinefield = ghostSkills.Contains(SkillIds.PLAYER_SKILL_FRAG_MINEFIELD);
        createSkillPools();
    }
    
    /// <summary>
    /// Counts TYPE_HOSTILE entries among the objects LevelInfo reports in the area, and returns 0
    /// when there are none.
    /// </summary>
    private int getEnemyCountInArea(Vector3 areaOrigin, float areaRadius)
    {
        var enemyCount = 0;
        var objectInfos = LevelInfo.Instance.getObjectsInArea(areaOrigin, areaRadius);
        for (var i = 0; i < objectInfos.Count; i++)
        {
            if (objectInfos[i].healthHandler.type == HealthType.TYPE_HOSTILE)
            {
                enemyCount++;
            }
        }
        return enemyCount;
    }

    private int getEnemyCountInArea(float areaRadius)
    {
        return getEnemyCountInArea(transform.position, areaRadius);
    }

    /// <summary>
    /// Casts the ghost-sized sphere forward from the collider centre and returns the first object
    /// hit, or null if nothing is within maxDistance.
    /// </summary>
    private GameObject findObjectInLineOfSight(float maxDistance)
    {
        RaycastHit hitInfo;
        if (Physics.SphereCast(_collider.bounds.center, _sphereCastRadius, transform.forward, out hitInfo, maxDistance))
        {
            return hitInfo.transform.gameObject;
        }
        return null;
    }
    
    /// <summary>
    /// Tries up to maxIterations random horizontal directions within ±angle/2 of forward. It
    /// returns the first point whose full-length sphere cast hits nothing. Negative distances point
    /// backward: setRetreatAction(60, -10, -10) asks for a point 10 units behind, within ±30°.
    /// </summary>
    private Vector3 findDestinationPosition(float angle, float minDistance, float maxDistance, int maxIterations = 10)
    {
        RaycastHit hitInfo;
        var ghostOriginPosition = _collider.bounds.center;
        for (var i = 0; i < maxIterations; i++)
        {
            // Example: an angle of 180 rotates forward by a random amount between -90° and 90°.
            var relativeDestination = Quaternion.AngleAxis(Random.Range(-angle * 0.5f, angle * 0.5f), Vector3.up) * transform.forward * Random.Range(minDistance, maxDistance);
            relativeDestination.y = 0f;
            if (!Physics.SphereCast(ghostOriginPosition, _sphereCastRadius, relativeDestination, out hitInfo, relativeDestination.magnitude))
            {
                return ghostOriginPosition + relativeDestination;
            }
        }
        // If every try is blocked, the current position is returned. A recon or retreat toward it
        // ends almost at once, because the ghost is already within the 2 square-unit arrival
        // threshold.
        return transform.position;
    }

    public void activateGhost()
    {
        _active = true;
    }

    /// <summary>
    /// Movement is stopped before _active is cleared, because Update returns early once inactive
    /// and would never stop the ghost itself.
    /// </summary>
    public void deactivateGhost()
    {
        setTarget(null);
        _controller.Stop();
        _active = false;
    }

    public void disableSkills()
    {
        _disableSkills = true;
    }
    
    private void setMoveTowardsPlayerAction()
    {
        _currentAction = AIAction.AI_ACTION_MOVE_TOWARDS_PLAYER;
    }

    /// <summary>
    /// Clears the attack target so that the retreat is not interrupted by engaging again.
    /// </summary>
    private void setRetreatAction(float angle, float minDistance, float maxDistance)
    {
        _moveTarget = findDestinationPosition(angle, minDistance, maxDistance, 10);
        _attackHandler.setTarget(null);
        _currentAction = AIAction.AI_ACTION_RETREAT;
    }

    private void setReconAction(float angle, float minDistance, float maxDistance)
    {
        _reconTarget = findDestinationPosition(angle, minDistance, maxDistance, 10);
        _currentAction = AIAction.AI_ACTION_RECON;
    }

    private void setReconAction(Vector3 targetPosition)
    {
        _reconTarget = targetPosition;
        _currentAction = AIAction.AI_ACTION_RECON;
    }

    /// <summary>
    /// The cooldown's expiry is checked first so the block can lift. Every 0.5 s, the method checks
    /// whether a sphere cast within attack range hits the current target. If something else or
    /// nothing is hit, an ongoing attack is dropped and attacks are blocked for 3 s; a new attack
    /// is simply not started. Between checks, ATTACK is set without verification.
    /// </summary>
    private void setAttackAction()
    {
        if (Time.time > _preventsAttackEndTime)
        {
            _preventsAttacks = false;
        }
        if (_preventsAttacks)
        {
            _attackHandler.setTarget(null);
            return;
        }
        if (Time.time > _attackLosCheckNextTime)
        {
            _attackLosCheckNextTime = Time.time + 0.5f;
            if (findObjectInLineOfSight(_attackHandler.getRange()) != _attackHandler.getTarget())
            {
                if (_currentAction == AIAction.AI_ACTION_ATTACK)
                {
                    finishCurrentAction();
                    _preventsAttackEndTime = Time.time + 3f;
                    _preventsAttacks = true;
                    _attackHandler.setTarget(null);
                }
                return;
            }
        }
        _currentAction = AIAction.AI_ACTION_ATTACK;
    }

    /// <summary>
    /// Stores the absolute end time; ghostStandAction compares Time.time against it.
    /// </summary>
    private void setStandAction(float minStandTime, float maxStandTime)
    {
        _standTime = Time.time + Random.Range(minStandTime, maxStandTime);
        _currentAction = AIAction.AI_ACTION_STAND;
    }

    private void setObjectiveAction(GameObject objectiveObject)
    {
        _currentAction = AIAction.AI_ACTION_DO_OBJECTIVE;
        _currentObjective = objectiveObject;
    }

    private void finishCurrentAction()
    {
        _currentAction = AIAction.AI_ACTION_IDLE;
    }
    
    /// <summary>
    /// Example: if the ghost never gets more than 1 unit (squared distance below 1) from the anchor
    /// during a 2 s window, and is neither attacking nor standing, the action resets to IDLE so a
    /// new decision is made. The first call starts a window at once with a maximum of 0; Start's
    /// stand keeps that first frame from resetting.
    /// </summary>
    private void checkIfGhostIsStuck()
    {
        if (Time.time >= _ghostCheckStuckTime)
        {
            _ghostCheckStuckTime = Time.time + 2f;
            if (_ghostStuckPositionMaxSqrDiff < 1f && _currentAction != AIAction.AI_ACTION_ATTACK && _currentAction != AIAction.AI_ACTION_STAND)
            {
                finishCurrentAction();
            }
            _ghostStuckPosition = transform.position;
            _ghostStuckPositionMaxSqrDiff = 0f;
        }
        // Measured after any reset, so the distance is taken from the fresh anchor.
        var ghostPositionChange = (_ghostStuckPosition - transform.position).sqrMagnitude;
        if (ghostPositionChange > _ghostStuckPositionMaxSqrDiff)
        {
            _ghostStuckPositionMaxSqrDiff = ghostPositionChange;
        }
    }

    /// <summary>
    /// Priority order: a goal attack target overrides everything. Next, being at least
    /// 1.5×_maxDistance from the player forces following, unless the ghost is in recon, on an
    /// objective, or has a goal objective. Otherwise, when not retreating, it engages its current
    /// target, retreats when low on health, or follows beyond _maxDistance. Example: with
    /// _maxDistance 8, following is forced at 12 units.
    /// </summary>
    private void setGhostAction()
    {
        checkIfGhostIsStuck();
        if (_goalAttackTarget != null)
        {
            if (_attackHandler.getTarget() != _goalAttackTarget)
            {
                _attackHandler.setTarget(_goalAttackTarget);
            }
            if (_attackHandler.isInAttackRange())
            {
                setAttackAction();
            }
            else
            {
                setReconAction(_goalAttackTarget.transform.position);
            }
        }
        else if (_distanceToPlayer >= 1.5f * _maxDistance && _currentAction != AIAction.AI_ACTION_RECON && _currentAction != AIAction.AI_ACTION_DO_OBJECTIVE && _goalObjective == null)
        {
            setMoveTowardsPlayerAction();
        }
        else if (_currentAction != AIAction.AI_ACTION_RETREAT)
        {
            if (_attackHandler.getTarget() != null)
            {
                setAttackAction();
            }
            // Health below 33% during an attack triggers a retreat at most once every 3 s, to a
            // point 10 units behind within ±30°.
            if (_currentAction == AIAction.AI_ACTION_ATTACK && _healthHandler.getHealthPercentage() < 0.33f && Time.time > _retreatNextTime)
            {
                _retreatNextTime = Time.time + 3f;
                setRetreatAction(60f, -10f, -10f);
            }
            else if (_distanceToPlayer >= _maxDistance && _currentAction != AIAction.AI_ACTION_RECON && _currentAction != AIAction.AI_ACTION_STAND && _currentAction != AIAction.AI_ACTION_DO_OBJECTIVE && _goalObjective == null)
            {
                setMoveTowardsPlayerAction();
            }
        }
    }

    /// <summary>
    /// Each skill has its own cooldown and condition. In a boss fight, the enemy-count thresholds
    /// are skipped.
    /// </summary>
    private void useSkills()
    {
        if (_disableSkills)
        {
            return;
        }
        if (_useTurret && _currentAction == AIAction.AI_ACTION_ATTACK && Time.time > _turretSkillUsageNextTime && (_isBossFight || getEnemyCountInArea(15) >= 4))
        {
            // A zero timer is armed instead of fired, so the first turret use comes 0.5–3 s after
            // the conditions first hold.
            if (_turretSkillUsageNextTime == 0)
            {
                _turretSkillUsageNextTime = Time.time + Random.Range(0.5f, 3f);
            }
            else
            {
                _turretSkillUsageNextTime = Time.time + Random.Range(30f, 35f);
                _turretSkillSlot.activated();
            }
        }
        // There is no arming step here: the timer starts at 0, so the medkit fires the first time
        // health drops below 50%.
        if (_useMedkit && _healthHandler.getHealthPercentage() < 0.5f && Time.time > _medkitSkillUsageNextTime)
        {
            _medkitSkillUsageNextTime = Time.time + Random.Range(20f, 25f);
            _medkitSkillSlot.activated();
        }
        if (_useGrenade && _currentAction == AIAction.AI_ACTION_ATTACK && Time.time > _grenadeSkillUsageNextTime)
        {
            var target = _attackHandler.getTarget();
            if (target != null)
            {
                if (_isBossFight || getEnemyCountInArea(target.transform.position, 5f) >= 3)
                {
                    var unlocked = true;
                    // The grenade is held back for 15–25 s after an orbital strike. Example: a
                    // strike at 100 s with a 45 s cooldown sets the timer to 145, so grenades stay
                    // locked until 120. The 0.5–3 s arming delay minus 25 is already in the past,
                    // so arming never blocks grenades.
                    if (_useOrbitalStrike && Time.time < _orbitalStrikeSkillUsageNextTime - 25f)
                    {
                        unlocked = false;
                    }
                    if (unlocked)
                    {
                        _grenadeSkillUsageNextTime = Time.time + Random.Range(25f, 35f);
                        _grenadeSkillSlot.activated();
                    }
                }
            }
        }
        if (_useOrbitalStrike && _currentAction == AIAction.AI_ACTION_ATTACK && Time.time > _orbitalStrikeSkillUsageNextTime && (_isBossFight || getEnemyCountInArea(15f) >= 5))
        {
            if (_orbitalStrikeSkillUsageNextTime == 0)
            {
                _orbitalStrikeSkillUsageNextTime = Time.time + Random.Range(0.5f, 3f);
            }
            else
            {
                _orbitalStrikeSkillUsageNextTime = Time.time + Random.Range(40f, 50f);
                _orbitalStrikeSkillSlot.activated();
            }
        }
        if (_useMinefield && _currentAction == AIAction.AI_ACTION_ATTACK && Time.time > _minefieldSkillUsageNextTime && (_isBossFight || getEnemyCountInArea(9f) >= 5))
        {
            if (_minefieldSkillUsageNextTime == 0)
            {
                _minefieldSkillUsageNextTime = Time.time + Random.Range(0.5f, 3f);
            }
            else
            {
                _minefieldSkillUsageNextTime = Time.time + Random.Range(40f, 55f);
                _minefieldSkillSlot.activated();
            }
        }
    }

    /// <summary>
    /// Picks the hostile strictly closer than maxTargetDistance and nearest to the ghost, and makes
    /// it the attack target. The ghost attacks if it is in range; otherwise it recons toward the
    /// target's current position. Returns whether a target was found.
    /// </summary>
    private bool findNearbyTarget(float maxTargetDistance)
    {
        var sqrMaxTargetDistance = maxTargetDistance * maxTargetDistance;
        GameObject closestTarget = null;
        var objectInfos = LevelInfo.Instance.getObjectsInArea(transform.position, maxTargetDistance);
        for (var i = 0; i < objectInfos.Count; i++)
        {
            if (objectInfos[i].healthHandler.type == HealthType.TYPE_HOSTILE)
            {
                var sqrTargetDistance = (objectInfos[i].obj.transform.position - transform.position).sqrMagnitude;
                if (sqrTargetDistance < sqrMaxTargetDistance)
                {
                    sqrMaxTargetDistance = sqrTargetDistance;
                    closestTarget = objectInfos[i].obj;
                }
            }
        }
        if (closestTarget == null)
        {
            return false;
        }
        _attackHandler.setTarget(closestTarget);
        if (_attackHandler.isInAttackRange())
        {
            setTarget(closestTarget);
            setAttackAction();
        }
        else
        {
            setReconAction(closestTarget.transform.position);
        }
        return true;
    }

    /// <summary>
    /// Returns the parent of the first objective circle, in array order rather than by distance,
    /// that lies within the radius and whose parent handler is active and unfinished.
    /// </summary>
    private GameObject findNearbyObjective(float radius)
    {
        var sqrRadius = radius * radius;
        for (var i = 0; i < _objectiveList.Length; i++)
        {
            var objectiveHandler = _objectiveList[i].transform.parent.GetComponent<IObjectiveHandler>();
            if (objectiveHandler == null || !objectiveHandler.IsActive() || objectiveHandler.IsFinished())
            {
                continue;
            }
            if ((_objectiveList[i].transform.position - transform.position).sqrMagnitude < sqrRadius)
            {
                return _objectiveList[i].transform.parent.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// A goal objective is returned while it is active, kept while it is unfinished and inactive,
    /// and dropped once finished. With no goal but a beacon, the mission's current objective
    /// becomes the goal, yet this call still returns a nearby objective; the goal is used from the
    /// next call on.
    /// </summary>
    private GameObject findObjectiveToDo()
    {
        if (_goalObjective != null)
        {
            var objectiveHandler = _goalObjective.GetComponent<IObjectiveHandler>();
            if (objectiveHandler != null)
            {
                if (objectiveHandler.IsFinished())
                {
                    _goalObjective = null;
                }
                else if (objectiveHandler.IsActive())
                {
                    return _goalObjective;
                }
            }
        }
        else if (_beacon != null)
        {
            setGoalObjective(MissionController.Instance.getCurrentObjectiveGameObject());
        }
        return findNearbyObjective(17.5f);
    }

    /// <summary>
    /// Decisions run in this order: a help-the-player roll every 3 s when within 25 units; an
    /// objective when no enemy is within 10 units or attacks are blocked; a hostile within 17.5
    /// units; and otherwise a random recon every 2–4 s.
    /// </summary>
    private void ghostIdleAction()
    {
        if (Time.time >= _nextThinkTime)
        {
            if (_distanceToPlayer < 25f)
            {
                _nextThinkTime = Time.time + 3f;
                var enemyCount = getEnemyCountInArea(_player.transform.position, 7.5f);
                if (enemyCount >= 1)
                {
                    var healthPercentage = _healthHandler.getHealthPercentage();
                    var playerHealthPercentage = _playerHealthHandler.getHealthPercentage();
                    // Example: 3 enemies, player health 0.25 and own health 1 give 0.4 + 0.5 - 0 =
                    // 0.9. With 1 enemy, a player at full health and own health 0.25, the result
                    // is 0 + 0 - 0.25, so the ghost never helps.
                    var helpChance = Mathf.Min((enemyCount - 1) / 5f, 0.6f) + (1f - Mathf.Sqrt(playerHealthPercentage)) - (1f - Mathf.Sqrt(healthPercentage)) * 0.5f;
                    if (Random.value <= Mathf.Min(helpChance, 0.9f)) 
                    {
                        setMoveTowardsPlayerAction();
                        return;
                    }
                }
            }
        }
        if (getEnemyCountInArea(10) == 0 || _preventsAttacks)
        {
            var objectiveCircle = findObjectiveToDo();
            if (objectiveCircle != null)
            {
                setObjectiveAction(objectiveCircle);
                return;
            }
        }
        if (findNearbyTarget(17.5f))
        {
            return;
        }
        if (Time.time > _reconNextTime)
        {
            _reconNextTime = Time.time + Random.Range(2f, 4f);
            setReconAction(180f, 6f, 9f);
        }
    }

    /// <summary>
    /// Keeps the movement target cleared each frame until the stand time passes.
    /// </summary>
    private void ghostStandAction()
    {
        if (Time.time > _standTime)
        {
            finishCurrentAction();
            return;
        }
        setTarget(null);
    }

    /// <summary>
    /// Ends when there is no target. With 2 or more enemies within 6 units, the ghost retreats
    /// 4–5.5 units backward, at most once per 0.5–2 s. Otherwise the movement target is cleared so
    /// it holds still while LateUpdate allows shooting.
    /// </summary>
    private void ghostAttackAction()
    {
        if (_attackHandler.getTarget() == null)
        {
            finishCurrentAction();
            return;
        }
        if (Time.time > _attackRetreatNextTime && getEnemyCountInArea(6) >= 2)
        {
            _attackRetreatNextTime = Time.time + Random.Range(0.5f, 2f);
            setRetreatAction(60f, -5.5f, -4f);
        }
        setTarget(null);
    }

    /// <summary>
    /// Follows the player object until within _minDistance, then stands briefly. The action ends if
    /// the player is dead.
    /// </summary>
    private void ghostMoveTowardsPlayerAction()
    {
        if (_playerHealthHandler.isDead())
        {
            finishCurrentAction();
            return;
        }
        if (_distanceToPlayer > _minDistance)
        {
            setTarget(_player);
        }
        else
        {
            setStandAction(0.25f, 0.75f);
        }
    }

    private void ghostReconAction()
    {
        // A squared distance below 2 means within about 1.41 units.
        var sqrDistanceToReconTarget = (transform.position - _reconTarget).sqrMagnitude;
        if (sqrDistanceToReconTarget < 2f)
        {
            setStandAction(0.5f, 1.5f);
        }
        else
        {
            setTarget(_reconTarget);
        }
    }

    private void ghostRetreatAction()
    {
        var sqrDistanceToMoveTarget = (transform.position - _moveTarget).sqrMagnitude;
        if (sqrDistanceToMoveTarget < 2f)
        {
            finishCurrentAction();
        }
        else
        {
            setTarget(_moveTarget);
            _attackHandler.setTarget(null);
        }
    }

    /// <summary>
    /// Runs in two phases. While _objectiveReconAction is set, the ghost walks to a random guard
    /// point and waits there until _objectiveReconNextTime. Otherwise it heads to the beacon for a
    /// return-to-beacon objective, or approaches the objective and then guards it. The action ends
    /// when more than one enemy is within 9 units or the objective is finished.
    /// </summary>
    private void ghostDoObjective()
    {
        var objectiveHandler = _currentObjective.GetComponent<IObjectiveHandler>();
        if (_objectiveReconAction)
        {
            var objectiveReconDest = _objectiveReconTarget - transform.position;
            if (objectiveReconDest.sqrMagnitude < 1)
            {
                // Arrival zeroes the wait for ALWAYS_MOVE, so the check below passes at once and a
                // new point can be picked in the same call.
                _objectiveReconNextTime = _captureBehavior != AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_ALWAYS_MOVE ? _objectiveReconNextTime : 0f;
                setTarget(null);
            }
            if (Time.time < _objectiveReconNextTime)
            {
                return;
            }
            _objectiveReconAction = false;
        }
        if (_beacon != null && _currentObjective.GetComponent<IObjectiveHandler>().GetName() == "OBJECTIVE_RETURN_TO_BEACON")
        {
            setTarget(_beacon);
        }
        else
        {
            // _currentObjectivePosition is refreshed only every 0.25–1.25 s, when the ghost
            // re-targets the objective below.
            var objectiveDest = transform.position - _currentObjectivePosition;
            if (objectiveDest.sqrMagnitude < 1)
            {
                setTarget(null);
            }
            var sqrDistanceFromObjective = (transform.position - _currentObjective.transform.position).sqrMagnitude;
            var captureRange = objectiveHandler.GetCaptureRange();
            // Example: a capture range of 5 gives a guard radius of max(4, 2.75) = 4. Within 4
            // units the ghost counts as having arrived, and guard points lie 4–5 units from the
            // centre. A capture range of 3 or less never triggers wandering.
            var guardAroundRange = Mathf.Max(captureRange / 1.25f, 2.75f);
            if (sqrDistanceFromObjective < (guardAroundRange * guardAroundRange))
            {
                if (Time.time > _objectiveReconNextTime && captureRange > 3f)
                {
                    if (_captureBehavior != AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_STAND)
                    {
                        _objectiveReconNextTime = Time.time + Random.Range(2.5f, 4f);
                        // Rotates the objective's forward vector by a random yaw and scales it to
                        // a distance between the guard radius and the capture range.
                        var direction = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * _currentObjective.transform.forward * Random.Range(guardAroundRange, captureRange);
                        _objectiveReconTarget = _currentObjective.transform.position + direction;
                        setTarget(_objectiveReconTarget);
                        _objectiveReconAction = true;
                    }
                    else
                    {
                        setTarget(null);
                    }
                }
            }
            else if (Time.time > _setTargetObjectiveNextTime)
            {
                _setTargetObjectiveNextTime = Time.time + Random.Range(0.25f, 1.25f);
                _currentObjectivePosition = _currentObjective.transform.position;
                setTarget(_currentObjectivePosition);
            }
        }
        // Checked every call, even right after a new target has been chosen above.
        if (getEnemyCountInArea(9) > 1 || objectiveHandler.IsFinished())
        {
            finishCurrentAction();
        }
    }

    public void setGoalObjective(GameObject objectiveObject)
    {
        _goalObjective = objectiveObject;
    }
    
    public void setBeacon(GameObject beacon)
    {
        _beacon = beacon;
    }

    public void setGhostLevel(int ghostLevel)
    {
        _ghostLevel = ghostLevel;
    }

    /// <summary>
    /// While this is non-null, it overrides all other choices in setGhostAction.
    /// </summary>
    public void setGoalAttackTarget(GameObject attackTarget)
    {
        _goalAttackTarget = attackTarget;
    }

    private void executeCurrentAction()
    {
        switch (_currentAction)
        {
            case AIAction.AI_ACTION_IDLE:
                ghostIdleAction();
                break;
            case AIAction.AI_ACTION_STAND:
                ghostStandAction();
                break;
            case AIAction.AI_ACTION_ATTACK:
                ghostAttackAction();
                break;
            case AIAction.AI_ACTION_MOVE_TOWARDS_PLAYER:
                ghostMoveTowardsPlayerAction();
                break;
            case AIAction.AI_ACTION_RECON:
                ghostReconAction();
                break;
            case AIAction.AI_ACTION_RETREAT:
                ghostRetreatAction();
                break;
            case AIAction.AI_ACTION_DO_OBJECTIVE:
                ghostDoObjective();
                break;
        }
    }

    /// <summary>
    /// The health handler is cached here because the idle and follow logic read it every frame.
    /// </summary>
    public void setPlayer(GameObject player)
    {
        _player = player;
        if (_player)
        {
            _playerHealthHandler = _player.GetComponent<HealthHandler>();
        }
    }

    /// <summary>
    /// The object named "Player" is looked up every frame until found. After that the order is
    /// fixed: decide, use skills, run the action (which sets or clears the movement target), then
    /// move and aim.
    /// </summary>
    protected override void Update()
    {
        if (_player == null)
        {
            var player = GameObject.Find("Player");
            if (player == null)
            {
                return;
            }
            setPlayer(player);
        }
        if (_healthHandler.isDead() || !_active)
        {
            return;
        }
        _distanceToPlayer = (_player.transform.position - transform.position).magnitude;
        setGhostAction();
        useSkills();
        executeCurrentAction();
        moveTowardsTarget();
        lookAtTheNearestTarget();
    }
    
    protected override void LateUpdate()
    {
        base.LateUpdate();
        // Shooting is allowed only while the current action is ATTACK.
        GetComponent<PlayerShootingHandler>().setAllowAttack(_currentAction == AIAction.AI_ACTION_ATTACK);
    }

    /// <summary>
    /// movementVector is nullable; when it has no value, the controller stops and the drag and
    /// facing state is reset.
    /// </summary>
    protected override void moveTowardsTarget()
    {
        if (movementVector != null)
        {
            Move(findMovementDirection(movementVector.Value), true);
            return;
        }
        _controller.Stop();
        _draggingTime = 0f;
        _facingDirection = transform.forward;
        movementVector = null;
    }
    
    /// <summary>
    /// Returns a horizontal heading toward destination. The obstacle logic runs only every 0.2 s,
    /// and between checks the cached _movementDirection is returned. If the destination moved more
    /// than 1 unit from the one the path was built for, the direct heading replaces the cached one
    /// at once.
    /// </summary>
    private Vector3 findMovementDirection(Vector3 destination)
    {
        var ghostOriginPosition = _collider.bounds.center;
        var direction = new Vector3(destination.x - ghostOriginPosition.x, 0f, destination.z - ghostOriginPosition.z);
        var sqrDestinationChange = (_pathDestination - destination).sqrMagnitude;
        if (sqrDestinationChange > 1f)
        {
            _movementDirection = direction;
        }
        if (Time.time >= _losCheckNextTime)
        {
            _losCheckNextTime = Time.time + 0.2f;
            RaycastHit hitInfo;
            var directionMagnitude = direction.magnitude;
            // The cast stops 1 unit short, so a hit in the last unit before the destination does
            // not block the straight route.
            if (!Physics.SphereCast(ghostOriginPosition, _sphereCastRadius, direction, out hitInfo, directionMagnitude - 1f))
            {
                _movementDirection = direction;
                return _movementDirection;
            }
            // The path is rebuilt only when the destination moved or no waypoints remain.
            if (sqrDestinationChange > 1 || _path == null || _path.Count == 0)
            {
                _path = Pathfinder.Instance.findPath(ghostOriginPosition, destination);
                _pathDestination = destination;
            }
            if (_path != null && _path.Count > 0)
            {
                var pathDest = _path[0] - transform.position;
                if (pathDest.sqrMagnitude < 1f)
                {
                    // A waypoint within 1 unit counts as reached and is dropped.
                    _path.RemoveAt(0);
                }
            }
            if (_path != null && _path.Count >= 2)
            {
                // Example: if going via the second waypoint is shorter in total than going via the
                // first, the first is skipped.
                var pathChange1 = (transform.position - _path[0]).magnitude + (_path[0] - destination).magnitude;
                var pathChange2 = (transform.position - _path[1]).magnitude + (_path[1] - destination).magnitude;
                if (pathChange2 < pathChange1)
                {
                    _path.RemoveAt(0);
                }
            }
            if (_path != null && _path.Count > 0)
            {
                direction = new Vector3(_path[0].x - ghostOriginPosition.x, 0f, _path[0].z - ghostOriginPosition.z);
            }
            var hasSphereCast = Physics.SphereCast(ghostOriginPosition, _sphereCastRadius, direction, out hitInfo, 1f);
            // A clear 1-unit probe ahead forgets the remembered turn side.
            _freeRouteAngle = (!hasSphereCast) ? 0f : _freeRouteAngle;
            var directionOrMovementDirection = _freeRouteAngle == 0 ? direction : _movementDirection;
            var angle = 0f;
            for (var i = 0; i < 18; i++)
            {
                if (Physics.SphereCast(ghostOriginPosition, _sphereCastRadius, directionOrMovementDirection, out hitInfo, 1f))
                {
                    if (_freeRouteAngle == 0)
                    {
                        // Mathf.Sign(0) is 1, so the steps are -20, +40, -60, +80, and so on.
                        // Because each rotation applies to the already rotated vector, the net
                        // offsets alternate: -20°, +20°, -40°, +40°.
                        angle = (Mathf.Abs(angle) + 20f) * -Mathf.Sign(angle);
                    }
                    else
                    {
                        // Every step turns toward the remembered side, growing by 20° each time.
                        angle = (Mathf.Abs(angle) + 20f) * Mathf.Sign(_freeRouteAngle);
                    }
                    directionOrMovementDirection = Quaternion.AngleAxis(angle, Vector3.up) * directionOrMovementDirection;
                    continue;
                }
                _movementDirection = directionOrMovementDirection;
                // Stores the last step's angle, so the next blocked probe turns the same way.
                _freeRouteAngle = (angle == 0) ? _freeRouteAngle : angle;
                return _movementDirection;
            }
        }
        // Reached between checks, or when all 18 probes are blocked; in both cases the previous
        // heading is kept.
        return _movementDirection;
    }
}
