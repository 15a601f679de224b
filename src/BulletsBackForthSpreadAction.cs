/*
 * Sweeps a stream of bullets from the boss's EyesLaser bone back and forth across an arc centred
 * on where the target stood when the action began. StartAction caches the animator and the bone,
 * scales the damage and launches the coroutine. The coroutine triggers the eyes animation on,
 * waits half a second, then spawns bullets at a steady rate so that BulletsCount are fired over
 * BulletsShootTime seconds, and finally triggers the animation off and reports the end.
 * createBullet places and aims each bullet and throttles the firing sound, whose timer is kept on
 * the asset across actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletsBackForthSpreadAction")]
public class BulletsBackForthSpreadAction : BossAction
{
    public int BulletsCount = 16;
    public float BulletsShootTime = 4;
    public PoolIds ProjectileId = PoolIds.POOLED_SMALL_BULLET;

    public float BulletsSpeedMin = 2.5f;
    public float BulletsSpeedMax = 4f;
    public float AngularSpread = 30;
    public float BulletsAngleDifference = 5;

    public float BulletSpawnDistance = 0.2f;
    public float BulletDamage = 6;

    public bool AlternateDirection = true;

    Coroutine bulletShootCoroutine;

    Animator animator;
    Transform eyesBone;

    public override void Initialize()
    {
        createPool(ProjectileId);
    }

    float scaledBulletDamage;

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        animator = parent.GetComponent<Animator> ();
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
        bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

        // The bone is looked up once and kept. The coroutine first uses it only after the
        // half-second wait, so setting it after StartCoroutine is early enough.
        if(eyesBone == null)
        {
            eyesBone = parent.transform.FindDeepChild("EyesLaser");
        }
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        // The aim point is captured once, so the sweep does not follow a moving target; unlike the
        // other spread actions, target must not be null here.
        Vector3 targetPosition = target.transform.position;

        int bulletsFired = 0;
        float currentAngle = -AngularSpread/2;
        // For example, 16 bullets over 4 seconds gives one bullet every 0.25 seconds.
        float singleBulletShootTime = BulletsShootTime / BulletsCount;
        float bulletTimer = 0;
        float angleDirectionMul = 1;

        // Speeds fall linearly from max to min: 16 bullets from 4 to 2.5 drop by 0.1 each, so the
        // first bullet flies at 4 and the last at 2.5.
        float speedDifference = (BulletsSpeedMax - BulletsSpeedMin) / (BulletsCount - 1);

        animator.SetTrigger("EyesShootOn");

        yield return new WaitForSeconds(0.5f);

        while (bulletsFired < BulletsCount)
        {
            bulletTimer += Time.deltaTime;

            if (bulletTimer > singleBulletShootTime)
            {
                // A long frame can spawn several bullets at once, and the remainder carries over
                // to keep the average rate; a 0.6 s timer at 0.25 s spawns two bullets and keeps
                // 0.1.
                int numBulletsToSpawn = (int)(bulletTimer / singleBulletShootTime);
                bulletTimer = bulletTimer % singleBulletShootTime;

                for (int i = 0; i < numBulletsToSpawn; i++)
                {
                    float bulletSpeed = BulletsSpeedMax - bulletsFired * speedDifference;
                    createBullet(parent, targetPosition, currentAngle, bulletSpeed);

                    bulletsFired++;
                    currentAngle += BulletsAngleDifference * angleDirectionMul;

                    // When the angle leaves the arc, the direction flips and the angle is pulled
                    // back half a step. With spread 30 and step 5, an angle of 20 becomes 17.5,
                    // which is fired next, and the sweep then runs 12.5, 7.5 and so on. With
                    // AlternateDirection off, the angle keeps growing past the arc.
                    if (AlternateDirection && (currentAngle > AngularSpread / 2) | (currentAngle < -AngularSpread / 2))
                    {
                        angleDirectionMul *= -1;

                        if(currentAngle < 0)
                        {
                            currentAngle += BulletsAngleDifference/2;
                        }
                        else
                        {
                            currentAngle -= BulletsAngleDifference / 2;
                        }
                    }
                }
            }

            // The timer advances by Time.deltaTime once per frame, so the spawn rate follows game
            // time.
            yield return new WaitForEndOfFrame();
        }

        animator.SetTrigger("EyesShootOff");

        callActionEnded();
    }

    float LastBulletTime = -1;
    float MinimumBulletSoundDelayTime = 0.2f;

    void createBullet(GameObject parent, Vector3 initialTargetPosition, float angle, float speed)
    {
        AttackHandler handler = parent.GetComponent<AttackHandler>();

        GameObject projectileObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
        projectileObject.GetComponent<BulletHandler>().init(speed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, handler, 0);

        // The direction is the boss-to-target vector turned about the vertical axis by the sweep
        // angle. Spawning starts at the eyes bone, but the aim point is measured from the parent.
        Vector3 rotatedOffset = Quaternion.Euler(0, angle, 0) * (initialTargetPosition - parent.transform.position);

        Vector3 targetPosition = parent.transform.position + rotatedOffset + Vector3.up * 0.5f;
        Vector3 spawnPosition = eyesBone.position + rotatedOffset.normalized * BulletSpawnDistance;

        projectileObject.transform.position = spawnPosition;

        MovementHandler movement = projectileObject.GetComponent<MovementHandler>();
        if (movement)
        {
            movement.setTarget(targetPosition);
        }

        // The sound uses real time, not game time: a shot plays it only if at least 0.2 s have
        // passed since the last shot that did. A value of -1 means no sound has played yet, so the
        // first shot always plays it.
        float diff = Time.realtimeSinceStartup - LastBulletTime;
        if (LastBulletTime == -1)
        {
            diff = MinimumBulletSoundDelayTime;
        }

        if (diff >= MinimumBulletSoundDelayTime)
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_FIREBALL_SHOT);
            LastBulletTime = Time.realtimeSinceStartup;
        }
    }

    public override void AnimationEvent(string param)
    {
    }

    public override void StopAction()
    {
        if (bulletShootCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(bulletShootCoroutine);
        }
    }
}
