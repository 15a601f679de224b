/*
 * Clears the attached TrailRenderer on every enable, so a reused object starts with no old trail.
 */
using UnityEngine;

public class ResetTrailRendererOnEnable : MonoBehaviour
{
	protected virtual void OnEnable ()
	{
		GetComponent<TrailRenderer>().Clear();
	}//OnEnable
}
