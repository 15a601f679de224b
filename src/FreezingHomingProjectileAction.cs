/*
 * Fires one pooled freezing bullet that homes on the target, falling back to the boss itself when
 * no target is given. StartAction scales the damage by difficulty, sets the freeze length, and
 * places the bullet a short way toward the target. It ensures the bullet has a
 * HomingMovementHandler aimed at the target and plays the optional sound. It reports the end in
 * the same call, so the bullet flies on its own and StopAction has nothing to cancel. Initialize
 * must have created the pool for ProjectileId before StartAction draws from it.
 */
using UnityEngine;

/// <summary>
/// Shoots freezing bullet (reduces speed) and uses homing bullet
/// </summary>
[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FreezingHomingProjectileAction")]
public class FreezingHomingProjectileAction : BossAction
{
    /// <summary>
    /// Pool that Initialize creates and StartAction draws from; both must use the same id.
    /// </summary>
    public PoolIds ProjectileId = PoolIds.POOLED_FREEZING_BULLET;

    [TooltipAttribute("Freeze effect prefab")]
    public GameObject FreezeEffect;

    [Header("Projectile settings")]
    [Tooltip("Speed of a projectile")]
    public float ProjectileSpeed = 5;

    [Tooltip("Damage of a projectile")]
    public float ProjectileDamage = 6;

    [Tooltip("This means how far from pivot point of parent this projectile should spawn")]
    public float ProjectileSpawnDistance = 2;

    [Tooltip("How long pioneer should be frozen")]
    public float FreezeDuration = 2;

    /// <summary>
    /// Holds the homing handler of the most recently fired bullet only.
    /// </summary>
    private HomingMovementHandler movementHandler;

    private GameObject freezingProjectile;

    public SoundIds ActionSound = SoundIds.SOUND_NONE;
    public override void Initialize()
    {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        target = target == null ? parent : target;  // fallback to self follow in case of no target
        // create projectile
        freezingProjectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
        FreezingBulletHandler freezingBullet = freezingProjectile.GetComponent<FreezingBulletHandler>();
        AttackHandler attackHandler = parent.GetComponent<AttackHandler>();
        // Base damage is multiplied by the session's difficulty multiplier before it is handed to
        // the bullet.
        float scaledProjectileDamage = ProjectileDamage * GameData.Instance.getDamageDifficultyMultiplier();
        freezingBullet.init(ProjectileSpeed, 0f, scaledProjectileDamage, DamageType.TYPE_DEFAULT, attackHandler);
        freezingBullet.SetFreezeDuration(FreezeDuration);

        // calculate target direction
        Vector3 targetDirection = (target.transform.position - parent.transform.position).normalized;
        // Setting y after normalizing lifts and lengthens the offset: a target 4 units along +x
        // gives (1, 0.5, 0), so with spawn distance 2 the bullet appears at parent + (2, 1, 0).
        // With the self fallback the direction is zero and the bullet spawns 1 unit straight
        // above.
        targetDirection.y = 0.5f;

        // create spawn position
        Vector3 spawnPosition = parent.transform.position + targetDirection * ProjectileSpawnDistance;
        freezingProjectile.transform.position = spawnPosition;

        // projectile movement
        movementHandler = freezingProjectile.GetComponent<HomingMovementHandler>();
        // Pooled bullets without a homing component get one added, so the movement settings below
        // always have a component to go on.
        if (movementHandler == null)
        {
            movementHandler = freezingProjectile.AddComponent<HomingMovementHandler>();
        }
        if (movementHandler)
        {
            movementHandler.setTarget(target);
            movementHandler.speed = ProjectileSpeed;
            movementHandler.DestroyScriptOnEnd = true;
        }
        // The sound is skipped when ActionSound is left at SOUND_NONE.
        if (ActionSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(ActionSound);
        }
        // Ending right away lets the boss move on while the bullet is still in flight.
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {
    }

    public override void StopAction()
    {
    }
}
