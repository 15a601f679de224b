/*
 * Fires volleys of pooled bullets from two pistol muzzles, driven by animation events. StartAction
 * scales damage by difficulty and starts a coroutine that turns the shooting animation on. The
 * coroutine waits until enough left-pistol events have been counted, turns the animation off and
 * ends the action half a second later. Each left or right event fires a spread of bullets from
 * that muzzle.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/PistolsShotAction")]
public class PistolsShotAction : BossAction
{
    public int NumberOfDoubleShots = 5;
    public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
    public float BulletsSpeed = 4F;
    public float BulletDamage = 10F;

    /// <summary>
    /// Compared against an integer counter, so 3.0 gives three bullets per event and a fractional
    /// value rounds up.
    /// </summary>
    public float SingleShotBullets = 3.0F;

    private int currentDoubleShotCount;

    private Coroutine pistolsShotCoroutine;

    private Animator animator;
    private Transform pistolBoneL;
    private Transform pistolBoneR;
    /// <summary>
    /// Damage is fixed at start from the current difficulty multiplier and used for every bullet of
    /// that run.
    /// </summary>
    private float scaledBulletDamage;
    
    public override void Initialize()
    {
        // The pool is created here so pistolShot can draw projectiles from it.
        this.createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        this.animator = parent.GetComponent<Animator>();
        this.scaledBulletDamage =BulletDamage*GameData.Instance.getDamageDifficultyMultiplier();
        this.currentDoubleShotCount = 0;

        // Both muzzles are looked up once, together, and reused on later starts.
        if (this.pistolBoneL == null)
        {
            this.pistolBoneL = parent.transform.FindDeepChild("PistolEnd_L");
            this.pistolBoneR = parent.transform.FindDeepChild("PistolEnd_R");
        }

        this.pistolsShotCoroutine = LevelController.Instance.StartCoroutine(this.actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetTrigger("ShootPistolsOn");

        while (this.currentDoubleShotCount < this.NumberOfDoubleShots)
        {
            yield return new WaitForEndOfFrame();
        }

        animator.SetTrigger("ShootPistolsOff");

        yield return new WaitForSeconds(0.5F);
        this.callActionEnded();
    }

    private void pistolShot(string param)
    {
        Transform pistolBone;
        // Only left shots advance the counter, so each left-and-right pair counts as one double
        // shot.
        if (param.Equals("LeftPistolShot"))
        {
            pistolBone = this.pistolBoneL;
            this.currentDoubleShotCount++;
        }
        else
        {
            pistolBone = this.pistolBoneR;
        }

        for (int i = 0; i < this.SingleShotBullets; i++)
        {
            GameObject bullet =  ListConfig<PoolSpecs,PoolIds>.getFromPool(this.ProjectileId);
            bullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, this.scaledBulletDamage, DamageType.TYPE_DEFAULT);
            bullet.transform.position = pistolBone.transform.position;
            // Aims 50 units ahead along the muzzle's forward direction, turned by a random angle
            // between -45 and 45 degrees about the world up axis.
            Vector3 posOffset = Quaternion.AngleAxis(UnityEngine.Random.Range(-45f, 45f), Vector3.up) * pistolBone.forward * 50;
            Vector3 targetPosition = pistolBone.position + posOffset;
            // Target height is fixed at 0.5 regardless of muzzle height.
            targetPosition.y = 0.5F;

            MovementHandler movementHandler = bullet.GetComponent<MovementHandler>();
            if (movementHandler != null)
            {
                movementHandler.setTarget(targetPosition);
            }
        }
        // One sound plays per event, not per bullet.
        AudioManager.Instance.playSound(SoundIds.SOUND_ATTACK_BIG_ROBO);
    }

    public override void AnimationEvent(string param)
    {
        // Other event names are ignored, so pistolShot only sees left or right shots.
        if (param.Equals("LeftPistolShot") || param.Equals("RightPistolShot"))
        {
            this.pistolShot(param);
        }
    }

    public override void StopAction()
    {
        if (this.pistolsShotCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(this.pistolsShotCoroutine);
        }
    }
}
