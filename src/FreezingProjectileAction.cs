/*
 * Fires one pooled freezing bullet in a straight horizontal line toward where the target stands at
 * the moment of firing. Damage is scaled by the difficulty multiplier and the freeze length is
 * passed to the bullet. The bullet spawns a little toward the target and gets a movement target
 * one flattened direction step beyond its spawn point. The action ends in the same call, and
 * Initialize must create the pool for ProjectileId beforehand.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FreezingProjectileAction")]
public class FreezingProjectileAction : BossAction
{
    public PoolIds ProjectileId = PoolIds.POOLED_FREEZING_BULLET;

    [TooltipAttribute("Freeze effect prefab")]
    public GameObject FreezeEffect;

    [Header("Projectile settings")]
    [Tooltip("Speed of a projectile")]
    public float ProjectileSpeed = 6;

    [Tooltip("Damage of a projectile")]
    public float ProjectileDamage = 6;

    [Tooltip("This means how far from pivot point of parent this projectile should spawn")]
    public float ProjectileSpawnDistance = 2;

    [Tooltip("How long pioneer should be frozen")]
    public float FreezeDuration = 2;

    public override void Initialize()
    {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        Vector3 targetDirection;

        // With the self fallback the direction below is zero, so the bullet spawns 1 unit above
        // the boss at the default spawn distance and its movement target equals its spawn point.
        target = target == null ? parent : target;  // fallback to self follow in case of no target

        // create projectile
        GameObject freezingProjectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
        FreezingBulletHandler freezingBullet = freezingProjectile.GetComponent<FreezingBulletHandler>();
        AttackHandler attackHandler = parent.GetComponent<AttackHandler>();
        float scaledProjectileDamage = ProjectileDamage * GameData.Instance.getDamageDifficultyMultiplier();
        freezingBullet.init(ProjectileSpeed, 0f, scaledProjectileDamage, DamageType.TYPE_DEFAULT, attackHandler);
        freezingBullet.SetFreezeDuration(FreezeDuration);


        // calculate target direction
        targetDirection = (target.transform.position - parent.transform.position).normalized;
        // The raised y lifts the spawn point, e.g. a target along +x gives direction (1, 0.5, 0)
        // and, at distance 2, a spawn at parent + (2, 1, 0).
        targetDirection.y = 0.5f;

        // create spawn position
        Vector3 spawnPosition = parent.transform.position + targetDirection * ProjectileSpawnDistance;
        freezingProjectile.transform.position = spawnPosition;


        // projectile movement
        MovementHandler movementHandler = freezingProjectile.GetComponent<MovementHandler>();
        // A pooled bullet without a MovementHandler gets no movement target.
        if (movementHandler)
        {
            // Zeroing y keeps the aim point level with the spawn height, e.g. (1, 0.5, 0) becomes
            // an aim point at spawn + (1, 0, 0).
            targetDirection.y = 0;
            movementHandler.setTarget(spawnPosition + targetDirection);
        }
        // The bullet is not tracked afterwards, which is why StopAction is empty.
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {
    }

    public override void StopAction()
    {
    }
}
