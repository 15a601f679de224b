/*
 * Heals one target. SetTarget stores the target's HealthHandler, points the chase handler at it
 * and starts a coroutine that applies -5 heal-type damage every half second.
 */
using UnityEngine;

/// <summary>
/// Simple AI only consist of healing the only healing target
/// </summary>
public class HealingDroneAI : MonoBehaviour {

    public Transform particlesTransform;
    private HealthHandler healingTarget;

    public void SetTarget(GameObject target) {
        healingTarget = target.GetComponent<HealthHandler>();

        GetComponent<TargetChaseHandler>().setTarget(target);
        StartCoroutine(healingCoroutine());
    }

    System.Collections.IEnumerator healingCoroutine() {

        while (true) {
            healingTarget.getHit(Vector3.zero, -5f, DamageType.TYPE_HEAL, null);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Until SetTarget has run, healingTarget is null, so the drone kills itself on its first
    /// LateUpdate; it also dies once the target is inactive.
    /// </summary>
    protected virtual void LateUpdate() {
        if (healingTarget != null && healingTarget.gameObject.activeInHierarchy) particlesTransform.LookAt(healingTarget.transform);
        else GetComponent<HealthHandler>().kill();
    }

}
