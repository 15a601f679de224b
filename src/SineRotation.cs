using UnityEngine;

/// <summary>
/// Swings its object's rotation around where it started: a sine offset up to MaxRotationOffset
/// (euler degrees) with a period of SinePeroid seconds.
/// </summary>
public class SineRotation : MonoBehaviour
{
	public Vector3 MaxRotationOffset = new Vector3(0f, 15f, 0f);
	public float SinePeroid = 1f;

	private Vector3 initialRotation;
	private float elapsed;

	void Start()
	{
		initialRotation = transform.localEulerAngles;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float period = SinePeroid > 0f ? SinePeroid : 1f;
		transform.localEulerAngles = initialRotation + MaxRotationOffset * Mathf.Sin(elapsed * Mathf.PI * 2f / period);
	}
}
