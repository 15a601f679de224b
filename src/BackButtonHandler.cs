/*
 * Escape, the Android back key, runs the registered back action, or toggles pause when nothing
 * handles it.
 */
using UnityEngine;

public class BackButtonHandler : MonoBehaviour {

	void Start () {
		// Clears any back action registered earlier.
		GameData.Instance.setAndroidBackButtonAction (null);
	}

	protected virtual void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (!GameData.Instance.executeAndroidBackButtonAction ()) {
				LevelController.Instance.pauseScreen.togglePause();
			}
		}
    }

}
