/*
 * Starting the action only fires the ShockWaveOn trigger. The animation event then takes a shock
 * wave from the pool, sets it up at the boss's position with the configured force, damage, radius
 * and duration, and ends the action 2 seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/Thunder")]
public class ShockWaveAction : BossAction {

	public DamageType DmgType;
	public float BulletForce = 1.0f;
	public float Dmg = 12f;
	public HealthType HealthType = global::HealthType.TYPE_HOSTILE;
	public float Radius = 10;//--range of shockwave
	public float Time = 2;//--duration of shockwave

	private GameObject parent;

	public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		var anim =  parent.GetComponent<Animator> ();
		anim.SetTrigger ("ShockWaveOn");
		this.parent = parent;
	}

	public override void StopAction() {
	}

	private IEnumerator actionCoroutine() {
		// A fixed 2 seconds, separate from the Time field passed to the shock wave.
		yield return new WaitForSeconds (2f);
		callActionEnded ();
	}

	/// <summary>
	/// The param is ignored, so every animation event spawns another wave and schedules another end
	/// signal.
	/// </summary>
	public override void AnimationEvent (string param) {
		GameObject sw = ListConfig<PoolSpecs,PoolIds>.getFromPool (PoolIds.POOLED_SHOCK_WAVE);
		sw.GetComponent<ShockWave>().init(BulletForce, Dmg, DmgType, HealthType, Radius, Time);
		sw.transform.position = parent.transform.position;
		sw.SetActive(true);

		LevelController.Instance.StartCoroutine (actionCoroutine ());

	}
}
