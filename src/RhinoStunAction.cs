/*
 * Stuns the boss for a random time. StartAction sets "IsStunned", spawns stun particles under the
 * parent if none exist, and starts a LevelController-hosted coroutine. That coroutine counts
 * nominal 0.1-second steps, then clears the flag, removes the particles and calls callActionEnded.
 * StopAction does the same cleanup but does not signal the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoStunAction")]
public class RhinoStunAction : BossAction
{
    public float StunTimeMin = 1f;
    public float StunTimeMax = 2f;
    public GameObject StunParticlePrefab;
    private GameObject StunParticles;
    private float StunTime;

    private Animator animator;

    private Coroutine movementCoroutine;

    private TargetChaseHandler targetChaseHandler;

    private GameObject _parent;
    private float ActionTime;

    private float UpdateTime = 0.1f;
    private WaitForSeconds UpdateWaitTime = new WaitForSeconds(0.1f);

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;

        animator = parent.GetComponent<Animator>();
        animator.SetBool("IsStunned", true);

        StunTime = Random.RandomRange(StunTimeMin, StunTimeMax);

        ActionTime = 0f;

        // The null check keeps a second set of particles from being spawned while an earlier set
        // still exists.
        if (StunParticles == null &&
            StunParticlePrefab != null)
        {
            StunParticles = Instantiate(StunParticlePrefab, (parent.transform));
        }

        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        // Time advances by a fixed 0.1 per wait, so a stun time of 1.35 gives 14 waits, lasting
        // about 1.4 seconds.
        while (ActionTime < StunTime)
        {
            ActionTime += UpdateTime;
            yield return UpdateWaitTime;
        }

        animator.SetBool("IsStunned", false);
        if (StunParticles != null) Destroy(StunParticles);

        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {
        // The cleanup runs only if some run has started the coroutine; otherwise animator is still
        // unset.
        if (movementCoroutine != null)
        {
            animator.SetBool("IsStunned", false);

            LevelController.Instance.StopCoroutine(movementCoroutine);

            if (StunParticles != null) Destroy(StunParticles);
        }
    }
}
