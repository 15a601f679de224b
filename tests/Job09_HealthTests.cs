/*
 * Builds the Game scene's level objects in code and runs health tests over them. GameScene.Build
 * starts a new game process, lets the caller register prefabs, sets the session for a mission,
 * then creates the terrain, player, beacon, level controller and, when the mission has objectives,
 * the mission UI, all inside one EngineLoop.Batch call. The static fields Level, Player, Missions,
 * Results and _camera are shared state: each Build overwrites them, and later steps read them, so
 * BuildBeacon needs BuildPlayer to have run and BuildMissionUI needs Level to be set. Unit adds a
 * unit with health to the level and advances one frame, and Faults reports the exceptions logged
 * since the last Build. The Job09 tests use these to check status-effect damage, area damage, the
 * limits on heals and damage, and the player's passive skills.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

/// <summary>
/// The Game scene's level objects as the scene holds them, over a started game (GameData from the
/// start): the level controller with its spawner and an already generated level, the level info
/// registry, the mission controller with its UI, and the player as the beacon drops it.
/// Shared by the tests of jobs 9-13.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Each Build overwrites these, and tests read them after it returns.
    /// </summary>
    public static LevelController Level;
    public static GameObject Player;
    /// <summary>
    /// Holds the message text plus stack trace of each exception-type log message raised since the
    /// start of the last Build.
    /// </summary>
    static readonly List<string> _exceptions = new List<string>();
    /// <summary>
    /// Makes sure the log handler is subscribed only once across all Builds. Without this guard,
    /// every Build would add another handler, and each exception would be recorded once for every
    /// earlier Build.
    /// </summary>
    static bool _listening;

    /// <summary>
    /// The exceptions the game's code raised since Build, but for the trophy counts the start
    /// fetches from the game server (the trophies' job, not these).
    /// </summary>
    public static List<string> Faults()
    {
        // FindAll returns a new filtered list, so _exceptions itself keeps the trophy entries, and
        // a later call sees them again.
        return _exceptions.FindAll(e => !e.Contains("TrophiesManager.coroutineRedisCommand"));
    }

    /// <summary>
    /// Starts the game with levelIndex missions completed, registers the prefabs the level needs
    /// (assets), sets the session for the mission at levelIndex and builds the level on flat terrain.
    /// </summary>
    public static LevelController Build(Mission mission, int levelIndex = 0, bool landPlayer = false, Action assets = null)
        => Build(() => mission, levelIndex, landPlayer, assets);

    /// <summary>
    /// makeMission defaults to an empty Mission with no objectives. Each objectiveSpawns point
    /// becomes a SPAWN_OBJECTIVE spawn, listed after the player spawn at the origin.
    /// </summary>
    public static LevelController Build(Func<Mission> makeMission = null, int levelIndex = 0, bool landPlayer = false, Action assets = null,
        Func<BossFightConfig> bossFight = null, params Vector3[] objectiveSpawns)
    {
        if (!_listening)
        {
            _listening = true;
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) _exceptions.Add(text + "\n" + stack); };
        }
        // The list is cleared before StartNewProcess, so exceptions raised while the game starts
        // are also counted by Faults.
        _exceptions.Clear();
        GameRun.StartNewProcess();
        // Only a positive index marks that many missions as completed. At 0, the fresh start's
        // progress is left as it is.
        if (levelIndex > 0) GameData.Instance.setCompletedLevels(levelIndex);
        assets?.Invoke();
        // assets made before the start's engine reset would be destroyed by it
        var mission = makeMission != null ? makeMission() : ScriptableObject.CreateInstance<Mission>();
        // The boss fight factory is invoked only here. With no factory, the session gets a null
        // boss fight config.
        GameData.Instance.setSessionDataForLevel(levelIndex, mission, bossFight?.Invoke());
        EngineLoop.Batch(() =>
        {
            // the level generator makes the mission's objectives as it places their spawns
            foreach (var objective in mission.Objectives) objective.CreateObjective();
            // The level info registry lives on its own root object, found by type and not by any
            // field set here.
            new GameObject("LevelInfo", typeof(LevelInfo));
            new GameObject("VignetteEffect", typeof(Image));
            // The box is 200 by 1 by 200 and centred at y -0.5, so its top face lies at y 0, level
            // with the player spawn at the origin.
            var terrain = new GameObject("TerrainPlane", typeof(BoxCollider));
            terrain.layer = LayerMask.NameToLayer("TerrainPlane");
            terrain.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            terrain.transform.position = new Vector3(0, -0.5f, 0);
            // BuildPlayer also sets _camera, which BuildBeacon reads a few steps later, so the
            // player must be built first.
            Player = BuildPlayer();
            var go = new GameObject("LevelController");
            // The object stays inactive while its components are added and wired. In Unity, their
            // Awake and OnEnable then wait until the SetActive(true) at the end, when every field
            // below has been set.
            go.SetActive(false);
            var generator = go.AddComponent<LevelGenerator>();
            generator.enabled = false; // the level is already generated: its spawns are in place
            // The player spawn is always the first entry. Objective spawns follow in the order
            // they were passed.
            var spawns = new List<SpawnPosition> { Spawn(SpawnType.SPAWN_PLAYER, Vector3.zero) };
            foreach (var p in objectiveSpawns) spawns.Add(Spawn(SpawnType.SPAWN_OBJECTIVE, p));
            // The generator is disabled and never builds its own spawn list, so the list is
            // written into its _spawns property through reflection.
            typeof(LevelGenerator).GetProperty("_spawns").SetValue(generator, spawns);
            go.AddComponent<EnemySpawner>();
            Level = go.AddComponent<LevelController>();
            // The player and the level controller reference each other, and both links are set
            // before either object becomes active.
            Level.player = Player;
            Player.GetComponent<PlayerController>().levelController = Level;
            Level.tutorialMessageBox = new GameObject("TutorialMessageBox");
            Level.skillSlotsBase = new GameObject("SkillSlots");
            // BuildBeacon reads Player and _camera, and both have been set above.
            Level.playerBeacon = BuildBeacon(landPlayer);
            // The mission UI is built only when the mission has objectives. With none, Missions
            // and Results keep whatever an earlier Build left in them.
            if (mission.Objectives.Count > 0) BuildMissionUI();
            // Activation comes last, so the level controller, generator and spawner start with
            // their player, beacon and UI references already in place.
            go.SetActive(true);
        });
        return Level;
    }

    /// <summary>The drop beacon: it lands and activates the player when given a speed.</summary>
    static PlayerBeacon BuildBeacon(bool land)
    {
        // The beacon's mesh and trail objects are created here so that its fields point to real
        // objects.
        var beacon = new GameObject("PlayerBeacon", typeof(PlayerBeacon)).GetComponent<PlayerBeacon>();
        Child<MeshRenderer>(beacon.gameObject, "Mesh");
        beacon.player = Player;
        beacon.trail = new GameObject("Trail");
        beacon.HidePlayerBeacon = true;
        // A speed of 200 drops the player when landPlayer is true. At 0 the beacon is left still,
        // and the player stays inactive.
        beacon.beaconSpeed = land ? 200 : 0;
        beacon.cameraScript = _camera;
        // The beacon starts inactive, and the level is left to show it.
        beacon.gameObject.SetActive(false);
        return beacon;
    }

    /// <summary>
    /// Creates a tracker row with an ObjectiveDisplay whose completion effect is a hidden child.
    /// BuildMissionUI uses it for the two headers and for the row template.
    /// </summary>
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

    /// <summary>
    /// Only BuildMissionUI assigns these, so they are set only when a built mission had objectives.
    /// </summary>
    public static MissionController Missions;
    public static ResultsScreenHandler Results;

    /// <summary>The mission controller with its objective tracker and the results screen of the HUD.</summary>
    internal static void BuildMissionUI()
    {
        // The tracker is kept inactive while its headers and template rows are attached.
        var tracker = new GameObject("ObjectivesTracker", typeof(RectTransform));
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
        // One object carries both handlers, and the StarConditionHandler reuses the display's Name
        // text, Progress image and Color image.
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
        // The mandatory-objective colour list holds three entries. Optional and boss objectives
        // each get one fixed colour.
        Missions.MandatoryObjectivesColors = new List<Color> { Color.red, Color.green, Color.blue };
        Missions.OptionalObjectivesColor = Color.yellow;
        Missions.BossObjectiveColor = Color.magenta;
        Missions.ObjectivesTracker = tracker;
        Missions.BossHealthUI = new GameObject("BossHealth");
        Missions.BossHealthBar = Child<Image>(Missions.BossHealthUI, "Bar");
        Child<Text>(Missions.BossHealthUI, "BossName");
        // The boss health bar starts hidden.
        Missions.BossHealthUI.SetActive(false);

        // The Icon image is nested under the Counter image, not directly under the crystals
        // counter.
        var crystals = new GameObject("CrystalsCounter", typeof(CrystalsGameplayHandler)).GetComponent<CrystalsGameplayHandler>();
        crystals.counter = Child<Image>(crystals.gameObject, "Counter");
        Child<Image>(crystals.counter.gameObject, "Icon");
        crystals.countText = Child<Text>(crystals.gameObject, "Count");
        crystals.crystalsTween = Child<Image>(crystals.gameObject, "Tween");
        Level.crystalsCounter = crystals;
        var gems = new GameObject("GemsCounter", typeof(GemsGameplayHandler)).GetComponent<GemsGameplayHandler>();
        gems.counter = Child<Image>(gems.gameObject, "Counter");
        gems.countText = Child<Text>(gems.gameObject, "Count");
        gems.CurrencySpentParticles = Child<ParticleSystem>(gems.gameObject, "Spent");
        Level.hcCounter = gems;
        var starCounter = new GameObject("StarCounter", typeof(StarCounterHandler)).GetComponent<StarCounterHandler>();
        starCounter.proceedToPlanetText = Child<Text>(starCounter.gameObject, "Proceed");
        starCounter.starCounterText = Child<Text>(starCounter.gameObject, "Stars");
        starCounter.fillBar = Child<Image>(starCounter.gameObject, "Fill");

        // The results screen object also carries a PlayMusic component.
        var results = new GameObject("ResultsScreen", typeof(ResultsScreenHandler), typeof(PlayMusic));
        Results = results.GetComponent<ResultsScreenHandler>();
        Results.failureScreen = Child<FailureScreenHandler>(results, "FailureScreen");
        Results.failureScreen.ReviveForVideoButton = Child<Button>(results, "ReviveForVideo");
        Results.failureScreen.ReviveForHCButton = Child<Button>(results, "ReviveForHC");
        // The pay-to-revive button gets a CanvasGroup, and a fresh Image is assigned as its target
        // graphic.
        Results.failureScreen.ReviveForHCButton.gameObject.AddComponent<CanvasGroup>();
        Results.failureScreen.ReviveForHCButton.image = Results.failureScreen.ReviveForHCButton.gameObject.AddComponent<Image>();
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
        // The gem and crystal count texts each sit under their own Image child of the success
        // screen.
        Results.totalGems = Child<Text>(Child<Image>(Results.successScreen, "Gems").gameObject, "Count");
        Results.totalCrystals = Child<Text>(Child<Image>(Results.successScreen, "Crystals").gameObject, "Count");
        Results.replayButton = new GameObject("Replay");
        Results.objectiveTracker = tracker;
        // Fills star containers 0 to 2, one per flag image. Each flag has Center, Success, Fail
        // and Description children, plus a Timer image that holds a Text.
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
        // Level must already be assigned, which Build guarantees at this point. A direct caller of
        // this internal method must assign it first.
        Level.resultsScreen = Results;
    }

    static SpawnPosition Spawn(SpawnType type, Vector3 position)
    {
        var s = new GameObject("Spawn", typeof(SpawnPosition)).GetComponent<SpawnPosition>();
        s.type = type;
        s.transform.position = position;
        return s;
    }

    /// <summary>
    /// BuildPlayer sets this camera follower, and BuildBeacon hands it to the beacon.
    /// </summary>
    static CameraFollow _camera;

    /// <summary>
    /// JsonUtility.FromJsonOverwrite writes only the fields named in the JSON onto the new
    /// component. Fields the JSON leaves out keep their default values, as they would on a prefab
    /// that sets only those fields.
    /// </summary>
    static T Add<T>(GameObject go, string json) where T : Component
    {
        var c = go.AddComponent<T>();
        JsonUtility.FromJsonOverwrite(json, c);
        return c;
    }

    /// <summary>The pioneer as the player prefab holds it (movement, shooting, health), with its joystick and camera.</summary>
    static GameObject BuildPlayer()
    {
        // The joystick is a 200 by 200 UI image with an Inner image child. The same object is
        // given to both PlayerController and TapToMove.
        var joystick = new GameObject("Joystick", typeof(RectTransform), typeof(Image));
        joystick.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
        new GameObject("Inner", typeof(RectTransform), typeof(Image)).transform.SetParent(joystick.transform, false);
        joystick.AddComponent<JoystickHandler>();
        var attackButton = new GameObject("AttackButton", typeof(Button)).AddComponent<AttackButton>();

        var player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        // The player stays inactive until the beacon lands and activates it. The passive-skill
        // test waits for activeSelf for this reason.
        player.SetActive(false);
        var capsule = player.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 1, 0); capsule.height = 2; capsule.radius = 0.5f;
        player.AddComponent<Rigidbody>();
        player.AddComponent<Animator>();
        // Auto-heal ticks once per second, which sets the pace of the regeneration checked in
        // PlayerPassivesShieldLeechAndRegenerateHealth.
        var health = Add<PlayerHealthHandler>(player, "{\"type\":\"TYPE_FRIENDLY\",\"autoHealTickRate\":1}");
        health.shieldFill = Child<Image>(player, "ShieldFill");
        health.healthBarRoot = new GameObject("HealthBar");
        health.deathBloodEffect = Child<ParticleSystem>(player, "DeathBlood");
        health.deathBloodPuddle = Child<ParticleSystem>(player, "BloodPuddle");
        health.hitBloodEffect = Child<ParticleSystem>(player, "HitBlood");
        health.bodyPosition = capsule;
        Child<SkinnedMeshRenderer>(player, "Body");
        new GameObject("Biped_Shadow:Head").transform.SetParent(player.transform, false); // the model's head bone
        player.AddComponent<StatusEffectHandler>();
        Add<ThirdPersonCharacter>(player, "{\"walkSpeedMultiplier\":0.1,\"sprintSpeedMultiplier\":0.2,\"m_GroundCheckDistance\":0.3}");
        // The cooling indicator image is optional: the weapons test sets it to null and expects
        // overheating to behave the same.
        player.AddComponent<OverheatHandler>().CoolingIndicator = new GameObject("CoolingIndicator").AddComponent<Image>();
        var gun = new GameObject("Gun") { tag = "Weapon" };
        gun.transform.SetParent(player.transform, false);
        var spawn = new GameObject("BulletSpawn").transform;
        spawn.SetParent(gun.transform, false);
        // Bullets start 1 unit up and 0.6 units forward from the gun.
        spawn.localPosition = new Vector3(0, 1, 0.6f);
        // The overheat system is switched on, and damageBase is set to 1.
        var shooting = Add<PlayerShootingHandler>(player, "{\"isOverheatSystemAvaible\":true,\"damageBase\":1}");
        shooting.bulletSpawn = spawn;
        shooting.attackButton = attackButton;
        var text = player.AddComponent<IngameTextHandler>();
        text.targetText = new GameObject("PlayerText", typeof(RectTransform)).AddComponent<Text>();
        text.textBase = new GameObject("PlayerTextBase", typeof(RectTransform)).GetComponent<RectTransform>();
        var controller = player.AddComponent<PlayerController>();
        controller.heldGun = gun;
        controller.standaloneGun = new GameObject("StandaloneGun");
        controller.respawnEffect = EngineLoop.CreatePrefab("RespawnEffect");
        controller.joystick = joystick;
        var move = Add<TapToMove>(player, "{\"maxTrackedTouches\":5,\"shootingMovementModifier\":0.5,\"sprintDragDelay\":0.3}");
        move.joystick = joystick;
        var camera = new GameObject("MainCamera", typeof(Camera), typeof(CameraFollow));
        var follow = camera.GetComponent<CameraFollow>();
        follow.player = player.transform;
        follow.playerObject = player;
        move.cam = camera.GetComponent<Camera>();
        // Kept here so that BuildBeacon, called later in Build, can hand the camera to the beacon.
        _camera = follow;
        return player;
    }

    /// <summary>A unit of the level: its health (and status effects) set as its prefab holds them.</summary>
    public static HealthHandler Unit(string name, HealthType type, float health, Vector3 position, params StatusEffectIds[] effects)
    {
        // The handler is created inside the Batch callback and captured through this variable, so
        // it can be returned after the batch.
        HealthHandler h = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject(name);
            go.transform.position = position;
            h = go.AddComponent<HealthHandler>();
            h.type = type;
            h.healthBase = health;
            h.useGenericDeath = true;
            // POOLED_UNNASSIGNED is used as the death effect id, so generic death picks no pooled
            // death effect.
            h.deathEffect = PoolIds.POOLED_UNNASSIGNED;
            // A StatusEffectHandler is added only when effects are given. Callers that fetch it
            // with GetComponent must pass at least one effect, or they get null.
            if (effects.Length > 0)
            {
                var list = new List<StatusEffect>();
                foreach (var id in effects) list.Add(new StatusEffect { id = id });
                // Each listed id becomes a StatusEffect with all other fields at their defaults.
                go.AddComponent<StatusEffectHandler>().effects = list.ToArray();
            }
        });
        // One frame is advanced so the new unit has started before the caller hits it or reads its
        // health.
        EngineLoop.Frame();
        return h;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        // SetParent keeps the world position, which is the origin for a new object, and no local
        // offset is set.
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }

}

public class Job09_HealthTests
{
    /// <summary>
    /// Freezing at 30 per second for 1 second costs about 30, so 100 becomes about 70. The 45
    /// frames, 1.5 s at the 30 frames a second the weapons tests count, let the effect expire. Hits
    /// of 50 then bring the unit to 20 and past zero, yet the death callback still runs only once.
    /// </summary>
    [Fact]
    public void StatusEffectDamageAndHitsKillAUnitOnce()
    {
        GameScene.Build();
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
        // One frame runs the generic death, which hides the unit before the checks below.
        EngineLoop.Frame();

        Assert.True(enemy.isDead());
        Assert.Equal(0f, enemy.getHealth());
        Assert.Equal(1, deaths);
        Assert.False(enemy.gameObject.activeSelf); // generic death hides the unit
        Assert.True(enemy.isLastDamageFromPlayer);
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// The first freeze leaves about 70. The second freeze, at 10 per second for 1 second, then
    /// takes it to about 60, which shows that the new, lower damage was used and not the first one.
    /// </summary>
    [Fact]
    public void AnEffectAppliedAgainAfterItEndedDealsItsNewDamage()
    {
        GameScene.Build();
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 100, new Vector3(3, 0, 0), StatusEffectIds.STATUS_FROZEN);
        var effects = enemy.GetComponent<StatusEffectHandler>();
        effects.applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 30f, GameScene.Player);
        EngineLoop.RunFrames(45);
        Assert.InRange(enemy.getHealth(), 68f, 72f);

        effects.applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 10f, GameScene.Player); // a weaker freeze later
        EngineLoop.RunFrames(45);
        Assert.InRange(enemy.getHealth(), 58f, 62f);
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>
    /// At 10 per second in 0.5 s ticks, each tick costs 5. The check therefore wants the near
    /// friend's health to be a multiple of 5 and at least 80, with 60 frames giving the 1-second
    /// area time to act. The far friend, 10 units away, and the hostile unit are untouched.
    /// </summary>
    [Fact]
    public void AreaDamageHurtsOnlyFriendlyUnitsNearby()
    {
        GameScene.Build();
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
        // The area damage has no player source, so the last damage is not counted as the player's.
        Assert.False(near.isLastDamageFromPlayer);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void HealsStopAtMaxAndGodModeOrMinimumHealthKeepAUnitAlive()
    {
        GameScene.Build();
        var unit = GameScene.Unit("Unit", HealthType.TYPE_HOSTILE, 100, Vector3.zero);

        // A hit of 30 leaves 70. The heal of 50 would make 120, but health is capped at the
        // maximum of 100.
        unit.getHit(Vector3.zero, 30, DamageType.TYPE_DEFAULT);
        unit.getHit(Vector3.zero, -50, DamageType.TYPE_HEAL);
        Assert.Equal(100f, unit.getHealth());

        unit.setGodMode(true);
        unit.getHit(Vector3.zero, 500, DamageType.TYPE_DEFAULT);
        Assert.Equal(100f, unit.getHealth());
        unit.setGodMode(false);

        // With a minimum of 1, a 500 hit leaves the unit at 1 and alive instead of dead.
        unit.setMinHealth(1);
        unit.getHit(Vector3.zero, 500, DamageType.TYPE_DEFAULT);
        Assert.Equal(1f, unit.getHealth());
        Assert.False(unit.isDead());
        Assert.Equal(530f, unit.getTotalDamage()); // blocked and clamped hits still count
    }

    [Fact]
    public void PlayerPassivesShieldLeechAndRegenerateHealth()
    {
        GameScene.Build(landPlayer: true);
        // landPlayer gives the beacon speed, and the test waits up to 60 frames for it to land and
        // activate the player.
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        EngineLoop.RunFrames(3);
        var player = GameScene.Player.GetComponent<PlayerHealthHandler>();
        Assert.Equal(100, player.getMaxHealth()); // the increased-health passive at level 0
        Assert.Equal(100f, player.getHealth());

        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 10, new Vector3(0, 0, 3));
        // The 12 hit costs 7, leaving 93. The next 10 hit costs the full 10, so the shield
        // absorbed damage on the first hit only.
        player.getHit(Vector3.forward, 12, DamageType.TYPE_DEFAULT, enemy.gameObject);
        Assert.Equal(93f, player.getHealth()); // the damage-absorption shield took 5
        player.getHit(Vector3.forward, 10, DamageType.TYPE_DEFAULT, enemy.gameObject);
        Assert.Equal(83f, player.getHealth());

        // The 1000 hit kills the 10-health enemy with the player as the source. The leech of 5
        // percent of the 100 maximum then restores 5 health.
        enemy.getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        Assert.Equal(88f, player.getHealth()); // life leech: 5% of max health per kill

        // This waits for the first regeneration tick, which adds 5, that is 5 percent of 100,
        // taking health from 88 to 93.
        EngineLoop.RunUntil(() => player.getHealth() != 88f, 45);
        Assert.Equal(93f, player.getHealth()); // regeneration: 5% of max health per tick
        Assert.Empty(GameScene.Faults());
    }
}
