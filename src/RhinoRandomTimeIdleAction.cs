/*
 * Holds the boss idle for a random time while turning it toward the target. StartAction clears the
 * movement, stun and charge animator flags and picks the duration. It reads the turn speed from
 * the parent's ChargeIndicatorArrows component, then starts a LevelController-hosted coroutine.
 * That coroutine slerps toward the target on each step and calls callActionEnded when the time has
 * passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoRandomTimeIdleAction")]
public class RhinoRandomTimeIdleAction : BossAction
{
    /// <summary>
    /// Lower bound of the idle duration, used together with IdleTimeMax.
    /// </summary>
    public float IdeTimeMin = 1f;
    public float IdleTimeMax = 3f;

    private float IdleTime = 1f;

    private Animator animator;

    private Coroutine waitCoroutine;

    private GameObject _parent;
    private GameObject _target;
    private float ActionTime;

    private float RotateToTargetSpeed;

    private float UpdateTime = 0.01f;
    /// <summary>
    /// The wait object is cached so the loop does not allocate a new one on each step.
    /// </summary>
    private WaitForSeconds UpdateWaitTime = new WaitForSeconds(0.01f);

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        _target = target;
        animator = parent.GetComponent<Animator>();

        animator.SetBool("IsMoving", false);
        animator.SetBool("IsStunned", false);
        animator.SetBool("IsPreCharging", false);
        animator.SetBool("IsCharging", false);

        // With the defaults 1 and 3, the action idles for some float duration in that range, for
        // example 2.4 seconds.
        IdleTime = Random.Range(IdeTimeMin, IdleTimeMax);
        ActionTime = 0f;

        // The parent must carry a ChargeIndicatorArrows component, or this line throws before the
        // coroutine starts.
        RotateToTargetSpeed = parent.GetComponent<ChargeIndicatorArrows>().RotateToTargetSpeed;

        waitCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    private void RotateToTarget()
    {
        Quaternion rotation = Quaternion.LookRotation(_target.transform.position - _parent.transform.position);
        // Each step closes a fixed fraction of the remaining angle, UpdateTime times the speed; at
        // a speed of 5 that is 0.05 per step, so the turn slows down as it nears the target.
        _parent.transform.rotation = Quaternion.Slerp(_parent.transform.rotation, rotation, UpdateTime * RotateToTargetSpeed);
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        // Time is counted in real elapsed frame time, so the idle lasts its configured seconds.
        while (ActionTime < IdleTime)
        {
            ActionTime += Time.deltaTime;
            RotateToTarget();
            yield return UpdateWaitTime;
        }
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {

    }

    /// <summary>
    /// This only stops the loop; callActionEnded is not invoked on this path.
    /// </summary>
    public override void StopAction()
    {
        if (waitCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(waitCoroutine);
        }
    }
}
