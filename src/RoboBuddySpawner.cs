/*
 * Respawns a robot companion near the player. When a spawned buddy dies, its death callback starts
 * a respawnTime countdown shown on a fill image. Once the countdown elapses, a buddy is placed on
 * a random terrain point around the player as soon as the player is alive. The _isTimerOn and
 * _spawnRoboBuddy flags keep the countdown and the pending spawn from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoboBuddySpawner : MonoBehaviour
{
	public GameObject warpEffect;

	public float respawnTime = 10;

	public Image roboBuddyTimer;

	public Image roboBuddyTimerFill;

	HealthHandler _playerHealthHandler;

	bool _isTimerOn;

	float _currentRespawnTime;

	bool _spawnRoboBuddy;

	void Start ()
	{
		if (LevelController.Instance.player)
		{
			_playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler> ();
		}
		if (roboBuddyTimer != null)
		{
			roboBuddyTimer.gameObject.SetActive(false);
		}

		_isTimerOn = false;

	}
	
	void Update ()
	{
		if (_isTimerOn)
		{
			_currentRespawnTime += Time.deltaTime;

			roboBuddyTimerFill.fillAmount = _currentRespawnTime / respawnTime;

			// Passing the limit switches from counting to a pending spawn, and the timer image
			// hides one second later.
			if (_currentRespawnTime > respawnTime)
			{
				_isTimerOn = false;
				_spawnRoboBuddy = true;

				StartCoroutine (hideTimer (1.0f));
			}
		}

		// The pending spawn is retried every frame while the player is dead or while
		// spawnRoboBuddy finds no spawn point, because that method then returns with the flag
		// still set.
		if (_spawnRoboBuddy && !_playerHealthHandler.isDead())
		{
			spawnRoboBuddy ();
		}
	}

	IEnumerator hideTimer (float delay)
	{
		yield return new WaitForSeconds (delay);
		roboBuddyTimer.gameObject.SetActive (false);
	}
		
	void respawnRoboBuddy()
	{
		// A death is ignored while a countdown or pending spawn already exists.
		if (_spawnRoboBuddy || _isTimerOn)
		{
			return;
		}
			
		_isTimerOn = true;
		_currentRespawnTime = 0;
		roboBuddyTimerFill.fillAmount = 0;
		roboBuddyTimer.gameObject.SetActive(true);

		_spawnRoboBuddy = false;
	}

	IEnumerator activateRoboBuddy (GameObject go, Vector3 position, float delay)
	{
		yield return new WaitForSeconds (delay);
		go.transform.position = position;
		go.SetActive (true);
	}

	List<Vector3> getSpawns (Vector3 origin, float distance)
	{
		// Only sphere-cast hits on the TerrainPlane layer are kept as spawn points.
		int playerLayer = LayerMask.NameToLayer ("TerrainPlane");

		List<Vector3> result = new List<Vector3> ();

		// Samples 36 points at 10-degree steps on a circle of radius distance. Each ray starts 20
		// units up and is cast straight down with radius 1. For example, at angle 90 and distance
		// 4 the ray starts at an offset of (4, 20, 0) from origin.
		for (float angle = 0; angle < 360; angle += 10)
		{
			Vector3 rayOrigin = origin + Quaternion.AngleAxis (angle, Vector3.up) * Vector3.forward * distance + Vector3.up * 20;
			RaycastHit rayHit;

			if (Physics.SphereCast (rayOrigin, 1, Vector3.down, out rayHit) && rayHit.collider.gameObject.layer == playerLayer)
			{
				result.Add (rayHit.point);
				Debug.DrawRay (rayHit.point, Vector3.up * 10, Color.red, 1);
			}
		}

		return result;
	}

	void spawnRoboBuddy()
	{
		List<Vector3> spawnPositions = getSpawns (_playerHealthHandler.transform.position, 4);
		if (spawnPositions.Count == 0)
		{
			return;
		}

		GameObject go = ListConfig<SkillSpecs, SkillIds>.getFromPool (SkillIds.PLAYER_SKILL_ROBO_BUDDY);
		// The buddy stays inactive while the warp effect plays. activateRoboBuddy moves it into
		// place and enables it one second later.
		go.SetActive (false);

		RobotFriendController controller = go.GetComponent<RobotFriendController> ();
		controller.spawnEffect = PoolIds.POOLED_UNNASSIGNED;

		HealthHandler healthHandler = go.GetComponent<HealthHandler> ();
		// Registering respawnRoboBuddy on its death is what keeps the respawn cycle going.
		healthHandler.addOnDeathCallback (new SimpleCallback(respawnRoboBuddy));
		healthHandler.healthBarRoot.SetActive (true);

		// In early play (tutorial not completed and highest completed level plus one below 3), the
		// buddy's health cannot drop below a quarter of its max.
		if (!GameData.Instance.isTutorialCompleted () && GameData.Instance.getHighestCompletedLevel() + 1 < 3)
			healthHandler.setMinHealth (healthHandler.getMaxHealth () * 0.25f);

		Vector3 chosenSpawn = spawnPositions [Random.Range (0, spawnPositions.Count)];
		StartCoroutine (activateRoboBuddy (go, chosenSpawn, 1));

		GameObject warpGo = Instantiate (warpEffect);
		warpGo.transform.position = chosenSpawn;

		// Clearing the pending flag stops Update from spawning again.
		_spawnRoboBuddy = false;
	}

	/// <summary>
	/// Delayed entry point; it is a coroutine, so callers must run it with StartCoroutine.
	/// </summary>
	public IEnumerator spawnRoboBuddy(float delay)
	{
		yield return new WaitForSeconds (delay);
		spawnRoboBuddy ();
	}
}
