/*
 * Fires a fan of splitting bullets at a target, then at each SplitInterval replaces every
 * still-active bullet with a new fan fired from its position along its facing. PatternBulletsCount
 * holds the first fan size followed by one split count per stage, so {3, 2} fires three bullets
 * and later splits each into two. StartAction scales the damage and starts the coroutine, which
 * builds the first fan with the parent-based overload and each later stage with the bullet-based
 * overload. Only the first fan draws from SplittingProjectileId; later stages draw from
 * ProjectileId, so Initialize must create both pools.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletsSplitShootAction")]
public class BulletsSplitShootAction : BossAction
{
	/// <summary>
	/// The array needs at least one element, because the coroutine always reads index 0.
	/// </summary>
	public int[] PatternBulletsCount = new int[] { 3 };
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public PoolIds SplittingProjectileId = PoolIds.POOLED_SPLIT_BULLET;

	public float BulletsSpeed = 6f;
	public float SplitInterval = 2f;
	public float AngularSpread = 15;

	public float BulletSpawnDistance = 4f;
    public float BulletDamage = 6;

    float scaledBulletDamage;

    List<GameObject> generateSpreadBulletsPattern(GameObject oldBullet, int count, PoolIds bulletType)
	{
		List<GameObject> bullets = new List<GameObject>();

		for (int i = 0; i < count; i++)
		{
			GameObject projectileObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(bulletType);
			// Split bullets are credited to the owner of the bullet they replace, read through
			// that bullet's BulletHandler.
			projectileObject.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, oldBullet.GetComponent<BulletHandler>().getOwner().GetComponent<AttackHandler>(), 0);

			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;

			// New bullets fan out around the old bullet's forward direction, each aimed at a point
			// one unit away along its rotated direction, at the old bullet's height.
			Vector3 rotatedOffset = Quaternion.Euler(0, angle, 0) * (oldBullet.transform.forward);
			Vector3 targetPosition = oldBullet.transform.position + rotatedOffset;

            // They spawn exactly where the old bullet was, with no spawn distance.
            projectileObject.transform.position = oldBullet.transform.position;

			MovementHandler movement = projectileObject.GetComponent<MovementHandler>();

			if (movement)
			{
				movement.setTarget(targetPosition);
			}

			bullets.Add(projectileObject);
		}

		return bullets;
	}

	List<GameObject> generateSpreadBulletsPattern(GameObject parent, GameObject target, int count, PoolIds bulletType)
	{
		target = target != null ? target : parent;
		AttackHandler handler = parent.GetComponent<AttackHandler>();

		List<GameObject> bullets = new List<GameObject>();

		for (int i = 0; i < count; i++)
		{
			GameObject projectileObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(bulletType);
			projectileObject.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, handler, 0);

			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;

			Vector3 rotatedOffset = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
			Vector3 targetPosition = parent.transform.position + rotatedOffset + Vector3.up * 0.5f;

			Vector3 spawnPosition = parent.transform.position + rotatedOffset.normalized * BulletSpawnDistance;
			spawnPosition.y = 0.5f;

			projectileObject.transform.position = spawnPosition;

			MovementHandler movement = projectileObject.GetComponent<MovementHandler>();

			if (movement)
			{
				movement.setTarget(targetPosition);
			}

			bullets.Add(projectileObject);
		}

		return bullets;
	}

	public override void Initialize()
	{
		createPool(ProjectileId);
		createPool(SplittingProjectileId);
	}

    public override void StartAction(GameObject parent, GameObject target = null)
	{
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
        // The started coroutine runs through all of its stages; StopAction does not halt it.
        LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
		List<GameObject> bullets = generateSpreadBulletsPattern(parent, target, PatternBulletsCount[0], SplittingProjectileId);

		for (int i = 1; i < PatternBulletsCount.Length; i++)
		{
            yield return new WaitForSeconds(SplitInterval);

            List<GameObject> oldBullets = new List<GameObject>();
            for (int j = 0; j < bullets.Count; j++)
            {
                // Inactive bullets are skipped and produce no children.
                if (bullets[j].activeSelf)
                {
					// The old bullet is hidden first; its position and facing are still read to
					// place the new fan.
					bullets[j].SetActive(false);
					List<GameObject> newBullets = generateSpreadBulletsPattern(bullets[j], PatternBulletsCount[i], ProjectileId);
					for (int k = 0; k < newBullets.Count; k++)
					{
						oldBullets.Add(newBullets[k]);
					}
                }
            }

            // The next stage splits only the bullets created in this stage; {3, 2, 2} gives 3,
            // then up to 6, then up to 12 bullets.
            bullets = oldBullets;
		}

		// The end is reported right after the last split, with no wait; with a single element it
		// is reported in the same frame as the first fan.
		callActionEnded();
	}

	public override void AnimationEvent(string param)
	{
	}

	public override void StopAction()
	{
	}
}
