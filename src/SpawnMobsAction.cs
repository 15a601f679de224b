/*
 * Boss action that summons waves of enemies around the target, or around the boss when there is no
 * target. Each wave pulls mobs from the pool, picking at random among the wave's enemy types that
 * also appear on the current planet and level. The mobs are then scattered over terrain points
 * found by sphere-casting down on a ring. The action ends once every wave has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnMobsAction")]
public class SpawnMobsAction : BossAction
{
    public Wave[] Waves;
    public float BetweenWavesInterval;

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        target = target != null ? target : parent;
        // The coroutine runs on LevelController because a ScriptableObject cannot host coroutines.
        LevelController.Instance.StartCoroutine(spawnMobsAround(target.transform));
    }

    IEnumerator spawnMobsAround(Transform playerTransform)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");

        WaitForSeconds waitBetweenWaves = new WaitForSeconds(BetweenWavesInterval);

        for (int i = 0; i < Waves.Length; i++)
        {
            List<EnemySpecs> mobsToSpawn = getSpecsOfType(Waves[i].EnemyTypes);
            List<GameObject> mobs = new List<GameObject>();

            if(mobsToSpawn.Count > 0)
            {
                // Starts at 1 and grows to the widest x or z bounds among the pulled mobs, which
                // widens the sphere cast so spawn points fit the largest mob.
                float largestColliderRadius = 1f;
                for (int j = 0; j < Waves[i].MobsToSpawn; j++)
                {
                    // A null from the pool is skipped, so a wave can produce fewer mobs than
                    // MobsToSpawn.
                    GameObject mob = EnemyConfig.getFromPool(Utils.RandomEntry(mobsToSpawn).id);
                    if (mob != null)
                    {
                        GameData.Instance.IncreaseEnemySpawnCount();
                        Collider collider = mob.GetComponent<Collider>();
                        largestColliderRadius = Mathf.Max(largestColliderRadius, collider.bounds.size.x);
                        largestColliderRadius = Mathf.Max(largestColliderRadius, collider.bounds.size.z);
                        mobs.Add(mob);
                    }
                }

                // Spawn points are sampled once per wave, around the target's position at that
                // moment.
                List<Vector3> spawns = getSpawns(playerTransform, Waves[i].SpawnDistanceFromPlayer, largestColliderRadius, terrainLayer);
                for (int j = 0; j < mobs.Count; j++)
                {
                    // There are at most 36 points, one per 10 degrees; mobs beyond the number of
                    // points found are not moved.
                    if (spawns.Count <= 0)
                    {
                        break;
                    }
                    // Each point is removed after use so no two mobs share one, and one mob is
                    // placed per frame.
                    int spawnIndex = Random.Range(0, spawns.Count);
                    mobs[j].transform.position = spawns[spawnIndex];
                    spawns.RemoveAt(spawnIndex);
                    yield return null;
                }

                // The interval follows only waves that had matching enemy types; a wave with none
                // logs a warning and the loop moves straight on.
                yield return waitBetweenWaves;
            }
            else
            {
                Debug.LogWarning("[BOSS SPAWN MOBS SKILL] Your settings are not proper for current level, mobs that you try to spawn can't be spawned.");
            }
        }
        callActionEnded();
    }

    List<EnemySpecs> getSpecsOfType(EnemyType[] types)
    {
        List<EnemySpecs> enemios = new List<EnemySpecs>(EnemyConfig.getEnemiesOnPlanet(GameData.Instance.getSessionPlanet(), GameData.Instance.getSessionLevel()));
        return enemios.FindAll(spec => types.ToList().Contains(spec.type));
    }

    List<Vector3> getSpawns(Transform playerTransform, float spawnDistance, float largestColliderRadius, int terrainLayer)
    {
        List<Vector3> spawns = new List<Vector3>();
        // Takes 36 samples at 10-degree steps, each cast from 20 units above the ring; only hits
        // on the TerrainPlane layer count.
        for(float angle=0; angle< 360; angle += 10f)
        {
            Vector3 spawnPoint = playerTransform.position + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * (spawnDistance) + Vector3.up * 20f;
            RaycastHit hit;

            if(Physics.SphereCast(spawnPoint, 1f + largestColliderRadius, Vector3.down, out hit))
            {
                if(hit.collider.gameObject.layer == terrainLayer)
                {
                    spawns.Add(hit.point);
                    Debug.DrawRay(hit.point, Vector3.up * 10, Color.red, 1f);
                }
            }
        }

        return spawns;
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {

    }
}
