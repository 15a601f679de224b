/*
 * Each LateUpdate copies the camera's rotation onto this object, retrying CameraMain.main for as
 * long as no camera is set.
 */
using UnityEngine;

public class Billboarder : MonoBehaviour
{
	public Camera CameraToUse;

	private void Start()
	{
		if (CameraToUse == null)
		{
			CameraToUse = CameraMain.main;
		}
	}

	private void LateUpdate()
	{
		if (CameraToUse != null && base.transform.rotation != CameraToUse.transform.rotation)
		{
			base.transform.rotation = CameraToUse.transform.rotation;
		}
		else if (CameraToUse == null)
		{
			CameraToUse = CameraMain.main;
		}
	}
}
