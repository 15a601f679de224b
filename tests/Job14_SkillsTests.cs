/*
 * Tests the skills menu, the turret skill in a level and the orbital strike beam effect.
 * JdPanel.Wire uses reflection to give every unset serialized reference of a component a new child
 * object, and it recurses into wired MonoBehaviours up to a depth, so the menu handlers get
 * objects rather than null. Panel uses it to put together the top bar, the skills panel with its
 * button template, the 3D preview manager and the upgrade popup in one EngineLoop.Batch, then runs
 * two frames. The menu tests start GameRun on a new profile folder, and the locked-skill test puts
 * the skill's changed fields back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Test-local scene helper for the menu panels of jobs 14 and 16: gives every unset serialized
/// object reference of a component a child object of its own (as the panel's prefab holds them).
/// </summary>
static class JdPanel
{
    public static T Wire<T>(T component, int depth = 2) where T : Component
    {
        // Walks from the concrete type up through its base classes with DeclaredOnly, so each
        // class's fields are read once and private fields of base classes, which a plain GetFields
        // leaves out, are reached as well.
        for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Applies Unity's serialization rule: a field counts if it is public and not
                // marked NonSerialized, or if it is private with SerializeField.
                if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                // References set before Wire is called are kept; Unity's != also treats a
                // destroyed object as null, so that field is filled again.
                if (f.GetValue(component) is UnityEngine.Object o && o != null) continue;
                if (f.FieldType == typeof(GameObject))
                {
                    f.SetValue(component, Child(component, f.Name, null).gameObject);
                }
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    // A Transform cannot be added as a component, so the child's own transform is
                    // used.
                    var c = f.FieldType == typeof(Transform) ? Child(component, f.Name, null).transform : Child(component, f.Name, f.FieldType);
                    f.SetValue(component, c);
                    // With the default depth of 2 the wiring reaches three levels: the component,
                    // its wired MonoBehaviours, and theirs.
                    if (depth > 0 && c is MonoBehaviour) Wire(c, depth - 1);
                }
            }
        }
        return component;
    }

    static Component Child(Component parent, string name, Type type)
    {
        var go = type == null ? new GameObject(name) : new GameObject(name, type);
        go.transform.SetParent(parent.transform);
        // A DisableableButton child also gets a CanvasGroup and a Button, the same pair the
        // popup's upgrade button carries.
        if (type == typeof(DisableableButton)) { go.AddComponent<CanvasGroup>(); go.AddComponent<Button>(); }
        return type == null ? go.transform : go.GetComponent(type);
    }

    /// <summary>A prefab holding one wired component.</summary>
    public static GameObject Prefab<T>(string name) where T : Component
    {
        var prefab = EngineLoop.CreatePrefab(name);
        // The component is wired to the default depth before the prefab is returned.
        Wire(prefab.AddComponent<T>());
        return prefab;
    }
}

/// <summary>Job 14: skills — cards (tokens), upgrades through the skills panel and its upgrade popup, unlocking.</summary>
public class Job14_SkillsTests
{
    static PassiveSkillsPanelHandler Panel(Skill skill)
    {
        PassiveSkillsPanelHandler panel = null;
        EngineLoop.Batch(() =>
        {
            var topBar = new GameObject("TopBar", typeof(TopBarHandler), typeof(XpToTopbarTransportHandler));
            var bar = JdPanel.Wire(topBar.GetComponent<TopBarHandler>());
            // The hint object was created by Wire, so the Text is added under it afterwards.
            new GameObject("Text", typeof(Text)).transform.SetParent(bar.loginToFacebookHint.transform);
            var transport = topBar.GetComponent<XpToTopbarTransportHandler>();
            // Fields set before Wire runs are kept, because Wire fills only unset references.
            transport.FlyingXpsPrefab = JdPanel.Prefab<ResourceFlyToTargetInMenuHandler>("FlyingXps");
            JdPanel.Wire(transport);

            var go = new GameObject("SkillsPanel", typeof(RectTransform));
            var buttons = new GameObject("Buttons", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            buttons.transform.SetParent(go.transform);
            new GameObject("Scroll", typeof(ScrollRect)).transform.SetParent(go.transform);
            panel = go.AddComponent<PassiveSkillsPanelHandler>();
            panel.DisplayedSkills = new List<Skill> { skill };
            // The template sits under the layout group's object, where buttons for the displayed
            // skills are expected to appear.
            panel.ButtonTemplate = new GameObject("SkillButton", typeof(RectTransform), typeof(SkillButtonHandler)).GetComponent<SkillButtonHandler>();
            panel.ButtonTemplate.transform.SetParent(buttons.transform);
            JdPanel.Wire(panel.ButtonTemplate);
            panel.Skills3dManager = new GameObject("Skills3D", typeof(Skills3DPreviewManager)).GetComponent<Skills3DPreviewManager>();
            panel.Skills3dManager.Skills3DPrefab = JdPanel.Prefab<Skills3DPreview>("Skills3DPreview");
            JdPanel.Wire(panel.Skills3dManager);

            var popupGo = new GameObject("SkillUpgradePopup");
            // The popup starts inactive; the panel's upgrade click is the step that brings it up.
            popupGo.SetActive(false);
            popupGo.transform.SetParent(go.transform);
            var popup = popupGo.AddComponent<SkillUpgradePopup>();
            popup.SkillCardPrefab = JdPanel.Prefab<SkillCardHandler>("SkillCard");
            popup.UpgradeButton = new GameObject("UpgradeButton", typeof(DisableableButton), typeof(DelayedButton), typeof(CanvasGroup)).GetComponent<DisableableButton>();
            popup.UpgradeButton.transform.SetParent(popupGo.transform);
            JdPanel.Wire(popup);
            // The max-level indicator was created by Wire(popup), so its Text is added afterwards.
            new GameObject("Text", typeof(Text)).transform.SetParent(popup.MaxLevelSkillIndicator.transform);
            panel.SkillUpgradePopup = popup;
            // The panel is wired last, so only the references still unset after the steps above
            // get new objects.
            JdPanel.Wire(panel);
        });
        // Two frames let the new components run their first frames before the test uses the panel.
        EngineLoop.RunFrames(2);
        return panel;
    }

    [Fact]
    public void SkillUpgradedFromThePanelSpendsTokensAndCoinsAndRaisesItsLevel()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var skill = GameData.Instance.getSkills().PassiveIncreasedHealth;
        var prices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(skill.UpgradePrices);
        // Level 0's entries are the cost of going from level 0 to level 1.
        int needed = prices.getRequiredTokensAtLevel(0), price = prices.getPriceAtLevel(0);
        Assert.True(needed > 0 && price > 0);
        // One token more than needed: if 5 are needed, 6 are added and 1 remains after the
        // upgrade.
        GameData.Instance.addTokens(skill.Id, needed + 1);
        // The added coins cover the price whatever the new profile already holds.
        GameData.Instance.addCoins(price, "Test");
        int coins = GameData.Instance.getCoins(), xp = GameData.Instance.getPlayerXp();
        var panel = Panel(skill);
        // The notification is visible because both tokens and coins are enough.
        Assert.True(panel.UpgradeNotification.activeSelf);

        panel.UpgradeButtonClicked();
        EngineLoop.RunFrames(1);
        // The upgrade runs only from the popup's button, one frame after the panel opened the
        // popup.
        panel.SkillUpgradePopup.UpgradeSkillClicked();
        EngineLoop.RunFrames(2);

        Assert.Equal(1, GameData.Instance.getSkillLevel(skill.Id));
        Assert.Equal(1, GameData.Instance.getTokenCount(skill.Id));
        Assert.Equal(coins - price, GameData.Instance.getCoins());
        // Either the XP went up, or it crossed into a new level, where an XP-only check could
        // fail.
        Assert.True(GameData.Instance.getPlayerXp() > xp || GameData.Instance.getPlayerLevel() > 1);
        Assert.False(panel.UpgradeNotification.activeSelf); // one token left: not enough for the next level
        Assert.False(skill.CanSkillBeUpgraded());
    }

    [Fact]
    public void UpgradeWithoutEnoughCoinsChangesNothing()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var skill = GameData.Instance.getSkills().PassiveIncreasedHealth;
        var prices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(skill.UpgradePrices);
        GameData.Instance.addTokens(skill.Id, prices.getRequiredTokensAtLevel(0));
        // Spending the whole balance first means the account ends up exactly one coin short of the
        // price.
        GameData.Instance.spendCoins(GameData.Instance.getCoins());
        GameData.Instance.addCoins(prices.getPriceAtLevel(0) - 1, "Test");
        var panel = Panel(skill);

        panel.UpgradeButtonClicked();
        EngineLoop.RunFrames(1);
        panel.SkillUpgradePopup.UpgradeSkillClicked();
        EngineLoop.RunFrames(2);

        Assert.Equal(0, GameData.Instance.getSkillLevel(skill.Id));
        Assert.Equal(prices.getRequiredTokensAtLevel(0), GameData.Instance.getTokenCount(skill.Id));
        Assert.Equal(prices.getPriceAtLevel(0) - 1, GameData.Instance.getCoins());
    }

    [Fact]
    public void LockedSkillIsUnlockedFromThePanelOnlyWithEnoughCoins()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var skill = GameData.Instance.getSkills().PassiveLifeLeech;
        int requirement = skill.LevelRequirement, cost = skill.BuyCost;
        string currency = skill.BuyCurrency;
        try
        {
            // These fields belong to the shared skill object, which is why the finally block
            // restores them for later tests.
            skill.LevelRequirement = 50; skill.BuyCost = 300; skill.BuyCurrency = "SC";
            GameData.Instance.spendCoins(GameData.Instance.getCoins());
            // 299 coins is one short of the 300 cost.
            GameData.Instance.addCoins(299, "Test");
            var panel = Panel(skill);
            Assert.True(panel.LockedSkillPanel.activeSelf);
            Assert.True(panel.UnlockButton.activeSelf);

            panel.UnlockSkillClicked();
            Assert.True(skill.IsLocked());
            // The failed unlock spends nothing.
            Assert.Equal(299, GameData.Instance.getCoins());

            GameData.Instance.addCoins(1, "Test");
            panel.UnlockSkillClicked();
            Assert.False(skill.IsLocked());
            // With exactly 300, the unlock spends the whole balance, leaving 0.
            Assert.Equal(0, GameData.Instance.getCoins());
            Assert.False(panel.LockedSkillPanel.activeSelf);
            Assert.Contains(skill.Id, GameData.Instance.GetBoughtSkillsIds());
        }
        finally { skill.LevelRequirement = requirement; skill.BuyCost = cost; skill.BuyCurrency = currency; }
    }

    /// <summary>The turret skill's prefab (SkillConfig: Prefabs/Skills/Turret) and its gun's bullet.</summary>
    internal static void RegisterTurret()
    {
        // The turret's bullet is friendly, so it harms the hostile enemy.
        Job08_WeaponsTests.Bullet("TurretBullet", HealthType.TYPE_FRIENDLY);
        var turret = EngineLoop.CreatePrefab("Turret");
        turret.AddComponent<BoxCollider>();
        var health = turret.AddComponent<HealthHandler>();
        health.type = HealthType.TYPE_FRIENDLY;
        health.healthBase = 100;
        health.healthBarRoot = new GameObject("HealthBar");
        health.healthBarRoot.transform.SetParent(turret.transform);
        // The fill image is a child of the health bar root.
        health.healthbar = GameScene.Child<Image>(health.healthBarRoot, "Fill");
        var head = new GameObject("Head").transform;
        head.SetParent(turret.transform, false);
        head.localPosition = new Vector3(0, 1, 0);
        var gun = turret.AddComponent<ShootingHandler>();
        gun.weaponId = WeaponIds.WEAPON_TURRET_BASIC;
        gun.damageBase = 1;
        gun.keepRotated = true;
        gun.maxAngleDelta = 720;
        // The head both turns toward targets and spawns the bullets, one unit above the base.
        gun.rotatedTransform = gun.bulletSpawn = head;
        turret.AddComponent<TurretAI>().targetType = HealthType.TYPE_HOSTILE;
        turret.AddComponent<PlayerSpawned>();
        Resources.Register("Prefabs/Skills/Turret", turret);
    }

    [Fact]
    public void TurretPlacedByTheTurretSkillShootsAnEnemy()
    {
        GameScene.Build(assets: () =>
        {
            // The skill is put in slot 0 during the assets step, before the level fills its skill
            // slots.
            GameData.Instance.setActiveSkill(0, SkillIds.PLAYER_SKILL_TURRET_BASIC);
            RegisterTurret();
        });
        // Skip(1) leaves out the first enum value.
        Assert.All(Enum.GetValues<SkillIds>().Skip(1), id => Assert.NotNull(ListConfig<SkillSpecs, SkillIds>.getSpecs(id))); // every skill the game names
        var enemy = GameScene.Unit("Enemy", HealthType.TYPE_HOSTILE, 1000, new Vector3(0, 0, 6));
        // The collider's centre is raised one unit to the height of the turret's head, where its
        // bullets leave from.
        enemy.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 1, 0);
        var slot = GameScene.Child<SkillSlot>(GameScene.Level.skillSlotsBase, "Slot0");
        // Fills the slots from the active skills, so Slot0 holds the turret skill.
        GameScene.Level.populatePlayerSkills();

        // Activating the slot places the turret, which then has up to 90 frames to hit.
        slot.activated();
        EngineLoop.RunUntil(() => enemy.getHealth() < 1000, 90);
        Assert.True(UnityEngine.Object.FindObjectOfType<TurretAI>().gameObject.activeInHierarchy);
        // Precision 3 compares the damage to three decimal places.
        Assert.Equal(10f, 1000 - enemy.getHealth(), 3); // one bullet of the turret's gun
    }

    [Fact]
    public void AnOrbitalStrikeBeamStartsItsImpactAgainWithinASecondOfItsLastExplosion()
    {
        GameScene.Build();
        // The beam effect needs a CameraMain on the main camera.
        Camera.main.gameObject.AddComponent<CameraMain>();
        VFX_laserBeamSize beam = null;
        EngineLoop.Batch(() =>
        {
            var go = new GameObject("OrbitalStrikeEffect");
            beam = go.AddComponent<VFX_laserBeamSize>();
            beam.laserBeamEffect = GameScene.Child<ParticleSystem>(go, "Beam");
            beam.shootEffect = GameScene.Child<ParticleSystem>(go, "Shoot");
            beam.burnGround = GameScene.Child<ParticleSystem>(go, "BurnGround");
            beam.spikes = GameScene.Child<ParticleSystem>(go, "Spikes");
            beam.impact = GameScene.Child<ParticleSystem>(go, "Impact");
            beam.impactSmall = GameScene.Child<ParticleSystem>(go, "ImpactSmall");
            beam.explosion = GameScene.Child<ParticleSystem>(go, "Explosion");
        });

        // strikes half a second apart, each narrowing the beam to its impact 0.4 s later
        for (int strike = 0; strike < 3; strike++)
        {
            // The explosion is hidden before each strike, so finding it active afterwards proves
            // that this strike turned it on again.
            beam.explosion.gameObject.SetActive(false);
            beam.setRadiusOfEffect(0.4f, 0.4f);
            // Fifteen frames span the half second between strikes and include the 0.4 s delay
            // before the impact.
            EngineLoop.RunFrames(15);
            Assert.True(beam.explosion.gameObject.activeSelf, "strike " + strike);
        }
        Assert.Empty(GameScene.Faults());
    }
}
