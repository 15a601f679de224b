/*
 * Grows the object by 0.01 on each axis every frame, so growth depends on frame rate, until
 * reset() restores the scale captured in Start.
 */
using UnityEngine;

public class RollingScaler : MonoBehaviour, IResetable
{
	private Vector3? _startingScale = null;
	void Start ()
	{
		_startingScale = transform.localScale;
	}

	void LateUpdate ()
	{
		float change = 0.01f;
		transform.localScale += new Vector3(change, change, change);
	}

	public void reset()
	{
		if (_startingScale.HasValue)
		{
			transform.localScale = _startingScale.Value;
		}
	}

}
