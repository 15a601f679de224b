/*
 * Builds boss bodies in code, registers them under Resources paths and passes them to
 * GameScene.Build with a boss fight config and the planet's mission, then runs frames and checks
 * the boss, its actions, the boss health UI, the mission objectives and the victory panel. Other
 * tests drive a single BossAction directly with StartAction and StopAction on an instantiated
 * body, or a ShockWave on its own. StartXeldarsPlanet and FightXeldar are internal and shared: the
 * first sets up Xeldar's planet, and the second plays it while firing his shooting animation
 * events by hand every 10 frames. The last test walks every boss action the shipped campaign
 * reaches, using reflection.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job11_BossesTests
{
    /// <summary>A boss-sized enemy's prefab: collider, animator, 200 health and a blank body.</summary>
    internal static GameObject BossBody(string name)
    {
        // Every boss body starts from the same parts, so the tests differ only in the components
        // and child objects they add afterwards.
        var p = EngineLoop.CreatePrefab(name);
        p.layer = LayerMask.NameToLayer("Enemy");
        p.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        p.AddComponent<Animator>();
        var health = p.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_HOSTILE;
        // Base health 200 is what Xeldar's floor in the chapter-one test is measured against.
        health.healthBase = 200;
        new GameObject("Body", typeof(MeshRenderer)).transform.SetParent(p.transform);
        return p;
    }

    /// <summary>The elite enemy prefabs that bosses are made from, as the game ships them.</summary>
    internal static void RegisterElites()
    {
        // Registering all three elites means that a fight naming any one of them as its enemy type
        // finds a prefab under Prefabs/Enemies.
        foreach (var name in new[] { "DesertElite", "IceElite", "JungleElite" })
            Resources.Register("Prefabs/Enemies/" + name, BossBody(name));
    }

    const int BossLevel = 23; // planet 24: the first boss of the generated chapters

    /// <summary>Planet 24's mission, made by the campaign from its boss mission.</summary>
    static Mission BossPlanet() => GameData.Instance.getCampaign().GetChapter(3).Missions[7];

    /// <summary>
    /// Builds a container holding a fresh move-to-player action that walks at speed 4 and stops
    /// distance units from the player.
    /// </summary>
    static BossActionContainer MoveToPlayer(float distance)
    {
        var action = ScriptableObject.CreateInstance<RhinoMoveToPlayerAction>();
        action.TargetDistance = distance;
        action.MovementSpeed = 4;
        return new BossActionContainer { BossAction = action };
    }

    [Fact]
    public void ACampaignBossPlanetSpawnsItsBossAndIsWonByTheWayBackToTheBeacon()
    {
        // Boss fight configs are looked up by planet number, which is one more than the zero-based
        // level index, so level 23 uses config 24.
        GameScene.Build(BossPlanet, BossLevel, landPlayer: true, assets: RegisterElites,
            bossFight: () => GameData.Instance.getCampaign().GetBossFightConfig(BossLevel + 1), objectiveSpawns: new Vector3(0, 0, 20));
        Assert.True(GameData.Instance.isBossLevel(BossLevel));
        // The enemy spawner stays off on a boss level, so the boss is the only enemy.
        Assert.False(LevelController.Instance.GetComponent<EnemySpawner>().isActive());
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var beacon = Job12_MissionsTests.AwayFromTheBeacon();
        EngineLoop.RunFrames(10);

        var boss = Object.FindObjectOfType<BossBehaviour>();
        // The spawned boss uses the config the session holds for this fight.
        Assert.Equal(GameData.Instance.getSessionBossFightConfig().EnemyType, boss.BossFightConfig.EnemyType);
        Assert.True(GameScene.Missions.BossHealthUI.activeSelf);
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        // A hit of 100000 is far above the 200 base health, so one hit kills the boss.
        boss.GetComponent<HealthHandler>().getHit(Vector3.zero, 100000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(40);
        Assert.False(boss.gameObject.activeSelf);
        Assert.True(objectives[0].IsFinished());
        Assert.True(objectives[1].IsActive()); // then back to the beacon
        Assert.True(LevelController.Instance.gameRunning);

        // Moving the pioneer onto the beacon completes the second objective.
        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isLevelCompleted(BossLevel));
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void GeneratedBossFightSpawnsABossThatHuntsThePlayer()
    {
        GameScene.Build(BossPlanet, BossLevel, landPlayer: true, assets: RegisterElites,
            bossFight: () =>
            {
                // Each of the three action groups holds a single move-to-player action, so any
                // draw from them gives an action that walks to within 3 units.
                var generator = ScriptableObject.CreateInstance<BossFightsGenerator>();
                generator.BossActionsGoupA = new System.Collections.Generic.List<BossActionContainer> { MoveToPlayer(3) };
                generator.BossActionsGoupB = new System.Collections.Generic.List<BossActionContainer> { MoveToPlayer(3) };
                generator.BossActionsGoupC = new System.Collections.Generic.List<BossActionContainer> { MoveToPlayer(3) };
                return generator.GenerateRandomBossFight(BossLevel + 1);
            },
            objectiveSpawns: new Vector3(0, 0, 20));
        EngineLoop.RunFrames(30);

        var boss = Object.FindObjectOfType<BossBehaviour>();
        Assert.NotNull(boss);
        // Three containers means one action was drawn from each group.
        Assert.Equal(3, boss.BossFightConfig.ActionContainers.Count);
        Assert.True(GameScene.Missions.BossHealthUI.activeSelf);
        var bossHealth = boss.GetComponent<HealthHandler>();
        // The generated fight sets the boss's health to 1000 times the difficulty multiplier
        // instead of the prefab's 200, and a precision of 0 compares both values rounded to whole
        // numbers.
        Assert.Equal(1000f * GameData.Instance.getHealthDifficultyMultiplier(), bossHealth.getMaxHealth(), 0);
        Assert.True(GameScene.Player.activeSelf);
        float start = Vector3.Distance(boss.transform.position, GameScene.Player.transform.position);
        EngineLoop.RunFrames(150);
        float end = Vector3.Distance(boss.transform.position, GameScene.Player.transform.position);
        // The boss spawns at the objective point 20 units out, so it starts beyond 15 and must end
        // within 5 after walking to a stop 3 units away.
        Assert.True(start > 15f && end < 5f, "the boss moves to the player: " + start + " -> " + end);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void BulletPatternActionFiresAPolygonOfBulletsThatHitsThePlayer()
    {
        GameScene.Build(BossPlanet, BossLevel, landPlayer: true,
            assets: () =>
            {
                RegisterElites();
                // This prefab is what the bullet pattern action creates its bullets from.
                var bullet = EngineLoop.CreatePrefab("BossDesertBullet");
                bullet.tag = "Bullet";
                var handler = bullet.AddComponent<BulletHandler>();
                handler.type = HealthType.TYPE_HOSTILE;
                handler.removeOnHit = true;
                bullet.AddComponent<LinearMovementHandler>();
                var sphere = bullet.AddComponent<SphereCollider>();
                sphere.isTrigger = true; sphere.radius = 0.2f;
                var body = bullet.AddComponent<Rigidbody>();
                // The trigger sphere on a kinematic body reports hits while the movement handler
                // positions the bullet, and physics never pushes it.
                body.isKinematic = true; body.useGravity = false;
                Resources.Register("Weapons/Bullets/BossDesertBullet", bullet);
            },
            bossFight: () =>
            {
                var shoot = ScriptableObject.CreateInstance<BulletPatternShootAction>();
                // Three sides with three bullets each make a triangle whose corners are shared by
                // neighbouring sides.
                shoot.PatternSidesCount = 3;
                shoot.PatternBulletsCount = 3;
                // A single shot means the checks below see just one pattern.
                shoot.NumberOfShots = 1;
                shoot.ShootInterval = 3;
                var config = ScriptableObject.CreateInstance<BossFightConfig>();
                config.EnemyType = EnemyIds.ENEMY_DESERT_ELITE;
                config.ActionContainers.Add(new BossActionContainer { BossAction = shoot });
                return config;
            },
            objectiveSpawns: new Vector3(0, 0, 8));
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        var pattern = GameObject.Find("BulletsParent");
        // The lambda assigns pattern on every poll, so pattern holds the object found on the frame
        // the loop stopped.
        EngineLoop.RunUntil(() => (pattern = GameObject.Find("BulletsParent")) != null, 30);
        Assert.NotNull(pattern);
        var bullets = pattern.GetComponentsInChildren<BulletHandler>();
        Assert.Equal(9, bullets.Length); // 3 corners and 2 more bullets along each side
        var boss = Object.FindObjectOfType<BossBehaviour>().transform.position;
        // Only the horizontal distance from the boss is checked, so every bullet has to lie in a
        // ring between 1.4 and 3.01 units.
        Assert.All(bullets, b => Assert.InRange(Vector3.Distance(new Vector3(b.transform.position.x, 0, b.transform.position.z), boss), 1.4f, 3.01f));

        var player = GameScene.Player.GetComponent<HealthHandler>();
        // Up to 90 frames give the outward-moving pattern time to reach the pioneer.
        EngineLoop.RunUntil(() => player.getHealth() < player.getMaxHealth(), 90);
        Assert.True(player.getHealth() < player.getMaxHealth(), "the pattern reaches the player");
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void ARhinoChargeKeepsToItsSecondsAndChargesAgainWhenStartedAfterAStopInItsStun()
    {
        GameScene.Build();
        var body = BossBody("Rhino");
        body.AddComponent<Rigidbody>();
        // An empty arrow array gives the charge's indicator nothing to show.
        body.AddComponent<ChargeIndicatorArrows>().Arrows = new ChargeIndicatorArrow[0];
        // At 30 units away the charge ends on its timer instead of on contact with the pioneer.
        var rhino = Object.Instantiate(body, new Vector3(0, 0, 30), Quaternion.identity); // too far to reach the pioneer
        var health = rhino.GetComponent<HealthHandler>();
        var charge = ScriptableObject.CreateInstance<RhinoChargeToPlayerAction>();
        // Setting min and max to the same value fixes the random pre-charge and charge times at
        // exactly 1 second.
        charge.PreChargeTimeMin = charge.PreChargeTimeMax = 1;
        charge.ChargeTimeMin = charge.ChargeTimeMax = 1;
        // The multiplier of 2 is the marker the test waits for: once the boss is stunned, its
        // HealthHandler reports it.
        charge.InStunHitDamageMultiplier = 2;

        charge.StartAction(rhino, GameScene.Player);
        EngineLoop.RunFrames(36); // 1.2 s: past its 1 s pre-charge
        // The homing movement component appears once the charge itself has started.
        Assert.NotNull(rhino.GetComponent<HomingMovementHandler>());
        Assert.True(EngineLoop.RunUntil(() => health.StunModeHitDamageMultiplier == 2, 36)); // tired after its 1 s charge

        charge.StopAction(); // as the boss stops it when frozen
        charge.StartAction(rhino, GameScene.Player);
        EngineLoop.RunFrames(36);
        Assert.NotNull(rhino.GetComponent<HomingMovementHandler>()); // pre-charged and charging again, not stunned
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void AFreezeHalvesTheBosssSpeedAndAResetGivesItBack()
    {
        GameScene.Build(BossPlanet, BossLevel,
            assets: () =>
            {
                var elite = BossBody("DesertElite");
                elite.AddComponent<Animation>();
                elite.AddComponent<LinearMovementHandler>().speed = 4;
                elite.AddComponent<StatusEffectHandler>().effects = new[] { new StatusEffect { id = StatusEffectIds.STATUS_FROZEN } };
                Resources.Register("Prefabs/Enemies/DesertElite", elite);
            },
            bossFight: () =>
            {
                // A config without actions spawns a boss that does nothing, so only the freeze
                // changes its speed.
                var config = ScriptableObject.CreateInstance<BossFightConfig>();
                config.EnemyType = EnemyIds.ENEMY_DESERT_ELITE;
                return config;
            },
            objectiveSpawns: new Vector3(0, 0, 20));
        EngineLoop.RunFrames(30);
        var boss = Object.FindObjectOfType<BossBehaviour>();
        var move = boss.GetComponent<MovementHandler>();
        var effects = boss.GetComponent<StatusEffectHandler>();

        effects.applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 5f, 0f, GameScene.Player);
        // The frozen effect halves the configured speed of 4 to 2.
        Assert.Equal(2f, move.speed);
        effects.reset();
        // reset clears the effect and returns the speed to its configured 4.
        Assert.Equal(4f, move.speed);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void ALaserSweepWithThePioneerOffItsSideReportsItsEndOnce()
    {
        GameScene.Build(assets: () => Job08_WeaponsTests.Bullet("BossDesertBullet", HealthType.TYPE_HOSTILE));
        var body = BossBody("LaserBoss");
        // The laser's shot leaves from the bone with this name.
        new GameObject("LaserEnd_L").transform.SetParent(body.transform);
        var boss = Object.Instantiate(body, new Vector3(0, 0, 30), Quaternion.identity); // facing away from the pioneer
        // Instantiating the loaded asset gives the test its own copy, so Initialize and the event
        // handler below never touch the shared asset that Resources holds.
        var laser = Object.Instantiate(Resources.Load<LaserShotAction>("Config/Bosses/EliteActions/LaserShot"));
        laser.Initialize();
        int ends = 0;
        laser.ActionEnded += () => ends++;

        laser.StartAction(boss, GameScene.Player);
        EngineLoop.RunFrames(60);
        // The action must report its end exactly once within 60 frames, even though the pioneer is
        // off to its side.
        Assert.Equal(1, ends);
        Assert.Empty(GameScene.Faults());
    }

    /// <summary>Xeldar as the engine's prefab holds him, with the bones his shots leave from and the bullets they pool.</summary>
    static void RegisterXeldar()
    {
        var p = BossBody("XeldarBoss");
        p.AddComponent<Rigidbody>();
        // His shots leave from these bones, so the prefab needs all four as children.
        foreach (var bone in new[] { "LaserEnd_L", "LaserEnd_R", "PistolEnd_L", "PistolEnd_R" }) new GameObject(bone).transform.SetParent(p.transform);
        Resources.Register("Prefabs/Characters/XeldarBoss", p);
        Job08_WeaponsTests.Bullet("BossDesertBullet", HealthType.TYPE_HOSTILE);
        // These bullet prefabs supply the pools that his shots draw from.
        Job08_WeaponsTests.Bullet("BossFragBullet", HealthType.TYPE_HOSTILE);
    }

    /// <summary>Planet 8, chapter 1's last, from the campaign with Xeldar, and the Game scene's parts the run-off's cutscene turns to; the pioneer landed. Returns the action panel.</summary>
    internal static GameObject StartXeldarsPlanet()
    {
        // Planet 8 is level index 7, so the fight config is looked up by 8, the same offset
        // BossLevel + 1 follows.
        GameScene.Build(() => GameData.Instance.getCampaign().GetChapter(1).Missions[7], 7, landPlayer: true, assets: RegisterXeldar,
            bossFight: () => GameData.Instance.getCampaign().GetBossFightConfig(8), objectiveSpawns: new Vector3(0, 0, 20));
        var cutscene = new GameObject("CutsceneController").AddComponent<CutsceneController>();
        cutscene.cutscenePanel = new GameObject("CutscenePanel");
        // The stripes are UI objects, which is why they carry a RectTransform and an Image.
        cutscene.topStripe = new GameObject("TopStripe", typeof(RectTransform), typeof(Image));
        cutscene.bottomStripe = new GameObject("BottomStripe", typeof(RectTransform), typeof(Image));
        var actionPanel = new GameObject("IngameActionPanel", typeof(IngameActionPanel));
        GameScene.Level.gameObject.AddComponent<FogShaderHelper>().player = GameScene.Player.transform;
        Camera.main.gameObject.AddComponent<CameraMain>(); // the main camera the game keeps
        // Waits up to 60 frames for the pioneer to land.
        EngineLoop.RunUntil(() => GameScene.Player.activeSelf, 60);
        // The action panel is returned so the caller can check that it is active again after the
        // run-off.
        return actionPanel;
    }

    /// <summary>Runs frames until done or the frames run out, the engine playing Xeldar's shooting animations' events, one round every 10 frames.</summary>
    internal static void FightXeldar(BossBehaviour boss, int frames, System.Func<bool> until)
    {
        // until is checked before every frame, so the loop can stop without running a single
        // frame.
        for (int i = 0; i < frames && !until(); i++)
        {
            // The events fire on frames 0, 10, 20 and so on, and only while the boss is still
            // alive, since Unity's bool conversion is false once an object is destroyed.
            if (i % 10 == 0 && boss) foreach (var e in new[] { "RightLaserShot", "LeftPistolShot", "RightPistolShot", "HotLaserShot" }) boss.AnimationEvent(e);
            EngineLoop.Frame();
        }
    }

    [Fact]
    public void ChapterOnesLastPlanetIsWonWhenXeldarHeldAtHisFloorRunsOffThroughAPortal()
    {
        var actionPanel = StartXeldarsPlanet();
        var beacon = Job12_MissionsTests.AwayFromTheBeacon();
        var boss = Object.FindObjectOfType<BossBehaviour>();
        var health = boss.GetComponent<HealthHandler>();
        var objectives = GameData.Instance.GetCurrentMission().Objectives.Select(o => o.Handler).ToList();
        void Fight(int frames, System.Func<bool> until) => FightXeldar(boss, frames, until);

        // For 300 frames the boss only shoots, with no damage dealt, and no portal may appear in
        // that time.
        Fight(300, () => Object.FindObjectOfType<PortalScript>() != null);
        Assert.Null(Object.FindObjectOfType<PortalScript>()); // unhurt, he only shoots
        // One hit far past his 200 health tests the floor that stops him from dying.
        health.getHit(Vector3.zero, 100000, DamageType.TYPE_DEFAULT, GameScene.Player);
        Assert.Equal(10f, health.getHealth()); // held at his floor: 5 % of his own 200
        // The run-off to the portal has up to 600 frames to finish the first objective.
        Fight(600, () => objectives[0].IsFinished());
        var portal = Object.FindObjectOfType<PortalScript>().GetComponent<ParticleSystem>();
        Assert.False(health.gameObject.activeSelf); // gone through it, and it closed behind him with a burst
        Assert.False(portal.emission.enabled);
        // GetParticles returns the number of live particles, so a buffer of 20 is big enough to
        // count the expected burst of 10.
        Assert.Equal(10, portal.GetParticles(new ParticleSystem.Particle[20]));
        Assert.True(objectives[0].IsFinished());
        Assert.True(objectives[1].IsActive()); // then back to the beacon
        Assert.True(actionPanel.activeSelf);
        // Once the cutscene is over, the camera follows the pioneer again.
        Assert.Same(GameScene.Player.transform, CameraMain.main.GetComponent<CameraFollow>().player);

        GameScene.Player.transform.position = beacon.transform.position;
        EngineLoop.RunFrames(30);
        Assert.True(GameScene.Results.victoryPanel.activeSelf);
        Assert.True(GameData.Instance.isLevelCompleted(7));
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void ABossShockWaveHitsThePlayersSideAndSparesTheBoss()
    {
        GameScene.Build();
        var boss = GameScene.Unit("Boss", HealthType.TYPE_HOSTILE, 200, Vector3.zero);
        // The friendly unit stands 3 units from the boss, inside the wave's reach.
        var friend = GameScene.Unit("Friend", HealthType.TYPE_FRIENDLY, 100, new Vector3(3, 0, 0));
        EngineLoop.Batch(() =>
        {
            boss.gameObject.AddComponent<BoxCollider>();
            friend.gameObject.AddComponent<BoxCollider>();
            var wave = new GameObject("ShockWave", typeof(SphereCollider), typeof(Rigidbody));
            wave.GetComponent<SphereCollider>().isTrigger = true;
            wave.GetComponent<Rigidbody>().isKinematic = true;
            // as ShockWaveAction's shipped asset sends it: the hostile health type is spared
            wave.AddComponent<ShockWave>().init(1f, 12f, DamageType.TYPE_DEFAULT, HealthType.TYPE_HOSTILE, 10f, 0.5f);
        });
        // Forty frames let the wave expand across both units.
        EngineLoop.RunFrames(40);
        // The boss keeps its full 200 health because hostile units are excluded from the wave's
        // damage.
        Assert.Equal(200f, boss.getHealth());
        Assert.True(friend.getHealth() < 100f, "friend: " + friend.getHealth());
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void EveryBossActionIsNamedByAShippedBossFightWithTheProjectilePoolsItUses()
    {
        var campaign = Resources.Load<GalaxyCampaign>("Config/GalaxyCampaign");
        var generator = campaign.BossFightsGenerator;
        // Gathers every action the shipped content names: the chapters' boss fights, the
        // generator's three groups and the standalone BossFight1 config.
        var actions = new System.Collections.Generic.Stack<BossAction>(campaign.Chapters.SelectMany(c => c.BossFights).SelectMany(b => b.ActionContainers)
            .Concat(generator.BossActionsGoupA).Concat(generator.BossActionsGoupB).Concat(generator.BossActionsGoupC)
            .Concat(Resources.Load<BossFightConfig>("Config/Bosses/BossFight1").ActionContainers).Select(c => c.BossAction));
        var named = new System.Collections.Generic.HashSet<BossAction>();
        var pools = new System.Collections.Generic.HashSet<PoolIds>();
        while (actions.Count > 0)
        {
            var action = actions.Pop();
            // HashSet.Add returns false for an action already seen, so an action shared by several
            // fights is walked once and a loop of references cannot recur forever.
            if (!named.Add(action)) continue;
            // its parts: the steps of a sequence, the action its spawned guards run
            foreach (var field in action.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                // Every field of the action is read, public and private alike, because the guards'
                // action and the sequence steps can sit in either.
                var value = field.GetValue(action);
                if (value is PoolIds pool) pools.Add(pool);
                // A container field yields its one action, a BossAction collection yields each
                // element, and any other value, null included, yields nothing.
                foreach (var part in value is BossActionContainer c ? new[] { c.BossAction } : value as System.Collections.Generic.IEnumerable<BossAction> ?? new BossAction[0])
                    actions.Push(part);
            }
        }

        // Names of every concrete BossAction subclass in the assembly that no shipped fight
        // reaches; the test requires there to be none.
        var unnamed = typeof(BossAction).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BossAction)) && !t.IsAbstract)
            .Select(t => t.Name).Except(named.Select(a => a.GetType().Name));
        Assert.Empty(unnamed);
        string poolConfig = Resources.Load<TextAsset>("Scenes/Loading/PoolConfig").text;
        // Each pool id an action refers to must appear by its enum name in double quotes in the
        // pool config text.
        Assert.All(pools, pool => Assert.Contains("\"" + pool + "\"", poolConfig));
    }
}
