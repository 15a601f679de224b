/*
 * Runs a timed dash for the level's player. activate caches the player's components, blocks
 * attacks, tap-to-move and incoming damage, turns off the Player–Enemy and Ignore Raycast–Player
 * collisions, and picks a flat direction from the current movement or the facing. While the charge
 * time lasts, Update moves the character each frame and hits nearby targets of the listed health
 * types once each. A fresh hit briefly halts the dash and cuts its speed. When time runs out,
 * Update reverses these settings and disables the object. Update does nothing until activate has
 * set _started and cached the components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;

public class ChargeSkill : Activatable
{
    public float chargingTime;
    public float chargingSpeed;
    public float chargeDamage;
    public float chargeRadius;
    public float explosionRadius;
    public float explosionDamage;
    public GameObject explosionPrefab;
    public GameObject chargeParticlePrefab;
    /// <summary>
    /// Health types the charge damages. Objects whose handler type is not in this array are passed
    /// through without a hit.
    /// </summary>
    public HealthType[] punchTargetTypes;

    private ThirdPersonCharacter _controller;
    private AttackHandler _attackHandler;
    private HealthHandler _healthHandler;
    private TapToMove _tapToMoveHandler;

    /// <summary>
    /// Time the charge began. Update subtracts it from Time.time to decide whether the charge is
    /// still running.
    /// </summary>
    private float _timeOnStart = 0;
    /// <summary>
    /// Gates all of Update's charge logic. Only activate sets it, and it is cleared when the charge
    /// ends.
    /// </summary>
    private bool _started = false;

    /// <summary>
    /// Recreated by activate, so each target takes charge damage at most once per activation.
    /// </summary>
    private List<ObjectInfo> _alreadyHitTargets;

    /// <summary>
    /// Flat dash direction, with y removed and x and z multiplied by ten in activate.
    /// </summary>
    private Vector3 _movementVector;

    /// <summary>
    /// Read once at activation, so skill values that change mid-charge do not affect the running
    /// charge.
    /// </summary>
    private float _actualDamageToApply;
    private float _actualTimeToCharge;
    private GameObject _chargeParticleGameObject;

    /// <summary>
    /// Until Time.time reaches this, the character stands still instead of moving. Each hit pushes
    /// it 0.15 s ahead, giving a short stop on impact.
    /// </summary>
    private float _moveChargeTime;
    /// <summary>
    /// Speed factor for the dash. It is reset to 1 on activation and multiplied by 0.75 per slowing
    /// hit, so after two such hits it is 0.5625.
    /// </summary>
    private float _moveSpeed;

    /// <summary>
    /// The charge ends through Update's timer, so nothing happens here.
    /// </summary>
    public override void deactivate()
    {
    }

    public override Vector3[] getSpawnPosition()
    {
        return new Vector3[] { Vector3.zero };
    }

    public override void activate(float end)
    {

        // Components come from the level's player on each activation, not from this object.
        GameObject player = LevelController.Instance.player;
        _controller = player.GetComponent<ThirdPersonCharacter>();
        _attackHandler = player.GetComponent<AttackHandler>();
        _healthHandler = player.GetComponent<HealthHandler>();
        _tapToMoveHandler = player.GetComponent<TapToMove>();

        // Update reapplies both of these lines every frame while charging.
        _attackHandler.preventAttacks = true;
        _attackHandler.setTarget(null);
		_healthHandler.setGodMode(true);
        _tapToMoveHandler.setEnabled(false);
        _alreadyHitTargets = new List<ObjectInfo>();

        // These pairs stay off until Update's end branch turns them back on.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ignore Raycast"), LayerMask.NameToLayer("Player"), true);

        _movementVector = _controller.getMovementVector();

        // With no movement input, the dash follows the character's facing, converted to world
        // space.
        if (_movementVector == Vector3.zero)
        {
            _movementVector = _controller.gameObject.transform.TransformDirection(Vector3.forward);
        }

        // Scaling by (10, 0, 10) removes vertical movement. For example, a direction of (0, 0.2,
        // 1) becomes (0, 0, 10).
        _movementVector.Scale(new Vector3(10f, 0f, 10f));

        // The particle sits one unit above and one unit ahead of the player, faces backward, and
        // is parented so it follows the dash.
        _chargeParticleGameObject = Instantiate(chargeParticlePrefab, player.transform.position + player.transform.up +  player.transform.forward, Quaternion.LookRotation(-player.transform.forward));

        _chargeParticleGameObject.transform.parent = player.gameObject.transform;

        _actualDamageToApply = getDamage();
        _actualTimeToCharge = getChargingTime();

        _timeOnStart = Time.time;
        _started = true;
        _controller.m_Animator.SetFloat("Charge", 1);

        // Setting the stop time to now lets movement start on the first Update.
        _moveChargeTime = Time.time;
        _moveSpeed = 1;

        // The end passed to the base class is lengthened by the chargingTime field. Update's own
        // end test uses _actualTimeToCharge instead.
        base.activate(end+ chargingTime);

    }

    /// <summary>
    /// Looks up the Charge skill's value for the damage upgrade type through GameData, by the
    /// skill's Id.
    /// </summary>
    public float getDamage()
    {
        string skillId = GameData.Instance.getSkills().Charge.Id;
        return GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().DamageIncreaseUpgrade);
    }

    /// <summary>
    /// Same lookup as getDamage, but for the duration upgrade type.
    /// </summary>
    public float getChargingTime()
    {
        string skillId = GameData.Instance.getSkills().Charge.Id;
        return GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().DurationIncreaseUpgrade);
    }

    protected override void Update()
    {
        base.Update(); 

        if (_started)
        {
            // Charging continues while elapsed time is below the duration. With a 1.5 s duration
            // started at 10.0, it continues until Time.time reaches 11.5.
            if (_actualTimeToCharge > Time.time - _timeOnStart)
            {
                _attackHandler.preventAttacks = true;
                _attackHandler.setTarget(null);

                if (Time.time >= _moveChargeTime)
                {
                    // The step passed to Move is chargingSpeed × deltaTime × _moveSpeed. For
                    // example, speed 20, a 0.02 s frame and factor 0.75 give 0.3.
                    _controller.Move(_movementVector, false, false, true, chargingSpeed * Time.deltaTime * _moveSpeed);
                }
                else
                {
                    _controller.Stop();
                }

                // Objects within chargeRadius of the player are gathered every frame. The hit list
                // keeps repeat hits out.
                List<ObjectInfo> objsInArea = LevelInfo.Instance.getObjectsInArea(_controller.transform.position, chargeRadius);

                for (int i = 0; i < objsInArea.Count; i++)
                {
                    ObjectInfo info = objsInArea[i];
                    if (info.healthHandler)
                    {
                        ObjectInfo target = objsInArea[i];
                        if (Utils.isHealthTypeInArray(target.healthHandler.type, punchTargetTypes) && !_alreadyHitTargets.Contains(objsInArea[i]))
                        {
                            // The hit direction is the player's facing, not the dash vector, and
                            // the damage is the value read at activation.
                            objsInArea[i].healthHandler.getHit(_controller.transform.forward, _actualDamageToApply, DamageType.TYPE_DEFAULT, _controller.gameObject, true, "CHARGE");
                            _alreadyHitTargets.Add(objsInArea[i]);

                            // Only a hit landing after the previous pause slows the dash. Several
                            // targets struck in the same frame cost one 0.75 factor, because the
                            // first of them moves _moveChargeTime ahead.
                            if (Time.time >= _moveChargeTime)
                            {
                                _moveSpeed *= 0.75f;
                            }

                            _moveChargeTime = Time.time + 0.15f;
                        }
                    }
                }
            }
            else
            {
                // Reverses the attack lock, god mode, tap-to-move, animator value and collision
                // pairs set in activate, then disables the object until its next activation.
                DestroyImmediate(_chargeParticleGameObject);
                _started = false;
                _timeOnStart = 0;
                _healthHandler.setGodMode(false);
                _attackHandler.preventAttacks = false;
				_tapToMoveHandler.setEnabled(true);
                _controller.m_Animator.SetFloat("Charge", 0);

                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), false);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ignore Raycast"), LayerMask.NameToLayer("Player"), false);

                gameObject.SetActive(false);
            }
        }
    }
}
