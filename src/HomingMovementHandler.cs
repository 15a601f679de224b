/*
 * Steers a projectile gradually toward its locked target instead of re-aiming straight at it. Each
 * physics step turns the inherited _direction by at most AngularSpeed degrees per second, but only
 * while the target lies within MaxHomingAngle of the current heading. It then moves by the
 * inherited speed and snaps onto the target's collider centre rather than passing it.
 */
using System;
using UnityEngine;

public class HomingMovementHandler : LinearMovementHandler
{

	[Tooltip("True will make the component to be destroyed on the end of the movement")]
	public bool DestroyScriptOnEnd;

	public Action OnDestroyScriptOnEndAction;
	public float AngularSpeed = 45;
	public float MaxHomingAngle = 60;

	protected override void FixedUpdate()
	{
		Move();
	}

	private void Move()
	{
		if (_targetCollider)
		{
			var oldDirection = _direction;

			var targetPos = _targetCollider.bounds.center;
			var newDirection = (targetPos - transform.position).normalized;

			// the current gun angular speed (radians)
			float maxRadiansDelta = AngularSpeed * Mathf.Deg2Rad * Time.deltaTime;

			var angle = Vector3.Angle(oldDirection, newDirection);

			// Example: AngularSpeed 45 with a 0.02 s step turns at most 0.9 degrees; a target 60
			// or more degrees off-course is ignored and the shot keeps flying straight.
			if (angle < MaxHomingAngle)
			{
				// calculate a new vector to rotate towards the target.
				Vector3 rotatedVector = Vector3.RotateTowards(oldDirection, newDirection, maxRadiansDelta, 0f);

				// assign the new vector to the gun direction
				_direction = rotatedVector.normalized;
			}
		}

		Vector3 translation = transform.position + _direction * Time.deltaTime * speed;

		if (_targetCollider)
		{
			var movementDir = transform.position - translation;
			// The length of this step is compared with the distance still left to the target
			// centre.
			if (movementDir.sqrMagnitude > (transform.position - _targetCollider.bounds.center).sqrMagnitude)
			{
				translation = _targetCollider.bounds.center;
			}
		}

		transform.LookAt(translation);
		transform.position = translation;
	}

	private void OnDisable()
	{
		if (DestroyScriptOnEnd)
		{
			// Only this component is removed, after the callback runs; the GameObject itself
			// stays.
			if (OnDestroyScriptOnEndAction != null)
				OnDestroyScriptOnEndAction.Invoke();
			Destroy(this);
		}
	}

}
