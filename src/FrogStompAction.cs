/*
 * Makes a boss leap toward its target and slam down. StartAction takes an Animator from the parent
 * or its children and applies SpeedModifier. It finds the CameraFollow on the MainCamera-tagged
 * object and starts a coroutine on LevelController.Instance, which pulses the Jump flag for one
 * frame and then runs StompRoutine. StompRoutine caps the leap at MaxJumpRange, marks the landing
 * spot with an indicator, and flies the parent along an arc for JumpTime seconds. On landing it
 * shakes the camera, spawns dust, and may hurt and shove the target. Finish clears the flag and
 * stops the coroutine.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(fileName = "NewBossAction",menuName = "Config/BossActions/FrogStompAction")]
public class FrogStompAction : BossAction
{
    public float SpeedModifier = 1;
    public float Damage = 50;
    public float JumpHeight = 10;
    public float JumpTime = 1;
    public float MaxJumpRange = 20;

    public SoundIds JumpSoundId    = SoundIds.SOUND_NONE;
    public SoundIds LandingSoundId = SoundIds.SOUND_NONE;

    private Animator animator;
    private Coroutine stompCoroutine;
    private CameraFollow cameraFollow;

    private GameObject stompDust;

    public override void Initialize()
    {
        stompDust = Resources.Load<GameObject>("Prefabs/Particles/frogStompParticle");
    }

    public override void StartAction(GameObject parent,GameObject target = null)
    {
        animator = parent.GetComponentInChildren<Animator>();
        animator.speed = SpeedModifier;
        cameraFollow = GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>();
        stompCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

        if (JumpSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(JumpSoundId);
        }
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetBool("Jump", true);
        yield return new WaitForEndOfFrame();
        animator.SetBool("Jump", false);
        yield return StompRoutine(parent, target);
        Finish();
        callActionEnded();
    }

    IEnumerator StompRoutine(GameObject parent, GameObject target)
    {
        // target is dereferenced here, so it must be non-null despite the default. The landing
        // point keeps the parent's height so the leap is measured horizontally.
        Vector3 stompTargetPosition = target.transform.position;
        stompTargetPosition.y = parent.transform.position.y;

        Vector3 jumpDirection =  (stompTargetPosition - parent.transform.position).normalized;
        float  jumpDistance = Vector3.Distance(stompTargetPosition, parent.transform.position);
        // Example: with MaxJumpRange 20, a target 30 units away gives a landing point 20 units
        // toward it, while a target 12 away is landed on.
        jumpDistance = Mathf.Min(jumpDistance, MaxJumpRange);

        stompTargetPosition = parent.transform.position + jumpDirection * jumpDistance;

        Vector3 jumpStartPosition = parent.transform.position;

        GameObject stompTargetIndicator = Instantiate(Resources.Load("Prefabs/Weapons/FrogAreaAttackIndicator"),LevelController.Instance.transform) as GameObject;
        stompTargetIndicator.transform.position = stompTargetPosition;
        FrogAreaAttackIndicator indicator = stompTargetIndicator.GetComponent<FrogAreaAttackIndicator>();
        // The indicator's timing is set to JumpTime, the same length as the flight.
        indicator.ExplosionTime = JumpTime;

        float jumpTimeStamp = 0;
        while(jumpTimeStamp <= JumpTime)
        {
            float t = jumpTimeStamp / JumpTime;
            Vector3 worldPosition = Vector3.Lerp(jumpStartPosition, stompTargetPosition, t);
            // The lift factor 1 - 4(t - 0.5)^2 is 0 at take-off and landing and 1 at mid-flight.
            // For example, t = 0.25 gives 0.75, which is 7.5 units up with JumpHeight 10.
            worldPosition = Vector3.Lerp(worldPosition, worldPosition + Vector3.up * JumpHeight, 1 - (t - 0.5f) * (t - 0.5f) * 4);
            parent.transform.position = worldPosition;
            yield return new WaitForEndOfFrame();
            // Time advances by frame deltas, so the last frame may stop short of t = 1, which the
            // snap to the landing point below corrects.
            jumpTimeStamp += Time.deltaTime;
        }

        parent.transform.position = stompTargetPosition;
        cameraFollow.shake(0.5f, 1f);
		Instantiate(stompDust, parent.transform.position, Quaternion.identity);

        // Uses the target's position at landing, so a target that moved more than 6 units away
        // takes nothing. A hit also pushes it 2 units along the jump direction.
        if (Vector3.Distance(target.transform.position, parent.transform.position) < 6)
        {
            FrogBehaviourHelper.applyDamage(parent, Damage);
            target.transform.position += jumpDirection * 2;
        }

        if (LandingSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(LandingSoundId);
        }
    }

    public override void StopAction()
    {
        Finish();
    }

	/// <summary>
	/// Needs animator set by StartAction. It runs both on the natural end and from StopAction.
	/// </summary>
	void Finish()
	{
		animator.SetBool("Jump", false);
		if (stompCoroutine != null)
		{
			LevelController.Instance.StopCoroutine(stompCoroutine);
		}
	}

    public override void AnimationEvent(string param)
    {

    }
}
