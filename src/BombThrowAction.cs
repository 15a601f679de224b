/*
 * Boss action that throws a pooled bomb at the target in stages driven by animation. StartAction
 * needs a "Bomb" item on the boss and ends at once without one; otherwise it triggers the throw
 * animation, whose event starts actionCoroutine on LevelController. That coroutine hides the held
 * bomb, launches the projectile and starts enableCollider. enableCollider regrows the held bomb,
 * arms the projectile after one second and ends the action 2.5 seconds after the throw.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BombThrowAction")]
public class BombThrowAction : BossAction {
    private PoolIds ProjectileId = PoolIds.POOLED_BOSS_BOMB;

    private Coroutine grenadeThrowCoroutine;
    private GameObject parent;
    private GameObject target;
    private Transform bombPosition;
    /// <summary>
    /// Incremented by StopAction; enableCollider ends the action only if no stop happened since it
    /// started, because StopAction does not stop that coroutine.
    /// </summary>
    private int throwRun;

    public override void Initialize() {
        createPool(ProjectileId);
    }

    public override void StartAction(GameObject parent, GameObject target = null) {
        this.parent = parent;
        this.target = target;

        BossItemsHandler itemsHandler = parent.GetComponent<BossItemsHandler>();
        if (itemsHandler != null && itemsHandler.HasItem("Bomb"))
            bombPosition = itemsHandler.GetItem("Bomb").transform;
        else {
            callActionEnded();
            return;
        }

        Animator anim = parent.GetComponent<Animator>();
        anim.SetTrigger("ThrowOn");
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
        bombPosition.localScale = Vector3.zero;
        GameObject bombProjectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

        SelfExploder selfExploder = bombProjectile.GetComponent<SelfExploder>();
        if (selfExploder)
            selfExploder.assignOwner(parent);

        bombProjectile.transform.position = bombPosition.position;

        Collider collider = bombProjectile.GetComponent<Collider>();
        collider.enabled = false;
        // Flattening a point at radius 2 on a sphere gives a horizontal miss of at most 2 units;
        // for example (1.2, 1.6, 0) becomes (1.2, 0, 0).
        Vector3 randomOffset = Random.onUnitSphere * 2.0f;
        randomOffset.y = 0;
        Vector3 targetLocation = target.transform.position + randomOffset;
        bombProjectile.GetComponent<PhysicsLauncher>().setTarget(targetLocation);

        LevelController.Instance.StartCoroutine(enableCollider(collider));

        yield return null;
    }

    private IEnumerator enableCollider(Collider coll) {
        int run = throwRun;
        bombPosition.localScale = Vector3.zero;
        iTween.ScaleTo(bombPosition.gameObject, Vector3.one, 3.0f);

        yield return new WaitForSeconds(1.0f);

        coll.enabled = true;

        yield return new WaitForSeconds(1.5f);

        if (run == throwRun)
            callActionEnded();
    }

    public override void AnimationEvent(string param) {
        grenadeThrowCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    public override void StopAction() {
        throwRun++;
        if (grenadeThrowCoroutine != null) {
            LevelController.Instance.StopCoroutine(grenadeThrowCoroutine);
        }
    }
}
