using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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

    /// <summary>Planet n of the second chapter (planets 9-16), as the galaxy map starts it from the campaign's data.</summary>
    static Mission Planet(int n) => GameData.Instance.getCampaign().GetChapter(2).Missions[n - 9];

    /// <summary>The planet's enemies: the desert infantry and the elites (as bare bodies) of every planet.</summary>
    static void RegisterEnemies()
    {
        Job10_EnemiesTests.RegisterInfantry();
        foreach (var name in new[] { "DesertElite", "IceElite", "JungleElite" })
        {
            var p = EngineLoop.CreatePrefab(name);
            p.layer = LayerMask.NameToLayer("Enemy");
            p.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            p.AddComponent<HealthHandler>().type = HealthType.TYPE_HOSTILE;
            Resources.Register("Prefabs/Enemies/" + name, p);
        }
    }

    /// <summary>A part of a prefab, given its component once it hangs under the prefab (so it sleeps as the prefab does).</summary>
    static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static ObjectiveCircle Circle(GameObject parent, float radius)
    {
        var circle = Part<LineRenderer>(parent, "Circle").gameObject.AddComponent<ObjectiveCircle>();
        circle.Radius = radius;
        return circle;
    }

    /// <summary>
    /// The engine prefab a mission names for an objective, with the parts every such objective reads: the circle
    /// to stand in, the text over it and (with a spawner) its own enemies. The campaign read the mission at the
    /// start, so the prefab is the one loaded from that path (blank in the stand-in).
    /// </summary>
    static GameObject ObjectivePrefab(string path, bool spawner = true)
    {
        var p = Resources.Load<GameObject>(path);
        Circle(p, 4);
        var text = p.AddComponent<IngameTextHandler>();
        text.targetText = Part<Text>(p, "Text");
        text.textBase = Part<RectTransform>(p, "TextBase");
        if (spawner) p.AddComponent<EnemySpawner>();
        return p;
    }

    static void PickUp<T>(string path, string name) where T : ObjectivePickUpItem
    {
        var item = ObjectivePrefab(path, false).AddComponent<T>();
        item.gameObject.AddComponent<BoxCollider>();
        item.progressBar = Part<Image>(item.gameObject, "Bar").gameObject;
        item.progressFill = Part<Image>(item.progressBar, "Fill");
        item.pickupObject = Part<MeshRenderer>(item.gameObject, "Model").gameObject;
        item.collectTime = 3;
        item.nameText = name;
        item.displayText = "OBJECTIVE_ENTER_CIRCLE";
        item.progressText = "OBJECTIVE_PICKING_UP";
        item.objectiveExp = 50;
    }

    static void RepairPrefabs()
    {
        var digger = ObjectivePrefab("Prefabs/Objectives/RepairDigger").AddComponent<ObjectiveRepairDigger>();
        digger.progressBase = Part<Image>(digger.gameObject, "Bar");
        digger.questProgress = Part<Image>(digger.progressBase.gameObject, "Fill");
        digger.captureGameObject = Part<Animator>(digger.gameObject, "Digger").gameObject;
        digger.captureTimeSeconds = 5;
        digger.objectiveExp = 100;
        digger.ObjectiveName = "OBJECTIVE_REPAIR_DIGGER";
        digger.captureText = "OBJECTIVE_ENTER_CIRCLE";
        digger.capturingText = "OBJECTIVE_REPAIRING";

        var ship = ObjectivePrefab("Prefabs/Objectives/RepairShip").AddComponent<ObjectiveRepairShip>();
        ship.objectToDestroy = Part<Animator>(ship.gameObject, "Ship").gameObject;
        ship.objectiveExp = 100;
        ship.ObjectiveName = "OBJECTIVE_REPAIR_SHIP";
        ship.captureText = "OBJECTIVE_ENTER_CIRCLE";
        ship.capturingText = "OBJECTIVE_REPAIRING";
        for (int i = 0; i < 3; i++)
        {
            var part = Part<ShipPart>(ship.gameObject, "Part" + i);
            part.transform.localPosition = new Vector3(8 * i - 8, 0, 0);
            Circle(part.gameObject, 2);
            part.progressBase = Part<Image>(part.gameObject, "Bar");
            part.questProgress = Part<Image>(part.progressBase.gameObject, "Fill");
            part.captureTimeSeconds = 2;
        }
    }

    /// <summary>The scientist: a body with health that enemies may target, walking where it is led.</summary>
    static void EscortPrefab()
    {
        var p = ObjectivePrefab("Prefabs/Objectives/EscortScientist");
        var body = p.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0, 1, 0); body.height = 2; body.radius = 0.5f;
        p.AddComponent<Rigidbody>();
        p.AddComponent<Animator>();
        var health = p.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_FRIENDLY;
        health.healthBase = 50;
        p.AddComponent<AttackTarget>();
        var walk = p.AddComponent<TargetChaseHandler>();
        walk.speed = 3; walk.maxDistance = 2; walk.maxAngleDelta = 720;
        var escort = p.AddComponent<ObjectiveEscortScientist>();
        escort.ScientistHealthHandler = health;
        escort.HealthBase = Part<Image>(p, "HealthBase");
        escort.progressBase = Part<Image>(p, "Bar");
        escort.questProgress = Part<Image>(escort.progressBase.gameObject, "Fill");
        escort.completeEffect = EngineLoop.CreatePrefab("CompleteEffect");
        escort.ObjectiveExp = 100;
        escort.NameText = "OBJECTIVE_ESCORT_SCIENTIST";
        escort.DisplayText = "OBJECTIVE_ENTER_CIRCLE";
        escort.ProgressText = "OBJECTIVE_ESCORTING";
    }

    /// <summary>The pioneer stands at position for seconds (keeping up with what moves there), shooting down every enemy if told to.</summary>
    static void StandAt(System.Func<Vector3> position, float seconds, bool shoot = false)
    {
        for (int i = 0; i < seconds * 30; i++)
        {
            if (shoot)
                foreach (var enemy in Object.FindObjectsOfType<SpiderAI>())
                    enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
            GameScene.Player.transform.position = position();
            EngineLoop.Frame();
        }
    }

    /// <summary>Whether a row of the objectives tracker names the objective so.</summary>
    static bool Tracked(string name) => Object.FindObjectsOfType<ObjectiveDisplay>().Any(d => d.ObjectiveName != null && d.ObjectiveName.text == name);

    static System.Collections.Generic.List<IObjectiveHandler> Objectives() =>
        GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();

    [Fact]
    public void AnItemIsPickedUpInItsCircleAndTheOptionalArtifactBesideItIsKeptForTheMission()
    {
        GameScene.Build(() => Planet(10), 9, landPlayer: true, assets: () =>
        {
            RegisterEnemies();
            PickUp<ObjectivePickUpItem>("Prefabs/Objectives/PickUpItem", "OBJECTIVE_PICK_UP_ITEM");
            PickUp<ObjectivePickUpArtifact>("Prefabs/Objectives/PickUpArtifact", "OBJECTIVE_PICK_UP_ARTIFACT");
        }, objectiveSpawns: new[] { new Vector3(0, 0, 20), new Vector3(20, 0, 0) });
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var objectives = Objectives();
        var item = Assert.IsType<ObjectivePickUpItem>(objectives[0]);
        var artifact = Assert.IsType<ObjectivePickUpArtifact>(objectives[1]);
        Assert.True(item.IsActive() && artifact.IsActive());
        Assert.True(Tracked("Pick up the supplies"));
        var beacon = AwayFromTheBeacon();

        var itemAt = item.transform.position + new Vector3(2, 0, 0); // beside the crate
        StandAt(() => itemAt, 2);
        Assert.InRange(item.GetProgress(), 0.5f, 0.8f);
        StandAt(() => beacon.transform.position + new Vector3(6, 0, 0), 1); // out of the circle the progress drains
        Assert.InRange(item.GetProgress(), 0.2f, 0.5f);
        StandAt(() => itemAt, 3);
        Assert.True(item.IsFinished());
        Assert.True(objectives[2].IsActive());
        Assert.False(artifact.IsFinished());

        var artifactAt = artifact.transform.position + new Vector3(2, 0, 0);
        StandAt(() => artifactAt, 3.5f);
        Assert.True(artifact.IsFinished());
        Assert.True(GameData.Instance.getSessionArtifactCollected());

        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isOptionalObjectiveOnMissionCompleted(9, 0));
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void TheDiggerIsRepairedByHoldingItsCircleAndTheShipPartByPart()
    {
        GameScene.Build(() => Planet(11), 10, landPlayer: true, assets: () => { RegisterEnemies(); RepairPrefabs(); }, objectiveSpawns: new Vector3(0, 0, 20));
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var objectives = Objectives();
        var digger = Assert.IsType<ObjectiveRepairDigger>(objectives[0]);
        var spawner = digger.GetComponent<EnemySpawner>();
        Assert.True(Tracked("Repair the digger"));
        var at = digger.transform.position + new Vector3(2, 0, 0);
        var beacon = AwayFromTheBeacon();
        Assert.False(spawner.isActive());
        StandAt(() => at, 3);
        Assert.True(spawner.isActive()); // its enemies come while it is repaired
        Assert.InRange(digger.GetProgress(), 0.5f, 0.7f);
        StandAt(() => beacon.transform.position + new Vector3(6, 0, 0), 1);
        Assert.False(spawner.isActive());
        Assert.InRange(digger.GetProgress(), 0.3f, 0.5f);
        StandAt(() => at, 3.5f);
        Assert.True(digger.IsFinished());
        Assert.True(objectives[1].IsActive());
        Assert.Empty(GameScene.Faults());

        GameScene.Build(() => Planet(14), 13, landPlayer: true, assets: () => { RegisterEnemies(); RepairPrefabs(); }, objectiveSpawns: new Vector3(0, 0, 20));
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        objectives = Objectives();
        var ship = Assert.IsType<ObjectiveRepairShip>(objectives[0]);
        var parts = ship.GetComponentsInChildren<ShipPart>();
        Assert.True(Tracked("Repair the ship"));
        AwayFromTheBeacon();
        foreach (var part in parts)
        {
            Assert.Equal(part.objectiveCircle.transform.position, ship.GetCapturePosition()); // the arrow shows the next part
            StandAt(() => part.transform.position, 2.1f);
            Assert.True(part.IsCompleted());
        }
        EngineLoop.RunFrames(2);
        Assert.True(ship.IsFinished());
        Assert.True(objectives[1].IsActive());
        EngineLoop.RunFrames(30 * 5);
        Assert.False(ship.objectToDestroy.activeSelf); // the ship flies off
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void TheScientistIsEscortedToTheBeaconAndTheMissionFailsWhenItDies()
    {
        ObjectiveEscortScientist Start()
        {
            GameScene.Build(() => Planet(12), 11, landPlayer: true, assets: () => { RegisterEnemies(); EscortPrefab(); }, objectiveSpawns: new Vector3(0, 0, 20));
            EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
            AwayFromTheBeacon();
            return Assert.IsType<ObjectiveEscortScientist>(Objectives()[0]);
        }
        var escort = Start();
        var health = escort.ScientistHealthHandler;
        Assert.True(Tracked("Escort the scientist"));
        Assert.True(health.getGodMode()); // safe until the pioneer comes
        Assert.False(escort.IsTargetedByEnemies());
        StandAt(() => escort.transform.position + new Vector3(0, 0, 2), 2, shoot: true); // by its side, shooting its enemies
        Assert.False(health.getGodMode());
        Assert.True(escort.IsTargetedByEnemies());
        Assert.True(escort.GetComponent<EnemySpawner>().isActive());
        Assert.InRange(escort.GetProgress(), 0.5f, 0.9f); // on its way to the beacon
        StandAt(() => escort.transform.position + new Vector3(0, 0, 2), 6, shoot: true);
        Assert.True(escort.IsFinished());
        Assert.True(Objectives()[1].IsActive());
        Assert.Empty(GameScene.Faults());

        escort = Start();
        StandAt(() => escort.transform.position + new Vector3(0, 0, 2), 20); // by its side, not shooting: the enemies go for it
        Assert.True(escort.isFailed());
        Assert.False(GameScene.Player.GetComponent<HealthHandler>().isDead());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.failureScreen.gameObject.activeSelf);
        Assert.False(GameData.Instance.isLevelCompleted(11));
        Assert.Empty(GameScene.Faults());
    }
}
