/*
 * Tests for the menu's tutorial layer (fade, highlight and pointing hand), the chest-opening
 * tutorial, the first mission's in-game tutorial and the base-building tutorial. Helpers build
 * small scene hierarchies with Child. Where a component's startup needs its fields, its object is
 * kept inactive while the fields are set and then switched on, because Unity does not run Awake or
 * OnEnable on an inactive object. The long mission test drives the player with Walk and then waits
 * on timeScale, enemy counts and the buddy's speech text to follow each step.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts its own run on a fresh profile folder, so no tutorial flag or progress carries
/// over from another test.
/// </summary>
public class Job23_TutorialsTests
{
    /// <summary>
    /// Creates a named object with the given component types under parent and returns it, so one
    /// call builds one node of a UI or scene tree.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        // Passing false keeps the new object's local position, rotation and scale as created
        // instead of keeping its world pose, so children sit at their parent's origin.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The menu's tutorial layer: fade, hint with its typewriter, and the hand with its cameras.</summary>
    static TutorialManager TutorialLayer(GameObject canvas)
    {
        var root = Child(canvas, "TutorialManager");
        // Kept inactive until the fields below are set, so TutorialManager's Awake and OnEnable
        // only run once the fade, hint and hand are assigned.
        root.SetActive(false);
        var manager = root.AddComponent<TutorialManager>();
        manager.BackgroundFade = Child(root, "Fade", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // The fade starts hidden; the chest test checks that the tutorial switches it on.
        manager.BackgroundFade.gameObject.SetActive(false);
        manager.TutorialHint = Child(root, "Hint", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // The hint's text is not assigned to any field. It sits as a child named Text that carries
        // the Typewriter.
        Child(manager.TutorialHint.gameObject, "Text", typeof(RectTransform), typeof(Text), typeof(Typewriter));
        manager.TutorialHandHandler = Hand(root);
        root.SetActive(true);
        return manager;
    }

    /// <summary>The pointing hand with its cameras, hidden until a tutorial shows it.</summary>
    static TutorialHandHandler Hand(GameObject parent)
    {
        // The hand object is built while active. It is switched off only at the end, so its child
        // cameras and roots already exist when it later becomes visible.
        var hand = Child(parent, "Hand").AddComponent<TutorialHandHandler>();
        hand.uiCamera = Child(parent, "UiCamera", typeof(Camera)).GetComponent<Camera>();
        hand.handCam = Child(parent, "HandCamera", typeof(Camera)).GetComponent<Camera>();
        // handModel sits under handRoot, which sits under the hand, so moving or hiding handRoot
        // also carries the model.
        hand.handRoot = Child(hand.gameObject, "HandRoot");
        hand.handModel = Child(hand.handRoot, "HandModel");
        // Hidden from the start; the chest test expects it to stay hidden for the first frames and
        // appear only later.
        hand.gameObject.SetActive(false);
        return hand;
    }

    [Fact]
    public void ChestTutorialDimsTheMenuPointsAtContinueAndEndsOnTheClick()
    {
        // A new profile folder gives a first-time player, so the chest tutorial has not yet been
        // seen.
        GameRun.Start(GameRun.NewProfileFolder());
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var manager = TutorialLayer(canvas);
        var cont = Child(canvas, "ContinueButton", typeof(RectTransform), typeof(Image), typeof(Button));

        var tutorial = Child(canvas, "TutorialChestOpening");
        // Inactive while ContinueButton is set, so TutorialChestOpening starts with the button
        // already known.
        tutorial.SetActive(false);
        tutorial.AddComponent<TutorialChestOpening>().ContinueButton = cont;
        tutorial.SetActive(true);
        // Two frames give the tutorial's startup time to run before the checks.
        EngineLoop.RunFrames(2);

        Assert.True(manager.BackgroundFade.gameObject.activeSelf);
        // The continue button gets its own Canvas with overrideSorting, so it can be sorted apart
        // from the fade, and a GraphicRaycaster, so its nested canvas still receives clicks.
        Assert.True(cont.GetComponent<Canvas>().overrideSorting);
        Assert.NotNull(cont.GetComponent<GraphicRaycaster>());
        // The hand is still hidden two frames in; after 75 more frames it is shown, so it appears
        // only after a delay.
        Assert.False(manager.TutorialHandHandler.gameObject.activeSelf);
        EngineLoop.RunFrames(75);
        Assert.True(manager.TutorialHandHandler.gameObject.activeSelf);

        // The first click ends the tutorial and hides the fade.
        cont.GetComponent<Button>().onClick.Invoke();
        Assert.False(manager.BackgroundFade.gameObject.activeSelf);
        // The fade is turned back on and the button clicked again. The fade stays on, which shows
        // that the click's tutorial handling ran only once.
        manager.BackgroundFade.gameObject.SetActive(true);
        cont.GetComponent<Button>().onClick.Invoke();
        Assert.True(manager.BackgroundFade.gameObject.activeSelf);
    }

    [Fact]
    public void FadeDimsToSeventyPercentAndHighlightsAreRemoved()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var manager = TutorialLayer(canvas);
        var button = Child(canvas, "Button", typeof(RectTransform), typeof(Button));

        // The fade is started first and the highlight added right after; 90 frames are enough for
        // the alpha to settle.
        manager.FadeBackgroundIn();
        manager.HighlightUIElement(button);
        EngineLoop.RunFrames(90);
        // Alpha is compared to two decimal places, so any value from 0.695 to 0.705 passes.
        Assert.Equal(0.7f, manager.BackgroundFade.color.a, 2);

        manager.RemoveAllUIElementsFromHightlight();
        // Unity's Destroy takes effect at the end of the frame, so one frame is run before
        // checking that the added Canvas and GraphicRaycaster are gone.
        EngineLoop.RunFrames(1);
        Assert.Null(button.GetComponent<Canvas>());
        Assert.Null(button.GetComponent<GraphicRaycaster>());
    }

    /// <summary>The Game scene's tutorial parts over a built level: the skill slots, the robot buddy
    /// with its speech text, the talking-head bar, the hand, the joystick arrow and the objectives
    /// tracker, with the pioneer's own joystick and attack button and the beacon's warp effect.</summary>
    static InGameTutorial BuildInGameTutorial(out GameObject robot)
    {
        InGameTutorial tutorial = null;
        // A lambda cannot assign an out parameter, so the buddy is caught in this local and copied
        // to robot after the batch.
        GameObject buddy = null;
        EngineLoop.Batch(() =>
        {
            // Three slots with skillIndex 0, 1 and 2 are built; the mission test uses slot 1 for
            // the turret and slot 0 for the grenade.
            for (int i = 0; i < 3; i++)
                Child(GameScene.Level.skillSlotsBase, "Slot" + i, typeof(RectTransform), typeof(Button)).AddComponent<SkillSlot>().skillIndex = i;
            GameScene.Level.playerBeacon.warpEffect = EngineLoop.CreatePrefab("WarpEffect");
            // The name and tag are those of an instantiated robot-friend prefab.
            buddy = new GameObject("RobotFriend(Clone)") { tag = "RobotFriend" };
            // The buddy stands 2 units along x from the origin.
            buddy.transform.position = new Vector3(2, 0, 0);
            buddy.AddComponent<Rigidbody>();
            buddy.AddComponent<BoxCollider>();
            var health = buddy.AddComponent<HealthHandler>();
            // Friendly health with a base of 100.
            health.type = HealthType.TYPE_FRIENDLY;
            health.healthBase = 100;
            buddy.AddComponent<TargetChaseHandler>();
            buddy.AddComponent<MeleeHandler>();
            var text = buddy.AddComponent<IngameTextHandler>();
            // The speech text and its base are loose objects, not under the buddy. The test reads
            // targetText to follow the tutorial's steps.
            text.targetText = new GameObject("RobotText", typeof(RectTransform)).AddComponent<Text>();
            text.textBase = new GameObject("RobotTextBase", typeof(RectTransform)).GetComponent<RectTransform>();
            buddy.AddComponent<RobotFriendController>();

            var hud = new GameObject("Hud", typeof(RectTransform), typeof(Canvas));
            // The talking-head bar needs both stripes and the bottom text; the test reads
            // BottomFadeText as the on-screen prompt.
            var portraits = Child(hud, "TalkingPortraits").AddComponent<TalkingPortraits>();
            portraits.BottomStripe = Child(portraits.gameObject, "Bottom", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.TopStripe = Child(portraits.gameObject, "Top", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.BottomFadeText = Child(portraits.gameObject, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            var go = Child(hud, "InGameTutorial");
            tutorial = go.AddComponent<InGameTutorial>();
            tutorial.talkingPortraits = portraits;
            // The tutorial gets the player's own joystick and attack button, the same ones Walk
            // and the test press, so it sees the player's input.
            tutorial.joystick = GameScene.Player.GetComponent<PlayerController>().joystick;
            tutorial.joystickTutorialArrow = Child(hud, "JoystickArrow", typeof(RectTransform));
            // The arrow starts hidden; its showing marks the first step.
            tutorial.joystickTutorialArrow.SetActive(false);
            tutorial.attackButton = GameScene.Player.GetComponent<PlayerShootingHandler>().attackButton.gameObject;
            tutorial.attackButton.AddComponent<RectTransform>(); // a button of the HUD
            // The same hand builder as the menu's, under the HUD.
            tutorial.handIndicator = Hand(hud).gameObject;
            tutorial.pauseButton = Child(hud, "Pause", typeof(RectTransform)).AddComponent<DelayedButton>();
            tutorial.objectivesTracker = Child(hud, "ObjectivesTracker", typeof(RectTransform)).GetComponent<RectTransform>();
            // The camera script is taken from the built level, not created here.
            tutorial.cameraScript = Object.FindObjectOfType<CameraFollow>();
        });
        robot = buddy;
        return tutorial;
    }

    /// <summary>The nest objective's prefab as the game ships it, at the path the campaign's missions name
    /// (they hold it from the start, so it is made in place): the nest and its wreck, the circle to
    /// stand in, the progress bar and text over it, and the spawner of the nest's wave.</summary>
    internal static void MakeNest()
    {
        // The prefab object loaded from Resources is filled in directly, so later loads of this
        // path get the finished nest.
        var root = Resources.Load<GameObject>("Prefabs/Objectives/DestroyNest");
        var nest = Child(root, "OBJECTIVE_DESTROY_NEST");
        var circle = Child(nest, "Circle");
        circle.AddComponent<LineRenderer>();
        // canBeDeactivated is false on the circle.
        circle.AddComponent<ObjectiveCircle>().canBeDeactivated = false;
        var spawner = nest.AddComponent<EnemySpawner>();
        // One wave, defending the area and showing a skull icon; the mission test meets five
        // enemies once the player stands in the circle.
        spawner.numberOfWaves = 1;
        spawner.defendArea = true;
        spawner.showSkullIcon = true;
        var text = nest.AddComponent<IngameTextHandler>();
        text.targetText = Child(nest, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        text.textBase = Child(nest, "TextBase", typeof(RectTransform)).GetComponent<RectTransform>();
        var swarm = nest.AddComponent<ObjectiveDestroySwarm>();
        swarm.progressBase = Child(nest, "Progress", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        swarm.timerProgressFill = Child(swarm.progressBase.gameObject, "Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        swarm.nestPrefab = Child(nest, "Nest", typeof(MeshRenderer));
        swarm.nestColapsedPrefab = Child(nest, "NestCollapsed", typeof(MeshRenderer));
        // The collapsed nest starts hidden, to be swapped in for the nest; the test checks that
        // nestPrefab is hidden once the objective is finished.
        swarm.nestColapsedPrefab.SetActive(false);
        // The objective gives 50 experience.
        swarm.objectiveExp = 50;
    }

    /// <summary>The prefabs of the first mission: its enemies, the nest, and the grenade and turret skills
    /// that the first level equips.</summary>
    static void FirstMissionAssets()
    {
        // Slot 0 gets the grenade and slot 1 the turret, matching getSlot(0) and getSlot(1) in the
        // mission test.
        GameData.Instance.setActiveSkill(0, SkillIds.PLAYER_SKILL_GRENADE);
        GameData.Instance.setActiveSkill(1, SkillIds.PLAYER_SKILL_TURRET_BASIC);
        Job10_EnemiesTests.RegisterInfantry();
        Job08_WeaponsTests.Bullet("PlayerBullet", HealthType.TYPE_FRIENDLY);
        Job14_SkillsTests.RegisterTurret();
        MakeNest();
        Job10_EnemiesTests.RegisterDesertElite(1);
        // The grenade prefab auto-targets and blows up after a lifeTime of 1, dealing 100 damage
        // within radius 5, and only to hostile health.
        var grenade = EngineLoop.CreatePrefab("Grenade");
        grenade.AddComponent<PlayerSpawned>().autoTargeting = true;
        var blast = grenade.AddComponent<SelfExploder>();
        blast.lifeTime = 1;
        blast.damageBase = 100;
        blast.dmgRadius = 5;
        blast.targetTypes = new[] { HealthType.TYPE_HOSTILE };
        // Registered at the path the grenade skill loads it from.
        Resources.Register("Prefabs/Skills/Grenade", grenade);
    }

    /// <summary>Drags the joystick towards the goal until the pioneer is within reach of it (or until holds).</summary>
    static bool Walk(Vector3 goal, float reach, System.Func<bool> until = null)
    {
        var stick = GameScene.Player.GetComponent<PlayerController>().joystick.GetComponent<JoystickHandler>();
        // The stick is pressed once and held for the whole walk.
        stick.OnPointerDown(Vector2.zero);
        // Each step either ends the walk or drags the stick again. The walk stops after at most
        // 900 steps.
        bool done = EngineLoop.RunUntil(() =>
        {
            Vector3 way = goal - GameScene.Player.transform.position;
            // Distance is measured on the ground plane only, ignoring y. With reach 0 the check `<
            // 0` can never pass, so such a walk ends only when until holds or the limit runs out.
            if (new Vector2(way.x, way.z).magnitude < reach || (until != null && until())) return true;
            // The ground direction (x, z) becomes the stick's (x, y), is turned 45° about the
            // screen axis and given length 100. Example: a goal straight ahead, (0, 1), becomes
            // about (-70.7, 70.7).
            stick.OnDrag(Quaternion.Euler(0, 0, 45) * new Vector3(way.x, way.z, 0).normalized * 100); // the stick is turned 45 degrees on the ground
            return false;
        }, 900);
        // Released even when the limit ran out, so the stick is never left held.
        stick.OnPointerUp(Vector2.zero);
        // True only if reach or until was met within the limit.
        return done;
    }

    /// <summary>
    /// Counts the SpiderAI objects in the scene; the test uses it as the number of living enemies.
    /// </summary>
    static int Alive() => Object.FindObjectsOfType<SpiderAI>().Length;

    [Fact]
    public void FirstMissionTutorialTakesANewPlayerThroughTheNestTheGrenadeAndTheEliteToTheWarp()
    {
        // The nest spawns 22 units ahead; the second objective spawn is at z = 60.
        var nestAt = new Vector3(0, 0, 22);
        GameScene.Build(() => GameData.Instance.getCampaign().GetChapter(1).Missions[0], 0, landPlayer: true, assets: FirstMissionAssets,
            objectiveSpawns: new[] { nestAt, new Vector3(0, 0, 60) });
        // A new profile has not yet finished the first gameplay tutorial, which the test checks is
        // set at the end.
        Assert.False(GameData.Instance.tutorialFirstGameplayCompleted);
        var tutorial = BuildInGameTutorial(out var robot);
        var robotText = robot.GetComponent<IngameTextHandler>().targetText;
        var prompt = tutorial.talkingPortraits.BottomFadeText;
        var attack = GameScene.Player.GetComponent<PlayerShootingHandler>().attackButton;
        // Objective order: 0 is the nest, 1 the elite, 2 the one finished at the warp beacon.
        var objectives = GameData.Instance.GetCurrentMission().Objectives.ConvertAll(o => o.Handler);
        var nest = Assert.IsType<ObjectiveDestroySwarm>(objectives[0]);
        var elite = Assert.IsType<ObjectiveKillElite>(objectives[1]);

        // once the buddy and the landed pioneer are there: the talking head asks to move the stick
        Assert.True(EngineLoop.RunUntil(() => tutorial.joystickTutorialArrow.activeSelf, 120));
        Assert.Equal(Localizer.text("TUTORIAL_MOVE_STICK"), prompt.text);
        Assert.False(LevelController.Instance.getSlot(0).gameObject.activeSelf); // skills come later
        Assert.Equal(500f, tutorial.objectivesTracker.anchoredPosition.x); // the tracker waits off screen
        Assert.True(nest.IsActive() && !elite.IsActive() && !objectives[2].IsActive());
        EngineLoop.RunFrames(30);
        Assert.True(tutorial.joystickTutorialArrow.activeSelf); // standing still keeps the step
        // Stopping 19 units short of the nest is enough movement to end the stick step without
        // reaching the ambush.
        Walk(nestAt, 19);
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_FOLLOW_ARROW"), 10));
        Assert.False(tutorial.joystickTutorialArrow.activeSelf);

        // on the way to the nest an ambush: the game stops until the attack button is pressed
        Assert.True(Walk(nestAt, 0, () => prompt.text == Localizer.text("TUTORIAL_HOLD_TO_SHOT")));
        // timeScale falling to 0 marks the pause; three enemies are waiting.
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0, 60));
        Assert.Equal(3, Alive());
        // Pressing attack resumes the game on the next frame. The button stays held until all
        // three are dead.
        attack.OnPointerDown(null);
        EngineLoop.RunFrames(1);
        Assert.Equal(1, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => Alive() == 0, 900));
        attack.OnPointerUp(null);

        // near the nest the turret slot shows up and the game waits for a turret
        var turret = LevelController.Instance.getSlot(1);
        // With reach 0 this walk ends only when the turret slot appears.
        Assert.True(Walk(nestAt, 0, () => turret.gameObject.activeSelf));
        Assert.Equal(Localizer.text("TUTORIAL_TAP_TO_DEPLOY_TURRET"), prompt.text);
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0, 60));
        // Tapping the slot deploys the turret and resumes play.
        turret.activated();
        EngineLoop.RunFrames(1);
        Assert.Equal(1, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_ENTER_THE_CIRCLE"), 10));

        // standing in the circle wakes the nest: its wave has to be fought off before the bomb can go down
        Walk(nestAt, 1);
        EngineLoop.RunFrames(30);
        // The nest's wave is five enemies.
        Assert.Equal(5, Alive());
        Assert.Equal(string.Empty, robotText.text); // no word of the bomb while the wave lives
        attack.OnPointerDown(null);
        Assert.True(EngineLoop.RunUntil(() => Alive() == 0, 1800));
        attack.OnPointerUp(null);
        // The player may have moved while fighting, so the walk back into the circle is repeated.
        Walk(nestAt, 1); // and stands in the circle while the bomb is planted
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_STAY_IN"), 30));
        // The planted bomb is found by its instance name.
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("bomb(Clone)") != null, 240));
        Assert.True(EngineLoop.RunUntil(() => elite.IsActive(), 120));
        Assert.True(nest.IsFinished());
        // The nest model is hidden after its destruction.
        Assert.False(nest.nestPrefab.activeSelf);

        // on the way to the elite a group for the grenade, then the elite itself
        var grenade = LevelController.Instance.getSlot(0);
        // Heading for the second spawn until the grenade slot appears.
        Assert.True(Walk(new Vector3(0, 0, 60), 0, () => grenade.gameObject.activeSelf));
        Assert.Equal(Localizer.text("TUTORIAL_USE_GRENADE"), prompt.text);
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0, 60));
        Assert.Equal(6, Alive());
        // Throwing the grenade resumes play.
        grenade.activated();
        EngineLoop.RunFrames(1);
        Assert.Equal(1, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_KILL_THE_ELITE"), 10));
        Assert.True(EngineLoop.RunUntil(() => Alive() < 4, 60)); // the blast takes most of the group
        Assert.Equal(Localizer.text("TUTORIAL_KILL_THE_ELITE"), robotText.text); // until it falls
        attack.OnPointerDown(null);
        Walk(elite.transform.parent.position, 5); // the objective rides on its elite
        Assert.True(EngineLoop.RunUntil(() => elite.IsFinished(), 1800));
        attack.OnPointerUp(null);
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_LOCATE_WARP"), 10));

        // back at the warp the mission is won and the first gameplay tutorial done
        Assert.True(objectives[2].IsActive());
        // Walks onto the beacon, within 0.3 units, or stops early once the last objective is
        // finished.
        Assert.True(Walk(GameScene.Level.playerBeacon.transform.position, 0.3f, () => objectives[2].IsFinished()));
        EngineLoop.RunFrames(30);
        // Thirty frames later the level has stopped running and is saved as completed.
        Assert.False(LevelController.Instance.gameRunning);
        Assert.True(GameData.Instance.isLevelCompleted(0));
        Assert.True(GameData.Instance.tutorialFirstGameplayCompleted);
        // No faults were logged during the whole run.
        Assert.Empty(GameScene.Faults());
    }

    [Fact]
    public void BaseTutorialOnTheShippedConfigTakesTheSwipeAndPointsTheCameraAtAStandardSlot()
    {
        var controller = Job22_BaseBuildingTests.OpenBase(false);
        TalkingPortraits portraits = null;
        Camera camera = null;
        EngineLoop.Batch(() =>
        {
            var level = new GameObject("LevelController");
            // The LevelController is disabled before activation, so its Awake runs but its Update
            // and OnEnable do not.
            level.SetActive(false);
            level.AddComponent<LevelController>().enabled = false;
            level.SetActive(true);
            camera = new GameObject("BaseCamera").AddComponent<Camera>();
            // The base camera starts 30 units up and 20 units back.
            camera.transform.position = new Vector3(0, 30, -20);
            var hud = new GameObject("Hud", typeof(RectTransform), typeof(Canvas));
            portraits = Child(hud, "TalkingPortraits").AddComponent<TalkingPortraits>();
            portraits.BottomStripe = Child(portraits.gameObject, "Bottom", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.TopStripe = Child(portraits.gameObject, "Top", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.BottomFadeText = Child(portraits.gameObject, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            var tutorial = Child(hud, "BaseTutorial").AddComponent<BaseBuildingInGameTutorial>();
            tutorial.talkingPortraits = portraits;
            tutorial.handIndicator = Hand(hud).gameObject;
            tutorial.BaseBuildingScrollistRoot = Child(hud, "BuildingsList", typeof(BaseBuildingEnableAnimation));
            tutorial.SlideMarker0 = Child(hud, "Marker0", typeof(RectTransform)).transform;
            tutorial.SlideMarker1 = Child(hud, "Marker1", typeof(RectTransform)).transform;
            tutorial.SlideMarker2 = Child(hud, "Marker2", typeof(RectTransform)).transform;
            var swipe = camera.gameObject.AddComponent<BaseBuildingPinchToZoomAndSlideToMove>();
            // The swipe component moves this camera across the opened base's layout.
            swipe.TargetCamera = camera;
            swipe.BaseController = controller;
            tutorial.BaseBuildingPinchToZoomAndSlideToMove = swipe;
        });
        // The swipe prompt must show within 5 * 30 frames.
        Assert.True(EngineLoop.RunUntil(() => portraits.BottomFadeText.text == Localizer.text("BASETUTORIAL_HOLD_AND_SWIPE"), 5 * 30));

        // the player swipes; the camera then moves to the tutorial's standard slot (any, as the config leaves it at -1)
        Assert.Equal(-1, BaseBuildingConfig.Instance.TutorialStandardSlotId);
        try
        {
            // One finger is held at x = 100 for two frames, then moved to 150 and 200: a 100-pixel
            // swipe to the right over four frames.
            foreach (float x in new[] { 100f, 100f, 150f, 200f })
            {
                Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(x, 100) });
                EngineLoop.RunFrames(1);
            }
        }
        finally { Input.SetTouches(); }
        // After the swipe the prompt changes to tapping a building slot within 4 * 30 frames.
        Assert.True(EngineLoop.RunUntil(() => portraits.BottomFadeText.text == Localizer.text("BASETUTORIAL_TAP_BUILDING_SLOT"), 4 * 30));
        // With the configured slot at -1, any standard slot is accepted; the first one in SlotList
        // is used.
        var slot = controller.SlotList.Find(s => s.Type == BaseSlotType.SLOT_TYPE_STANDARD);
        // The camera's x equals the slot's x minus the base centre's x, to two decimals. Example:
        // a slot at x = 12 with the centre at x = 2 puts the camera at x = 10.
        Assert.Equal(slot.Position.x - BaseBuildingConfig.Instance.BaseCenter.x, camera.transform.position.x, 2);
    }
}
