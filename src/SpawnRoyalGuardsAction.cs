/*
 * Boss action that keeps two guards near the boss. Guards are built lazily from a prefab, made
 * tougher and larger, and left inactive. On each start, any guard that is dead or inactive is
 * moved to a terrain point near the boss, healed, and given a fresh BossBehaviour whose only
 * action is GuardAction. The action ends within the same call, so the boss can pick another action
 * right away.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnRoyalGuardsAction")]
public class SpawnRoyalGuardsAction : BossAction
{
    public GameObject TeleportEffect;

    public GameObject EnemyPrefab;
    public Mesh AlternativeMesh;
    public BossActionContainer GuardAction;

    private List<GameObject> guards;
    private int NumberOfGuards;

    /// <summary>
    /// Fills the list with two null slots so StartAction can index each slot and build the guard on
    /// first use.
    /// </summary>
    public override void Initialize()
    {
        guards = new List<GameObject>();
        NumberOfGuards = 2;
        for(int i = 0; i<NumberOfGuards; ++i)
        {
            guards.Add(null);
        }
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        for(int i =0; i<NumberOfGuards; ++i)
        {
            if(guards[i] == null)
            {
                guards[i] = spawnGuard();
            }

            // A freshly built guard is inactive, so it counts as dead and is placed in the same
            // pass.
            if(isGuardDead(guards[i]))
            {
                resetGuard(guards[i], parent.transform.position);

            }
        }
        callActionEnded();
    }


    private bool isGuardDead(GameObject enemy)
    {
        // Returns false for a null slot; otherwise a guard counts as dead when its health reports
        // so or when it is inactive.
        return enemy != null && (enemy.GetComponent<HealthHandler>().isDead() || enemy.activeSelf == false);
    }

    private GameObject spawnGuard()
    {
        GameObject guard = Instantiate(EnemyPrefab);
        HealthHandler health = guard.GetComponent<HealthHandler>();
        health.hitColor = Color.red;
        // Max health becomes four times the prefab's initial health, truncated to an int.
        health.setMaxHealth((int)(health.getInitialHealth() * 4f));
        Destroy(guard.GetComponent<MeleeHandler>());
        TargetChaseHandler targetChaseHandler = guard.GetComponent<TargetChaseHandler>();
        targetChaseHandler.speed = 3.5f;
        targetChaseHandler.minDistance = 3f;

        // The skull sprite is parented to the guard, and its scale is divided by 1.5 to offset the
        // guard's 1.5 upscale a few lines below.
        GameObject SkullSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/SwarmSkullSprite"), guard.transform) as GameObject;
        SkullSprite.transform.localScale /= 1.5f;
        SkullSprite.transform.localPosition += new Vector3(0, 0.4f, 0);
        guard.transform.localScale *= 1.5f;
        SkullSprite.GetComponent<SpriteRenderer>().color = Color.gray;
        guard.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = AlternativeMesh;
        // The guard stays inactive until resetGuard places it.
        guard.SetActive(false);
        return guard;
    }
    private void resetGuard(GameObject guard, Vector3 spawnOrigin)
    {
        List<Vector3> spawnPositions = getSpawns(spawnOrigin);
        // When no terrain point is found, the guard stays inactive and the next StartAction tries
        // again.
        if (spawnPositions.Count == 0)
        {
            return;
        }
        Vector3 choosenTeleportPosition = spawnPositions[Random.Range(0, spawnPositions.Count)];

        GameObject TeleportEffectGo = GameObject.Instantiate(TeleportEffect) as GameObject;
        TeleportEffectGo.transform.position = choosenTeleportPosition;

        guard.transform.position = choosenTeleportPosition;
        guard.SetActive(true);

        HealthHandler health = guard.GetComponent<HealthHandler>();
        health.reset(); // heal guard
        health.healthBarRoot.SetActive(true);

        // remove old boss behaviour
        Destroy(guard.GetComponent<BossBehaviour>());


        // The new behaviour gets an empty config holding only GuardAction, so the guard's own
        // selection loop picks that action alone.
        BossBehaviour guardBossBehaviour = guard.AddComponent<BossBehaviour>();
        guardBossBehaviour.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
        guardBossBehaviour.BossFightConfig.ActionContainers.Add(GuardAction);
    }


    private List<Vector3> getSpawns(Vector3 position)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        // Uses a fixed ring 8 units from the boss, cast with radius 2.5 (1 + 1.5) at 10-degree
        // steps.
        float largestColliderRadius = 1.5f;
        float spawnDistance = 8f;

        List<Vector3> spawns = new List<Vector3>();
        for (float angle = 0; angle < 360; angle += 10f)
        {
            Vector3 spawnPoint = position + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * (spawnDistance) + Vector3.up * 20f;
            RaycastHit hit;
            if (Physics.SphereCast(spawnPoint, 1f + largestColliderRadius, Vector3.down, out hit))
            {
                if (hit.collider.gameObject.layer == terrainLayer)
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
