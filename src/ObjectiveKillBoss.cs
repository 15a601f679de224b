/*
 * Sets up a boss kill objective. SetActive gets the boss enemy, adds the boss handler and
 * behaviour with the session's boss fight config, and then lets the base class place it and watch
 * for its death. The XeldarBoss prefab is used when a cutscene should show or the campaign flags
 * the mission for the next session level. Otherwise the configured boss type comes from the pool
 * or is loaded from its spec's resource path.
 */
using UnityEngine;

public class ObjectiveKillBoss : ObjectiveKillEnemy {
    public override void SetActive() {
        GameData.Instance.IncreaseEnemySpawnCount();
        var config = GameData.Instance.getSessionBossFightConfig();
        var bossType = config.EnemyType;
        bool isXeldarFightMission = GameData.Instance.getCampaign().IsXeldarFightMission(GameData.Instance.getSessionLevel() + 1);
        if (GameData.Instance.shouldShowCutscene() || isXeldarFightMission)
            enemy = Instantiate(Resources.Load("Prefabs/Characters/XeldarBoss") as GameObject, LevelController.Instance.gameObject.transform);
        else {
            enemy = EnemyConfig.getFromPool(bossType);
            if (enemy == null) {
                var spec = ListConfig<EnemySpecs, EnemyIds>.getSpecs(bossType);
                enemy = Instantiate(Resources.Load(spec.resourcePath) as GameObject, LevelController.Instance.gameObject.transform);
            }
        }
        enemy.AddComponent<BossEnemyHandler>();
        if (isXeldarFightMission) {
            enemy.GetComponent<BossEnemyHandler>().DoNotDestroyOnDeath = true;
        }
        var boss = enemy.AddComponent<BossBehaviour>();
        boss.BossFightConfig = config;

        // Runs last because the base reads enemy, which must already be assigned and equipped.
        base.SetActive();
    }
}
