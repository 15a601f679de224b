/*
 * Turns the boss about its vertical axis toward the target at a fixed rate until the angle from
 * getParentTargetAngle is below MinAngleDifference. It drives the "WalkLeftRight" blend value with
 * the turn direction while turning. Afterwards it eases that value back to zero over 0.2 seconds,
 * then calls callActionEnded. The coroutine is hosted on LevelController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RotateToPlayerAction")]
public class RotateToPlayerAction : BossAction
{
    public float RotationDegreesPerSecond = 10f;
    public float MinAngleDifference = 1f;

    private Coroutine rotationCoroutine;
    private Animator animator;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        float dAngle = getParentTargetAngle(parent, target);
        // If the boss is already facing closely enough, the action ends at once and the animator
        // is never fetched.
        if (Mathf.Abs(dAngle) < MinAngleDifference)
        {
            callActionEnded();
            return;
        }

        animator = parent.GetComponent<Animator>();

        rotationCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        float dAngle = getParentTargetAngle(parent, target);
        while (Mathf.Abs(dAngle) >= MinAngleDifference)
        {
            // Only the sign of the angle is used, so the turn rate stays constant no matter how
            // far off the boss is facing.
            int sign = System.Math.Sign(dAngle);
            animator.SetFloat("WalkLeftRight", sign, 0.2f, Time.deltaTime);
            // At 10 degrees per second and 60 frames per second, each frame turns the boss about
            // 0.17 degrees.
            parent.transform.Rotate(Vector3.up, sign * RotationDegreesPerSecond * Time.deltaTime);

            yield return new WaitForEndOfFrame();
            dAngle = getParentTargetAngle(parent, target);
        }

        // The last blend value is eased linearly to zero over 0.2 seconds, so the turn animation
        // does not stop abruptly.
        float animDuration = 0.2f;
        float animTimer = animDuration;
        float parWalkLeftRight = animator.GetFloat("WalkLeftRight");

        while (animTimer >= 0.0001f)
        {
            animTimer -= Time.deltaTime;
            animTimer = Mathf.Clamp(animTimer, 0f, animTimer);
            animator.SetFloat("WalkLeftRight", parWalkLeftRight * animTimer / animDuration);

            // Once the timer runs out, the value is set to exactly zero and the loop exits without
            // waiting another frame.
            if (animTimer < 0.0001f)
            {
                animator.SetFloat("WalkLeftRight", 0f);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {

    }

    /// <summary>
    /// Stopping early leaves "WalkLeftRight" at whatever value it had reached, and callActionEnded
    /// is not called.
    /// </summary>
    public override void StopAction()
    {
        if (rotationCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(rotationCoroutine);
        }
    }
}
