/*
 * Adds a charged laser strike to a piloted mech. Update starts it when the attack handler is idle,
 * has a target and reports a current angle below 2.5, and the cooldown has passed. The strike
 * locks the target's current position, freezes attack and movement, and grows a beam and a ring
 * there over laserAttackDelay seconds. It then spawns a pooled explosion at that spot. While the
 * laser runs, base.Update is skipped, so death is checked here as well.
 */
using UnityEngine;

public class BigMechAI : PilotedMechAI {


    public float laserAttackCooldown;
    public float laserAttackDelay;
    public PoolIds laserExplosion;
    public LineRenderer primaryLineRenderer;
    public LineRenderer secondaryLineRenderer;
    public int secondaryLinePoints;

    /// <summary>
    /// Has a value only while _laserAttackActive is true; Update reads .Value under that flag.
    /// </summary>
    private Vector3? _laserTarget;
    /// <summary>
    /// Start time of the running laser while active, end time of the last one otherwise, so the
    /// cooldown counts from when the previous laser finished.
    /// </summary>
    private float _laserStamp;
    private bool _laserAttackActive;

    private bool isPoolCreated;

    private ShootingHandler _shootingHandler;

    protected override void Start() {
        base.Start();

        primaryLineRenderer.gameObject.SetActive(true);
        secondaryLineRenderer.gameObject.SetActive(true);

        primaryLineRenderer.positionCount = 2;
        primaryLineRenderer.enabled = false;

        secondaryLineRenderer.positionCount = secondaryLinePoints + 1;


        _shootingHandler = GetComponent<ShootingHandler>();

        if (!isPoolCreated) {
            PoolSpecs poolSpant = ListConfig<PoolSpecs, PoolIds>.getSpecs(laserExplosion);
            poolSpant.poolSize = poolSpant.initialPoolSize;

            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(poolSpant);

            isPoolCreated = true;
        }
        if (isPoolCreated) {
            GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(laserExplosion);
            explosion.SetActive(false);
        }

    }

    private void startLaserAttack() {
        _laserAttackActive = true;

        // Rotate towards target
        _attackHandler.rotatedTransform.LookAt(_attackHandler.getTarget().transform);
        _laserTarget = _attackHandler.getTarget().transform.position;

        // Disable attack
        stopAnimation();
        // Attack and movement stay disabled until endLaserAttack turns them back on.
        _attackHandler.enabled = false;

        _movementHandler.enabled = false;

        // Laser visual info
        primaryLineRenderer.enabled = true;
        primaryLineRenderer.SetPosition(0, _shootingHandler.bulletSpawn.position);
        primaryLineRenderer.SetPosition(1, _laserTarget.Value);

        secondaryLineRenderer.enabled = true;
    }

    private void endLaserAttack() {
        _laserStamp = Time.time;
        _laserAttackActive = false;
        _attackHandler.enabled = true;
        _movementHandler.enabled = true;

        primaryLineRenderer.enabled = false;
        secondaryLineRenderer.enabled = false;

        _laserTarget = null;
    }

    protected override void Update() {
        // Start laser attack
        if (!_attackHandler.isAttacking() && _attackHandler.getTarget() != null && Time.time - _laserStamp > laserAttackCooldown && _attackHandler.getCurrentAngle() < 2.5f) {
            startLaserAttack();
            _laserStamp = Time.time;
        }

        if (_laserAttackActive) {
            // With laserAttackDelay 2 and 1 second elapsed, this is 0.5, so the beam is 0.05 wide
            // and getCirclePoints gets 1.5.
            float percentageDelay = (Time.time - _laserStamp) / laserAttackDelay; // [0, 1]

            float width = percentageDelay * 0.1f;
            primaryLineRenderer.endWidth = primaryLineRenderer.startWidth = width;

            secondaryLineRenderer.SetPositions(Utils.getCirclePoints(_laserTarget.Value + Vector3.up * 0.25f,
                percentageDelay * 3f, secondaryLinePoints));

            // The explosion goes to the locked position, not where the target is now.
            if (Time.time - _laserStamp > laserAttackDelay && isPoolCreated) {
                GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(laserExplosion);
                explosion.transform.position = _laserTarget.Value;
                endLaserAttack();
            }

            if (_healthHandler.isDead()) {
                endLaserAttack();
                kill();
            }

        } else {
            base.Update();
        }
    }

    public override void reset() {
        base.reset();

        // Restarting the stamp makes a reset mech wait a full cooldown before its first laser.
        _laserStamp = Time.time;
        _laserAttackActive = false;

        primaryLineRenderer.enabled = false;
        secondaryLineRenderer.enabled = false;
    }


}
