/*
 * Builds robot buddy and drone objects by hand in a GameScene level, runs engine frames and checks
 * their behaviour. It covers the buddy's chase speed and death record, the healing drone's heal
 * rate and its death when the target goes, the RoboBuddySpawner's placement, tier-1 gun and
 * respawn, and the assistant drone's bolt volleys and stun. AddRobotParts and RegisterRobotModel
 * are internal so other tests can reuse the buddy setup. RegisterRobotPrefab adds a health bar to
 * the same parts and registers the result at the path the spawner loads. Objects are built inside
 * EngineLoop.Batch and then given a frame or two so their start-up code runs before any assertion.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 15: the robot buddy and the drones, in a built level (the shared GameScene helper of the Job 09 tests).</summary>
public class Job15_RobotBuddyTests
{
    /// <summary>The robot buddy's components as its prefab holds them; its tier picks its gun and model (RobotLevelupHandler).</summary>
    internal static HealthHandler AddRobotParts(GameObject go)
    {
        go.tag = "RobotFriend";
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        var health = go.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_FRIENDLY;
        health.healthBase = 100;
        health.useGenericDeath = true;
        health.deathEffect = PoolIds.POOLED_UNNASSIGNED;
        // The base speed of 4 is what the follow test expects near the player, and 12 when far.
        // Changing it changes both of those assertions.
        go.AddComponent<TargetChaseHandler>().speed = 4;
        var gun = go.AddComponent<ShootingHandler>();
        // The buddy's own damage base is 1. The spawner test measures the first hit against 5
        // times the gun's dmgModifier, so that figure comes from the tier gun rather than from
        // this field.
        gun.damageBase = 1;
        gun.maxAngleDelta = 720;
        gun.keepRotated = true;
        go.AddComponent<RobotLevelupHandler>();
        go.AddComponent<RobotFriendController>().commentDeltaTime = -1;
        return health;
    }

    /// <summary>The tier-1 model (a head with two barrels) and its gun's bullet, at the paths the game loads them from.</summary>
    internal static void RegisterRobotModel()
    {
        // The head sits one unit up with the two barrels as its children. The names, including
        // their casing, are kept exactly as built here.
        var model = EngineLoop.CreatePrefab("RobotRoot_Level1");
        var head = new GameObject("Head").transform;
        head.SetParent(model.transform, false);
        head.localPosition = new Vector3(0, 1, 0);
        new GameObject("Barrelright").transform.SetParent(head, false);
        new GameObject("BarrelLeft").transform.SetParent(head, false);
        Resources.Register("Prefabs/Skills/Friend/RobotRoot_Level1", model);
        // The buddy's bullet is registered with the friendly health type, the same type as the
        // buddy's own HealthHandler.
        Job08_WeaponsTests.Bullet("RobotBullet", HealthType.TYPE_FRIENDLY);
    }

    /// <summary>
    /// Creates a buddy at a position and runs two frames so its components start before the caller
    /// inspects them. The name follows the "(Clone)" naming Unity gives instantiated prefabs.
    /// </summary>
    static GameObject Robot(Vector3 position)
    {
        GameObject go = null;
        EngineLoop.Batch(() =>
        {
            go = new GameObject("RobotFriend(Clone)");
            go.transform.position = position;
            AddRobotParts(go);
        });
        EngineLoop.RunFrames(2);
        return go;
    }

    [Fact]
    public void RobotBuddyFollowsThePlayerFasterWhenFarAndItsDeathIsRecorded()
    {
        GameScene.Build(assets: RegisterRobotModel);
        // The buddy starts 30 units from the player, past the 20-unit distance named below, so the
        // first check sees the raised speed.
        var robot = Robot(new Vector3(30, 0, 0));
        var chase = robot.GetComponent<TargetChaseHandler>();
        EngineLoop.RunFrames(2);

        Assert.True(chase.hasTarget());
        Assert.Equal(12f, chase.speed); // more than 20 units from the player: three times its speed
        // Moving it to 3 units puts it inside that distance, so the speed drops back to the base 4
        // set in AddRobotParts.
        robot.transform.position = new Vector3(3, 0, 0);
        EngineLoop.RunFrames(2);
        Assert.Equal(4f, chase.speed);

        // The flag starts true for the run and turns false only after the buddy's HealthHandler
        // kills it.
        Assert.True(GameData.Instance.isWithoutRobotDeath());
        robot.GetComponent<HealthHandler>().kill();
        EngineLoop.RunFrames(2);
        Assert.False(GameData.Instance.isWithoutRobotDeath());
    }

    [Fact]
    public void HealingDroneHealsItsTargetUntilTheTargetIsGone()
    {
        GameScene.Build();
        var ally = GameScene.Unit("Ally", HealthType.TYPE_FRIENDLY, 100, new Vector3(2, 0, 0));
        // Taking 50 from 100 leaves room for the heals. hurt records the health after the hit as
        // the baseline for the heal check.
        ally.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, null);
        float hurt = ally.getHealth();

        HealthHandler droneHealth = null;
        EngineLoop.Batch(() =>
        {
            var drone = new GameObject("HealingDrone");
            drone.AddComponent<Rigidbody>();
            drone.AddComponent<BoxCollider>();
            droneHealth = drone.AddComponent<HealthHandler>();
            droneHealth.type = HealthType.TYPE_FRIENDLY;
            droneHealth.healthBase = 10;
            droneHealth.useGenericDeath = true;
            droneHealth.deathEffect = PoolIds.POOLED_UNNASSIGNED;
            drone.AddComponent<TargetChaseHandler>();
            var ai = drone.AddComponent<HealingDroneAI>();
            ai.particlesTransform = new GameObject("Particles").transform;
            ai.particlesTransform.SetParent(drone.transform);
            // The target is set inside the batch, before the drone's start-up frame runs.
            ai.SetTarget(ally.gameObject);
        });
        EngineLoop.RunFrames(30); // one second: 5 health every half second
        // The range of 10 to 15 allows two or three ticks of 5, depending on where the first tick
        // falls within the frames run.
        Assert.InRange(ally.getHealth() - hurt, 10f, 15f);
        Assert.True(droneHealth.gameObject.activeSelf);

        // Deactivating the target, without destroying it, is enough for the drone to drop it and
        // die.
        ally.gameObject.SetActive(false);
        EngineLoop.RunFrames(2);
        Assert.False(droneHealth.gameObject.activeSelf); // killed
    }

    /// <summary>The robot buddy's prefab as the skill pool loads it (SkillConfig: Prefabs/Skills/RobotFriend).</summary>
    static void RegisterRobotPrefab()
    {
        // The model and bullet are registered as well, so the spawned buddy can load its tier-1
        // parts.
        RegisterRobotModel();
        var prefab = EngineLoop.CreatePrefab("RobotFriend");
        var health = AddRobotParts(prefab);
        health.healthBarRoot = new GameObject("HealthBar");
        health.healthBarRoot.transform.SetParent(prefab.transform);
        Resources.Register("Prefabs/Skills/RobotFriend", prefab);
    }

    [Fact]
    public void SpawnerWarpsTheTierOneRobotInBesideThePlayerWhereItShootsAnEnemyAndRespawnsItAfterItsDeath()
    {
        GameScene.Build(assets: RegisterRobotPrefab);
        // The enemy stands 6 units away on z and gets a collider, so the buddy's bullets have a
        // body to hit.
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 1000, new Vector3(0, 0, 6));
        enemy.gameObject.AddComponent<BoxCollider>();
        RoboBuddySpawner spawner = null;
        EngineLoop.Batch(() =>
        {
            // A 200 by 200 box on the TerrainPlane layer, one unit thick and centred at y -0.5,
            // puts its top at y 0. This gives the spawner ground around the player to choose a
            // spot on.
            var ground = new GameObject("Terrain", typeof(BoxCollider));
            ground.layer = LayerMask.NameToLayer("TerrainPlane");
            ground.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            spawner = GameScene.Level.gameObject.AddComponent<RoboBuddySpawner>();
            // The respawn countdown is 2. The 120 frames run after the kill leave room for this
            // countdown and the warp-in.
            spawner.respawnTime = 2;
            spawner.warpEffect = new GameObject("Warp");
            spawner.roboBuddyTimer = new GameObject("Timer", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            spawner.roboBuddyTimerFill = new GameObject("TimerFill", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        });
        EngineLoop.RunFrames(2);

        // The coroutine is started by hand, so the spawn begins only after the level and the
        // ground have had their start-up frames.
        spawner.StartCoroutine(spawner.spawnRoboBuddy(1f));
        EngineLoop.RunFrames(75); // a second to choose the spot, a second of warp
        // Single fails unless exactly one active buddy exists after the spawn.
        var robot = Object.FindObjectsOfType<RobotFriendController>().Single(r => r.gameObject.activeInHierarchy);
        // A distance of 3 to 5.5 from the player shows that the spot was chosen beside the player.
        Assert.InRange(Vector3.Distance(robot.transform.position, GameScene.Player.transform.position), 3f, 5.5f);
        var gun = robot.GetComponent<ShootingHandler>();
        Assert.Equal(WeaponIds.WEAPON_ROBOT_TIER_1_BASIC, gun.getSpecs().id);
        // Waits up to 90 frames for the first damage, so only that first bullet's hit is measured
        // below.
        EngineLoop.RunUntil(() => enemy.getHealth() < 1000, 90);
        Assert.Equal(5f * gun.dmgModifier, 1000 - enemy.getHealth(), 3); // one bullet of the tier-1 gun

        robot.GetComponent<HealthHandler>().kill();
        EngineLoop.RunFrames(2);
        // The dead buddy is deactivated, not destroyed, so the same reference is checked again
        // after the respawn.
        Assert.False(robot.gameObject.activeSelf);
        Assert.True(spawner.roboBuddyTimer.gameObject.activeSelf); // the respawn countdown
        EngineLoop.RunFrames(30 * 4);
        Assert.True(robot.gameObject.activeSelf);
    }

    [Fact]
    public void AssistantDroneDischargesThreeBoltsWithItsSkillDamageAtAnEnemyInRange()
    {
        // The bolt prefab is registered at the path the drone loads bolts from. Its BulletHandler
        // gives each bolt a maxLife of 2.
        GameScene.Build(assets: () =>
        {
            var bolt = EngineLoop.CreatePrefab("ElectricBullet");
            bolt.AddComponent<LinearMovementHandler>();
            bolt.AddComponent<BulletHandler>().maxLife = 2;
            Resources.Register("Weapons/Bullets/ElectricBullet", bolt);
        });
        // With the drone at x 1 and the enemy at x 5, they are 4 units apart, close enough for the
        // first discharge.
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 1000, new Vector3(5, 0, 0));
        AssistantDroneAI drone = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("AssistantDrone");
            go.transform.position = new Vector3(1, 0, 0);
            go.AddComponent<TargetChaseHandler>();
            drone = go.AddComponent<AssistantDroneAI>();
            // The drone uses the run's own AssistantDrone skill, so the expected damage below is
            // computed from the same object.
            drone.DroneSkill = GameData.Instance.getSkills().AssistantDrone;
            drone.ModelTransform = new GameObject("Model").transform;
            drone.ModelTransform.SetParent(go.transform);
        });
        EngineLoop.RunFrames(2);

        var bolts = Object.FindObjectsOfType<BulletHandler>().Where(b => b.gameObject.activeInHierarchy).ToList();
        // The expected bolt damage is the skill's value given the damage upgrade skill. Every bolt
        // must carry exactly this value.
        float damage = GameData.Instance.getSkills().AssistantDrone.GetSkillValue(GameData.Instance.getSkills().DamageIncreaseUpgrade);
        Assert.Equal(3, bolts.Count);
        Assert.All(bolts, b => Assert.Equal(damage, b.damage));

        // Out of range (9 units): no new bolts at the next discharge.
        foreach (var b in bolts) b.gameObject.SetActive(false);
        enemy.transform.position = new Vector3(30, 0, 0);
        // The first volley's bolts were switched off above, so any active bolt after these frames
        // would come from a new discharge.
        EngineLoop.RunFrames(35);
        Assert.Empty(Object.FindObjectsOfType<BulletHandler>().Where(b => b.gameObject.activeInHierarchy));
    }

    [Fact]
    public void AssistantDroneBoltsWithAStunReactionStunTheEnemyTheyHit()
    {
        GameScene.Build(assets: () =>
        {
            Job08_WeaponsTests.Bullet("ElectricBullet", HealthType.TYPE_FRIENDLY);
            // The stun is added to the loaded prefab itself, so every bolt spawned from it stuns
            // for a duration of 1.
            var stun = Resources.Load<GameObject>("Weapons/Bullets/ElectricBullet").AddComponent<TargetStatusEffect>();
            stun.status = StatusEffectIds.STATUS_STUNNED;
            stun.duration = 1;
        });
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 1000, new Vector3(5, 0, 0), StatusEffectIds.STATUS_STUNNED);
        // The enemy gets a collider centred half a unit up, so the bolts have a body to strike.
        enemy.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("AssistantDrone");
            go.transform.position = new Vector3(1, 0, 0);
            go.AddComponent<TargetChaseHandler>();
            var drone = go.AddComponent<AssistantDroneAI>();
            drone.DroneSkill = GameData.Instance.getSkills().AssistantDrone;
            drone.ModelTransform = new GameObject("Model").transform;
            drone.ModelTransform.SetParent(go.transform);
        });

        var effects = enemy.GetComponent<StatusEffectHandler>();
        // The test fails unless the stun becomes active within 30 frames. RunUntil's result is
        // asserted, so a timeout counts as a failure.
        Assert.True(EngineLoop.RunUntil(() => effects.isEffectActive(StatusEffectIds.STATUS_STUNNED), 30));
        Assert.Empty(GameScene.Faults());
    }
}
