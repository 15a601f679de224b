/*
 * Fires a sequence of bullet fans at a target, one fan per entry of PatternBulletsCount, with
 * ShootInterval seconds between them. StartAction scales the damage by difficulty and starts the
 * coroutine on the level controller. The coroutine calls the fan builder for each entry, then
 * plays the optional sound and reports the action as ended. Initialize must have created the
 * projectile pool before the action starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletSpreadShootAction")]
public class BulletSpreadShootAction : BossAction
{
	/// <summary>
	/// Each element is the bullet count of one fan, fired in array order; {3, 5} fires three
	/// bullets, then five after ShootInterval.
	/// </summary>
	public int[] PatternBulletsCount = new int[] { 3 };
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;

	public float BulletsSpeed = 6f;
	public float ShootInterval = 1.0f;
	public float AngularSpread = 15;

	public float BulletSpawnDistance = 4f;
    public float BulletDamage = 6;

    public SoundIds ActionSound = SoundIds.SOUND_NONE;

	Coroutine bulletShootCoroutine;

	public override void Initialize()
	{
		createPool(ProjectileId);
	}

    float scaledBulletDamage;

    public override void StartAction(GameObject parent, GameObject target = null)
	{
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
        bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	void generateSpreadBulletsPattern(GameObject parent, GameObject target, int count)
	{
		target = target != null ? target : parent;
		AttackHandler handler = parent.GetComponent<AttackHandler>();

		for (int i = 0; i < count; i++)
		{
			GameObject projectileObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
			projectileObject.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, handler, 0);

			// With count 3 and spread 15 the angles are -15, 0 and 15 degrees; a count of 1 gives
			// a single bullet straight at the target.
			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;

			Vector3 rotatedOffset = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
			Vector3 targetPosition = parent.transform.position + rotatedOffset + Vector3.up * 0.5f;

            // Each bullet starts BulletSpawnDistance out along its own rotated direction at a
            // fixed height of 0.5, aimed at a point as far from the boss as the target.
            Vector3 spawnPosition = parent.transform.position + rotatedOffset.normalized * BulletSpawnDistance;
            spawnPosition.y = 0.5f;

            projectileObject.transform.position = spawnPosition;

			MovementHandler movement = projectileObject.GetComponent<MovementHandler>();

			if (movement)
			{
				movement.setTarget(targetPosition);
			}
		}
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
		// A single WaitForSeconds is reused for every fan.
		WaitForSeconds wait = new WaitForSeconds(ShootInterval);

		for (int i = 0; i < PatternBulletsCount.Length; i++)
		{
			generateSpreadBulletsPattern(parent, target, PatternBulletsCount[i]);

			// The wait also follows the last fan, so the sound and the end report come
			// ShootInterval after the final volley.
			yield return wait;
		}

		if (ActionSound != SoundIds.SOUND_NONE)
		{
			AudioManager.Instance.playSound(ActionSound);
		}

        callActionEnded();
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
