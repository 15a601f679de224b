/*
 * Tweens the boss's local scale to Scale times its current size and reports the action ended after
 * AnimationTime seconds, counted by a coroutine on the LevelController. The tween itself always
 * lasts 1 second, whatever AnimationTime is set to.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/ScaleSizeAction")]
public class ScaleSizeAction : BossAction {
    public float Scale = 1.5f;
    public float AnimationTime = 1f;


    public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
        // The factor is applied to the current scale, so it compounds: two runs at 1.5 give 2.25
        // times the original size.
        Vector3 scaleVector = parent.transform.localScale * Scale;
        iTween.ScaleTo(parent, iTween.Hash(
                                  "easeType", iTween.EaseType.easeOutSine,
                                                 "scale", scaleVector,
                                                 "time", 1f,
                                                 "islocal", true,
                                                 "delay", 0.02f));
        LevelController.Instance.StartCoroutine(delayedScaleCompleted());
	}

    IEnumerator delayedScaleCompleted() {
        yield return new WaitForSeconds(AnimationTime);
        this.callActionEnded();
    }

	public override void AnimationEvent (string param) {

	}

	public override void StopAction() {

	}
}
