/*
 * Adds a timed ranged lava attack and a delayed melee effect to the base AI. Every 0.2 seconds,
 * Update checks whether the attack handler's target is between the minimum and maximum range and
 * the cooldown has passed. If so, it disables movement and melee, plays the ranged animation,
 * faces the target, and starts a coroutine that launches a pooled projectile 0.65 seconds later.
 * Base Update and the melee effect tracking run only after lavaAttackAimationDuration has passed
 * since the last ranged attack. reset clears both timestamps so a reused golem is not held back by
 * old cooldowns.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Handler for all things AI
/// </summary>
public class LavaGolemAI : AIHandler {

    [Header("Melee Attack")]
    public GameObject meleeAttackFx;
    public float meleeAttackFxDelay = 0.75f;

    [Header("Ranged Attack")]
    public WeaponIds lavaAttackWeaponId;
    public AnimationClip lavaAttackAnimation;
    public Transform lavaAttackSpawn;
    public float lavaAttackMinDistance = 4.5f;
    public float lavaAttackMaxDistance = 12f;
    public float lavaAttackDelay = 3f;
    public float lavaAttackAimationDuration = 1f;
    public SoundIds RangeAttackSoundId = SoundIds.SOUND_NONE;
    [Range(0f, 1f)]
    public float RangeAttackSoundProbability = 1f;
    public float RangeAttackSoundDelay = 0f;

    private float _lavaAttackCheckTimestamp;
    private float _lavaAttackTimestamp;
    private WeaponSpecs _weaponSpecs;
    private bool _meleeAttackFxSpawned;
    private float _meleeAttackFxDistance;

    protected override void Start() {
        base.Start();
        // Sets the lava weapon's pool size from its specs and fills the pool before spawnBullet
        // draws from it.
        _weaponSpecs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(lavaAttackWeaponId);
        _weaponSpecs.poolSize = _weaponSpecs.initialPoolSize;
        ListConfig<WeaponSpecs, WeaponIds>.AddNewElementsToPool(_weaponSpecs);

        // Measures the effect's offset from the golem while it is still a child, then moves it
        // under the golem's parent so it stays where it is placed instead of following the golem.
        _meleeAttackFxDistance = Vector3.Distance(meleeAttackFx.transform.position, transform.position);
        meleeAttackFx.transform.parent = transform.parent;
    }

    protected override void Update() {
        if (!_lockInternalState && Time.time >= _lavaAttackCheckTimestamp) {
            _lavaAttackCheckTimestamp = Time.time + 0.2f;

            GameObject target = _attackHandler.getTarget();
            if (target) {
                // The cooldown counts from the last ranged attack, and no ranged attack starts
                // while a melee attack is in progress.
                if (Time.time >= _lavaAttackTimestamp + lavaAttackDelay
                    && !_attackHandler.isAttacking()) {
                    float sqrDistance = (target.transform.position - transform.position).sqrMagnitude;
                    // Squared limits avoid a square root: the defaults accept squared distances
                    // from 20.25 to 144, which is 4.5 to 12 units.
                    if (sqrDistance >= lavaAttackMinDistance * lavaAttackMinDistance
                        && sqrDistance <= lavaAttackMaxDistance * lavaAttackMaxDistance) {
                        // This timestamp also holds back base Update below for
                        // lavaAttackAimationDuration.
                        _lavaAttackTimestamp = Time.time;

                        //stop movement and attack
                        if (_movementHandler) {
                            // Movement and attack handlers are disabled and their targets cleared
                            // so neither acts during the ranged animation.
                            _movementHandler.enabled = false;
                            _movementHandler.setTarget(null);
                        }
                        if (_attackHandler) {
                            _attackHandler.enabled = false;
                            _attackHandler.StopAllCoroutines();
                            _attackHandler.setTarget(null);
                        }


                        //play animation
                        _animation.Play(lavaAttackAnimation.name);

                        //spawn bullet after a while
                        StartCoroutine(spawnBullet(target));

                        //look at target
                        transform.LookAt(target.transform);
                    }
                }
            }
        }

        // While the ranged animation plays, base Update is skipped entirely, for 1 second after
        // the attack with the default values.
        if (Time.time >= _lavaAttackTimestamp + lavaAttackAimationDuration) {
            base.Update();
            // _meleeAttackFxSpawned is set when a melee attack starts and cleared once attacking
            // stops, so each attack spawns the effect only once.
            if (_meleeAttackFxSpawned && !_attackHandler.isAttacking()) {
                _meleeAttackFxSpawned = false;
            }

            if (!_meleeAttackFxSpawned && _attackHandler.isAttacking()) {
                _meleeAttackFxSpawned = true;
                StartCoroutine(spawnMeleeAttackFx());
            }
        }
    }

    public override void reset() {
        base.reset();

        _lavaAttackCheckTimestamp = 0;
        _lavaAttackTimestamp = 0;
        meleeAttackFx.SetActive(false);
    }

    private IEnumerator spawnMeleeAttackFx() {
        yield return new WaitForSeconds(meleeAttackFxDelay);
        // After the delay, the effect is placed ahead of the golem's current facing at the
        // measured offset.
        meleeAttackFx.transform.position = transform.position + transform.forward * _meleeAttackFxDistance;
        meleeAttackFx.SetActive(true);
    }

    private IEnumerator spawnBullet(GameObject target) {
        yield return new WaitForSeconds(0.65f); //magic number, to be synchronized with the animation
        GameObject bullet = ListConfig<WeaponSpecs, WeaponIds>.getFromPool(lavaAttackWeaponId);
        bullet.transform.position = lavaAttackSpawn.position;
        bullet.SetActive(true);

        BulletHandler bulletHandler = bullet.GetComponent<BulletHandler>();
        // Damage scales with the attack handler's modifier; for example, 20 base damage at 1.5
        // gives 30.
        float damage = _weaponSpecs.damage * _attackHandler.dmgModifier;
        bulletHandler.init(_weaponSpecs.projectileSpeed, _weaponSpecs.bulletForce, damage, _weaponSpecs.damageType, _attackHandler, 0);
        bulletHandler.fireRate = lavaAttackDelay;

        // Aims at the target's position, raised to its collider's center height when it has a
        // collider.
        Vector3 targetDirection = target.transform.position;
        Collider collider = target.GetComponent<Collider>();
        if (collider)
            targetDirection.y = collider.bounds.center.y;

        bulletHandler.setTarget(targetDirection);

        if (RangeAttackSoundId != SoundIds.SOUND_NONE)
        {
            // The sound plays when the roll is at or below RangeAttackSoundProbability, so 0.3
            // plays on about 30% of attacks.
            float soundPlayProbability = Random.Range(0f, 1f);

            if (soundPlayProbability <= RangeAttackSoundProbability)
            {
                // This wait comes after the projectile is launched, so it only delays the sound.
                if (RangeAttackSoundDelay > 0f)
                    yield return new WaitForSeconds(RangeAttackSoundDelay);

                AudioManager.Instance.playSound(RangeAttackSoundId);
            }
        }
    }
}
