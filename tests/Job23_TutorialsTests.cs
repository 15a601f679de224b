using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job23_TutorialsTests
{
    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The menu's tutorial layer: fade, hint with its typewriter, and the hand with its cameras.</summary>
    static TutorialManager TutorialLayer(GameObject canvas)
    {
        var root = Child(canvas, "TutorialManager");
        root.SetActive(false);
        var manager = root.AddComponent<TutorialManager>();
        manager.BackgroundFade = Child(root, "Fade", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        manager.BackgroundFade.gameObject.SetActive(false);
        manager.TutorialHint = Child(root, "Hint", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        Child(manager.TutorialHint.gameObject, "Text", typeof(RectTransform), typeof(Text), typeof(Typewriter));
        var hand = Child(root, "Hand").AddComponent<TutorialHandHandler>();
        hand.uiCamera = Child(root, "UiCamera", typeof(Camera)).GetComponent<Camera>();
        hand.handCam = Child(root, "HandCamera", typeof(Camera)).GetComponent<Camera>();
        hand.handRoot = Child(hand.gameObject, "HandRoot");
        hand.handModel = Child(hand.handRoot, "HandModel");
        hand.gameObject.SetActive(false);
        manager.TutorialHandHandler = hand;
        root.SetActive(true);
        return manager;
    }

    [Fact]
    public void ChestTutorialDimsTheMenuPointsAtContinueAndEndsOnTheClick()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var manager = TutorialLayer(canvas);
        var cont = Child(canvas, "ContinueButton", typeof(RectTransform), typeof(Image), typeof(Button));

        var tutorial = Child(canvas, "TutorialChestOpening");
        tutorial.SetActive(false);
        tutorial.AddComponent<TutorialChestOpening>().ContinueButton = cont;
        tutorial.SetActive(true);
        EngineLoop.RunFrames(2);

        Assert.True(manager.BackgroundFade.gameObject.activeSelf);
        Assert.True(cont.GetComponent<Canvas>().overrideSorting);
        Assert.NotNull(cont.GetComponent<GraphicRaycaster>());
        Assert.False(manager.TutorialHandHandler.gameObject.activeSelf);
        EngineLoop.RunFrames(75);
        Assert.True(manager.TutorialHandHandler.gameObject.activeSelf);

        cont.GetComponent<Button>().onClick.Invoke();
        Assert.False(manager.BackgroundFade.gameObject.activeSelf);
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

        manager.FadeBackgroundIn();
        manager.HighlightUIElement(button);
        EngineLoop.RunFrames(90);
        Assert.Equal(0.7f, manager.BackgroundFade.color.a, 2);

        manager.RemoveAllUIElementsFromHightlight();
        EngineLoop.RunFrames(1);
        Assert.Null(button.GetComponent<Canvas>());
        Assert.Null(button.GetComponent<GraphicRaycaster>());
    }

    /// <summary>The Game scene's tutorial parts over a built level: the skill slots, the robot buddy
    /// with its speech text, the talking-head bar, the joystick arrow and the objectives tracker.</summary>
    static InGameTutorial BuildInGameTutorial(out GameObject robot)
    {
        InGameTutorial tutorial = null;
        GameObject buddy = null;
        EngineLoop.Batch(() =>
        {
            for (int i = 0; i < 3; i++)
                Child(GameScene.Level.skillSlotsBase, "Slot" + i, typeof(RectTransform), typeof(Button)).AddComponent<SkillSlot>().skillIndex = i;
            buddy = new GameObject("RobotFriend(Clone)") { tag = "RobotFriend" };
            buddy.transform.position = new Vector3(2, 0, 0);
            buddy.AddComponent<Rigidbody>();
            buddy.AddComponent<BoxCollider>();
            var health = buddy.AddComponent<HealthHandler>();
            health.type = HealthType.TYPE_FRIENDLY;
            health.healthBase = 100;
            buddy.AddComponent<TargetChaseHandler>();
            buddy.AddComponent<MeleeHandler>();
            var text = buddy.AddComponent<IngameTextHandler>();
            text.targetText = new GameObject("RobotText", typeof(RectTransform)).AddComponent<Text>();
            text.textBase = new GameObject("RobotTextBase", typeof(RectTransform)).GetComponent<RectTransform>();
            buddy.AddComponent<RobotFriendController>();

            var hud = new GameObject("Hud", typeof(RectTransform), typeof(Canvas));
            var portraits = Child(hud, "TalkingPortraits").AddComponent<TalkingPortraits>();
            portraits.BottomStripe = Child(portraits.gameObject, "Bottom", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.TopStripe = Child(portraits.gameObject, "Top", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            portraits.BottomFadeText = Child(portraits.gameObject, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            var go = Child(hud, "InGameTutorial");
            tutorial = go.AddComponent<InGameTutorial>();
            tutorial.talkingPortraits = portraits;
            tutorial.joystick = Child(hud, "Joystick", typeof(RectTransform));
            tutorial.joystickTutorialArrow = Child(hud, "JoystickArrow", typeof(RectTransform));
            tutorial.joystickTutorialArrow.SetActive(false);
            tutorial.attackButton = Child(hud, "AttackButton", typeof(RectTransform), typeof(Button));
            tutorial.pauseButton = Child(hud, "Pause", typeof(RectTransform)).AddComponent<DelayedButton>();
            tutorial.objectivesTracker = Child(hud, "ObjectivesTracker", typeof(RectTransform)).GetComponent<RectTransform>();
            tutorial.cameraScript = Object.FindObjectOfType<CameraFollow>();
        });
        robot = buddy;
        return tutorial;
    }

    [Fact]
    public void FirstLevelTutorialAsksToMoveAndOnTheFirstStepsPointsTheWay()
    {
        GameScene.Build(landPlayer: true);
        Assert.False(GameData.Instance.tutorialFirstGameplayCompleted);
        var tutorial = BuildInGameTutorial(out var robot);
        var robotText = robot.GetComponent<IngameTextHandler>().targetText;

        // once the buddy and the landed pioneer are there: the talking head asks to move the stick
        Assert.True(EngineLoop.RunUntil(() => tutorial.joystickTutorialArrow.activeSelf, 120));
        Assert.Equal(Localizer.text("TUTORIAL_MOVE_STICK"), tutorial.talkingPortraits.BottomFadeText.text);
        Assert.False(LevelController.Instance.getSlot(0).gameObject.activeSelf); // skills come later
        Assert.Equal(500f, tutorial.objectivesTracker.anchoredPosition.x); // the tracker waits off screen
        EngineLoop.RunFrames(30);
        Assert.True(tutorial.joystickTutorialArrow.activeSelf); // standing still keeps the step

        GameScene.Player.transform.position += new Vector3(2, 0, 0);
        Assert.True(EngineLoop.RunUntil(() => robotText.text == Localizer.text("TUTORIAL_FOLLOW_ARROW"), 10));
        Assert.False(tutorial.joystickTutorialArrow.activeSelf);
        Assert.Empty(GameScene.Faults());
    }
}
