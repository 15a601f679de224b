/*
 * Builds the game scene's player in code and drives it in three tests: joystick steering with a
 * following camera, tap-to-move controls chosen by a console command, and a health-pack skill
 * fired from the keyboard. Each test calls PioneerScene.Build first, which starts a fresh profile
 * and sets the first mission's session. Build then creates the ground, joystick, attack button,
 * the player with its components, the level controller and the camera, marks the game as running
 * and only then activates the player. The static fields are how the tests reach the objects Build
 * made, and each Build replaces them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

/// <summary>
/// The game scene's player as the player prefab and the level scene hold it, joined to the engine
/// stand-in: ground, the level controller (its game started), the pioneer with its movement,
/// shooting and health components, the on-screen joystick and the following camera.
/// </summary>
static class PioneerScene
{
    /// <summary>
    /// Each call to Build overwrites these, so the tests read only the objects from their own
    /// Build.
    /// </summary>
    public static GameObject Player, Joystick;
    public static AttackButton AttackButton;
    public static Camera Camera;

    /// <summary>
    /// FromJsonOverwrite sets only the serialized fields named in the JSON and leaves the others at
    /// their defaults; a null json skips it.
    /// </summary>
    static T Add<T>(GameObject go, string json = null) where T : Component
    {
        var c = go.AddComponent<T>();
        if (json != null) JsonUtility.FromJsonOverwrite(json, c);
        return c;
    }

    /// <summary>Starts the game, sets the first mission's session and builds the scene; runs its Starts.</summary>
    public static void Build(System.Action assets = null)
    {
        GameRun.Start(GameRun.NewProfileFolder());
        // The optional assets callback runs after the game has started but before the session is
        // set and the scene is built.
        assets?.Invoke();
        GameData.Instance.setSessionDataForLevel(0, GameData.Instance.getCampaign().GetFirstMission(), null);

        // A 200 by 200 box on the TerrainPlane layer whose top face is at y 0, so a standing
        // player stays at height 0.
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("TerrainPlane") };
        var box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(200, 1, 200); box.center = new Vector3(0, -0.5f, 0);

        // The joystick is 200 wide, and the first test expects a drag of 100 to the right, half
        // that width, to give a stick direction of length 1.
        Joystick = new GameObject("Joystick", typeof(RectTransform), typeof(Image));
        Joystick.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
        new GameObject("Inner", typeof(RectTransform), typeof(Image)).transform.SetParent(Joystick.transform, false);
        Joystick.AddComponent<JoystickHandler>();
        AttackButton = new GameObject("AttackButton", typeof(Button)).AddComponent<AttackButton>();

        EngineLoop.Batch(() =>
        {
            Player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
            Player.SetActive(false);
            var capsule = Player.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 1, 0); capsule.height = 2; capsule.radius = 0.5f;
            Player.AddComponent<Rigidbody>();
            Player.AddComponent<Animator>();
            // A friendly health handler with base health 100.
            Add<HealthHandler>(Player, "{\"type\":\"TYPE_FRIENDLY\",\"healthBase\":100}");
            Player.AddComponent<StatusEffectHandler>();
            Add<ThirdPersonCharacter>(Player, "{\"walkSpeedMultiplier\":0.1,\"sprintSpeedMultiplier\":0.2,\"m_GroundCheckDistance\":0.3}");
            var overheat = Player.AddComponent<OverheatHandler>();
            overheat.CoolingIndicator = new GameObject("CoolingIndicator").AddComponent<Image>();
            var gun = new GameObject("Gun") { tag = "Weapon" };
            gun.transform.SetParent(Player.transform, false);
            var spawn = new GameObject("BulletSpawn").transform;
            spawn.SetParent(gun.transform, false);
            // The bullet spawn sits 1 up and 0.6 forward, just outside the capsule's 0.5 radius.
            spawn.localPosition = new Vector3(0, 1, 0.6f);
            var shooting = Add<PlayerShootingHandler>(Player, "{\"isOverheatSystemAvaible\":true,\"damageBase\":1}");
            shooting.bulletSpawn = spawn;
            shooting.attackButton = AttackButton;
            var text = Add<IngameTextHandler>(Player);
            text.targetText = new GameObject("PlayerText", typeof(RectTransform)).AddComponent<Text>();
            text.textBase = new GameObject("PlayerTextBase", typeof(RectTransform)).GetComponent<RectTransform>();
            var controller = Player.AddComponent<PlayerController>();
            controller.heldGun = gun;
            controller.standaloneGun = new GameObject("StandaloneGun");
            controller.joystick = Joystick;
            var move = Add<TapToMove>(Player, "{\"maxTrackedTouches\":5,\"shootingMovementModifier\":0.5,\"sprintDragDelay\":0.3}");
            move.joystick = Joystick;

            var level = new GameObject("LevelController");
            level.SetActive(false);
            var lc = level.AddComponent<LevelController>();
            lc.enabled = false; // the level's own start-up (objectives, spawner, UI) is other jobs'
            lc.player = Player;
            level.SetActive(true);

            Camera = new GameObject("MainCamera").AddComponent<Camera>();
            // With a z offset of -12 the camera stays behind the player on z, which the first test
            // checks.
            var follow = Add<CameraFollow>(Camera.gameObject, "{\"zOffset\":-12,\"forwardOffset\":2}");
            follow.player = Player.transform;
            follow.playerObject = Player;
            move.cam = Camera;
        });
        // What LevelController.StartGame does once the level is ready.
        LevelController.Instance.gameRunning = true;
        // Activating the player last lets its components see gameRunning already true.
        Player.SetActive(true);
        // Two frames let the new components run Start.
        EngineLoop.RunFrames(2);
    }
}

/// <summary>Job 7: the joystick steers the pioneer through its movement handler, and the camera follows.</summary>
public class Job07_PlayerControlTests
{
    [Fact]
    public void JoystickDragMovesThePlayerAndTheCameraFollows()
    {
        PioneerScene.Build();
        var player = PioneerScene.Player.transform;
        var stick = PioneerScene.Joystick.GetComponent<JoystickHandler>();
        Vector3 start = player.position;
        // Ten frames with no input must leave the player exactly where it began.
        EngineLoop.RunFrames(10);
        Assert.Equal(start, player.position); // no input, no movement

        // The finger goes down on the stick's centre and drags to the right.
        stick.OnPointerDown(Vector2.zero);
        stick.OnDrag(new Vector2(100, 0));
        Assert.Equal(1f, stick.stickDirection.magnitude, 3);
        // Thirty frames of a full rightward stick.
        EngineLoop.RunFrames(30);

        // The stick is turned 45 degrees onto the ground: right on screen is +x and -z in the world.
        Vector3 moved = player.position - start;
        Assert.True(moved.x > 1f && moved.z < -1f, "moved " + moved);
        // Equal x and -z components, to one decimal, mean the walk ran along the 45 degree
        // diagonal.
        Assert.Equal(moved.x, -moved.z, 1);
        Assert.Equal(0f, player.position.y, 3);
        Assert.True(Vector3.Angle(player.forward, new Vector3(1, 0, -1)) < 5f, "faces its way " + player.forward);
        Vector3 cam = PioneerScene.Camera.transform.position;
        Assert.True(Mathf.Abs(cam.x - player.position.x) < 6f && cam.z < player.position.z, "camera at " + cam);

        // Lifting the finger stops the pioneer.
        stick.OnPointerUp(new Vector2(100, 0));
        Assert.Equal(Vector2.zero, stick.stickDirection);
        // Two frames let the pioneer come to rest, and ten more must not move it.
        EngineLoop.RunFrames(2);
        Vector3 stopped = player.position;
        EngineLoop.RunFrames(10);
        Assert.Equal(stopped, player.position);
    }

    [Fact]
    public void TapToMoveControlsChosenFromTheConsoleWalkThePlayerToTheTappedGround()
    {
        PioneerScene.Build();
        // Only this test adds an EventSystem, before the touches are fed in.
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameRun.Type("debugswitchcontrolstotype 4");
        Assert.Equal(ControlsType.CONTROLS_TAP_TO_MOVE, GameData.Instance.getControlsType());

        var player = PioneerScene.Player.transform;
        Vector3 goal = player.position + new Vector3(-3, 0, 4);
        // The tap goes on the screen point where the camera sees the goal, 3 left and 4 forward of
        // the player.
        Vector2 screen = PioneerScene.Camera.WorldToScreenPoint(goal);
        // The finally block clears the fed touches even if a frame throws, so no touch stays set
        // afterwards.
        try
        {
            Input.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Began });
            EngineLoop.RunFrames(1);
            Input.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Ended });
            EngineLoop.RunFrames(1);
        }
        finally { Input.SetTouches(); }
        var move = PioneerScene.Player.GetComponent<TapToMove>();
        Assert.True(move.hasTarget());
        // The tapped ground point is turned back into a target within 0.2 of the goal.
        Assert.True((move.movementVector.Value - goal).magnitude < 0.2f, "target " + move.movementVector);

        // Waits up to 90 iterations for the walk to finish; reaching the target clears it, and the
        // player must then stay put.
        EngineLoop.RunUntil(() => move.hasReachedTarget(), 90);
        Assert.False(move.hasTarget());
        Assert.True((player.position - goal).magnitude < 0.6f, "at " + player.position);
        Vector3 stopped = player.position;
        EngineLoop.RunFrames(5);
        Assert.Equal(stopped, player.position);
    }

    [Fact]
    public void DebugKeyATriggersTheFirstSkillSlotWhoseHealthPackHealsThePlayer()
    {
        PioneerScene.Build();
        var health = PioneerScene.Player.GetComponent<HealthHandler>();
        // The skill pools are created before the slot is set up with the health-pack specs.
        ListConfig<SkillSpecs, SkillIds>.createPools(new[] { SkillIds.PLAYER_SKILL_HEALTH_PACK }); // as the level's start does
        var slot = new GameObject("SkillSlot1", typeof(RectTransform), typeof(Button)).AddComponent<SkillSlot>();
        slot.playerHealthHandler = health;
        slot.init(ListConfig<SkillSpecs, SkillIds>.getSpecs(SkillIds.PLAYER_SKILL_HEALTH_PACK), PioneerScene.Player);
        var keys = new GameObject("KeyboardInput").AddComponent<KeyboardInput>();
        keys.skillActionNr1 = slot.GetComponent<Button>();
        // One frame lets the slot and keyboard input run Start before health is lowered to 10.
        EngineLoop.RunFrames(1);
        health.setHealth(10);
        int used = GameData.Instance.getUsedItemsCount();

        try
        {
            // Key down and key up each get their own frame.
            Input.SetKey("a", true);
            EngineLoop.RunFrames(1);
            Assert.Equal(used, GameData.Instance.getUsedItemsCount()); // the skill fires on release
            Input.SetKey("a", false);
            EngineLoop.RunFrames(1);
        }
        finally { Input.ResetAll(); }
        Assert.Equal(used + 1, GameData.Instance.getUsedItemsCount());
        float healed = 10 + 0.5f * health.getMaxHealth(); // HealIncrease level 0: 50% of max health, over 2 s
        // After ten frames the healing is under way but not done; the wait below allows up to 300
        // iterations for it to finish.
        EngineLoop.RunFrames(10);
        Assert.True(health.getHealth() > 10 && health.getHealth() < healed, "healing " + health.getHealth());
        EngineLoop.RunUntil(() => health.getHealth() >= healed - 0.01f, 300);
        Assert.Equal(healed, health.getHealth(), 1);
    }
}
