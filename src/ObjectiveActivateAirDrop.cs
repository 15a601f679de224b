using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Objective: stay inside the circle to call in a drop pod that lands and spawns robot helpers.
/// </summary>
public class ObjectiveActivateAirDrop : MonoBehaviour, IObjectiveHandler
{
	/// <summary>
	/// UI Progress bar GameObject.
	/// </summary>
	[Header("Unity prefabs setup")]
	public GameObject ProgressBar;

	/// <summary>
	/// Scene's Escape Pod Object.
	/// </summary>
	public GameObject EscapePod;

	/// <summary>
	/// Scene's Escape Pod doors
	/// </summary>
	public GameObject[] Doors;

	/// <summary>
	/// Beacon GameObject.
	/// </summary>
	public GameObject Beacon;

	/// <summary>
	/// Robot helper prefab.
	/// </summary>
	public GameObject RoboBuddy;

	/// <summary>
	/// Robot spawn effect
	/// </summary>
	public GameObject SpawnEffect;

	/// <summary>
	/// Escape pod landing effect
	/// </summary>
	public GameObject ExplosionEffect;

	/// <summary>
	/// Progress bar image.
	/// </summary>
	public Image ProgressFill;
	
	/// <summary>
	/// Objective text name and progress
	/// </summary>
	public string NameText;
	public string ProgressText;
	public string DisplayText;

	/// <summary>
	/// Indicates that beacon has been collected.
	/// </summary>
	bool collected;

	/// <summary>
	/// Indicates that objective is active.
	/// </summary>
	bool isActive;

	[Header("Objective setup")]
	public int ObjectiveExp;
	public AnimationCurve ExpCurve;

	/// <summary>
	/// Time to capture the beacon.
	/// </summary>
	public float collectTime;

	ObjectiveCircle objectiveCircle;

	IngameTextHandler ingameText;

	string textProgress;
	string textDisplay;

	Color indicatorColor;

	float currentCollectTime;

	public bool DisableColliderWhenCompleted = true;

	public int RobotsToSpawn = 3;


	/// <summary>
	/// OT: Called on script instance discovery.
	/// </summary>
	void Awake()
	{
		collected = false;
		ProgressBar.SetActive(false);
		objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
		
		isActive = false;
		
		// A skill value is a percentage that shortens capture time; for example, 20 turns a 10 s
		// capture into 8 s. It is applied in Awake, before any progress accrues.
		PioneerSkills skillset = GameData.Instance.getSkills();
		float extraTime = 0;
		if (!skillset.PassiveFasterObjectiveCompletion.IsLocked())
		{
			extraTime = GameData.Instance.getSkillValue(skillset.PassiveFasterObjectiveCompletion.Id) / 100.0f;
		}
		
		if (extraTime > 0f)
		{
			collectTime *= (1.0f - extraTime);
		}

		objectiveCircle.gameObject.SetActive(false);

		ingameText = GetComponent<IngameTextHandler>();
		textProgress = Localizer.text(ProgressText);
		textDisplay = Localizer.text(DisplayText);

		// Until both gameplay tutorials are completed, the generic enter-circle prompt replaces
		// the configured text.
		if (!GameData.Instance.tutorialFirstGameplayCompleted || !GameData.Instance.tutorialSecondGameplayCompleted)
		{
			textDisplay = Localizer.text("OBJECTIVE_ENTER_CIRCLE");
		}
	}

	/// <summary>
	/// OT: Called every frame.
	/// </summary>
	void Update()
	{
		if(isActive && !collected)
		{
			if(objectiveCircle.isActivated())
			{
				// Progress builds while the circle is occupied and decays at the same rate when it
				// is not, never dropping below 0.
				currentCollectTime += Time.deltaTime;
				
				ingameText.showText(textProgress);

				ProgressBar.SetActive(true);
				ProgressFill.fillAmount = GetProgress();

				// A strict comparison, so capture completes on the first frame past collectTime.
				if(currentCollectTime > collectTime)
				{
					ProgressBar.SetActive(false);
					ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 2.0f);
					objectiveCircle.Shrink(0);

					// Set before ObjectiveCompleted so IsFinished is already true when the
					// controller re-evaluates objectives. It also stops this block from running
					// again.
					collected = true;
					if(DisableColliderWhenCompleted)
					{
						GetComponent<Collider>().enabled = false;
					}

					EscapePod.SetActive(true);

					// The pod slides to its parent's local origin over 2 s.
					iTween.MoveTo(EscapePod, iTween.Hash("position", new Vector3(0, 0, 0), 
					                                     "islocal", true, "easetype", 
					                                     iTween.EaseType.easeOutExpo, "time", 2.0f,
					                                     "oncompletetarget", this.gameObject));

					for(int i = 0; i < Doors.Length; i++)
					{
						// The doors swing 125 degrees on x, starting 1.25 s in.
						iTween.RotateAdd(Doors[i], iTween.Hash("time", 2.0f, "easetype", iTween.EaseType.easeOutBounce, "x", 125, "delay", 1.25f));
					}

					// The landing effect fires at 2 s, when the pod's move ends. Robots appear
					// 0.75 s later.
					StartCoroutine(landDropPod(2.0f));
					StartCoroutine(spawnRobots(2.75f));

					MissionController.Instance.ObjectiveCompleted(this, true);
				}
			}
			else
			{
				ingameText.showText(textDisplay);

				if(currentCollectTime > 0)
				{
					currentCollectTime -= Time.deltaTime;
					currentCollectTime = Mathf.Max(currentCollectTime, 0);

					ProgressFill.fillAmount = GetProgress();
				}
			}
		}
	}

	List<Vector3> getSpawns()
	{
		List<Vector3> result = new List<Vector3>();

		int layer = LayerMask.NameToLayer("TerrainPlane");

		CapsuleCollider cap = GetComponent<CapsuleCollider>();
		float distance = cap.radius;

		Collider coll = RoboBuddy.GetComponent<Collider>();
		float radius = Mathf.Max(coll.bounds.extents.x, coll.bounds.extents.z);

		// The sampling ring is oriented toward the player and sized from the capsule radius.
		Vector3 forward = (LevelController.Instance.player.transform.position - transform.position).normalized * distance;

		// The step of 10 from 0 to 360 inclusive gives 37 samples; 0 and 360 fall on the same
		// spot.
		for(int a = 0; a <= 360; a += 10)
		{
			// Each probe starts 1.5 capsule radii out and 20 units up, then casts down a sphere
			// the size of the robot's footprint.
			Vector3 origin = transform.position + Quaternion.AngleAxis(a, Vector3.up) * forward * 1.5f + Vector3.up * 20.0f;
			RaycastHit hit;

			if(Physics.SphereCast(origin, radius, Vector3.down, out hit))
			{
				// Only ground on the TerrainPlane layer counts, so robots do not land on props or
				// enemies.
				if(hit.collider.gameObject.layer == layer)
				{
					result.Add(hit.point);
				}
			}
		}

		return result;
	}

	IEnumerator landDropPod(float delay)
	{
		yield return new WaitForSeconds(delay);

		GameObject go = (GameObject)Instantiate(ExplosionEffect);
		go.transform.localScale = Vector3.one * 6.0f;
		go.transform.position = EscapePod.transform.position;

		Camera.main.GetComponent<CameraFollow>().shake(2.25f, 1.0f);
	}

	IEnumerator spawnRobots(float delay)
	{
		yield return new WaitForSeconds(delay);

		List<Vector3> positions = getSpawns();

		// If there are fewer valid spots than RobotsToSpawn, no robots spawn at all.
		if(positions.Count >= RobotsToSpawn)
		{
			for(int a = 0; a < RobotsToSpawn; a++)
			{
				int idx = Mathf.Min(a*2, positions.Count - 1);
				GameObject go = (GameObject)Instantiate(RoboBuddy);
				go.transform.position = positions[idx];

				RobotFriendController controller = go.GetComponent<RobotFriendController>();
				controller.spawnEffect = PoolIds.POOLED_UNNASSIGNED;

				go = (GameObject)Instantiate(SpawnEffect);
				go.transform.localScale = Vector3.one * 2.0f;
				go.transform.position = positions[idx];

				go.SetActive(true);
				positions.RemoveAt(idx);
			}
		}
	}

	IEnumerator activateRoboBuddy(GameObject go, float delay)
	{
		yield return new WaitForSeconds(delay);
	}

	#region IObjectiveHandler implementation

	/// <summary>
	/// Gets objective name.
	/// </summary>
	/// <returns>The name.</returns>
	public string GetName()
	{
		return NameText;
	}
	
	/// <summary>
	/// Gets objective localized name.
	/// </summary>
	/// <returns>The localized name.</returns>
	public string GetLocalizedName()
	{
		return Localizer.text(NameText);
	}
	
	/// <summary>
	/// Makes the objective active.
	/// </summary>
	public void SetActive()
	{
		objectiveCircle.gameObject.SetActive(true);
		isActive = true;
	}
	
	/// <summary>
	/// Determines if the objective is finished.
	/// </summary>
	/// <returns><c>true</c> if this instance is finished; otherwise, <c>false</c>.</returns>
	public bool IsFinished()
	{
		return collected;
	}
	
	/// <summary>
	/// Determines if the objective is active.
	/// </summary>
	/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
	public bool IsActive()
	{
		return isActive;
	}
	
	/// <summary>
	/// Gets the progress.
	/// </summary>
	/// <returns>The progress.</returns>
	public float GetProgress()
	{
		// Reports full progress once captured, even if currentCollectTime was never advanced, as
		// happens with DebugFinish.
		if (collected)
		{
			return 1f;
		}

		return currentCollectTime / collectTime;
	}
	
	/// <summary>
	/// Determines if this instance is targeted by enemies.
	/// </summary>
	/// <returns><c>true</c> if this instance is targeted by enemies; otherwise, <c>false</c>.</returns>
	public bool IsTargetedByEnemies()
	{
		return false;
	}
	
	/// <summary>
	/// Determines if this instance has a spawn point for the objective.
	/// </summary>
	/// <returns><c>true</c> if this instance has spawn position; otherwise, <c>false</c>.</returns>
	public bool HasSpawnPosition()
	{
		return true;
	}
	
	/// <summary>
	/// Gets the objective beacon color.
	/// </summary>
	/// <returns>The color.</returns>
	public Color GetColor()
	{
		return indicatorColor;
	}
	
	/// <summary>
	/// Sets the objective beacon color.
	/// </summary>
	/// <param name="color">Color.</param>
	public void SetColor(Color color)
	{
		indicatorColor = color;
		objectiveCircle.SetActiveColor(color);
	}

	public void DebugFinish()
	{
		// Marked collected first so the controller sees this objective as finished.
		collected = true;
		MissionController.Instance.ObjectiveCompleted(this, false);
	}

	public bool ShowIndicatorArrow()
	{
		return true;
	}

	public int GetObjectiveExp()
	{
		// Base XP plus the curve at the player level, rounded; for example, 50 + 12.6 gives 63.
		return this.ObjectiveExp + Mathf.RoundToInt(ExpCurve.Evaluate(GameData.Instance.getPlayerLevel()));
	}

	public float GetCaptureRange()
	{
		// One unit inside the visible circle radius.
		return objectiveCircle.Radius - 1.0f;
	}

	public Vector3 GetCapturePosition()
	{
		return objectiveCircle.transform.position;
	}

	#endregion
}
