/*
 * Fires one fan of bullets from the boss toward a target and gives each bullet a component that
 * later switches it to homing movement. StartAction fixes the difficulty-scaled damage, plays the
 * optional sound and runs the coroutine on the level controller. The coroutine spawns the whole
 * fan in one call, waits for the end of that frame and then reports the action as ended.
 * Initialize must have created the projectile pool before any bullets are drawn from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletSpreadHomingShootAction")]
public class BulletSpreadHomingShootAction : BossAction
{
	public int BulletsCount = 6;
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;

	public float BulletsSpeed = 6f;
	public float AngularSpread = 45;

	public float BulletSpawnDistance = 4f;
    public float BulletDamage = 6;

	Coroutine bulletShootCoroutine;

	[Header("Homing Settings")]
	public float PreHomingTimeMin = 2.0f;
	public float PreHomingTimeMax = 4.0f;
	public float HomingBulletsSpeed = 6.0f;
	public float HomingBulletAngularSpeed = 45.0f;
	public float HomingBulletMaxHomingAngle = 90.0f;

    [Header("Other Settings")]
    public SoundIds ActionSound = SoundIds.SOUND_NONE;

    public override void Initialize()
	{
		createPool(ProjectileId);
	}

    float scaledBulletDamage;

    public override void StartAction(GameObject parent, GameObject target = null)
	{

        // Damage is scaled once per start, so every bullet of this volley carries the same value.
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
        bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

        if (ActionSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(ActionSound);
        }
    }

	void generateSpreadBulletsPattern(GameObject parent, GameObject target, int count)
	{
		// With no target the aim vector below is zero, so the bullets spawn at the parent's
		// position at height 0.5 and aim half a unit above it.
		target = target != null ? target : parent;
		AttackHandler handler = parent.GetComponent<AttackHandler>();

		for (int i = 0; i < count; i++)
		{
			GameObject projectileObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
			projectileObject.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, handler, 0);

			// Angles are centred on the aim line: with count 6 and spread 45 they are -112.5,
			// -67.5, -22.5, 22.5, 67.5 and 112.5 degrees.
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

			// Each bullet draws its own delay between PreHomingTimeMin and PreHomingTimeMax, so
			// the bullets of one fan start homing at different moments.
			float preHomingWaitTime = Random.Range(PreHomingTimeMin, PreHomingTimeMax);
			// A new switch component is added on each spawn, and the homing settings are copied
			// onto it together with the same target the fan was aimed at.
			SwitchFromLinearToHomingMovementHandlerAfterTime children = projectileObject.AddComponent<SwitchFromLinearToHomingMovementHandlerAfterTime>();
			children.SwitchTime = preHomingWaitTime;
			children.BulletsSpeedToSet = HomingBulletsSpeed;
			children.AngularSpeedToSet = HomingBulletAngularSpeed;
			children.MaxHomingAngleToSet = HomingBulletMaxHomingAngle;
			children.TargetToSwitchTo = target;
		}
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
	{
        generateSpreadBulletsPattern(parent, target, BulletsCount);
        yield return new WaitForEndOfFrame();
        callActionEnded();
	}

	public override void AnimationEvent(string param)
	{
	}

	public override void StopAction()
	{
		// Only the spawning coroutine is halted; bullets already fired keep moving.
		if (bulletShootCoroutine != null)
		{
			LevelController.Instance.StopCoroutine(bulletShootCoroutine);
		}
	}
}
