/*
 * In debug builds, releasing A, S or D activates the SkillSlot on the first, second or third
 * assigned button.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardInput : MonoBehaviour {
	//to assign input via inspector
	public Button skillActionNr1;
	public Button skillActionNr2;
	public Button skillActionNr3;

	// Update is called once per frame
	void Update () {
		// Debug.isDebugBuild is also true in the editor, so these keys work there as well.
		if (Debug.isDebugBuild) {
			if (Input.GetKeyUp ("a")) {
				SkillSlot sKill = skillActionNr1.GetComponent<SkillSlot> ();
				if (skillActionNr1 != null && sKill != null) {
					sKill.activated ();
				}
			}

			if (Input.GetKeyUp ("s")) {
				SkillSlot sKill = skillActionNr2.GetComponent<SkillSlot> ();
				if (skillActionNr2 != null && sKill != null) {
					sKill.activated ();
				}
			}

			if (Input.GetKeyUp ("d")) {
				SkillSlot sKill = skillActionNr3.GetComponent<SkillSlot> ();
				if (skillActionNr3 != null && sKill != null) {
					sKill.activated ();
				}
			}
		}
	}
}
