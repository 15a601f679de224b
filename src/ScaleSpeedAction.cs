/*
 * Multiplies the boss's movement speed and run animation speed by Scale and ends at once; repeated
 * starts compound, so two runs at 1.5 give 2.25.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/ScaleSpeedAction")]
public class ScaleSpeedAction : BossAction {
	public float Scale = 1.5f;

	public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		parent.GetComponent<MovementHandler> ().speed *= Scale;
		parent.GetComponent<AIHandler> ().runAnimationSpeed *= Scale; 
		callActionEnded ();
	}

	public override void AnimationEvent (string param) {

	}

	public override void StopAction() {

	}
}
