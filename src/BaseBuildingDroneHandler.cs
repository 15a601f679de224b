using UnityEngine;

/// <summary>
/// The base drone: takes off from its slot to its flight height, flies to its target and circles
/// the base while active, then flies off and disappears.
/// </summary>
public class BaseBuildingDroneHandler : MonoBehaviour
{
	public float FlightY = 6f;
	public float Speed = 4f;
	public float CircleRadius = 8f;
	public float FlyOffHeight = 40f;

	private BaseBuildingDroneState state = BaseBuildingDroneState.STATE_IDLE;
	private Vector3 targetPosition;
	private float circleAngle;

	public BaseBuildingDroneState State
	{
		get { return state; }
	}

	public void SetState(BaseBuildingDroneState newState)
	{
		state = newState;
	}

	/// <summary>The point (local to the slot) the drone takes off to and circles around.</summary>
	public void SetTargetPosition(Vector3 position)
	{
		targetPosition = position;
	}

	public void SetPosition(Vector3 position)
	{
		transform.localPosition = position;
	}

	void Update()
	{
		float step = Speed * Time.deltaTime;
		switch (state)
		{
			case BaseBuildingDroneState.STATE_TAKEOFF:
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPosition, step);
				if (Vector3.Distance(transform.localPosition, targetPosition) < 0.01f)
				{
					state = BaseBuildingDroneState.STATE_MOVE;
				}
				break;
			case BaseBuildingDroneState.STATE_MOVE:
				circleAngle += (CircleRadius > 0f ? step / CircleRadius : 0f);
				Vector3 onCircle = targetPosition + new Vector3(Mathf.Cos(circleAngle) * CircleRadius, 0f, Mathf.Sin(circleAngle) * CircleRadius);
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, onCircle, step * 2f);
				break;
			case BaseBuildingDroneState.STATE_FLYOFF:
				Vector3 away = transform.localPosition;
				away.y = FlyOffHeight;
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, away, step * 2f);
				if (transform.localPosition.y >= FlyOffHeight - 0.01f)
				{
					Destroy(gameObject);
				}
				break;
		}
	}
}
