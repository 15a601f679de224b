/*
 * Every frame, snaps the world Y back to TargetYPosition once it drifts beyond 0.0001, leaving X
 * and Z unchanged.
 */
using UnityEngine;

public class KeepVerticalPosition : MonoBehaviour
{
	public float TargetYPosition;

	// Update is called once per frame
	protected virtual void Update()
	{
		Vector3 currentPosition = transform.position;
		if (Mathf.Abs(currentPosition.y - TargetYPosition) > 0.0001f)
		{
			transform.position = new Vector3(transform.position.x, TargetYPosition, transform.position.z);
		}
	}

}
