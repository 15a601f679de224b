/*
 * Boss action that fires NumberOfShots volleys, ShootInterval seconds apart, each a regular
 * polygon of pooled bullets around the boss. Every volley is grouped under a fresh BulletsParent
 * object and may be spun by an extra child object. That parent either follows the boss or, when
 * BulletsSpeed is positive, moves straight to a point near the target's predicted position. The
 * loop runs on LevelController and calls callActionEnded after the last volley; StopAction only
 * halts further volleys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletPatternShootAction")]
public class BulletPatternShootAction : BossAction {
    // Configurable variables
    public int PatternBulletsCount = 3;
    public float PatternRadius = 3.0f;
    public int PatternSidesCount = 3;
    public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;

    public int NumberOfShots = 4;
    public float BulletsSpeed = 6.0f;
    public float ShootInterval = 1.0f;
    public float BulletDamage = 6.0f;
    public float PatternStartingAngle = 0f;
    public bool StickToParent = false;
    public float PatternRotationSpeed = 0f;

    // Cached variables
    private GameObject bulletsPoolParent;
    private Coroutine bulletShootCoroutine;
    /// <summary>
    /// Holds only the latest volley, replaced on each shot while StickToParent is set.
    /// </summary>
    private List<GameObject> bulletsStickedToParent;
    private float scaledBulletDamage;

    /// <summary>
    /// Lays the polygon around the boss, turned by PatternStartingAngle plus the yaw from world
    /// forward to the target; with no target the boss stands in for it. A target due east (+x) with
    /// starting angle 0 gives 90 degrees.
    /// </summary>
    private List<GameObject> generateRegularPolygonBulletsPattern(GameObject parent, GameObject target = null) {
        target = target != null ? target : parent;
        float patternRelativeStartingAngle = PatternStartingAngle + Vector3.SignedAngle(Vector3.forward, target.transform.position - parent.transform.position, Vector3.up);

        List<GameObject> patternBullets = BulletPatternsGenerator.GenerateRegularPolygonBulletsPattern(parent.transform.position, PatternRadius, PatternSidesCount, PatternBulletsCount, patternRelativeStartingAngle, ProjectileId);
        for (int i = 0; i < patternBullets.Count; i++) {
            BulletHandler bulletHandler = patternBullets[i].GetComponent<BulletHandler>();
            bulletHandler.init(0.0f, 0.0f, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.GetComponent<AttackHandler>(), 0);
            // Ten seconds matches the TimedDestroy delay set on each volley's parent.
            bulletHandler.maxLife = 10f;
        }

        return patternBullets;
    }

    public override void Initialize() {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null) {
        // Fixed per action run; for example 6 damage with a multiplier of 1.5 gives 9.
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();

        bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
        // One WaitForSeconds is reused for every volley.
        WaitForSeconds actionIntervalDelay = new WaitForSeconds(ShootInterval);

        for (int currentShotNumber = 0; currentShotNumber < NumberOfShots; ++currentShotNumber) {
            // Create bullets pattern
            List<GameObject> patternBullets = generateRegularPolygonBulletsPattern(parent, target);

            // Create parent for all bullets
            GameObject patternBulletsParent = new GameObject("BulletsParent");
            patternBulletsParent.transform.position = parent.transform.position;

            // Rotate bullets step before going forward
            float initialRotation = Vector3.SignedAngle(Vector3.forward, LevelController.Instance.player.transform.position - parent.transform.position, Vector3.up);
            // Bullets are attached afterwards with world positions kept, so this turns the
            // parent's axes without moving them.
            patternBulletsParent.transform.Rotate(Vector3.up, initialRotation);

            // The pool container is looked up by name once and then cached.
            if (bulletsPoolParent == null) {
                bulletsPoolParent = GameObject.Find("PoolContainer_PoolIds");
            }

            TimedDestroy timedDestroyer = patternBulletsParent.AddComponent<TimedDestroy>();
            timedDestroyer.DestroyDelay = 10.0f;
            timedDestroyer.TargetParent = bulletsPoolParent;

            for (int i = 0; i < (patternBullets.Count); ++i) {
                patternBullets[i].transform.SetParent(patternBulletsParent.transform, true);
            }

            if (StickToParent) {
                FollowObjectPosition followComponent = patternBulletsParent.AddComponent<FollowObjectPosition>();
                followComponent.TargetTransform = parent.transform;
                bulletsStickedToParent = new List<GameObject>(patternBullets);
                // A death callback is added on every volley; when the boss dies, the stuck bullets
                // get a short life.
                parent.GetComponent<HealthHandler>().addOnDeathCallback(destroyBulletsStickedToParent);
            } else {
                // With BulletsSpeed 0 no mover is added and the volley stays where it was spawned.
                if (BulletsSpeed > 0f) {
                    GameObject shootTarget = target != null ? target : LevelController.Instance.player;
                    MovementHandler playerMovementHandler = shootTarget.GetComponent<MovementHandler>();
                    // The target must have a MovementHandler; its speed times direction serves as
                    // velocity for a first-order intercept from the stationary boss.
                    Vector3 shootInterceptPosition = ShootInterception.FirstOrderIntercept(parent.transform.position, Vector3.zero, BulletsSpeed, shootTarget.transform.position, playerMovementHandler.speed * playerMovementHandler.getDirectionVector());
                    Vector3 playerPosition = shootTarget.transform.position;
                    // A random blend between that lead point and the target's current position, so
                    // some volleys lead and some aim straight.
                    Vector3 shootInterceptTarget = Vector3.Lerp(shootInterceptPosition, playerPosition, Random.Range(0f, 1f));

                    LinearMovementHandler linearMovementHandler = patternBulletsParent.AddComponent<LinearMovementHandler>();
                    linearMovementHandler.speed = BulletsSpeed;
                    linearMovementHandler.setTarget(shootInterceptTarget);
                }
            }

            // Abs lets negative speeds spin the other way, while 0 skips the extra object.
            if (Mathf.Abs(PatternRotationSpeed) > 0f) {
                // Create spinning parent
                GameObject patternBulletsRotationParent = new GameObject("RotationParent");
                patternBulletsRotationParent.transform.position = parent.transform.position;
                patternBulletsRotationParent.transform.SetParent(patternBulletsParent.transform, true);

                for (int i = 0; i < (patternBullets.Count); ++i) {
                    patternBullets[i].transform.SetParent(patternBulletsRotationParent.transform, true);
                }

                CFX2_AutoRotate rotationComponent = patternBulletsRotationParent.AddComponent<CFX2_AutoRotate>();
                rotationComponent.speed = new Vector3(0, PatternRotationSpeed, 0);
            }

            yield return actionIntervalDelay;
        }

        // Not reached when StopAction halts the coroutine first.
        callActionEnded();
    }

    public override void AnimationEvent(string param) {
        return;
    }

    public override void StopAction() {
        if (bulletShootCoroutine != null) {
            LevelController.Instance.StopCoroutine(bulletShootCoroutine);
        }
    }

    private void destroyBulletsStickedToParent() {
        if (bulletsStickedToParent != null) {
            for (int i = 0; i < bulletsStickedToParent.Count; i++) {
                // Cuts remaining life to one second for the latest stuck volley.
                bulletsStickedToParent[i].GetComponent<BulletHandler>().maxLife = 1f;
            }
        }
    }
}
