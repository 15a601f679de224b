/*
 * Spawns a portal 7 units along z from the boss, adds a TargetChaseHandler that steers the boss
 * toward it, and runs a coroutine on the LevelController that plays the boss's retreat into the
 * portal as a cutscene. The coroutine ramps the walk blend and waits until the boss is within 2
 * units of the portal or 3 seconds pass. It then shrinks and lifts the boss into the portal,
 * closes the portal, kills the boss and hands camera and fog back to the player. StopAction only
 * halts the coroutine and removes the chase handler; UI and camera changes already made stay as
 * they are.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RunOffToPortalAction")]
public class RunOffToPortalAction : BossAction {

	private Animator animator;
	private Coroutine movementCoroutine;
	private TargetChaseHandler targetChaseHandler;
	private GameObject portal;
	private float LastStepMovementTime;
	/// <summary>
	/// Minimum gap in real seconds between two step sounds, so MovementSound events that arrive
	/// closer together play only once.
	/// </summary>
	private float MinimumTimeToNextMovementStep = 0.35f;

	public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
        //Create new Portal
        portal = GameObject.Instantiate(Resources.Load("Prefabs/Particles/PortalPlanet"), LevelController.Instance.transform) as GameObject;
        portal.transform.position = parent.transform.position + new Vector3(0f, 0f, 7f);
        portal.SetActive(true);

		animator = parent.GetComponent<Animator>();
		var healthHandler = LevelController.Instance.player.GetComponent<HealthHandler> ();
		healthHandler.setMinHealth (healthHandler.getHealth ());

		// Added here and destroyed either when the chase loop ends or in StopAction; line of sight
		// is not required, so the boss heads for the portal through obstacles.
		targetChaseHandler = parent.AddComponent<TargetChaseHandler> ();
		targetChaseHandler.speed = 2f;
		targetChaseHandler.maxDistance = 1;
		targetChaseHandler.minDistance = 0;
		targetChaseHandler.timeCompensationLimit = 0.5f;
		targetChaseHandler.maxTimeCompensation = 4;
		targetChaseHandler.maxAngleDelta = 45;
		targetChaseHandler.minMovementTime = 0.25f;
		targetChaseHandler.requireLineOfSight = false;
		targetChaseHandler.setTarget (portal);

		// The handle is kept so StopAction can stop this coroutine on the same LevelController.
		movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, portal));
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		var animSpeedGoal = 0.5f;
		var animValue = 0f;
		var beginAnim = animator.GetFloat ("WalkFrontBack");

		float maxFollow = 3f;

        // Camera and fog follow the boss for the cutscene and are pointed back at the player after
        // the kill.
        LevelController.Instance.GetComponent<FogShaderHelper>().player = parent.transform;
        CameraMain.main.GetComponent<CameraFollow>().player = parent.transform;

		CutsceneController controller = GameObject.FindObjectOfType<CutsceneController>() as CutsceneController;
		controller.cutscenePanel.SetActive (true);
		controller.showStripeBars (false);

		GameObject activePanel = GameObject.FindObjectOfType<IngameActionPanel>().gameObject;
		activePanel.SetActive(false);
        MissionController.Instance.BossHealthUI.gameObject.SetActive(false);
        
        // Wait for BOSS to retrat
        while (true){
			animValue += Time.deltaTime;
			// Using animValue as its own minimum means only the upper bound animSpeedGoal applies.
			// Example: starting from a blend of 0.2, after 0.25 s the blend is 0.2 + 0.5 × 0.8 =
			// 0.6, and it reaches 1 at 0.5 s.
			animValue = Mathf.Clamp (animValue, animValue, animSpeedGoal);
            
      		animator.SetFloat("WalkFrontBack", beginAnim + (animValue / animSpeedGoal) *(1f-beginAnim));

         	// Once the clamp holds the value at the goal, the parameter is set to exactly 1 and
         	// the ramp ends.
         	if (Mathf.Abs(animSpeedGoal-animValue) < 0.0001f){
				animator.SetFloat ("WalkFrontBack", 1f);
				break;
			}
			yield return new WaitForEndOfFrame();
		}

        //Run off the player
        while (true){
			float distance = Vector3.Distance (parent.transform.position, target.transform.position);

			if (distance <= 2f) {
                break;
            }
       
			// A 3-second limit, so the sequence goes on even if the boss never gets within 2 units
			// of the portal.
			maxFollow -= Time.deltaTime;

			if( maxFollow < 0 )
                break;

			yield return new WaitForEndOfFrame();
		}         

		GameObject.Destroy (targetChaseHandler);
					   
		// Kinematic so that physics does not move the body while the scale and move tweens run.
		parent.GetComponent<Rigidbody> ().isKinematic = true;

		iTween.ScaleTo (parent, new Hashtable {
			{"scale", new Vector3(0,0,0)},
			{"time", 2f},
			{"islocal", true},
			{"easetype", iTween.EaseType.easeInCubic},
			{"delay", 0.02f}
		});

		iTween.MoveTo (parent, iTween.Hash (
			"position", target.transform.position + new Vector3(0f, 3f, 0f),
			"easetype", iTween.EaseType.easeInCubic,
			"time", 2f,
			"islocal", false
		));

		// Matches the 2-second tween time before the portal is turned off.
		yield return new WaitForSeconds (2f);

		portal.GetComponent<PortalScript> ().TurnOffPortal ();

		yield return new WaitForSeconds (1f);

        LevelController.Instance.GetComponent<FogShaderHelper>().player = LevelController.Instance.player.transform;
        CameraMain.main.GetComponent<CameraFollow>().player = LevelController.Instance.player.transform;
		parent.GetComponent<ShakeCameraFX> ().shakeOnDisable = false;
        HealthHandler healthHandler = parent.GetComponent<HealthHandler>();
        healthHandler.useGenericDeath = false;
        // No generic death and an unassigned pooled effect, so the boss disappears without a death
        // effect or a camera shake.
        healthHandler.deathEffect = PoolIds.POOLED_UNNASSIGNED;
        healthHandler.kill();

        controller.hideStripeBars(false);
        activePanel.SetActive(true);
        
		int currentLevel = GameData.Instance.getSessionLevel();
		int highestCurrentLevel = GameData.Instance.getHighestCompletedLevel ();
		// Trophy progress is added only the first time this session level is completed.
		if (highestCurrentLevel < currentLevel) {
			TrophiesManager.AddListTrophyProgress (GameData.Instance.getTrophies ().KillXeldarTrophies, 1);
		}

		callActionEnded ();
	}

	public override void AnimationEvent (string param) {
		if (param == "MovementSound") {
			var currentTime = Time.realtimeSinceStartup;
			// Real time is used, so the sound spacing does not depend on the time scale.
			if (currentTime - LastStepMovementTime > MinimumTimeToNextMovementStep) {
				SoundSpecs specs = ListConfig<SoundSpecs, SoundIds>.getSpecs (SoundIds.SOUND_ULTRA_BOSS_MOVEMENT);
				var audioSource = specs.getSource (specs.sources[0].clip);
				audioSource.volume = 0.8f;
				AudioManager.Instance.playSound (specs);
				LastStepMovementTime = currentTime;
			}
		}
	}


	public override void StopAction() {
		// Does nothing before StartAction has started the coroutine.
		if (movementCoroutine != null) {
			GameObject.Destroy (targetChaseHandler);
			LevelController.Instance.StopCoroutine(movementCoroutine);
		}
	}
}
