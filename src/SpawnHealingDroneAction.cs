/*
 * Places a single healing drone at a random point 6 units from the boss and sets the boss as its
 * target. The drone object is created once and reused after it dies. The action ends immediately,
 * and also ends without spawning while the drone is still alive.
 */
using UnityEngine;
using System.Collections;
using System;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnHealingDroneAction")]
public class SpawnHealingDroneAction : BossAction {
	public GameObject TeleportEffect;
	public GameObject DronePrefab;

	private GameObject drone;

	public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
        // A living drone already exists, so nothing is spawned.
        if (drone != null && !drone.GetComponent<HealthHandler>().isDead()) {
			callActionEnded ();
			return;
		}

        //Choose random location
        Vector3 rndPos = parent.transform.position + Quaternion.Euler (0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * new Vector3(6.0f,0.0f,0.0f);
        
        //Play effect
		GameObject effect = GameObject.Instantiate(TeleportEffect);
		effect.transform.position = rndPos;

        //Spawn drone
        if (drone == null) {
            drone = GameObject.Instantiate(DronePrefab);
        }
		drone.SetActive (true);
        // A reused drone comes back with its health reset and its health bar shown.
        drone.GetComponent<HealthHandler>().reset ();
        drone.GetComponent<HealthHandler>().healthBarRoot.SetActive(true);

        drone.transform.position = rndPos;
		drone.GetComponent<HealingDroneAI> ().SetTarget (parent);

		//Animate
		drone.transform.localScale = Vector3.zero;

		// Grows the drone from zero to unit scale over 0.4 s, overshooting slightly with the
		// easeOutBack curve.
		iTween.ScaleTo (drone.gameObject, new Hashtable {
			{"scale", new Vector3(1,1,1)},
			{"time", 0.4f},
			{"islocal", true},
			{"easetype", iTween.EaseType.easeOutBack},
			{"delay", 0.02f}
		});

        callActionEnded();
	}

	public override void AnimationEvent (string param) {

	}


	public override void StopAction() {

	}
}
