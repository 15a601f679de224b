/*
 * Moves the boss toward the target until it is within TargetDistance, then reports the action as
 * finished. StartAction ends at once if the boss is already close enough. Otherwise it attaches a
 * TargetChaseHandler to do the steering and sets the "IsMoving" animator flag. A coroutine hosted
 * on LevelController then polls the distance each frame. Either that coroutine or StopAction
 * removes the handler and clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoMoveToPlayerAction")]
public class RhinoMoveToPlayerAction : BossAction
{
    /// <summary>
    /// Distance at or below which the approach counts as done; it is checked both before starting
    /// and on every frame of the loop.
    /// </summary>
    public float TargetDistance = 8f;
    public float MovementSpeed = 4f;

    private Animator animator;

    private Coroutine movementCoroutine;

    private TargetChaseHandler targetChaseHandler;

    public override void Initialize()
    {
    }

    private GameObject _parent;
    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        float dImpact = Vector3.Distance(parent.transform.position, target.transform.position);
        // If the boss is already in range, the action ends here, before any handler is added or
        // animator flag is set.
        if (dImpact <= TargetDistance)
        {
            callActionEnded();
            return;
        }

        animator = parent.GetComponent<Animator>();


        // A new handler is added on each run that gets past the range check, and it is destroyed
        // when the loop ends or StopAction runs.
        targetChaseHandler = parent.AddComponent<TargetChaseHandler>();

        targetChaseHandler.speed = MovementSpeed;
        targetChaseHandler.maxDistance = 1f;
        targetChaseHandler.minDistance = -1f;
        targetChaseHandler.timeCompensationLimit = 0.5f;
        targetChaseHandler.maxTimeCompensation = 4f;
        targetChaseHandler.maxAngleDelta = 270f;
        targetChaseHandler.minMovementTime = 0.7f;
        targetChaseHandler.requireLineOfSight = true;

        targetChaseHandler.setTarget(target);
        
        animator.SetBool("IsMoving", true);
        // The coroutine runs on the LevelController instance, so StopAction must stop it through
        // that same instance.
        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        float dImpact = Vector3.Distance(parent.transform.position, target.transform.position);
        while (dImpact > TargetDistance)
        {
            yield return new WaitForEndOfFrame();
            dImpact = Vector3.Distance(parent.transform.position, target.transform.position);
        }
        // The handler is removed before the end is signalled, so the next action does not find the
        // boss still being steered.
        Destroy(targetChaseHandler);
        animator.SetBool("IsMoving", false);
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {
        // The field is null until some run has started the coroutine, so an action that ended
        // early never touches the animator here.
        if (movementCoroutine != null)
        {
            animator.SetBool("IsMoving", false);

            Destroy(targetChaseHandler);

            LevelController.Instance.StopCoroutine(movementCoroutine);
        }
    }
}
