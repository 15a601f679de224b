/*
 * Runs a tongue grab on the target and, if it lands, a bite, while a second coroutine keeps
 * turning the frog toward the target. Both coroutines run on LevelController and their handles are
 * stored so Finish can stop them. Finish also resets the Tongue and Attack2 animator flags. It is
 * called both at the normal end, before callActionEnded, and by StopAction. The target must not be
 * null, since the grab reads its transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogBiteAttack")]
public class FrogBiteAttackAction : BossAction
{
    public float DamageBite = 30f;
    public float DamageTongue = 10f;
    private Animator animator;
    private Coroutine frogBiteRoutine;
    private Coroutine rotationRoutine;
    private FrogTongueHandler tongueHandler;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        animator = parent.GetComponent<Animator>();
        tongueHandler = parent.GetComponent<FrogTongueHandler>();
        frogBiteRoutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
        rotationRoutine = LevelController.Instance.StartCoroutine(rotationCoroutine(parent, target));
    }

    /// <summary>
    /// Never exits by itself; only Finish stops this rotation loop.
    /// </summary>
    private IEnumerator rotationCoroutine(GameObject parent, GameObject target)
    {
        while (true)
        {
            yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target);
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetBool("Tongue", true);
        yield return new WaitForSeconds(0.2f);
        // Only the grab callback sets this, so the bite runs only when TryGrabTarget invokes that
        // callback.
        bool grabbed = false;

        yield return tongueHandler.TryGrabTarget(target.transform, () =>
        {
            // Tongue damage is applied inside the callback, at the moment the grab succeeds.
            FrogBehaviourHelper.applyDamage(target, DamageTongue);
            grabbed = true;
        });
        animator.SetBool("Tongue", false);

        if (grabbed)
        {
            // The frog turns to face the target once more before the bite animation starts.
            yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target);
            animator.SetBool("Attack2", true);
            // The bite damage lands 0.9 s into Attack2, followed by 0.1 s more before the action
            // ends.
            yield return new WaitForSeconds(0.9f);

            FrogBehaviourHelper.applyDamage(parent, DamageBite);

            yield return new WaitForSeconds(0.1f);
        }

        // end of action
        Finish();
        callActionEnded();
    }

    private void Finish()
    {
        animator.SetBool("Attack2", false);
        animator.SetBool("Tongue", false);
        // Clearing each handle after stopping it lets a second Finish call skip the StopCoroutine
        // calls.
        if (rotationRoutine != null)
        {
            LevelController.Instance.StopCoroutine(rotationRoutine);
            rotationRoutine = null;
        }
        if (frogBiteRoutine != null)
        {
            LevelController.Instance.StopCoroutine(frogBiteRoutine);
            frogBiteRoutine = null;
        }
    }

    public override void StopAction()
    {
        Finish();
    }

    public override void AnimationEvent(string param)
    {
    }
}
