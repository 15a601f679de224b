using System.Linq;
using UnityEngine;
using Xunit;

public class Job10_EnemiesTests
{
    /// <summary>The desert infantry prefab as the game ships it (its art stays blank).</summary>
    internal static void RegisterInfantry()
    {
        var p = EngineLoop.CreatePrefab("DesertInfantry");
        p.layer = LayerMask.NameToLayer("Enemy");
        var box = p.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0.5f, 0);
        var health = p.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_HOSTILE;
        health.healthBase = 30;
        health.useGenericDeath = false; // its AI runs the death
        p.AddComponent<StatusEffectHandler>();
        var chase = p.AddComponent<TargetChaseHandler>();
        chase.speed = 5;
        chase.maxDistance = 1;
        chase.maxAngleDelta = 720;
        p.AddComponent<SpiderAI>().enemyId = EnemyIds.ENEMY_DESERT_INFANTRY;
        Resources.Register("Prefabs/Enemies/DesertInfantry", p);
    }

    [Fact]
    public void SpawnerSendsAWaveThatChasesAFriendAndCountsKills()
    {
        GameScene.Build(levelIndex: 1, assets: RegisterInfantry);
        var friend = GameScene.Unit("Scientist", HealthType.TYPE_FRIENDLY, 100, new Vector3(0, 0, 12));
        EngineLoop.RunFrames(40);

        var enemies = Object.FindObjectsOfType<SpiderAI>();
        // level 1 on the desert: 4 small + 1 large per wave, no large type unlocked yet -> 5 small
        Assert.Equal(5, enemies.Length);
        Assert.Equal(5, GameData.Instance.GetSessionEnemySpawnCount());
        float before = enemies.Max(e => Vector3.Distance(e.transform.position, friend.transform.position));
        Assert.All(enemies, e => Assert.InRange(e.transform.position.y, -0.1f, 0.1f)); // set down on the terrain
        EngineLoop.RunFrames(200);
        float after = enemies.Max(e => Vector3.Distance(e.transform.position, friend.transform.position));
        Assert.True(before > 5f && after < 3f, "enemies chase the friendly unit: " + before + " -> " + after);

        var victim = enemies[0].GetComponent<HealthHandler>();
        victim.getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(2);
        Assert.False(victim.gameObject.activeSelf);
        Assert.Equal(1, GameData.Instance.getSessionKillCount());
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void AWaveWaitsUntilTheAliveEnemiesLeaveRoomUnderTheLimit()
    {
        GameScene.Build(levelIndex: 1, assets: RegisterInfantry);
        EngineLoop.RunFrames(40);
        var spawner = LevelController.Instance.GetComponent<EnemySpawner>();
        System.Func<int> alive = () => Object.FindObjectsOfType<SpiderAI>().Length;
        Assert.Equal(5, alive());

        spawner.pauseSpawner(0.5f); // the next wave is due now, but 5 + 5 would pass the limit of 8
        EngineLoop.RunFrames(45);
        Assert.Equal(5, alive());

        foreach (var enemy in Object.FindObjectsOfType<SpiderAI>().Take(2))
            enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(45);
        Assert.Equal(8, alive()); // 3 left + a wave of 5
        Assert.Equal(10, GameData.Instance.GetSessionEnemySpawnCount());
        Assert.Equal(2, GameData.Instance.getSessionKillCount());
        Assert.Empty(GameScene.Faults());
    }
}
