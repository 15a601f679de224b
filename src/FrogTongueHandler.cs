/*
 * Moves a tongue bone out to a target and back over GrabTime, and can pull the player along with
 * it. TryGrabTarget sets the target and runs the grab coroutine. The coroutine starts two iTween
 * tweens that feed currentTongueEject through TongueEject. Each LateUpdate re-aims the tongue at a
 * clamped point and places the bone between its rest position and that point.
 */
using UnityEngine;
using System.Collections;

public class FrogTongueHandler : MonoBehaviour
{
	public float MaxAngleSpan = 60;
	public float MaxTongueLength = 20;
	public float MaxTongueAffectionDistance = 3;
	public float GrabTime = 1;
	public Transform TongueBone;
	private Transform currentTarget;
	private Quaternion direction;
	private float currentTongueEject;
	private Vector3 tongueStart;
	private Vector3 clampedTarget;
	private bool playerDrag;
	private Vector3 lerpedTarget;
	// Use this for initialization

	void Start()
	{
		tongueStart = TongueBone.localPosition;
	}
	/// <summary>
	/// currentTarget stays set only while the grab runs. LateUpdate skips all tongue movement while
	/// it is null, so the bone is only driven during this coroutine.
	/// </summary>
	public IEnumerator TryGrabTarget(Transform target, System.Action grabSuccessfull)
	{
		currentTarget = target;
		yield return TongueGrab(grabSuccessfull);
		currentTarget = null;
	}

	/// <summary>
	/// The tongue goes out over the first half of GrabTime. Only at that midpoint is the player's
	/// distance to the tongue tip checked; if it is under MaxTongueAffectionDistance, the player is
	/// dragged while the tongue comes back over the second half.
	/// </summary>
	IEnumerator TongueGrab(System.Action grabAction)
	{
		playerDrag = false;
		CalculateClampedTarget();
		lerpedTarget = clampedTarget;
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", GrabTime / 2, "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeOutCubic, "onupdate", "TongueEject"));
		yield return new WaitForSeconds(GrabTime / 2);
		if (Vector3.Distance(LevelController.Instance.player.transform.position, TongueBone.transform.position) < MaxTongueAffectionDistance)
		{
			playerDrag = true;
			if (grabAction != null)
				grabAction();
		}
		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", GrabTime / 2, "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeInCubic, "onupdate", "TongueEject"));

		yield return new WaitForSeconds(GrabTime / 2);
		playerDrag = false;
	}

	/// <summary>
	/// Turns the flat direction toward the target by at most half of MaxAngleSpan from the body's
	/// forward. With 60 that is 30 degrees either side. The reach is then capped at
	/// MaxTongueLength, so a target 35 units away 50 degrees to the side gives a point 20 units out
	/// at 30 degrees.
	/// </summary>
	void CalculateClampedTarget()
	{
		clampedTarget = currentTarget.position;
		float distanceToTarget = Vector3.Distance(transform.position, clampedTarget);
		Vector3 relativeTarget = clampedTarget - transform.position;
		relativeTarget.y = 0;
		relativeTarget = relativeTarget.normalized;
		var forward = transform.forward;
		forward.y = 0;
		forward = forward.normalized;
		Debug.DrawRay(transform.position, forward * distanceToTarget, Color.yellow, 4f);
		Debug.DrawRay(transform.position, relativeTarget * distanceToTarget, Color.red, 4f);
		Quaternion targetRotation = Quaternion.LookRotation(relativeTarget, Vector3.up);
		Quaternion forwardRotation = Quaternion.LookRotation(forward, Vector3.up);
		Quaternion clampedRotation = Quaternion.RotateTowards(forwardRotation, targetRotation, MaxAngleSpan / 2);
		Vector3 targetAlignedPos = transform.position;
		var tempTargetPos = currentTarget.position;
		// The aim height sits 70% of the way from the target's height to the bone's. A target at y
		// 0 and a bone at y 10 give y 7.
		targetAlignedPos.y = Mathf.Lerp(tempTargetPos.y, TongueBone.position.y, 0.7f);
		clampedTarget = targetAlignedPos + clampedRotation * Vector3.forward * Mathf.Min(distanceToTarget, MaxTongueLength);
		Debug.DrawRay(transform.position, clampedRotation * Vector3.forward * distanceToTarget, Color.magenta, 4f);
	}
	void TongueEject(float value)
	{
		currentTongueEject = value;
	}

	void LateUpdate()
	{
		if (currentTarget != null)
		{
			CalculateClampedTarget();
			// Eases 2% of the remaining gap per frame, so a moving target is followed smoothly
			// instead of snapped to.
			lerpedTarget = (Vector3.Lerp(lerpedTarget, clampedTarget, 0.02f));
			Vector3 tonguePosition = TongueBone.parent.InverseTransformPoint(lerpedTarget);
			// An eject value of 0 leaves the bone at rest and 1 puts it at the aimed point.
			TongueBone.localPosition = Vector3.LerpUnclamped(tongueStart, tonguePosition, currentTongueEject);
			if (playerDrag)
			{
				//force player on ground
				var posy = LevelController.Instance.player.transform.position.y;
				LevelController.Instance.player.transform.position = new Vector3(TongueBone.transform.position.x, posy, TongueBone.transform.position.z);
			}
		}
	}
}
