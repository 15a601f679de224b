/*
 * Shakes the main camera through its CameraFollow, either when this object starts or when it is
 * disabled, depending on shakeOnDisable.
 */
using UnityEngine;

public class ShakeCameraFX : MonoBehaviour
{
	public bool shakeOnDisable;

	public float shakeTime = 0.25f;

	public float shakeAmount = 2f;


	// Use this for initialization
	void Start ()
	{
		if (!shakeOnDisable)
		{
			doShake ();
		}
	}

	void OnDisable ()
	{
		if (shakeOnDisable)
		{
			doShake ();
		}
	}

	private void doShake()
	{
		GameObject cameraGo = GameObject.FindWithTag ("MainCamera");

		// Nothing happens if no object is tagged MainCamera or if it has no CameraFollow.
		if (cameraGo && cameraGo.GetComponent<CameraFollow> ())
		{
			cameraGo.GetComponent<CameraFollow> ().shake (shakeTime, shakeAmount);
		}
	}
}
