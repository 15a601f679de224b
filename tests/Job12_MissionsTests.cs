using UnityEngine;
using Xunit;

public class Job12_MissionsTests
{
    /// <summary>The kill-count objective prefab of a mission, as the game ships it.</summary>
    internal static void RegisterKillObjective(string path, int kills, int xp)
    {
        var p = EngineLoop.CreatePrefab("KillCountObjective");
        var objective = p.AddComponent<ObjectiveKillCount>();
        objective.killCount = kills;
        objective.objectiveExp = xp;
        Resources.Register(path, p);
    }

    internal static Mission KillMission(params string[] objectivePaths)
    {
        var mission = ScriptableObject.CreateInstance<Mission>();
        foreach (var path in objectivePaths) mission.Objectives.Add(new Objective { ObjectivePrefabPath = path });
        return mission;
    }

    static void Kill(GameObject enemy)
    {
        enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void KillingTheObjectiveCountWinsTheMissionAndPaysItsRewards()
    {
        GameScene.Build(KillMission("Prefabs/Objectives/KillTwo"), 1, assets: () =>
        {
            Job10_EnemiesTests.RegisterInfantry();
            RegisterKillObjective("Prefabs/Objectives/KillTwo", 2, 40);
        });
        EngineLoop.RunFrames(40);
        var objective = Object.FindObjectOfType<ObjectiveKillCount>();
        Assert.True(objective.IsActive());
        Assert.False(MissionController.Instance.AreAllMandatoryObjectivesCompleted());
        int xpBefore = GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel();

        var enemies = Object.FindObjectsOfType<SpiderAI>();
        Kill(enemies[0].gameObject);
        Assert.False(objective.IsFinished());
        Kill(enemies[1].gameObject);
        EngineLoop.RunFrames(30); // the mission ends half a second after its last objective

        Assert.True(objective.IsFinished());
        Assert.True(MissionController.Instance.AreAllMandatoryObjectivesCompleted());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.gameObject.activeSelf);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isLevelCompleted(1));

        EngineLoop.RunFrames(180); // the victory panel moves on to the results after 5 s
        Assert.True(GameScene.Results.successScreen.activeSelf);
        Assert.True(GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel() > xpBefore);
        Assert.Empty(GameScene.Faults());
    }
}
