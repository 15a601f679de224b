using System.Linq;
using UnityEngine;
using Xunit;

public class Job12_MissionsTests
{
    /// <summary>A kill-count objective prefab with the test's own count and experience, at path.</summary>
    internal static void RegisterKillObjective(string path, int kills, int xp)
    {
        var p = EngineLoop.CreatePrefab("KillCountObjective");
        var objective = p.AddComponent<ObjectiveKillCount>();
        objective.killCount = kills;
        objective.objectiveExp = xp;
        Resources.Register(path, p);
    }

    /// <summary>The pioneer out on the planet, off the beacon whose warp effect the scene holds.</summary>
    internal static PlayerBeacon AwayFromTheBeacon()
    {
        var beacon = GameScene.Level.playerBeacon;
        beacon.warpEffect = EngineLoop.CreatePrefab("WarpEffect");
        GameScene.Player.transform.position = beacon.transform.position + new Vector3(6, 0, 0);
        return beacon;
    }

    internal static Mission KillMission(params string[] objectivePaths)
    {
        var mission = ScriptableObject.CreateInstance<Mission>();
        foreach (var path in objectivePaths) mission.Objectives.Add(new Objective { ObjectivePrefab = Resources.Load<GameObject>(path) });
        return mission;
    }

    static void Kill(GameObject enemy)
    {
        enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void ACampaignMissionIsWonByItsKillsAndTheWayBackToTheBeaconWithItsStarsAndRewards()
    {
        // the second planet's mission as the galaxy map starts it, from the campaign's data
        GameScene.Build(() => GameData.Instance.getCampaign().GetChapter(1).Missions[1], 1, landPlayer: true, assets: Job10_EnemiesTests.RegisterInfantry);
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        var kills = Assert.IsType<ObjectiveKillCount>(objectives[0]);
        Assert.True(kills.IsActive());
        Assert.False(objectives[1].IsActive()); // the way back opens after the kills
        var stars = Object.FindObjectsOfType<StarConditionHandler>().Where(h => h.getStarConditionScript() != null).ToList();
        Assert.Equal(3, stars.Count);
        int xpBefore = GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel();
        var beacon = AwayFromTheBeacon();

        while (!kills.IsFinished() && EngineLoop.RunUntil(() => Object.FindObjectsOfType<SpiderAI>().Length > 0, 30 * 30))
            Kill(Object.FindObjectsOfType<SpiderAI>()[0].gameObject);
        Assert.True(kills.IsFinished());
        Assert.True(objectives[1].IsActive());
        Assert.True(LevelController.Instance.gameRunning);

        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30); // the mission ends half a second after its last objective

        Assert.True(objectives[1].IsFinished());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isLevelCompleted(1));

        EngineLoop.RunFrames(180); // the victory panel moves on to the results after 5 s
        Assert.True(GameScene.Results.successScreen.activeSelf);
        Assert.True(GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel() > xpBefore);
        Assert.All(new[] { 0, 1, 2 }, star => Assert.True(GameData.Instance.isMissionStarObtained(1, star)));
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void ADependentObjectiveWaitsForItsParentAndAnOptionalOneIsRecorded()
    {
        GameScene.Build(() =>
        {
            var mission = KillMission("Prefabs/Objectives/KillOne", "Prefabs/Objectives/KillTwo");
            mission.Objectives.Add(new Objective { ObjectivePrefab = Resources.Load<GameObject>("Prefabs/Objectives/KillOne"), IsOptional = true });
            mission.ObjectivesDependencies.Add(new ObjectiveDependency { ParentIndex = 0, ChildIndex = 1 });
            return mission;
        }, 1, assets: () =>
        {
            Job10_EnemiesTests.RegisterInfantry();
            RegisterKillObjective("Prefabs/Objectives/KillOne", 1, 10);
            RegisterKillObjective("Prefabs/Objectives/KillTwo", 2, 10);
        });
        EngineLoop.RunFrames(40);
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        Assert.True(objectives[0].IsActive());
        Assert.False(objectives[1].IsActive()); // waits for its parent
        Assert.True(objectives[2].IsActive());
        Assert.Equal(Color.red, objectives[0].GetColor());
        Assert.Equal(Color.yellow, objectives[2].GetColor()); // the optional colour

        var enemies = Object.FindObjectsOfType<SpiderAI>();
        Kill(enemies[0].gameObject);
        EngineLoop.RunFrames(2);
        Assert.True(objectives[0].IsFinished() && objectives[2].IsFinished());
        Assert.True(objectives[1].IsActive());
        Assert.False(objectives[1].IsFinished());
        Assert.Equal(Color.red, objectives[1].GetColor()); // the parent's freed colour
        Assert.True(LevelController.Instance.gameRunning);

        Kill(enemies[1].gameObject);
        Kill(enemies[2].gameObject);
        EngineLoop.RunFrames(30);
        Assert.True(objectives[1].IsFinished());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameData.Instance.isLevelCompleted(1));
        Assert.True(GameData.Instance.isOptionalObjectiveOnMissionCompleted(1, 0));
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void DeathShowsTheFailureScreenAndTheVideoThenGemsReviveThePlayer()
    {
        AdsStandIn.Fill = true;
        try
        {
            GameScene.Build(() => KillMission("Prefabs/Objectives/KillTwo"), 1, landPlayer: true, assets: () =>
            {
                Job10_EnemiesTests.RegisterInfantry();
                RegisterKillObjective("Prefabs/Objectives/KillTwo", 2, 40);
                GameData.Instance.completeTutorial();
                GameData.Instance.addGems(7, "Test");
            });
            EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
            EngineLoop.RunFrames(5);
            var health = GameScene.Player.GetComponent<HealthHandler>();
            var failure = GameScene.Results.failureScreen;

            Die(health);
            Assert.False(GameScene.Results.victoryPanel.activeSelf);
            Assert.True(failure.ReviveForVideoButton.gameObject.activeSelf); // the first failure offers a video
            Assert.False(failure.ReviveForHCButton.gameObject.activeSelf);
            failure.reviveForVideo();
            EngineLoop.RunFrames(60);
            AssertRevived(health);
            Assert.Equal(7, GameData.Instance.getGems());

            Die(health);
            Assert.True(failure.ReviveForHCButton.gameObject.activeSelf); // then only gems
            Assert.False(failure.ReviveForVideoButton.gameObject.activeSelf);
            failure.reviveForHC();
            EngineLoop.RunFrames(40);
            AssertRevived(health);
            Assert.Equal(2, GameData.Instance.getGems());
            Assert.Equal(2, GameData.Instance.getRevives());

            Die(health);
            failure.reviveForHC(); // not enough gems left: no revive
            EngineLoop.RunFrames(10);
            Assert.True(health.isDead());
            Assert.Equal(2, GameData.Instance.getGems());
            Assert.False(GameData.Instance.isLevelCompleted(1));
            Assert.Empty(GameScene.Faults());
        }
        finally { AdsStandIn.Fill = false; }
    }

    static void Die(HealthHandler health)
    {
        health.getHit(Vector3.forward, 100000, DamageType.TYPE_DEFAULT);
        EngineLoop.RunFrames(30 * 4); // the pioneer falls, the level ends 3.5 s later
        Assert.True(health.isDead());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.failureScreen.gameObject.activeSelf);
    }

    static void AssertRevived(HealthHandler health)
    {
        Assert.True(GameScene.Player.activeSelf); // back after the respawn effect
        Assert.False(health.isDead());
        Assert.Equal(health.getMaxHealth(), health.getHealth());
        Assert.True(health.getGodMode()); // a few seconds of protection after the revive
        Assert.True(LevelController.Instance.gameRunning);
        Assert.False(GameScene.Results.failureScreen.gameObject.activeSelf);
        EngineLoop.RunFrames(100);
        Assert.False(health.getGodMode());
    }
}
