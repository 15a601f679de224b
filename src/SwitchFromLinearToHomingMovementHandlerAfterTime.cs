/*
 * Lets a projectile move with its linear handler for SwitchTime seconds of fixed-step time, then
 * hands it over to homing movement. The linear handler is disabled, and a homing handler is reused
 * or added and given the target, speed, angular speed and maximum angle. The switch happens only
 * once, and this component destroys itself when the homing handler reports its end.
 */
using UnityEngine;

public class SwitchFromLinearToHomingMovementHandlerAfterTime : MonoBehaviour
{
	public float SwitchTime = -1f;
	public GameObject TargetToSwitchTo;
	public float BulletsSpeedToSet;
	public float AngularSpeedToSet;
	public float MaxHomingAngleToSet;

	private float ElapsedTime; 
	private bool Switched;

	LinearMovementHandler LMH;

	void Start()
	{
		ElapsedTime = 0f;
		Switched = false;
	}

	void FixedUpdate()
	{
		// A SwitchTime of zero or below, including the default -1, disables the switch and stops
		// the timer.
		if (SwitchTime <= 0f)
		{
			return;
		}
		ElapsedTime += Time.fixedDeltaTime;
		if (ElapsedTime >= SwitchTime && Switched == false)
		{	
			Switched = true;
			LMH = GetComponent<LinearMovementHandler>();
			if (LMH != null)
			{
				LMH.enabled = false;
			}
			var HomingBullet = base.gameObject.GetComponent<HomingMovementHandler>();
			if (HomingBullet == null)
			{	
				HomingBullet = base.gameObject.AddComponent<HomingMovementHandler>();
			}
			if (HomingBullet != null)
			{
				HomingBullet.setTarget(TargetToSwitchTo);
				HomingBullet.speed = BulletsSpeedToSet;
				HomingBullet.AngularSpeed = AngularSpeedToSet;
				HomingBullet.MaxHomingAngle = MaxHomingAngleToSet;
				HomingBullet.DestroyScriptOnEnd = true;
				HomingBullet.OnDestroyScriptOnEndAction += OnHomingMovementDestroyAction;
			}
		}
	}

	/// <summary>
	/// Turns the linear handler back on if it was disabled, so a pooled projectile starts out
	/// moving linearly again.
	/// </summary>
	void OnDisable()
	{
		if (LMH != null)
		{
			LMH.enabled = true;
		}
	}

	void OnHomingMovementDestroyAction()
	{
		Destroy(this);
	}
}
