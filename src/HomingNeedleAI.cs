/*
 * Steers a needle on a flat plane toward the nearest living hostile, and heads for a point near
 * the player when it has no target. FixedUpdate turns its heading toward the target at an angular
 * speed that grows while chasing, shrinks while the needle overlaps a trigger, and is re-rolled on
 * each trigger entry. Hostiles it enters take damage fixed at Awake from the damage skill. After
 * each entry it searches again, and a once-a-second coroutine started in OnEnable fills an empty
 * target.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class HomingNeedleAI : MonoBehaviour {

    public float AngularSpeed = 15f;
    public float Speed = 5f;
    public GameObject HitFxPrefab;
    public Skill DamageUpgrade;

    private Transform target;
    private Vector3 direction = Vector3.forward;
    private HealthHandler targetHealthHandler;
    private float currentAngularSpeed;
    /// <summary>
    /// Degrees per second added to the turn rate each second while chasing. OnTriggerStay subtracts
    /// four times this per second, floored at zero, so the needle turns less while overlapping
    /// something.
    /// </summary>
    private float angularSpeedIncrease = 160f;
    private ParticleSystem _hitFx;
    private float damage;

    private void Awake() {
        currentAngularSpeed = AngularSpeed;
        if (HitFxPrefab) {
            _hitFx = Instantiate(HitFxPrefab.gameObject).GetComponent<ParticleSystem>();
            _hitFx.gameObject.SetActive(false);
        }

        // Damage is read once here from the current DamageIncreaseUpgrade level.
        damage = DamageUpgrade.GetSkillValue(GameData.Instance.getSkills().DamageIncreaseUpgrade);
    }

    void OnTriggerEnter(Collider other) {
        HealthHandler otherHealthHandler = other.GetComponent<HealthHandler>();
        if (otherHealthHandler) {
            if (otherHealthHandler.type == HealthType.TYPE_HOSTILE) {
                otherHealthHandler.getHit(Vector3.zero, damage, DamageType.TYPE_DEFAULT, null, true);
                // Clearing a dead target lets findTarget below choose another; a living target may
                // also be replaced if a nearer hostile is found.
                if (otherHealthHandler.isDead()) {
                    target = null;
                }
                if (_hitFx) {
                    _hitFx.transform.position = transform.position;
                    _hitFx.time = 0;
                    _hitFx.gameObject.SetActive(true);
                    _hitFx.Play();
                }
            }
        }

        // Every trigger entry, hostile or not, re-rolls the turn rate to 40–120% of AngularSpeed,
        // which is 6 to 18 for the default of 15.
        currentAngularSpeed = AngularSpeed * UnityEngine.Random.Range(0.4f, 1.2f);
        findTarget();
    }

    void OnTriggerStay(Collider other) {
        currentAngularSpeed -= angularSpeedIncrease * 4 * Time.deltaTime;
        if (currentAngularSpeed < 0f) {
            currentAngularSpeed = 0f;
        }
    }

    private void findTarget() {
        // Looks within 5 units of the needle first, then within 12 units of the player. If both
        // searches fail, the previous target is kept.
        GameObject potentialTarget = getPotentialTarget(transform.position, 5);
        if (!potentialTarget) {
            if (LevelController.Instance.player)
                potentialTarget = getPotentialTarget(LevelController.Instance.player.transform.position, 12);
        }

        if (potentialTarget) {
            target = potentialTarget.transform;
            targetHealthHandler = target.GetComponent<HealthHandler>();
        }
    }

    IEnumerator searchForTarget() {
        while (true) {
            if (target == null) {
                findTarget();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Returns the closest active, living hostile to position among getObjectsInArea's results, or
    /// null when none qualifies.
    /// </summary>
    GameObject getPotentialTarget(Vector3 position, float maxDistance) {
        List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(position, maxDistance);
        GameObject potentialTarget = null;
        float minimumDistance = float.MaxValue;

        for (int i = 0; i < objectsInArea.Count; i++) {
            ObjectInfo objectInfo = objectsInArea[i];
            if (objectInfo.healthHandler != null) {
                if (objectsInArea[i].healthHandler.type == HealthType.TYPE_HOSTILE) {
                    if (objectsInArea[i].obj.activeSelf) {
                        if (objectsInArea[i].healthHandler.isDead() == false) {
                            float distance = Vector3.Distance(objectsInArea[i].obj.transform.position, position);
                            if (distance < minimumDistance) {
                                minimumDistance = distance;
                                potentialTarget = objectsInArea[i].obj;
                            }
                        }
                    }
                }
            }
        }

        return potentialTarget;
    }

    protected void FixedUpdate() {

        Move();
    }

    private void OnEnable() {
        // Unity stops coroutines when the object is deactivated, so each enable starts a fresh
        // search from no target.
        target = null;            
        StartCoroutine(searchForTarget());
    }

    private void Move() {
        Vector3 targetpos;
        // Without a living target, the needle heads for a point 2 units along world +Z from the
        // player, and its turn rate does not grow.
        if (target && targetHealthHandler.isDead() == false) {
            targetpos = target.position;
            currentAngularSpeed += angularSpeedIncrease * Time.deltaTime;
        } else {
            Vector3 playerPos = LevelController.Instance.player.transform.position;
            Vector3 playerOffset = Vector3.forward * 2;
            targetpos = playerPos + playerOffset;
        }

        Vector3 currentDirection = direction;
        Vector3 directionToTarget = (targetpos - transform.position).normalized;
        // Flattening after normalizing can leave a vector shorter than 1. With a magnitude delta
        // of 0, RotateTowards only turns direction, and the result is normalized again.
        directionToTarget.y = 0;
        // This is the turn limit for this step: 15 degrees per second over a 0.02 s step gives 0.3
        // degrees, about 0.0052 radians.
        float speedInRadians = currentAngularSpeed * Mathf.Deg2Rad * Time.deltaTime;

        Vector3 newDirection = Vector3.RotateTowards(
            currentDirection, 
            directionToTarget,
            speedInRadians, 0.0F);
        direction = newDirection.normalized;

        Vector3 newPosition = transform.position + direction * Time.deltaTime * Speed;
        // Height is pinned at 0.5 whatever the target's height; LookAt runs before the move so the
        // needle faces its direction of travel.
        newPosition.y = 0.5f;
        transform.LookAt(newPosition);

        transform.position = newPosition;
    }
}
