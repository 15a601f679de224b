using UnityEngine;

/// <summary>
/// Bobs its object around where it started: a sine offset up to MaxPositionOffset with a period of
/// SinePeroid seconds, shifted by TimeOffset seconds.
/// </summary>
public class SineMovement : MonoBehaviour
{
	public Vector3 MaxPositionOffset = new Vector3(0f, 1f, 0f);
	public float SinePeroid = 1f;
	public float TimeOffset;
	public bool UseUnscaledTime = true;

	private Vector3 initialPosition;
	private bool initialPositionKept;
	private float elapsed;

	void OnEnable()
	{
		if (!initialPositionKept)
		{
			ResetInitialPosition();
		}
	}

	/// <summary>The current local position becomes the centre of the movement.</summary>
	public void ResetInitialPosition()
	{
		initialPosition = transform.localPosition;
		initialPositionKept = true;
		elapsed = 0f;
	}

	void Update()
	{
		elapsed += UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
		float period = SinePeroid > 0f ? SinePeroid : 1f;
		transform.localPosition = initialPosition + MaxPositionOffset * Mathf.Sin((elapsed + TimeOffset) * Mathf.PI * 2f / period);
	}
}
