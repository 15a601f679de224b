/*
 * Fires waves of homing bullets in fans toward the target. StartAction scales BulletDamage by the
 * game's difficulty multiplier. A coroutine on LevelController.Instance then spawns one fan per
 * PatternBulletsCount entry, ShootInterval apart, and ends after the last wait.
 * generateSpreadBulletsPattern pulls each bullet from the pool and initialises it with speed and
 * the scaled damage. It places the bullet BulletSpawnDistance from the parent along a direction
 * rotated around Y, then points its MovementHandler at the target.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction",menuName = "Config/BossActions/HomingBulletsShootAction")]
public class HomingBulletsShootAction : BossAction
{
    /// <summary>
    /// One wave per entry. For example, {3, 5} fires a 3-bullet fan, then a 5-bullet fan.
    /// </summary>
    public int[] PatternBulletsCount = new int[] { 3 };
    public PoolIds ProjectileId = PoolIds.POOLED_HOMING_BULLET;
    public float BulletsSpeed = 6.0f;
    public float ShootInterval = 1.0f;
    public float BulletSpawnDistance = 4;
    public float AngularSpread = 15.0f;
    public float BulletDamage = 6;

    private Coroutine bulletShootCoroutine;
    private float scaledBulletDamage;

    void generateSpreadBulletsPattern(GameObject parent,GameObject target, int count)
    {
        // A null target falls back to the parent, both for aiming and for homing.
        target = target == null ? parent : target;
        AttackHandler   attackHandler   = parent.GetComponent<AttackHandler>();

        for (int i = 0; i < count; i++)
		{
			GameObject homingBullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
			homingBullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, attackHandler, 0);
			// Centres the fan on the target direction. Count 3 with a 15-degree spread gives -15,
			// 0 and 15; count 4 gives -22.5, -7.5, 7.5 and 22.5.
			float bulletSpawnOffset = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;
			Vector3 spawnDirection = Quaternion.Euler(0, bulletSpawnOffset,0) * (target.transform.position - parent.transform.position);
			Vector3 spawnPostition = parent.transform.position + spawnDirection.normalized * BulletSpawnDistance;
            // Spawn height is fixed at world Y 0.5, whatever the parent's height.
            spawnPostition.y = 0.5f;
			homingBullet.transform.position = spawnPostition;

			MovementHandler movementHandler = homingBullet.GetComponent<MovementHandler>();

			if (movementHandler)
			{
				movementHandler.setTarget(target);
			}
		}
    }

    public override void Initialize()
    {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent,GameObject target = null)
    {
        // Computed once per StartAction and read by every bullet of that run.
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();

        bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        WaitForSeconds wait = new WaitForSeconds(ShootInterval);
        // An empty pattern array skips the loop and ends the action at once.
        for (int i = 0; i < PatternBulletsCount.Length; i++)
        {
            generateSpreadBulletsPattern(parent, target, PatternBulletsCount[i]);
            yield return wait;
        }
        callActionEnded();
        yield break;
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
