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
}
