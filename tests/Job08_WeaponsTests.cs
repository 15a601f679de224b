using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 8: the pioneer's equipped weapon (WeaponConfig specs with its upgrade skill) fires pooled
/// bullets while the attack button is held, the bullets fly and hit an enemy, and continuous fire
/// overheats the weapon until it cools. Joined to the engine stand-in through the game scene of
/// Job 7; the bullet prefab is made here as the project's prefab asset holds it.
/// </summary>
public class Job08_WeaponsTests
{
    static void BulletPrefab() => Bullet("PlayerBullet", HealthType.TYPE_FRIENDLY);

    /// <summary>A bullet prefab as the project's asset holds it, at the Resources path a weapon or pool names.</summary>
    internal static void Bullet(string name, HealthType side)
    {
        var bullet = EngineLoop.CreatePrefab(name);
        bullet.tag = "Bullet";
        var handler = bullet.AddComponent<BulletHandler>();
        handler.type = side;
        handler.maxLife = 2; handler.removeOnHit = true;
        bullet.AddComponent<LinearMovementHandler>();
        var sphere = bullet.AddComponent<SphereCollider>();
        sphere.isTrigger = true; sphere.radius = 0.2f;
        var body = bullet.AddComponent<Rigidbody>();
        body.isKinematic = true; body.useGravity = false;
        Resources.Register("Weapons/Bullets/" + name, bullet);
    }

    [Fact]
    public void HeldAttackButtonFiresBulletsThatHitAndTheWeaponOverheatsThenCools()
    {
        PioneerScene.Build(BulletPrefab);
        var player = PioneerScene.Player;
        var shooting = player.GetComponent<PlayerShootingHandler>();
        var overheat = player.GetComponent<OverheatHandler>();

        // Equipped: the config's rifle with its level-0 upgrade values (AssaultRifle skill).
        WeaponSpecs specs = shooting.getSpecs();
        Assert.Equal(WeaponIds.WEAPON_PLAYER_DEFAULT, specs.id);
        Assert.Equal(10f, specs.damage);
        Assert.Equal(9f, specs.range);
        Assert.Equal(3f, specs.overheatTime);
        GameObject[] pool = ListConfig<WeaponSpecs, WeaponIds>.instance.pool[WeaponIds.WEAPON_PLAYER_DEFAULT];
        Assert.Equal(12, pool.Length);
        Assert.All(pool, b => Assert.False(b.activeSelf));

        var enemy = new GameObject("Enemy") { tag = "Enemy", layer = LayerMask.NameToLayer("Enemy") };
        enemy.SetActive(false);
        var box = enemy.AddComponent<BoxCollider>();
        box.size = new Vector3(1, 2, 1); box.center = new Vector3(0, 1, 0);
        JsonUtility.FromJsonOverwrite("{\"type\":\"TYPE_HOSTILE\",\"healthBase\":10000}", enemy.AddComponent<HealthHandler>());
        enemy.transform.position = player.transform.position + player.transform.forward * 5;
        enemy.SetActive(true);
        var health = enemy.GetComponent<HealthHandler>();
        EngineLoop.RunFrames(1);
        float full = health.getHealth();
        Assert.Equal(10000f, full);

        // Holding the button fires forward (nothing targeted) at the weapon's rate.
        PioneerScene.AttackButton.OnPointerDown(null);
        EngineLoop.RunFrames(15); // half a second
        Assert.True(health.getHealth() < full, "the enemy was hit");
        Assert.Equal(0f, (full - health.getHealth()) % 10f, 3);
        Assert.True(overheat.WeaponTemperature > 0f && !overheat.IsOverheat);

        // Three seconds of fire overheat it: it stops firing and the pioneer says so.
        EngineLoop.RunUntil(() => overheat.IsOverheat, 120);
        Assert.True(overheat.IsOverheat);
        EngineLoop.RunFrames(1);
        Assert.Equal(Localizer.text("PLAYER_WEAPON_OVERHEAT"), player.GetComponent<IngameTextHandler>().getText());
        EngineLoop.RunFrames(10); // the last bullet in flight lands
        float hitHealth = health.getHealth();
        EngineLoop.RunFrames(20);
        Assert.Equal(hitHealth, health.getHealth());

        // Released, it waits out the overheat pause and cools down to fire again.
        PioneerScene.AttackButton.OnPointerUp(null);
        EngineLoop.RunUntil(() => !overheat.IsOverheat && overheat.WeaponTemperature == 0f, 150);
        Assert.False(overheat.IsOverheat);
        Assert.Equal(0f, overheat.WeaponTemperature);
        Assert.False(overheat.IsCooling);

        // A weapon with no cooling indicator overheats and cools the same way.
        overheat.CoolingIndicator = null;
        PioneerScene.AttackButton.OnPointerDown(null);
        Assert.True(EngineLoop.RunUntil(() => overheat.IsOverheat, 150));
        PioneerScene.AttackButton.OnPointerUp(null);
        Assert.True(EngineLoop.RunUntil(() => !overheat.IsOverheat && overheat.WeaponTemperature == 0f && !overheat.IsCooling, 150));
    }

    [Fact]
    public void SetWeaponFromTheConsoleEquipsTheMachineGunWhichFiresItsOwnBullets()
    {
        PioneerScene.Build(() =>
        {
            GameRun.Type("setWeapon 2");
            Bullet("MachineGunBullet", HealthType.TYPE_FRIENDLY);
        });
        var shooting = PioneerScene.Player.GetComponent<PlayerShootingHandler>();

        WeaponSpecs specs = shooting.getSpecs();
        Assert.Equal(WeaponIds.WEAPON_PLAYER_MACHINE_GUN, specs.id);
        Assert.Equal(0.1f, specs.firerate);
        Assert.Equal(10f, specs.damage); // its MachineGun upgrade skill at level 0
        GameObject[] pool = ListConfig<WeaponSpecs, WeaponIds>.instance.pool[WeaponIds.WEAPON_PLAYER_MACHINE_GUN];
        Assert.All(pool, b => Assert.Equal("MachineGunBullet", b.name.Split('_')[0]));

        // Held for a second it shoots at its own rate (the rifle's is 0.2 s), from its own bullets' pool.
        PioneerScene.AttackButton.OnPointerDown(null);
        int shots = 0;
        float last = shooting.getAttackTimestamp();
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.RunFrames(1);
            if (shooting.getAttackTimestamp() != last) shots++;
            last = shooting.getAttackTimestamp();
        }
        Assert.InRange(shots, 7, 10);
        Assert.Contains(pool, b => b.activeSelf);
    }

    [Fact]
    public void BossFragShotFiresOnItsAnimationEventsAtThePlayerAndEnds()
    {
        PioneerScene.Build(() => Bullet("BossFragBullet", HealthType.TYPE_HOSTILE));
        var player = PioneerScene.Player;
        var health = player.GetComponent<HealthHandler>();
        float full = health.getHealth();

        var boss = new GameObject("Boss", typeof(Animator));
        boss.transform.position = player.transform.position + new Vector3(0, 0, 8);
        var muzzle = new GameObject("LaserEnd_R").transform;
        muzzle.SetParent(new GameObject("Arm").transform, false);
        muzzle.parent.SetParent(boss.transform, false);
        muzzle.localPosition = new Vector3(0, 1, -1);

        var action = ScriptableObject.CreateInstance<FragShotAction>();
        action.NumberOfShots = 3; action.BulletsSpeed = 10; action.BulletDamage = 6;
        bool ended = false;
        action.ActionEnded += () => ended = true;
        action.Initialize();
        GameObject[] pool = ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_BOSS_FRAG_BULLET];
        Assert.Equal(10, pool.Length);

        action.StartAction(boss, player);
        EngineLoop.RunFrames(5);
        Assert.All(pool, b => Assert.False(b.activeSelf)); // nothing fires until the animation says so
        for (int i = 0; i < 3; i++)
        {
            action.AnimationEvent("RightLaserShot");
            EngineLoop.RunFrames(3);
        }
        Assert.False(ended);
        EngineLoop.RunUntil(() => ended, 60);
        Assert.True(ended);
        EngineLoop.RunFrames(10);
        float lost = full - health.getHealth();
        Assert.True(lost > 0f, "the player was hit");
        Assert.Equal(3 * 6f * GameData.Instance.getDamageDifficultyMultiplier(), lost, 2);
    }
}
