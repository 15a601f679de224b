/*
 * Throws a series of pooled grenades from a boss at random spots near its target. Initialize
 * creates the pool. Each StartAction then runs a coroutine on LevelController.Instance that
 * repeats one throw NumberOfThrows times, ThrowInterval apart. Each throw takes a grenade from the
 * pool and gives it the parent as owner. The grenade is placed 3 units above the parent, its
 * PhysicsLauncher is aimed near the target, and its collider is switched off until a separate
 * coroutine turns it back on 0.5 s later.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction",menuName = "Config/BossActions/GrenadeThrowAction")]
public class GrenadeThrowAction : BossAction
{
    public int NumberOfThrows = 3;
    public float ThrowInterval = 1.0f;
    /// <summary>
    /// Private, so the pool id is fixed rather than set per asset.
    /// </summary>
    PoolIds ProjectileId = PoolIds.POOLED_TIMED_GRENADE;
    private Coroutine grenadeThrowCoroutine;

    public override void Initialize()
    {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        grenadeThrowCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        WaitForSeconds wait = new WaitForSeconds(ThrowInterval);
        for (int i = 0; i < NumberOfThrows; i++)
        {
            GameObject grenade = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

            SelfExploder selfExploder = grenade.GetComponent<SelfExploder>();

            if (selfExploder)
            {
                selfExploder.assignOwner(parent);
            }

            grenade.transform.position = parent.transform.position + Vector3.up * 3;
            Collider grenadeCollider = grenade.GetComponent<Collider>();
            // Kept off for 0.5 s by enableCollider. That coroutine is not tracked, so StopAction
            // does not cancel it.
            grenadeCollider.enabled = false;
            // Flattening a 6-unit sphere point gives a horizontal offset of at most 6 units. For
            // example, (3, 5.2, 0) becomes (3, 0, 0), 3 units away.
            Vector3 throwTargetOffset = Random.onUnitSphere * 6;
            throwTargetOffset.y = 0;
            Vector3 throwTarget = target.transform.position + throwTargetOffset;
            grenade.GetComponent<PhysicsLauncher>().setTarget(throwTarget);
            LevelController.Instance.StartCoroutine(enableCollider(grenadeCollider));
            yield return wait;
        }
        // Reached after the final wait, so 3 throws at 1 s intervals end about 3 s after the
        // start.
        callActionEnded();
        yield break;
    }

    IEnumerator enableCollider(Collider coll)
    {
        yield return new WaitForSeconds(0.5f);
        coll.enabled = true;
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {
        if (grenadeThrowCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(grenadeThrowCoroutine);
        }
    }
}
