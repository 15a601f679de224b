/*
 * Fires a series of pooled frag bullets from the boss's right laser bone, one per "RightLaserShot"
 * animation event. StartAction scales damage, resets the shot counter, caches the animator, target
 * and bone, and starts a coroutine on LevelController. That coroutine raises RightLaserOn, then
 * polls each frame until NumberOfShots bullets have been fired. It then raises RightLaserOff and
 * reports the end half a second later. Animation events must arrive after StartAction, since
 * laserShot uses the fields it sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FragShotAction")]
public class FragShotAction : BossAction
{
    public int NumberOfShots = 5;

    public float BulletsSpeed = 3;

    public float BulletDamage = 6;
    /// <summary>
    /// Set on every StartAction, e.g. BulletDamage 6 with a multiplier of 1.5 gives 9 per bullet.
    /// </summary>
    private float scaledBulletDamage;

    /// <summary>
    /// Advanced only by laserShot, so if the animation sends no shot events the coroutine keeps
    /// waiting until StopAction cancels it.
    /// </summary>
    private int currentShotNumber;

    private Coroutine laserShotCoroutine;

    private Animator animator;
    private GameObject target;
    private Transform laserBone;

    public override void Initialize()
    {
        createPool(PoolIds.POOLED_BOSS_FRAG_BULLET);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();

        animator = parent.GetComponent<Animator>();
        currentShotNumber = 0;

        this.target = target;
        // Looked up once and reused on later runs, whatever parent is passed then.
        if (laserBone == null)
        {
            laserBone = parent.transform.FindDeepChild("LaserEnd_R");
        }
        laserShotCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetTrigger("RightLaserOn");
        while (currentShotNumber < NumberOfShots)
        {
            yield return new WaitForEndOfFrame();
        }
        animator.SetTrigger("RightLaserOff");
        yield return new WaitForSeconds(0.5f);
        callActionEnded();
    }

    private void laserShot()
    {
        GameObject newProjectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_BOSS_FRAG_BULLET);
        newProjectile.GetComponent<BulletHandler>().init(BulletsSpeed, 0f, scaledBulletDamage, DamageType.TYPE_DEFAULT);

        newProjectile.transform.position = laserBone.position;

        var targetMovementHandler = target.GetComponent<MovementHandler>();
        // Speed times direction is the target's travel in one second, so a target moving at 4
        // along +x is aimed 4 units ahead on x.
        var playerMovementVector = (targetMovementHandler.speed * targetMovementHandler.getDirectionVector()) * 1;
        Vector3 targetPosition = target.transform.position + playerMovementVector;
        // Aim height is fixed at 0.5 regardless of the target's own height.
        targetPosition.y = 0.5f;

        var newMovementHandler = newProjectile.GetComponent<MovementHandler>();
        if (newMovementHandler)
            newMovementHandler.setTarget(targetPosition);
        AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_SINGLETOMULTI_SHOT);
        currentShotNumber++;
    }

    public override void AnimationEvent(string param)
    {
        if (param.Equals("RightLaserShot"))
        {
            laserShot();
        }
    }

    /// <summary>
    /// Only cancels the coroutine; it leaves the animator triggers as they are and does not call
    /// callActionEnded.
    /// </summary>
    public override void StopAction()
    {
        if (laserShotCoroutine != null)
            LevelController.Instance.StopCoroutine(laserShotCoroutine);
    }
}
