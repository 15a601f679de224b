/*
 * Moves the shot linearly to local (0, 10, 0) over three seconds, then destroys it through
 * iTween's name-based callback.
 */
using UnityEngine;

public class MortarShot : MonoBehaviour {

	void Start()
	{
		iTween.MoveTo( gameObject, iTween.Hash(
			"position", new Vector3( 0, 10, 0 ),
			"easetype", iTween.EaseType.linear,
			"time", 3f,
			"islocal", true,
			"oncomplete", "destroyShot"
		) );
	}

	private void destroyShot()
	{
		Destroy( gameObject );
	}

}
