/*
 * Hides the no-leaderboards camera object on Start; SetObjectActive toggles any object and ignores
 * null.
 */
using UnityEngine;

public class LiveEventsBackgroundHandler : MonoBehaviour
{

	public GameObject NoLeaderboardsCameraObject;
	public GameObject EnvironmentSceneRoot;


	void Start()
    {
		HideAllObjects();
	}

	void HideAllObjects() {
		SetObjectActive(NoLeaderboardsCameraObject, false);
	}

	public void SetObjectActive(GameObject Obj, bool Set) {
		if (Obj != null) { Obj.SetActive(Set); }
	}
}
