/*
 * Builds enemy prefabs in code and runs them through the game loop to check the spawner's waves,
 * chasing and melee hits, a ranged shooter and a self-exploding bomb. AddEnemyParts gives every
 * enemy body the same layer, collider, hostile health and chase, and RegisterInfantry and
 * RegisterDesertElite add their weapons and AI to it and register the result under a Resources
 * path. Tests hand a registrar to GameScene.Build as its assets step, advance time only through
 * EngineLoop frames, and finish by asserting that GameScene.Faults() is empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Job10_EnemiesTests
{
    /// <summary>An enemy's body as its prefab holds it: collider, health, and a chase that stops stopDistance from its target.</summary>
    internal static void AddEnemyParts(GameObject enemy, float stopDistance)
    {
        enemy.layer = LayerMask.NameToLayer("Enemy");
        var box = enemy.AddComponent<BoxCollider>();
        // Unity's default box is one unit on each side, so raising its centre by 0.5 makes it sit
        // on the ground above the pivot instead of half below it.
        box.center = new Vector3(0, 0.5f, 0);
        var health = enemy.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_HOSTILE;
        // Base health 30 is what the 100 damage in the first test has to exceed to kill an
        // infantry.
        health.healthBase = 30;
        health.useGenericDeath = false; // its AI runs the death
        var chase = enemy.AddComponent<TargetChaseHandler>();
        chase.speed = 5;
        // maxDistance is where the chase stops: the infantry passes 1 so it closes to melee range,
        // and the shooter test passes 6 so it halts at range.
        chase.maxDistance = stopDistance;
        chase.maxAngleDelta = 720;
    }

    /// <summary>The desert infantry prefab as the game ships it (its art stays blank).</summary>
    internal static void RegisterInfantry()
    {
        var p = EngineLoop.CreatePrefab("DesertInfantry");
        // A stop distance of 1 brings the infantry close enough for the melee handler added below
        // to land its hits.
        AddEnemyParts(p, 1);
        p.AddComponent<StatusEffectHandler>();
        var claws = p.AddComponent<MeleeHandler>();
        claws.weaponId = WeaponIds.WEAPON_ENEMY_MELEE;
        claws.damageBase = 1;
        p.AddComponent<SpiderAI>().enemyId = EnemyIds.ENEMY_DESERT_INFANTRY;
        // The spawner is expected to load this path, since the wave tests register only this
        // prefab and then count SpiderAI objects in the scene.
        Resources.Register("Prefabs/Enemies/DesertInfantry", p);
    }

    /// <summary>The desert elite prefab as the game ships it, its chase stopping stopDistance from its target.</summary>
    internal static void RegisterDesertElite(float stopDistance)
    {
        var elite = EngineLoop.CreatePrefab("DesertElite");
        AddEnemyParts(elite, stopDistance);
        var health = elite.GetComponent<HealthHandler>();
        // This overrides the 30 that AddEnemyParts set, so the elite starts from 20.
        health.healthBase = 20;
        health.healthBarRoot = new GameObject("HealthBar");
        // Passing false keeps the bar's local position at zero under the elite rather than
        // preserving its world position.
        health.healthBarRoot.transform.SetParent(elite.transform, false);
        new GameObject("Body", typeof(MeshRenderer)).transform.SetParent(elite.transform, false);
        elite.AddComponent<StatusEffectHandler>();
        elite.AddComponent<MeleeHandler>().weaponId = WeaponIds.WEAPON_ENEMY_MELEE;
        elite.AddComponent<SpiderAI>().enemyId = EnemyIds.ENEMY_DESERT_ELITE;
        Resources.Register("Prefabs/Enemies/DesertElite", elite);
    }

    [Fact]
    public void SpawnerSendsAWaveThatChasesAndHurtsThePioneerAndCountsKills()
    {
        GameScene.Build(levelIndex: 1, landPlayer: true, assets: RegisterInfantry);
        var pioneer = GameScene.Player.GetComponent<HealthHandler>();
        // Forty frames give the spawner time to send its first wave.
        EngineLoop.RunFrames(40);

        var enemies = Object.FindObjectsOfType<SpiderAI>();
        // level 1 on the desert: 4 small + 1 large per wave, no large type unlocked yet -> 5 small
        Assert.Equal(5, enemies.Length);
        Assert.Equal(5, GameData.Instance.GetSessionEnemySpawnCount());
        float full = pioneer.getHealth();
        // Taking the farthest enemy means the check below passes only when every enemy has closed
        // in, not just one.
        float before = enemies.Max(e => Vector3.Distance(e.transform.position, pioneer.transform.position));
        Assert.All(enemies, e => Assert.InRange(e.transform.position.y, -0.1f, 0.1f)); // set down on the terrain
        EngineLoop.RunFrames(200);
        float after = enemies.Max(e => Vector3.Distance(e.transform.position, pioneer.transform.position));
        // Every enemy starts more than 5 units away and ends within 4, which a chase that stops 1
        // unit short satisfies.
        Assert.True(before > 5f && after < 4f, "enemies chase the pioneer: " + before + " -> " + after);
        Assert.True(pioneer.getHealth() < full, "the infantry's melee weapon hurts the pioneer");

        var victim = enemies[0].GetComponent<HealthHandler>();
        victim.getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, GameScene.Player);
        // useGenericDeath is false, so the death runs through the enemy's AI, and two frames let
        // it deactivate the object and count the kill.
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
        // FindObjectsOfType skips inactive objects by default, so killed enemies drop out of this
        // count as soon as they are deactivated.
        System.Func<int> alive = () => Object.FindObjectsOfType<SpiderAI>().Length;
        Assert.Equal(5, alive());

        spawner.pauseSpawner(0.5f); // the next wave is due now, but 5 + 5 would pass the limit of 8
        // Forty-five frames run past the half-second pause, so the wave is due, yet none may
        // spawn.
        EngineLoop.RunFrames(45);
        Assert.Equal(5, alive());

        // Killing two of the five leaves 3 alive, and 3 + 5 = 8 no longer passes the limit, so the
        // waiting wave can come in.
        foreach (var enemy in Object.FindObjectsOfType<SpiderAI>().Take(2))
            enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, GameScene.Player);
        EngineLoop.RunFrames(45);
        Assert.Equal(8, alive()); // 3 left + a wave of 5
        // Ten spawns in total: the first wave of 5 and the one that was held back.
        Assert.Equal(10, GameData.Instance.GetSessionEnemySpawnCount());
        Assert.Equal(2, GameData.Instance.getSessionKillCount());
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void ShootingEnemyHitsThePioneerFromRange()
    {
        // The bullet is registered as hostile, so it harms the friendly pioneer.
        GameScene.Build(landPlayer: true, assets: () => Job08_WeaponsTests.Bullet("EnemyBullet", HealthType.TYPE_HOSTILE));
        var pioneer = GameScene.Player.GetComponent<HealthHandler>();
        EngineLoop.RunFrames(40);
        float full = pioneer.getHealth();
        GameObject shooter = null;
        EngineLoop.Batch(() =>
        {
            shooter = new GameObject("SpiderShooter");
            // The shooter starts 15 units ahead, past its stop distance of 6, so it has to
            // approach before it fires.
            shooter.transform.position = pioneer.transform.position + new Vector3(0, 0, 15);
            AddEnemyParts(shooter, 6);
            var gun = shooter.AddComponent<ShootingHandler>();
            gun.weaponId = WeaponIds.WEAPON_ENEMY_RANGED;
            gun.damageBase = 1;
            gun.bulletSpawn = new GameObject("Barrel").transform;
            gun.bulletSpawn.SetParent(shooter.transform, false);
            // The barrel sits one unit up and just in front of the body, so bullets leave the
            // shooter's own collider.
            gun.bulletSpawn.localPosition = new Vector3(0, 1, 0.6f);
            shooter.AddComponent<SpiderShooterAI>();
        });
        // RunUntil stops on the first frame the pioneer loses health, so no more than one bullet
        // has landed when the checks run.
        EngineLoop.RunUntil(() => pioneer.getHealth() < full, 150);

        Assert.Equal(5f, full - pioneer.getHealth()); // one bullet of the ranged weapon
        // A distance between 5 and 9, around the stop distance of 6, shows the hit came from range
        // rather than from contact.
        Assert.InRange(Vector3.Distance(shooter.transform.position, pioneer.transform.position), 5f, 9f);
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void AnExploderThatBlewUpOnCollisionStartsItsNextUseWithoutTicksAndSoundsOnItsNextCollision()
    {
        GameScene.Build();
        var rock = new GameObject("Rock", typeof(BoxCollider));
        // The rock starts 20 units from the bomb, so nothing collides until the loop moves the
        // bomb onto it.
        rock.transform.position = new Vector3(20, 5, 0);
        SelfExploder bomb = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("Bomb", typeof(SphereCollider), typeof(Rigidbody));
            go.transform.position = new Vector3(0, 5, 0);
            // Without gravity the bomb stays at height 5, so its only collision is the one the
            // test causes.
            go.GetComponent<Rigidbody>().useGravity = false;
            bomb = go.AddComponent<SelfExploder>();
            bomb.explodeOnCollision = true;
            bomb.lifeTime = 60;
            bomb.targetTypes = new HealthType[0];
            bomb.OnCollisionSoundId = SoundIds.SOUND_LEVEL_UP;
            bomb.PreBlowUpTickingSound = SoundIds.SOUND_TYPEWRITER;
        });
        // A sound counts as playing when any audio source in its spec's list is playing.
        bool Sounds(SoundIds id) => ListConfig<SoundSpecs, SoundIds>.getSpecs(id).sources.Any(s => s.isPlaying);

        // The second pass checks the pooled reuse: after reset the bomb must again stay silent
        // until a collision and then play its collision sound.
        for (int use = 0; use < 2; use++)
        {
            // RunUntil returns false when its condition never holds within the frame budget, which
            // here means no ticking within 10 frames.
            Assert.False(EngineLoop.RunUntil(() => Sounds(SoundIds.SOUND_TYPEWRITER), 10), "no ticks before a collision");
            // Moving the bomb into the rock's collider produces the collision that
            // explodeOnCollision reacts to.
            bomb.transform.position = rock.transform.position;
            // A bomb that explodes on collision deactivates within 5 frames.
            Assert.True(EngineLoop.RunUntil(() => !bomb.gameObject.activeSelf, 5));
            Assert.True(Sounds(SoundIds.SOUND_LEVEL_UP));
            // taken again from its pool, away from the rock
            bomb.transform.position = new Vector3(0, 5, 0);
            bomb.gameObject.SetActive(true);
            // reset runs after reactivation, the order a pool reuse follows, so the next pass
            // tests the state that reset leaves.
            bomb.reset();
        }
        Assert.Empty(GameScene.Faults());
    }
}
