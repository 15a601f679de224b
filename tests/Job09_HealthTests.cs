using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The Game scene's level objects as the scene holds them, over a started game (GameData from the
/// start): the level controller with its spawner and an already generated level, the level info
/// registry, the mission controller with its UI, and the player as the beacon drops it.
/// Shared by the tests of jobs 9-13.
/// </summary>
public static class GameScene
{
    public static LevelController Level;
    public static GameObject Player;
    static readonly List<string> _exceptions = new List<string>();
    static bool _listening;

    /// <summary>
    /// The exceptions the game's code raised since Build. Those of the SWIM link are left out when
    /// the link did not come up (the start's sign-in chain rests on statics that an earlier test's
    /// run leaves set): the trophy fetches and the level's SWIM handler hook then fail.
    /// </summary>
    public static List<string> Faults()
    {
        bool linked = Swim.Social.SocialSDK.Instance != null;
        return _exceptions.FindAll(e => linked || !(e.Contains("SocialSDK") || e.Contains("LevelController.Start()")));
    }

    /// <summary>
    /// Starts the game with levelIndex missions completed, registers the prefabs the level needs
    /// (assets), sets the session for the mission at levelIndex and builds the level on flat terrain.
    /// </summary>
    public static LevelController Build(Mission mission, int levelIndex = 0, bool landPlayer = false, Action assets = null, params Vector3[] objectiveSpawns)
    {
        // the sign-in and SWIM start flags are static and outlive the engine reset of an earlier
        // test: clear them so the start makes its SDK object again, as on a fresh launch
        typeof(SWIMManager).GetProperty("IsInitialized").SetValue(null, false);
        typeof(FBManager).GetField("fbSDKInitializedEventRaised", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        FBManager.OnFBSDKInitialized = () => { };
        typeof(SocialManager).GetField("created", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        if (!_listening)
        {
            _listening = true;
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) _exceptions.Add(text + "\n" + stack); };
        }
        _exceptions.Clear();
        GameRun.Start(GameRun.NewProfileFolder());
        if (levelIndex > 0) GameData.Instance.setCompletedLevels(levelIndex);
        assets?.Invoke();
        GameData.Instance.setSessionDataForLevel(levelIndex, mission);
        EngineLoop.Batch(() =>
        {
            // the level generator makes the mission's objectives as it places their spawns
            foreach (var objective in mission.Objectives) objective.CreateObjective();
            new GameObject("LevelInfo", typeof(LevelInfo));
            new GameObject("VignetteEffect", typeof(Image));
            var terrain = new GameObject("TerrainPlane", typeof(BoxCollider));
            terrain.layer = LayerMask.NameToLayer("TerrainPlane");
            terrain.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            terrain.transform.position = new Vector3(0, -0.5f, 0);
            Player = BuildPlayer();
            var go = new GameObject("LevelController");
            go.SetActive(false);
            var generator = go.AddComponent<LevelGenerator>();
            generator.enabled = false; // the level is already generated: its spawns are in place
            var spawns = new List<SpawnPosition> { Spawn(SpawnType.SPAWN_PLAYER, Vector3.zero) };
            foreach (var p in objectiveSpawns) spawns.Add(Spawn(SpawnType.SPAWN_OBJECTIVE, p));
            typeof(LevelGenerator).GetProperty("_spawns").SetValue(generator, spawns);
            go.AddComponent<EnemySpawner>();
            Level = go.AddComponent<LevelController>();
            Level.player = Player;
            Level.tutorialMessageBox = new GameObject("TutorialMessageBox");
            Level.skillSlotsBase = new GameObject("SkillSlots");
            Level.playerBeacon = BuildBeacon(landPlayer);
            if (mission.Objectives.Count > 0) BuildMissionUI();
            go.SetActive(true);
        });
        return Level;
    }

    /// <summary>The drop beacon: it lands and activates the player when given a speed.</summary>
    static PlayerBeacon BuildBeacon(bool land)
    {
        var beacon = new GameObject("PlayerBeacon", typeof(PlayerBeacon)).GetComponent<PlayerBeacon>();
        Child<MeshRenderer>(beacon.gameObject, "Mesh");
        beacon.player = Player;
        beacon.trail = new GameObject("Trail");
        beacon.HidePlayerBeacon = true;
        beacon.beaconSpeed = land ? 200 : 0;
        var camera = new GameObject("Camera", typeof(Camera), typeof(CameraFollow));
        beacon.cameraScript = camera.GetComponent<CameraFollow>();
        beacon.cameraScript.player = Player.transform;
        beacon.gameObject.SetActive(false);
        return beacon;
    }

    static ObjectiveDisplay Row(GameObject tracker, string name)
    {
        var row = new GameObject(name, typeof(RectTransform), typeof(ObjectiveDisplay));
        row.transform.SetParent(tracker.transform);
        var display = row.GetComponent<ObjectiveDisplay>();
        display.ObjectiveCompleteEffect = new GameObject("CompleteEffect");
        display.ObjectiveCompleteEffect.transform.SetParent(row.transform);
        display.ObjectiveCompleteEffect.SetActive(false);
        return display;
    }

    public static MissionController Missions;
    public static ResultsScreenHandler Results;

    /// <summary>The mission controller with its objective tracker and the results screen of the HUD.</summary>
    static void BuildMissionUI()
    {
        var tracker = new GameObject("ObjectivesTracker");
        tracker.SetActive(false);
        var list = tracker.AddComponent<ObjectivesTracker>();
        list.MandatoryObjectivesHeader = Row(tracker, "MandatoryHeader");
        list.OptionalObjectivesHeader = Row(tracker, "OptionalHeader");
        list.StarConditionsHeader = new GameObject("StarConditionsHeader");
        list.StarConditionsHeader.transform.SetParent(tracker.transform);
        list.HideArrow = Child<RectTransform>(tracker, "HideArrow");
        // one row template: an objective row and a star condition row
        var display = Row(tracker, "Row");
        var row = display.gameObject;
        row.AddComponent<StarConditionHandler>();
        display.ObjectiveProgress = Child<Image>(row, "Progress");
        display.ObjectiveName = Child<Text>(row, "Name");
        display.Checkmark = Child<Image>(row, "Checkmark");
        display.ObjectiveColor = Child<Image>(row, "Color");
        var star = row.GetComponent<StarConditionHandler>();
        star.description = display.ObjectiveName;
        star.starIcon = Child<Image>(row, "Star");
        star.starIconBg = Child<Image>(row, "StarBg");
        star.starProgressFill = display.ObjectiveProgress;
        star.colorDot = display.ObjectiveColor;
        list.TemplateDisplay = row;
        Missions = new GameObject("MissionController", typeof(MissionController)).GetComponent<MissionController>();
        Missions.MandatoryObjectivesColors = new List<Color> { Color.red, Color.green, Color.blue };
        Missions.OptionalObjectivesColor = Color.yellow;
        Missions.BossObjectiveColor = Color.magenta;
        Missions.ObjectivesTracker = tracker;

        var crystals = new GameObject("CrystalsCounter", typeof(CrystalsGameplayHandler)).GetComponent<CrystalsGameplayHandler>();
        crystals.counter = Child<Image>(crystals.gameObject, "Counter");
        Child<Image>(crystals.counter.gameObject, "Icon");
        crystals.countText = Child<Text>(crystals.gameObject, "Count");
        crystals.crystalsTween = Child<Image>(crystals.gameObject, "Tween");
        Level.crystalsCounter = crystals;
        var starCounter = new GameObject("StarCounter", typeof(StarCounterHandler)).GetComponent<StarCounterHandler>();
        starCounter.proceedToPlanetText = Child<Text>(starCounter.gameObject, "Proceed");
        starCounter.starCounterText = Child<Text>(starCounter.gameObject, "Stars");
        starCounter.fillBar = Child<Image>(starCounter.gameObject, "Fill");

        var results = new GameObject("ResultsScreen", typeof(ResultsScreenHandler), typeof(PlayMusic));
        Results = results.GetComponent<ResultsScreenHandler>();
        Results.failureScreen = Child<FailureScreenHandler>(results, "FailureScreen");
        Results.failureScreen.ReviveForVideoButton = Child<Button>(results, "ReviveForVideo");
        Results.failureScreen.ReviveForHCButton = Child<Button>(results, "ReviveForHC");
        Results.failureScreen.ReviveForHCButton.gameObject.AddComponent<CanvasGroup>();
        Results.failureScreen.ReviveForHCAmountText = Child<Text>(results, "ReviveAmount");
        Results.failureScreen.ReviveHCButtonImage = Child<Image>(results, "ReviveImage");
        Results.victoryPanel = new GameObject("VictoryPanel", typeof(Button), typeof(CanvasGroup));
        Results.victoryPanel.transform.SetParent(results.transform);
        Results.successScreen = new GameObject("SuccessScreen");
        Results.successScreen.transform.SetParent(results.transform);
        Results.successScreen.SetActive(false);
        Results.xpLevelProgressHandler = Child<XpLevelProgressHandler>(Results.successScreen, "XpProgress");
        Results.xpLevelProgressHandler.parentCanvas = Child<Canvas>(Results.successScreen, "Canvas");
        Results.xpLevelProgressHandler.levelFillImage = Child<Image>(Results.successScreen, "XpFill");
        Results.xpLevelProgressHandler.progressIndicator = Child<Image>(Results.successScreen, "XpIndicator");
        Results.xpLevelProgressHandler.playerXpText = Child<Text>(Results.successScreen, "XpText");
        Results.xpLevelProgressHandler.currentLevelText = Child<Text>(Results.successScreen, "Level");
        Results.xpLevelProgressHandler.nextLevelText = Child<Text>(Results.successScreen, "NextLevel");
        Results.totalCoins = Child<Text>(Results.successScreen, "Coins");
        Results.doubleCoinsButton = Child<Button>(Results.successScreen, "DoubleCoins");
        Results.trippleCoinsButton = Child<Button>(Results.successScreen, "TrippleCoins");
        Results.doubleCoinsInfo = new GameObject("DoubleCoinsInfo");
        Results.totalGems = Child<Text>(Child<Image>(Results.successScreen, "Gems").gameObject, "Count");
        Results.totalCrystals = Child<Text>(Child<Image>(Results.successScreen, "Crystals").gameObject, "Count");
        Results.replayButton = new GameObject("Replay");
        Results.objectiveTracker = tracker;
        for (int i = 0; i < 3; i++)
        {
            var flag = Child<Image>(results, "Flag" + i).gameObject;
            Results.starContainers[i] = new ResultsScreenHandler.StarContainer
            {
                flagImage = flag.GetComponent<Image>(),
                flagCenterImage = Child<Image>(flag, "Center"),
                starIconSuccess = Child<Image>(flag, "Success"),
                starIconFail = Child<Image>(flag, "Fail"),
                description = Child<Text>(flag, "Description"),
                timerText = Child<Text>(Child<Image>(flag, "Timer").gameObject, "Text"),
            };
        }
        Level.resultsScreen = Results;
    }

    static SpawnPosition Spawn(SpawnType type, Vector3 position)
    {
        var s = new GameObject("Spawn", typeof(SpawnPosition)).GetComponent<SpawnPosition>();
        s.type = type;
        s.transform.position = position;
        return s;
    }

    static GameObject BuildPlayer()
    {
        var player = new GameObject("Player");
        player.SetActive(false);
        player.tag = "Player";
        var health = player.AddComponent<PlayerHealthHandler>();
        health.type = HealthType.TYPE_FRIENDLY;
        health.autoHealTickRate = 1;
        health.shieldFill = Child<Image>(player, "ShieldFill");
        health.healthBarRoot = new GameObject("HealthBar");
        health.deathBloodEffect = Child<ParticleSystem>(player, "DeathBlood");
        health.deathBloodPuddle = Child<ParticleSystem>(player, "BloodPuddle");
        health.hitBloodEffect = Child<ParticleSystem>(player, "HitBlood");
        health.bodyPosition = player.AddComponent<CapsuleCollider>();
        Child<SkinnedMeshRenderer>(player, "Body");
        player.AddComponent<ThirdPersonCharacter>();
        player.AddComponent<PlayerController>();
        player.AddComponent<IngameTextHandler>().targetText = Child<Text>(player, "Text");
        return player;
    }

    /// <summary>A unit of the level: its health (and status effects) set as its prefab holds them.</summary>
    public static HealthHandler Unit(string name, HealthType type, float health, Vector3 position, params StatusEffectIds[] effects)
    {
        HealthHandler h = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject(name);
            go.transform.position = position;
            h = go.AddComponent<HealthHandler>();
            h.type = type;
            h.healthBase = health;
            h.useGenericDeath = true;
            h.deathEffect = PoolIds.POOLED_UNNASSIGNED;
            if (effects.Length > 0)
            {
                var list = new List<StatusEffect>();
                foreach (var id in effects) list.Add(new StatusEffect { id = id });
                go.AddComponent<StatusEffectHandler>().effects = list.ToArray();
            }
        });
        EngineLoop.Frame();
        return h;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }

}

public class Job09_HealthTests
{
    [Fact]
    public void StatusEffectDamageAndHitsKillAUnitOnce()
    {
        GameScene.Build(ScriptableObject.CreateInstance<Mission>());
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 100, new Vector3(3, 0, 0), StatusEffectIds.STATUS_FROZEN);
        var effects = enemy.GetComponent<StatusEffectHandler>();
        int deaths = 0;
        enemy.addOnDeathCallback(() => deaths++);

        // frozen for 1 s at 30 damage per second, applied by the player
        effects.applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 30f, GameScene.Player);
        EngineLoop.RunFrames(45);
        Assert.False(effects.isEffectActive(StatusEffectIds.STATUS_FROZEN));
        Assert.InRange(enemy.getHealth(), 68f, 72f);

        enemy.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, GameScene.Player);
        Assert.False(enemy.isDead());
        enemy.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, GameScene.Player);
        enemy.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.Frame();

        Assert.True(enemy.isDead());
        Assert.Equal(0f, enemy.getHealth());
        Assert.Equal(1, deaths);
        Assert.False(enemy.gameObject.activeSelf); // generic death hides the unit
        Assert.True(enemy.isLastDamageFromPlayer);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void AreaDamageHurtsOnlyFriendlyUnitsNearby()
    {
        GameScene.Build(ScriptableObject.CreateInstance<Mission>());
        var near = GameScene.Unit("Friend", HealthType.TYPE_FRIENDLY, 100, new Vector3(2, 0, 0));
        var far = GameScene.Unit("FarFriend", HealthType.TYPE_FRIENDLY, 100, new Vector3(10, 0, 0));
        var hostile = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 100, new Vector3(0, 0, 2));

        var area = new GameObject("Poison", typeof(AreaDamage)).GetComponent<AreaDamage>();
        area.Duration = 1f;
        area.Damage = 10f; // per second, dealt in 0.5 s ticks
        EngineLoop.RunFrames(60);

        Assert.True(near.getHealth() < 100f && near.getHealth() % 5f == 0f, "near friend: " + near.getHealth());
        Assert.True(near.getHealth() >= 80f);
        Assert.Equal(100f, far.getHealth());
        Assert.Equal(100f, hostile.getHealth());
        Assert.False(near.isLastDamageFromPlayer);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void HealsStopAtMaxAndGodModeOrMinimumHealthKeepAUnitAlive()
    {
        GameScene.Build(ScriptableObject.CreateInstance<Mission>());
        var unit = GameScene.Unit("Unit", HealthType.TYPE_HOSTILE, 100, Vector3.zero);

        unit.getHit(Vector3.zero, 30, DamageType.TYPE_DEFAULT);
        unit.getHit(Vector3.zero, -50, DamageType.TYPE_HEAL);
        Assert.Equal(100f, unit.getHealth());

        unit.setGodMode(true);
        unit.getHit(Vector3.zero, 500, DamageType.TYPE_DEFAULT);
        Assert.Equal(100f, unit.getHealth());
        unit.setGodMode(false);

        unit.setMinHealth(1);
        unit.getHit(Vector3.zero, 500, DamageType.TYPE_DEFAULT);
        Assert.Equal(1f, unit.getHealth());
        Assert.False(unit.isDead());
        Assert.Equal(530f, unit.getTotalDamage()); // blocked and clamped hits still count
    }
}
