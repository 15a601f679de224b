/*
 * Integration tests for missions, driving a built game scene frame by frame through EngineLoop and
 * checking objectives, the level state, the result screens and the saved progress in GameData.
 * Each test builds a scene with GameScene.Build from a mission factory and an assets callback. The
 * callback registers the prefabs that the mission's objectives load by path, so those helpers must
 * have run before the objectives are loaded. HoldIn moves the pioneer into an objective's circle
 * each frame and shoots nearby spiders, until a condition holds or the frame budget runs out.
 * Frame budgets are written as seconds times 30, and every test ends by asserting that
 * GameScene.Faults() is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Several static helpers are internal, and this class's own tests call Job10, Job11 and Job15
/// helpers in turn to register enemies and robot parts.
/// </summary>
public class Job12_MissionsTests
{
    /// <summary>A kill-count objective prefab with the test's own count and experience, at path.</summary>
    internal static void RegisterKillObjective(string path, int kills, int xp)
    {
        // A fresh prefab carries only the kill-count component, so the objective's count and
        // experience come from the arguments alone.
        var p = EngineLoop.CreatePrefab("KillCountObjective");
        var objective = p.AddComponent<ObjectiveKillCount>();
        objective.killCount = kills;
        objective.objectiveExp = xp;
        // Registering under the path lets Resources.Load in KillMission, and in the mission's own
        // objective list, find this prefab. Registering twice under one path is not guarded here.
        Resources.Register(path, p);
    }

    /// <summary>The pioneer out on the planet, off the beacon whose warp effect the scene holds.</summary>
    internal static PlayerBeacon AwayFromTheBeacon()
    {
        // The beacon comes from the built level, so this only works after GameScene.Build has made
        // the level.
        var beacon = GameScene.Level.playerBeacon;
        // The beacon gets a blank warp effect prefab, which the return to the beacon is given to
        // use.
        beacon.warpEffect = EngineLoop.CreatePrefab("WarpEffect");
        // Six units along x puts the pioneer off the beacon, so reaching it later is a deliberate
        // move in the test.
        GameScene.Player.transform.position = beacon.transform.position + new Vector3(6, 0, 0);
        return beacon;
    }

    internal static Mission KillMission(params string[] objectivePaths)
    {
        // The mission is a ScriptableObject made at run time, and it holds one objective per path,
        // in the order given.
        var mission = ScriptableObject.CreateInstance<Mission>();
        // Each prefab is loaded when the mission is built, so every path has to be registered by
        // then. An unregistered path leaves ObjectivePrefab null.
        foreach (var path in objectivePaths) mission.Objectives.Add(new Objective { ObjectivePrefab = Resources.Load<GameObject>(path) });
        return mission;
    }

    static void Kill(GameObject enemy)
    {
        // A thousand points of damage credited to the player is meant to kill any enemy used here
        // in one hit, so it counts toward kill objectives.
        enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        // Two frames give the death and the objective's kill count time to update before the
        // caller checks them.
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// This plays the campaign's own chapter 1, index 1 mission with the pioneer landed. It kills
    /// spiders until the kill objective ends, walks back to the beacon, and checks the victory, the
    /// saved completion, the experience and all three stars.
    /// </summary>
    [Fact]
    public void ACampaignMissionIsWonByItsKillsAndTheWayBackToTheBeaconWithItsStarsAndRewards()
    {
        // the second planet's mission as the galaxy map starts it, from the campaign's data
        GameScene.Build(() => GameData.Instance.getCampaign().GetChapter(1).Missions[1], 1, landPlayer: true, assets: Job10_EnemiesTests.RegisterInfantry);
        // The pioneer is inactive while landing, so the test waits up to 60 frames for him before
        // it touches objectives.
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        var kills = Assert.IsType<ObjectiveKillCount>(objectives[0]);
        Assert.True(kills.IsActive());
        Assert.False(objectives[1].IsActive()); // the way back opens after the kills
        // Only the star handlers with a condition script count as the mission's stars, and the
        // mission is expected to have exactly three.
        var stars = Object.FindObjectsOfType<StarConditionHandler>().Where(h => h.getStarConditionScript() != null).ToList();
        Assert.Equal(3, stars.Count);
        // Level and experience are folded into one number so the later check survives a level-up.
        // For example, level 2 with 300 xp gives 2300, and level 3 with 50 xp gives 3050, which
        // still counts as a gain.
        int xpBefore = GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel();
        var beacon = AwayFromTheBeacon();

        // Each pass waits up to 900 frames for a spider to appear and kills the first one found.
        // If none appears, RunUntil returns false, the loop stops early and the next assertion
        // fails.
        while (!kills.IsFinished() && EngineLoop.RunUntil(() => Object.FindObjectsOfType<SpiderAI>().Length > 0, 30 * 30))
            Kill(Object.FindObjectsOfType<SpiderAI>()[0].gameObject);
        Assert.True(kills.IsFinished());
        Assert.True(objectives[1].IsActive());
        Assert.True(LevelController.Instance.gameRunning);

        // Standing on the beacon completes the second objective, which only became active once the
        // kills were done.
        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30); // the mission ends half a second after its last objective

        Assert.True(objectives[1].IsFinished());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isLevelCompleted(1));

        // After these frames the victory panel has given way to the success screen, where the
        // experience and stars are checked.
        EngineLoop.RunFrames(180); // the victory panel moves on to the results after 5 s
        Assert.True(GameScene.Results.successScreen.activeSelf);
        Assert.True(GameData.Instance.getPlayerXp() + 1000 * GameData.Instance.getPlayerLevel() > xpBefore);
        Assert.All(new[] { 0, 1, 2 }, star => Assert.True(GameData.Instance.isMissionStarObtained(1, star)));
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// This builds a mission with three objectives: KillOne (1 kill), KillTwo (2 kills) and an
    /// optional KillOne, with objective 1 depending on objective 0. The scene is not landed, so the
    /// test waits 40 frames instead of waiting for the pioneer.
    /// </summary>
    [Fact]
    public void ADependentObjectiveWaitsForItsParentAndAnOptionalOneIsRecorded()
    {
        GameScene.Build(() =>
        {
            var mission = KillMission("Prefabs/Objectives/KillOne", "Prefabs/Objectives/KillTwo");
            mission.Objectives.Add(new Objective { ObjectivePrefab = Resources.Load<GameObject>("Prefabs/Objectives/KillOne"), IsOptional = true });
            // The indices refer to positions in mission.Objectives, so the dependency makes
            // KillTwo wait for the first KillOne.
            mission.ObjectivesDependencies.Add(new ObjectiveDependency { ParentIndex = 0, ChildIndex = 1 });
            return mission;
        }, 1, assets: () =>
        {
            Job10_EnemiesTests.RegisterInfantry();
            // Both objectives give 10 experience; only the kill counts, 1 and 2, differ.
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

        // The three spiders found here are the ones the test kills one by one. Array order is what
        // FindObjectsOfType returns.
        var enemies = Object.FindObjectsOfType<SpiderAI>();
        // One kill meets the count of 1 on both KillOne objectives at once, required and optional,
        // and that frees the dependent KillTwo.
        Kill(enemies[0].gameObject);
        EngineLoop.RunFrames(2);
        Assert.True(objectives[0].IsFinished() && objectives[2].IsFinished());
        Assert.True(objectives[1].IsActive());
        Assert.False(objectives[1].IsFinished());
        Assert.Equal(Color.red, objectives[1].GetColor()); // the parent's freed colour
        Assert.True(LevelController.Instance.gameRunning);

        // Two more kills meet KillTwo's count of 2, and the 30 frames let the mission end and save
        // that the optional objective was done.
        Kill(enemies[1].gameObject);
        Kill(enemies[2].gameObject);
        EngineLoop.RunFrames(30);
        Assert.True(objectives[1].IsFinished());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameData.Instance.isLevelCompleted(1));
        // Optional objective index 0 is saved against level 1, the index passed to
        // GameScene.Build.
        Assert.True(GameData.Instance.isOptionalObjectiveOnMissionCompleted(1, 0));
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// This dies three times with 7 gems. The first revive is for a video, the second costs gems,
    /// and the third is refused. A revive for gems is only offered after the video one has been
    /// used.
    /// </summary>
    [Fact]
    public void DeathShowsTheFailureScreenAndTheVideoThenGemsReviveThePlayer()
    {
        // Ads are set to fill so that the video revive can succeed. The finally block clears the
        // flag so that later tests see the default again.
        AdsStandIn.Fill = true;
        try
        {
            GameScene.Build(() => KillMission("Prefabs/Objectives/KillTwo"), 1, landPlayer: true, assets: () =>
            {
                Job10_EnemiesTests.RegisterInfantry();
                RegisterKillObjective("Prefabs/Objectives/KillTwo", 2, 40);
                // Completing the tutorial and holding 7 gems at start set up the gem revive checks
                // below.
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
            // The back action during play is sent through GameData. The test only checks that the
            // mission keeps running after it.
            GameData.Instance.executeAndroidBackButtonAction(); // the back key during play, as the level's back handler passes it on
            EngineLoop.RunFrames(60);
            Assert.True(LevelController.Instance.gameRunning, "still in the mission");

            Die(health);
            Assert.True(failure.ReviveForHCButton.gameObject.activeSelf); // then only gems
            Assert.False(failure.ReviveForVideoButton.gameObject.activeSelf);
            failure.reviveForHC();
            EngineLoop.RunFrames(40);
            AssertRevived(health);
            // The gem revive took 7 down to 2, so this revive costs 5, and the revive count is 2
            // after the video and the gems.
            Assert.Equal(2, GameData.Instance.getGems());
            Assert.Equal(2, GameData.Instance.getRevives());

            Die(health);
            // Two gems are less than the 5 the last revive cost, so the pioneer stays dead, the
            // gems stay at 2 and the level is not completed.
            failure.reviveForHC(); // not enough gems left: no revive
            EngineLoop.RunFrames(10);
            Assert.True(health.isDead());
            Assert.Equal(2, GameData.Instance.getGems());
            Assert.False(GameData.Instance.isLevelCompleted(1));
            Assert.Empty(GameScene.Faults());
        }
        finally { AdsStandIn.Fill = false; }
    }

    /// <summary>
    /// It deals 100000 damage, far beyond the pioneer's health, then waits 120 frames for the fall
    /// and the end of the level before it checks the failure screen.
    /// </summary>
    static void Die(HealthHandler health)
    {
        health.getHit(Vector3.forward, 100000, DamageType.TYPE_DEFAULT);
        EngineLoop.RunFrames(30 * 4); // the pioneer falls, the level ends 3.5 s later
        Assert.True(health.isDead());
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameScene.Results.failureScreen.gameObject.activeSelf);
    }

    /// <summary>
    /// It checks the state straight after a revive, then 100 frames later checks that the temporary
    /// god mode has run out.
    /// </summary>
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

    // ---- the objective kinds of planets 4-7 and 9: engine prefabs, made here at the paths their missions name ----

    /// <summary>
    /// The engine prefab at path with the parts of every circle objective: the floating text and the capture
    /// circle. The start's load of the campaign gave the mission a blank prefab at path
    /// (engine assets are not shipped); the test builds the prefab onto it.
    /// </summary>
    static GameObject CircleObjective(string path)
    {
        // This adds to the prefab already loaded from the path instead of making a new one, so the
        // mission's reference to it picks up the parts added below.
        var p = Resources.Load<GameObject>(path);
        var text = p.AddComponent<IngameTextHandler>();
        // The floating text is wired to a Text child and a RectTransform base made as children of
        // the prefab.
        text.targetText = Part<Text>(p, "Text");
        text.textBase = Part<RectTransform>(p, "TextBase");
        Circle(p);
        return p;
    }

    static ObjectiveCircle Circle(GameObject parent, float radius = 6)
    {
        // The capture circle is an ObjectiveCircle on a child that also has a LineRenderer. Its
        // radius defaults to 6, which leaves HoldIn's 2-unit offset well inside.
        var circle = Part<LineRenderer>(parent, "Circle").gameObject.AddComponent<ObjectiveCircle>();
        circle.Radius = radius;
        return circle;
    }

    /// <summary>
    /// It makes a named child with one component of type T. SetParent with false keeps the given
    /// position local, so at is measured from the parent.
    /// </summary>
    static T Part<T>(GameObject parent, string name, Vector3 at = default) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = at;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// It sets a private instance field by reflection. GetField returns null for a missing or
    /// misspelled name, so SetValue then throws a NullReferenceException.
    /// </summary>
    static void SetField(object o, string name, object value) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

    /// <summary>A circle held for seconds while its spawner sends enemies: the capture area, the digger.</summary>
    static T CaptureObjective<T>(string path, float seconds, int xp, string name, string capturing) where T : ObjectiveRepairDigger
    {
        // Capture objectives share the circle parts with the other kinds and add an EnemySpawner,
        // which the tests expect to run while the circle is held.
        var p = CircleObjective(path);
        p.AddComponent<EnemySpawner>();
        var capture = p.AddComponent<T>();
        capture.progressBase = Part<Image>(p, "ProgressBase");
        // The progress fill is a child of the progress base, so hiding the base hides the fill
        // too.
        capture.questProgress = Part<Image>(capture.progressBase.gameObject, "Progress");
        capture.captureTimeSeconds = seconds;
        capture.objectiveExp = xp;
        capture.ObjectiveName = name;
        capture.captureText = "OBJECTIVE_ENTER_CIRCLE";
        capture.capturingText = capturing;
        return capture;
    }

    /// <summary>
    /// The area takes 15 seconds to capture and gives 150 experience, and planet 4's test measures
    /// its progress against that time.
    /// </summary>
    static void CaptureArea() =>
        CaptureObjective<ObjectiveCaptureArea>("Prefabs/Objectives/CaptureArea", 15, 150, "OBJECTIVE_CAPTURE_AREA", "OBJECTIVE_CAPTURING");

    /// <summary>
    /// This builds the air-drop prefab: a 5-second call from the circle, then an escape pod
    /// starting 40 units above the pad, with two doors and a robot helper.
    /// </summary>
    static void AirDrop()
    {
        var p = CircleObjective("Prefabs/Objectives/ActivateAirDrop");
        p.AddComponent<CapsuleCollider>().radius = 2; // the landing pad
        var drop = p.AddComponent<ObjectiveActivateAirDrop>();
        drop.ProgressBar = Part<Image>(p, "ProgressBar").gameObject;
        drop.ProgressFill = Part<Image>(drop.ProgressBar, "Fill");
        // The pod starts 40 units above the objective and inactive. The planet 5 test expects it
        // to end at the objective's own position.
        drop.EscapePod = Part<MeshRenderer>(p, "EscapePod", new Vector3(0, 40, 0)).gameObject;
        drop.Doors = new[] { Part<MeshRenderer>(drop.EscapePod, "DoorLeft").gameObject, Part<MeshRenderer>(drop.EscapePod, "DoorRight").gameObject };
        drop.EscapePod.SetActive(false);
        drop.RoboBuddy = EngineLoop.CreatePrefab("RobotFriend");
        // The robot helper prefab needs the parts and model that the Job15 helpers register, so
        // that robots landed by the pod can be built.
        Job15_RobotBuddyTests.AddRobotParts(drop.RoboBuddy);
        Job15_RobotBuddyTests.RegisterRobotModel();
        drop.SpawnEffect = EngineLoop.CreatePrefab("RobotSpawnEffect");
        drop.ExplosionEffect = EngineLoop.CreatePrefab("PodLandingEffect");
        drop.collectTime = 5;
        drop.ObjectiveExp = 50;
        drop.NameText = "OBJECTIVE_ACTIVATE_AIR_DROP";
        drop.ProgressText = "OBJECTIVE_CALLING_AIR_DROP";
        drop.DisplayText = "OBJECTIVE_ENTER_CIRCLE";
    }

    /// <summary>
    /// This builds the poison factory: circle parts, a spawner, a 2-unit body, a timer bar, a
    /// Factory child with an Animator, and smoke particles. The test expects the Factory child to
    /// be gone and the smoke stopped after the blast.
    /// </summary>
    static void PoisonFactory()
    {
        var p = CircleObjective("Prefabs/Objectives/DestroyPoisonousFactory");
        p.AddComponent<EnemySpawner>();
        p.AddComponent<CapsuleCollider>().radius = 2; // the factory's body
        var factory = p.AddComponent<ObjectiveDestroyPoisonousFactory>();
        factory.progressBase = Part<Image>(p, "ProgressBase");
        factory.timerProgressFill = Part<Image>(factory.progressBase.gameObject, "Fill");
        factory.ModelAnimator = Part<Animator>(p, "Factory");
        factory.particlesDisabledOnComplete = new[] { Part<ParticleSystem>(p, "PoisonSmoke") };
        factory.objectiveExp = 150;
    }

    /// <summary>
    /// This builds the shield objective, with a shield mesh over a factory, three disablers around
    /// it and a 5-second bomb. Each disabler has its own circle, so the pioneer can hold each one
    /// in turn.
    /// </summary>
    static void ShieldedFactory()
    {
        var p = CircleObjective("Prefabs/Objectives/DisableShield");
        p.AddComponent<EnemySpawner>();
        p.AddComponent<CapsuleCollider>().radius = 2; // the factory's body
        var shield = p.AddComponent<ObjectiveDisableShield>();
        shield.progressBase = Part<Image>(p, "ProgressBase");
        shield.questProgress = Part<Image>(shield.progressBase.gameObject, "Progress");
        shield.shieldMeshRenderer = Part<MeshRenderer>(p, "Shield");
        // The shield's prefab reference is the shield mesh's own object, so the test can read
        // whether the shield is up from shieldPrefab.activeSelf.
        shield.shieldPrefab = shield.shieldMeshRenderer.gameObject;
        shield.objectToDestroy = Part<MeshRenderer>(p, "Factory").gameObject;
        shield.plantBombTime = 5;
        shield.objectiveExp = 200;
        for (int i = 0; i < 3; i++)
        {
            // Disablers sit 14 units out at 0, 120 and 240 degrees about the up axis. For i = 0
            // that is (0, 0, 14), and for i = 1 it is about (12.1, 0, -7).
            var disabler = Part<ShieldDisabler>(p, "ShieldDisabler" + i, Quaternion.Euler(0, 120 * i, 0) * new Vector3(0, 0, 14));
            disabler.captureTimeSeconds = 5;
            disabler.progressBase = Part<Image>(disabler.gameObject, "ProgressBase");
            disabler.questProgress = Part<Image>(disabler.progressBase.gameObject, "Progress");
            disabler.effectBall = Part<ParticleSystem>(disabler.gameObject, "Ball");
            disabler.effectRay = Part<ParticleSystem>(disabler.gameObject, "Ray");
            Circle(disabler.gameObject);
        }
    }

    /// <summary>
    /// This builds the defend objective: a 20-second defence of a friendly generator with 300
    /// health that enemies may target. A hidden wreck and explosion are handed to the objective
    /// through its private fields.
    /// </summary>
    static void DefendTarget()
    {
        var p = CircleObjective("Prefabs/Objectives/DefendTarget");
        p.AddComponent<EnemySpawner>();
        var defend = p.AddComponent<ObjectiveDefendTarget>();
        defend.progressBase = Part<Image>(p, "ProgressBase");
        defend.timerProgressFill = Part<Image>(defend.progressBase.gameObject, "Fill");
        defend.defendTime = 20;
        defend.objectiveExp = 200;
        defend.objectiveNameText = "OBJECTIVE_DEFEND_TARGET";
        defend.defendText = "OBJECTIVE_DEFEND";
        defend.defendingText = "OBJECTIVE_DEFENDING";
        // The generator sits 3 units in front of the objective's centre, as a child of it.
        var generator = Part<HealthHandler>(p, "Generator", new Vector3(0, 0, 3));
        generator.type = HealthType.TYPE_FRIENDLY;
        generator.healthBase = 300;
        generator.useGenericDeath = true;
        // Generic death with no pooled effect assigned keeps the generator's death from needing an
        // effect from the pool.
        generator.deathEffect = PoolIds.POOLED_UNNASSIGNED;
        generator.gameObject.AddComponent<BoxCollider>();
        var target = generator.gameObject.AddComponent<AttackTarget>();
        target.defaultPriority = 10;
        defend.healthBase = new[] { Part<Image>(generator.gameObject, "HealthBar") };
        var wreck = Part<MeshRenderer>(p, "GeneratorWreck").gameObject;
        var explosion = Part<ParticleSystem>(p, "Explosion");
        // The wreck and explosion start inactive. The fall case checks that the wreck is active
        // after the generator dies.
        wreck.SetActive(false);
        explosion.gameObject.SetActive(false);
        // The objective's private fields take arrays, and this wires one generator, target, wreck
        // and explosion into them.
        SetField(defend, "_healthHandler", new[] { generator });
        SetField(defend, "_attackTarget", new[] { target });
        SetField(defend, "_destroyedEffect", new[] { wreck });
        SetField(defend, "_explosionEffect", new[] { explosion });
    }

    /// <summary>The enemies of the planets (the infantry, and the elites from planet 4 on), their art blank.</summary>
    static void RegisterPlanetEnemies()
    {
        // Both helpers run inside a scene's assets callback, before the planet's mission loads.
        Job10_EnemiesTests.RegisterInfantry();
        Job11_BossesTests.RegisterElites();
    }

    /// <summary>Campaign planet n's mission as the galaxy map starts it, its objective's prefab made by prefab; the pioneer landed.</summary>
    internal static List<IObjectiveHandler> PlayPlanet(int n, System.Action prefab, params Vector3[] spawns)
    {
        // Planets 1 to 8 are chapter 1 and 9 onward chapter 2, at index (n - 1) % 8. Planet 9 is
        // chapter 2, index 0, planet 14 is chapter 2, index 5, and the level index passed on is n
        // - 1. With no spawn points given, one objective spawns at (20, 0, 0).
        GameScene.Build(() => GameData.Instance.getCampaign().GetChapter(n <= 8 ? 1 : 2).Missions[(n - 1) % 8], n - 1, landPlayer: true,
            assets: () => { RegisterPlanetEnemies(); prefab(); }, objectiveSpawns: spawns.Length > 0 ? spawns : new[] { new Vector3(20, 0, 0) });
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        // Camera.main only finds a camera tagged MainCamera, so the tag is set before objectives
        // that use the main camera run.
        Camera.main.tag = "MainCamera"; // as the scene's camera is tagged
        // Handlers come back in the mission's objective order, so tests index them the same way
        // the mission lists them.
        return GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
    }

    /// <summary>
    /// Keeps the pioneer in the objective's circle against the enemies' pushes, shooting down those that reach
    /// him (if he shoots), until done or the frames run out.
    /// </summary>
    internal static bool HoldIn(IObjectiveHandler objective, System.Func<bool> done, int frames, bool shoot = true) => EngineLoop.RunUntil(() =>
    {
        // Each frame the pioneer is placed 2 units along x from the capture position, inside
        // circles of radius 3 or more, which overrides any push from enemies.
        var pioneer = GameScene.Player.transform;
        pioneer.position = objective.GetCapturePosition() + new Vector3(2, 0, 0);
        foreach (var enemy in Object.FindObjectsOfType<SpiderAI>())
            if (shoot && Vector3.Distance(enemy.transform.position, pioneer.position) < 5)
                enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        // Shooting only reaches spiders within 5 units of the pioneer, so distant enemies keep
        // coming. RunUntil's result says whether done held within the frame budget.
        return done();
    }, frames);

    /// <summary>
    /// Planet 4's area is held for 150 frames. Against its 15-second time that should give about a
    /// third, checked as 0.25 to 0.4. The test then checks that the progress drains outside the
    /// circle, then finishes the capture and the kills next to it.
    /// </summary>
    [Fact]
    public void PlanetFoursAreaIsCapturedByHoldingItsCircleWhileItsSpawnerSendsEnemies()
    {
        var objectives = PlayPlanet(4, CaptureArea);
        var area = Assert.IsType<ObjectiveCaptureArea>(objectives[0]);
        var spawner = area.GetComponent<EnemySpawner>();
        Assert.True(area.IsActive() && objectives[1].IsActive()); // alongside the kills
        Assert.Equal("Capture the area", area.GetLocalizedName());

        HoldIn(area, () => false, 5 * 30);
        Assert.True(spawner.isActive());
        float held = area.GetProgress();
        Assert.InRange(held, 0.25f, 0.4f);
        // Fifteen units out is past the circle's radius of 6, which stops the spawner and starts
        // the drain.
        GameScene.Player.transform.position = area.transform.position + new Vector3(15, 0, 0);
        EngineLoop.RunFrames(30);
        Assert.False(spawner.isActive());
        Assert.True(area.GetProgress() < held); // the capture drains outside the circle

        Assert.True(HoldIn(area, area.IsFinished, 12 * 30));
        EngineLoop.RunFrames(2);
        Assert.False(spawner.isActive());
        Assert.True(HoldIn(area, objectives[1].IsFinished, 30 * 30)); // the kills alongside
        Assert.True(objectives[2].IsActive()); // then back to the beacon
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Planet 5's air drop is held for its 5-second call with a 6-second budget. The test checks
    /// that the kills open, then gives the pod 90 frames to land at the objective and let out three
    /// robot helpers.
    /// </summary>
    [Fact]
    public void PlanetFivesAirDropIsCalledInFromItsCircleAndLandsRobotHelpersBeforeTheKills()
    {
        var objectives = PlayPlanet(5, AirDrop);
        var drop = Assert.IsType<ObjectiveActivateAirDrop>(objectives[0]);
        Assert.True(drop.IsActive());
        Assert.False(objectives[1].IsActive()); // the kills wait for the drop
        Assert.Equal("Call in the air drop", drop.GetLocalizedName());

        Assert.True(HoldIn(drop, drop.IsFinished, 6 * 30));
        Assert.True(objectives[1].IsActive());
        Assert.True(drop.EscapePod.activeSelf);
        EngineLoop.RunFrames(3 * 30); // the pod lands in 2 s, its robots step out 0.75 s later
        Assert.Equal(drop.transform.position, drop.EscapePod.transform.position);
        Assert.Equal(3, Object.FindObjectsOfType<RobotFriendController>().Length);
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Planet 6's factory is held until its objective finishes. The kills only open after the
    /// delayed blast, which is given 60 frames.
    /// </summary>
    [Fact]
    public void PlanetSixsPoisonFactoryBlowsUpAfterTheBombIsPlantedInItsCircle()
    {
        var objectives = PlayPlanet(6, PoisonFactory);
        var factory = Assert.IsType<ObjectiveDestroyPoisonousFactory>(objectives[0]);

        Assert.True(HoldIn(factory, factory.IsFinished, 11 * 30));
        Assert.True(factory.GetComponent<EnemySpawner>().isActive());
        Assert.False(objectives[1].IsActive()); // the bomb is planted, the factory blows up 1.5 s later
        EngineLoop.RunFrames(2 * 30);
        Assert.True(objectives[1].IsActive());
        // Find returning null means the Factory child has been destroyed, not just hidden.
        Assert.Null(factory.transform.Find("Factory"));
        Assert.False(factory.transform.Find("PoisonSmoke").GetComponent<ParticleSystem>().isPlaying);
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Planet 7's shield budget is three disablers at six seconds each. HoldIn follows
    /// GetCapturePosition, so the pioneer moves from disabler to disabler as each one is done.
    /// </summary>
    [Fact]
    public void PlanetSevensShieldFallsToItsThreeDisablersAndThenTheBombDestroysTheFactory()
    {
        var objectives = PlayPlanet(7, ShieldedFactory);
        var shield = Assert.IsType<ObjectiveDisableShield>(objectives[0]);
        Assert.True(shield.shieldPrefab.activeSelf);
        // at each disabler in turn, where the objective's arrow points
        Assert.True(HoldIn(shield, () => !shield.shieldPrefab.activeSelf, 3 * 6 * 30));
        Assert.Equal(0.75f, shield.GetProgress(), 2);

        Assert.True(HoldIn(shield, shield.IsFinished, 6 * 30));
        Assert.False(objectives[1].IsActive()); // the bomb goes off 1.5 s later
        EngineLoop.RunFrames(2 * 30);
        Assert.False(shield.objectToDestroy.activeSelf);
        Assert.True(objectives[1].IsActive());
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Each of two passes builds a fresh planet 9 scene. In the first, the generator survives 20
    /// seconds of defence. In the second, it is killed once the defence has started, which fails
    /// the mission.
    /// </summary>
    [Fact]
    public void PlanetNinesGeneratorHeldForItsTimeCompletesTheObjectiveAndItsFallFailsTheMission()
    {
        foreach (bool falls in new[] { false, true })
        {
            var objectives = PlayPlanet(9, DefendTarget);
            var defend = Assert.IsType<ObjectiveDefendTarget>(objectives[0]);
            var generator = defend.GetComponentInChildren<AttackTarget>().GetComponent<HealthHandler>();
            var spawner = defend.GetComponent<EnemySpawner>();
            // The 10-health hostile unit next to the generator is only there to be credited with
            // the hits on it.
            var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 10, generator.transform.position + Vector3.forward).gameObject;
            // A thousand damage before the pioneer steps in leaves the generator alive, because
            // the defence has not started yet.
            generator.getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, enemy);
            Assert.False(generator.isDead()); // untouchable until the defence starts

            HoldIn(defend, () => false, 30);
            Assert.True(defend.IsTargetedByEnemies() && spawner.isActive());
            if (falls)
            {
                // The same hit now kills the generator, and the 90 frames cover the failure and
                // the level's end.
                generator.getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, enemy);
                EngineLoop.RunFrames(3 * 30); // the level ends 2 s after the failure
                Assert.True(defend.isFailed() && !defend.IsFinished());
                Assert.False(GameScene.Player.GetComponent<HealthHandler>().isDead()); // failed by the fall, not by a death
                Assert.True(defend.transform.Find("GeneratorWreck").gameObject.activeSelf);
                Assert.False(LevelController.Instance.gameRunning);
                Assert.True(GameScene.Results.failureScreen.gameObject.activeSelf);
                // Planet 9 is level index 8, so its completion is checked under 8.
                Assert.False(GameData.Instance.isLevelCompleted(8));
            }
            else
            {
                Assert.True(HoldIn(defend, defend.IsFinished, 20 * 30));
                EngineLoop.RunFrames(2);
                Assert.False(spawner.isActive());
                Assert.False(generator.isDead());
                Assert.True(objectives[1].IsActive());
                Assert.True(LevelController.Instance.gameRunning);
            }
            Assert.Empty(GameScene.Faults());
        }
    }

    // ---- the objective kinds of planets 10-15 ----

    internal static void PickUp<T>(string path, string name) where T : ObjectivePickUpItem
    {
        // The item is a circle prefab plus a pickup component, a box collider, a bar with a fill
        // and a model. It takes 3 seconds to collect and gives 50 experience.
        var item = CircleObjective(path).AddComponent<T>();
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

    /// <summary>
    /// This builds both repair kinds. The digger is a 5-second capture with an animated digger
    /// model. The ship has three 2-second parts at x = -8, 0 and 8, each with its own 3-unit
    /// circle.
    /// </summary>
    static void RepairPrefabs()
    {
        var digger = CaptureObjective<ObjectiveRepairDigger>("Prefabs/Objectives/RepairDigger", 5, 100, "OBJECTIVE_REPAIR_DIGGER", "OBJECTIVE_REPAIRING");
        digger.captureGameObject = Part<Animator>(digger.gameObject, "Digger").gameObject;

        var p = CircleObjective("Prefabs/Objectives/RepairShip");
        p.AddComponent<EnemySpawner>();
        var ship = p.AddComponent<ObjectiveRepairShip>();
        ship.objectToDestroy = Part<Animator>(p, "Ship").gameObject;
        ship.objectiveExp = 100;
        ship.ObjectiveName = "OBJECTIVE_REPAIR_SHIP";
        ship.captureText = "OBJECTIVE_ENTER_CIRCLE";
        ship.capturingText = "OBJECTIVE_REPAIRING";
        for (int i = 0; i < 3; i++)
        {
            var part = Part<ShipPart>(p, "Part" + i, new Vector3(8 * i - 8, 0, 0));
            Circle(part.gameObject, 3);
            part.progressBase = Part<Image>(part.gameObject, "Bar");
            part.questProgress = Part<Image>(part.progressBase.gameObject, "Fill");
            part.captureTimeSeconds = 2;
        }
    }

    /// <summary>The scientist: a body with health that enemies may target, walking where it is led.</summary>
    static void EscortPrefab()
    {
        // The scientist walks toward what it is told to chase, at speed 3 within 2 units, has 50
        // friendly health and can be targeted. The planet 12 test expects it to start in god mode
        // until the pioneer arrives.
        var p = CircleObjective("Prefabs/Objectives/EscortScientist");
        p.AddComponent<EnemySpawner>();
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

    /// <summary>
    /// Planet 10 has the item at (20, 0, 0) and the optional artifact at (0, 0, 20). After 2 of its
    /// 3 seconds the item reads 0.5 to 0.8, and 30 frames away from it drain that to 0.2 to 0.5.
    /// Collecting the artifact is kept for the session and saved as optional objective 0 of level
    /// 9.
    /// </summary>
    [Fact]
    public void AnItemIsPickedUpInItsCircleAndTheOptionalArtifactBesideItIsKeptForTheMission()
    {
        var objectives = PlayPlanet(10, () =>
        {
            PickUp<ObjectivePickUpItem>("Prefabs/Objectives/PickUpItem", "OBJECTIVE_PICK_UP_ITEM");
            PickUp<ObjectivePickUpArtifact>("Prefabs/Objectives/PickUpArtifact", "OBJECTIVE_PICK_UP_ARTIFACT");
        }, new Vector3(20, 0, 0), new Vector3(0, 0, 20));
        var item = Assert.IsType<ObjectivePickUpItem>(objectives[0]);
        var artifact = Assert.IsType<ObjectivePickUpArtifact>(objectives[1]);
        Assert.True(item.IsActive() && artifact.IsActive());
        Assert.Equal("Pick up the supplies", item.GetLocalizedName());
        var beacon = AwayFromTheBeacon();

        HoldIn(item, () => false, 2 * 30);
        Assert.InRange(item.GetProgress(), 0.5f, 0.8f);
        // Six units from the beacon keeps the pioneer out of the item's circle without finishing
        // the mission early.
        GameScene.Player.transform.position = beacon.transform.position + new Vector3(6, 0, 0);
        EngineLoop.RunFrames(30); // out of the circle the progress drains
        Assert.InRange(item.GetProgress(), 0.2f, 0.5f);
        Assert.True(HoldIn(item, item.IsFinished, 3 * 30));
        Assert.True(objectives[2].IsActive());
        Assert.False(artifact.IsFinished());

        Assert.True(HoldIn(artifact, artifact.IsFinished, 4 * 30));
        Assert.True(GameData.Instance.getSessionArtifactCollected());
        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isOptionalObjectiveOnMissionCompleted(9, 0));
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Two planets are built in one test. Planet 11's digger is held like a capture area, and
    /// planet 14's ship is repaired one part at a time.
    /// </summary>
    [Fact]
    public void TheDiggerIsRepairedByHoldingItsCircleAndTheShipPartByPart()
    {
        var digger = Assert.IsType<ObjectiveRepairDigger>(PlayPlanet(11, RepairPrefabs)[0]);
        Assert.Equal("Repair the digger", digger.GetLocalizedName());
        Assert.True(HoldIn(digger, digger.IsFinished, 6 * 30)); // held as the capture area is
        Assert.Empty(GameScene.Faults());

        var objectives = PlayPlanet(14, RepairPrefabs);
        var ship = Assert.IsType<ObjectiveRepairShip>(objectives[0]);
        Assert.Equal("Repair the ship", ship.GetLocalizedName());
        // The parts are taken in child order. Before each one, the capture position has to sit on
        // that part's circle, so HoldIn moves the pioneer to the part being repaired.
        foreach (var part in ship.GetComponentsInChildren<ShipPart>())
        {
            Assert.Equal(part.objectiveCircle.transform.position, ship.GetCapturePosition()); // the arrow shows the next part
            Assert.True(HoldIn(ship, part.IsCompleted, 3 * 30));
        }
        EngineLoop.RunFrames(2);
        Assert.True(ship.IsFinished());
        Assert.True(objectives[1].IsActive());
        // The 150 frames let the ship's departure finish, after which its object is inactive.
        EngineLoop.RunFrames(30 * 5);
        Assert.False(ship.objectToDestroy.activeSelf); // the ship flies off
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// Two passes on planet 12. With shooting, the pioneer guards the scientist to the beacon.
    /// Without it, the enemies kill the scientist, and the mission fails while the pioneer lives.
    /// </summary>
    [Fact]
    public void TheScientistIsEscortedToTheBeaconAndTheMissionFailsWhenItDies()
    {
        foreach (bool shoot in new[] { true, false })
        {
            var objectives = PlayPlanet(12, EscortPrefab);
            AwayFromTheBeacon();
            var escort = Assert.IsType<ObjectiveEscortScientist>(objectives[0]);
            Assert.True(escort.ScientistHealthHandler.getGodMode()); // safe until the pioneer comes
            Assert.False(escort.IsTargetedByEnemies());
            if (shoot)
            {
                Assert.Equal("Escort the scientist", escort.GetLocalizedName());
                // Staying at the scientist for 60 frames starts the escort: god mode ends, enemies
                // target it, the spawner runs, and the progress reaches 0.5 to 0.9.
                HoldIn(escort, () => false, 2 * 30); // by its side, shooting its enemies
                Assert.False(escort.ScientistHealthHandler.getGodMode());
                Assert.True(escort.IsTargetedByEnemies() && escort.GetComponent<EnemySpawner>().isActive());
                Assert.InRange(escort.GetProgress(), 0.5f, 0.9f); // on its way to the beacon
                Assert.True(HoldIn(escort, escort.IsFinished, 6 * 30));
                Assert.True(objectives[1].IsActive());
            }
            else
            {
                // With shoot off, nothing stops the spiders, and the 600-frame budget is for the
                // scientist's death to fail the objective.
                Assert.True(HoldIn(escort, escort.isFailed, 20 * 30, shoot: false)); // the enemies go for it
                EngineLoop.RunFrames(3 * 30);
                Assert.False(GameScene.Player.GetComponent<HealthHandler>().isDead());
                Assert.False(LevelController.Instance.gameRunning);
                Assert.True(GameScene.Results.failureScreen.gameObject.activeSelf);
                Assert.False(GameData.Instance.isLevelCompleted(11));
            }
            Assert.Empty(GameScene.Faults());
        }
    }
}
