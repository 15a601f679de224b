/*
 * Sets up an elite kill objective. SetActive picks a random enemy of EnemyType for the session
 * planet and takes it from the pool or loads it. It creates a DefendArea object at this
 * objective's position for the elite and its minions to guard. Except for three listed elite ids,
 * five minions of the same enemy id are spawned in a ring around that area. If EliteActions has
 * entries, one is chosen with a generator seeded by the session level and becomes the elite's only
 * boss action. The base class then places the elite and tracks its death.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectiveKillElite : ObjectiveKillEnemy {
    public List<BossActionContainer> EliteActions;
    public EnemyType EnemyType;

    public override void SetActive() {
        GameData.Instance.IncreaseEnemySpawnCount();
        PlanetIds pl = GameData.Instance.getSessionPlanet();
        EnemyIds eliteId = EnemyConfig.getRandomOfType(pl, this.EnemyType).id;
        enemy = EnemyConfig.getFromPool(eliteId);
        if (enemy == null) {
            EnemySpecs spec = ListConfig<EnemySpecs, EnemyIds>.getSpecs(eliteId);
            enemy = Instantiate(Resources.Load(spec.resourcePath) as GameObject, LevelController.Instance.gameObject.transform);
        }
        //Set up defending area
        var defendArea = new GameObject("DefendArea");
        defendArea.transform.position = transform.position;
        // Parented to this object's parent, not to this object, which the base SetActive later
        // moves under the enemy; the guarded area therefore stays in place.
        defendArea.transform.SetParent(transform.parent);

        var handler = enemy.GetComponent<TargetChaseHandler>();
        if (handler) {
            handler.setDefendObject(defendArea);
        }
        if (eliteId != EnemyIds.ENEMY_DESERT_ELITE && eliteId != EnemyIds.ENEMY_ICE_ELITE && eliteId != EnemyIds.ENEMY_JUNGLE_ELITE) {
            spawnMinions(eliteId, 5, defendArea, 5.0f);
        }

        enemy.AddComponent<EliteEnemyHandler>();
        if (this.EliteActions.Count > 0) {
            var elite = enemy.AddComponent<BossBehaviour>();
            // Seeding with the session level makes the same level pick the same action, and it
            // also resets Unity's shared Random state.
            Random.InitState(GameData.Instance.getSessionLevel());
            int randomIndex = Random.Range(0, this.EliteActions.Count);
            elite.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
            elite.BossFightConfig.ActionContainers.Add(this.EliteActions[randomIndex]);
        }

        base.SetActive();
    }

    private void spawnMinions(EnemyIds enemyId, int numMinions, GameObject defendArea, float spawnRadius) {
        for (int i = 0; i < numMinions; i++) {
            GameData.Instance.IncreaseEnemySpawnCount();
            // Minion i sits at i times 360/numMinions degrees: with 5 minions and radius 5, each
            // is 5 units from the centre, 72 degrees apart.
            Vector3 spawnOffset = Quaternion.AngleAxis(i * (360f / numMinions), Vector3.up) * Vector3.forward * spawnRadius;
            GameObject minion = null;
            minion = EnemyConfig.getFromPool(enemyId);
            if (minion == null) {
                EnemySpecs spec = ListConfig<EnemySpecs, EnemyIds>.getSpecs(enemyId);
                minion = Instantiate(Resources.Load(spec.resourcePath) as GameObject, LevelController.Instance.gameObject.transform);
            }
            minion.transform.position = defendArea.transform.position + spawnOffset;

            var handler = minion.GetComponent<TargetChaseHandler>();
            if (handler != null) {
                handler.setDefendObject(defendArea);
            }
        }
    }
}
