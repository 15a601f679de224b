/*
 * Spawns waves of kamikaze guards from a coroutine on the LevelController, while StartAction
 * reports the action ended at once. The guards list has one slot per guard across all waves,
 * filled on first use and reused on later starts. A slot whose guard is dead or inactive gets that
 * guard teleported to a random terrain point 8 units from the boss and more than 9 from the
 * player, with its health reset and a new BossBehaviour that runs only GuardAction. Waves stop
 * early once the boss's health reaches zero. Initialize must run before StartAction.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnKamikazeAction")]
public class SpawnKamikazeAction : BossAction {
	public GameObject TeleportEffect;
	public GameObject EnemyPrefab;

	public BossActionContainer GuardAction;

	public int NumberOfKamikazesInWave;
	public int NumberOfWaves;
	public int WaveInterval;
	public float randomDelayInSpawn = 1.0f;

	private List<GameObject> guards;
    private HealthHandler bossHealthHandler;
	
	public override void Initialize(GameObject self) {
		guards = new List<GameObject>();
		// Slot count is guards per wave times waves. For example, 3 × 2 gives 6 slots, with
		// indices 0–2 for wave 0 and 3–5 for wave 1.
		for (var i = 0; i < NumberOfKamikazesInWave * NumberOfWaves; i++) {
			guards.Add (null); //--optimization , instead of enlarging the list in loop
		}
        bossHealthHandler = self.GetComponent<HealthHandler>();
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		LevelController.Instance.StartCoroutine (actionCoroutine (parent));
		callActionEnded ();
	}

	private IEnumerator actionCoroutine(GameObject parent) {

		var waitInterval = new WaitForSeconds (WaveInterval);

		// The boss's health is checked only before each wave, not between guards.
		for (var waveCounter = 0; waveCounter < NumberOfWaves && bossHealthHandler.getHealth() > 0; waveCounter++) {

			for (var i = 0; i < NumberOfKamikazesInWave; i++) {
				if (guards [i + waveCounter * NumberOfKamikazesInWave] == null) {
					guards [i + waveCounter * NumberOfKamikazesInWave] = spawnGuard ();
				}

				// A newly spawned guard is inactive, so this test also places guards on their
				// first use.
				if (isGuardDead (guards [i + waveCounter * NumberOfKamikazesInWave])) {
					resetGuard (guards [i + waveCounter * NumberOfKamikazesInWave], parent.transform.position);
				}

				// Waits a random 0 to randomDelayInSpawn seconds after each guard.
				yield return new WaitForSeconds (UnityEngine.Random.RandomRange (0, randomDelayInSpawn));
			}

			// No interval is waited after the last wave.
			if (waveCounter + 1 < NumberOfWaves) {
				yield return waitInterval;
			}
		}

		yield return new WaitForSeconds(2f);
	}

	private bool isGuardDead(GameObject enemy) {
		// A null slot counts as alive. An inactive guard counts as dead, as does one whose health
		// handler reports death.
		return enemy !=null && (enemy.GetComponent<HealthHandler>().isDead() || !enemy.activeSelf);
	}

	private GameObject spawnGuard() {
		var guard = GameObject.Instantiate (EnemyPrefab);

		var healthHandler = guard.GetComponent<HealthHandler> ();
		healthHandler.hitColor = Color.red;
		// The maximum health is set to four times the prefab's initial health.
		healthHandler.setMaxHealth ((int)(healthHandler.getInitialHealth () * 4.0f));

		TargetChaseHandler tchc = guard.GetComponent<TargetChaseHandler> ();
		tchc.speed = 3.5f;

		tchc.minDistance = 1;
		tchc.maxDistance = 3f;
		guard.transform.localScale *= 1.5f;

		guard.SetActive (false);
		
		return guard;
	}

	private void resetGuard(GameObject guard, Vector3 spawnOrigin) {
		var possibleLocations = getSpawns (spawnOrigin);
		// With no valid spot, the guard stays inactive until a later StartAction reaches its slot
		// again.
		if (possibleLocations.Count == 0) {
			return;
		}
		int rndIndex = UnityEngine.Random.Range (0, possibleLocations.Count);
		Vector3 teleportTarget = possibleLocations [rndIndex];

		var effect = GameObject.Instantiate(TeleportEffect);
		effect.transform.position = teleportTarget;

        SelfExploder selfExploder = guard.GetComponent<SelfExploder>();
        selfExploder.reset();

        guard.transform.position = teleportTarget;
		guard.SetActive (true);

		HealthHandler healthHanlder = guard.GetComponent<HealthHandler> ();
		if (healthHanlder != null) {
			healthHanlder.reset ();
			if (healthHanlder.healthBarRoot != null) {
				healthHanlder.healthBarRoot.SetActive (true);
			}
		}

		GameObject.Destroy (guard.GetComponent<BossBehaviour> ()); //--can't override BossBehaviour
		var behaviour = guard.AddComponent<BossBehaviour> ();

		// Each reset builds a fresh config whose only action container is GuardAction.
		behaviour.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
		behaviour.BossFightConfig.ActionContainers.Add (GuardAction);

		GameData.Instance.IncreaseEnemySpawnCount ();
	}

	List<Vector3> getSpawns(Vector3 position) {
		int terrainPlaneLayer = LayerMask.NameToLayer("TerrainPlane");

		var radius = 1.5f;
		var spawnDistanceFromTarget = 8.0f;

		List<Vector3> spawns = new List<Vector3>();

		Vector3 playerPositionOnZAxis = LevelController.Instance.player.transform.position;
		playerPositionOnZAxis = new Vector3 (playerPositionOnZAxis.x, 0, playerPositionOnZAxis.z);
		// Tests 36 candidates, one every 10 degrees, each 8 units from the origin and starting 20
		// units up.
		for (var degrees = 0.0f; degrees < 360; degrees += 10) {
			var rayStart = position + Quaternion.AngleAxis (degrees, Vector3.up) *
									Vector3.forward * spawnDistanceFromTarget +
									Vector3.up * 20;

			var distanceFromPlayerSquared = playerPositionOnZAxis - new Vector3 (rayStart.x, 0, rayStart.z);

            // Candidates within 9 units of the player horizontally are skipped: 81 is 9 squared.
            if (distanceFromPlayerSquared.sqrMagnitude > 9.0f * 9.0f)
            {
                RaycastHit info;
                // A sphere of radius 2.5 is cast downward, and only hits on the TerrainPlane layer
                // give a spawn point.
                if (Physics.SphereCast(rayStart, 1+radius, Vector3.down, out info))
                {
                    if (info.collider.gameObject.layer == terrainPlaneLayer)
                    {
                        spawns.Add(info.point);
                        Debug.DrawRay(info.point, Vector3.up * 10, Color.red, 1f);
                    }
                }
            }
        }
        
		return spawns;
	}

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction() {
	}
}
