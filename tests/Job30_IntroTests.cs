/*
 * Checks the intro and cutscene presentation. The intro ship scene types its texts and then skips
 * to the first game level, and a Typewriter with a confirm button stops at each sentence end. The
 * cutscene controller and talking-portrait stripes show and hide objects over time. The IntroScene
 * and Cutscene builders wire fields while the root object is inactive and activate it last. Time
 * advances only through EngineLoop.RunFrames and RunUntil, each with a frame limit, and session
 * state is read from GameData.Instance after GameRun.Start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Job30_IntroTests
{
    [Fact]
    public void IntroTypesItsTextsAndADoubleTapSkipsToTheFirstLevel()
    {
        // GameRun.Start returns the starting scene's name, which must be Intro for a fresh run.
        Assert.Equal("Intro", GameRun.Start());
        var intro = IntroScene();
        var typewriter = intro.introTypewriter;

        // The first sentence must be shown in full within 300 frames while the typewriter is still
        // not ready, since a second sentence follows.
        Assert.True(EngineLoop.RunUntil(() => typewriter.targetText.text == "The colony ships left Earth.", 300));
        Assert.False(typewriter.isReady());
        // Once the second sentence appears, the first is expected to sit as a single entry in
        // AllIntroTexts that holds that text and has its own Typewriter disabled.
        Assert.True(EngineLoop.RunUntil(() => typewriter.getText() == "One of them never arrived.", 300));
        Assert.Single(intro.AllIntroTexts);
        Assert.Equal("The colony ships left Earth.", intro.AllIntroTexts[0].GetComponent<Text>().text);
        Assert.False(intro.AllIntroTexts[0].GetComponent<Typewriter>().enabled);

        // The first skipIntro shows the skip hint. A second call five frames later leaves the
        // scene as Intro at that moment, and after 30 more frames a third call finds the hint
        // hidden.
        intro.skipIntro();
        Assert.True(intro.skipIntroText.gameObject.activeSelf);
        EngineLoop.RunFrames(5);
        intro.skipIntro();
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);
        EngineLoop.RunFrames(30);
        intro.skipIntro();
        Assert.False(intro.skipIntroText.gameObject.activeSelf);

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 300));
        Assert.Equal(0, GameData.Instance.getSessionLevel());
        // Queued and sent events are joined, so the check holds whether or not the tutorial event
        // has already been flushed.
        Assert.Contains(SwrveComponent.Instance.SDK.QueuedEvents.Concat(SwrveComponent.Instance.SDK.SentEvents),
            e => e.Name == "tutorial.startTutorial");
    }

    [Fact]
    public void TypewriterWithAConfirmButtonPausesAtEachSentenceEnd()
    {
        GameRun.Start();
        var go = new GameObject("Dialog", typeof(Text));
        go.SetActive(false);
        var typewriter = go.AddComponent<Typewriter>();
        typewriter.targetText = go.GetComponent<Text>();
        typewriter.confirmButton = new GameObject("Confirm", typeof(Image)).AddComponent<Button>();
        go.SetActive(true);
        bool done = false;
        typewriter.onCompletionEnded = () => done = true;
        // With a confirm button set, "Hello there. Go now!" is expected to stop at "Hello there."
        // within 60 frames and show the button.
        typewriter.setText("Hello there. Go now!");

        EngineLoop.RunFrames(60);
        Assert.Equal("Hello there.", typewriter.targetText.text);
        Assert.True(typewriter.confirmButton.gameObject.activeSelf);

        typewriter.confirmButton.onClick.Invoke();
        EngineLoop.RunFrames(1);
        // Both the button's onClick and a direct confirmed() call are made. Right after them the
        // full text is shown, and two frames later the completion callback has run, the typewriter
        // is ready and the button is hidden.
        typewriter.confirmed();
        Assert.Equal("Hello there. Go now!", typewriter.targetText.text);
        EngineLoop.RunFrames(2);
        Assert.True(done);
        Assert.True(typewriter.isReady());
        Assert.False(typewriter.confirmButton.gameObject.activeSelf);
    }

    [Fact]
    public void LevelTwoCutsceneHidesTheHudUntilTheGameStartsAndPortraitStripesFadeInAndOut()
    {
        GameRun.Start();
        // Session level 2 is expected to start the cutscene; level 1, set further down, is
        // expected not to.
        GameData.Instance.setSessionDataForLevel(2, GameData.Instance.getCampaign().GetFirstMission());
        GameObject shown = new GameObject("Hud"), hidden = new GameObject("Joystick");
        hidden.SetActive(false);
        // Activation is expected to add exactly one child under the controller and report a
        // playing cutscene at once.
        var cutscene = Cutscene(shown, hidden);
        Assert.True(cutscene.isCutScenPlaying());
        Assert.Equal(1, cutscene.transform.childCount);
        EngineLoop.RunFrames(2);
        Assert.False(shown.activeSelf);
        Assert.True(cutscene.cutscenePanel.activeSelf);
        Assert.True(cutscene.topStripe.activeSelf);
        // After two frames the HUD object is hidden, the panel and top stripe are shown, and the
        // top stripe sits at y = -45.
        Assert.Equal(-45f, cutscene.topStripe.GetComponent<RectTransform>().anchoredPosition.y, 2);

        // startGame ends the cutscene and shows the beacon. Each hidden object gets back its
        // earlier state (Hud active, Joystick still inactive), and both stripes are gone 30 frames
        // later.
        cutscene.startGame();
        Assert.False(cutscene.isCutScenPlaying());
        Assert.True(cutscene.playerBeacon.activeSelf);
        Assert.True(shown.activeSelf);
        Assert.False(hidden.activeSelf);
        EngineLoop.RunFrames(30);
        Assert.False(cutscene.topStripe.activeSelf);
        Assert.False(cutscene.bottomStripe.activeSelf);

        GameData.Instance.setSessionDataForLevel(1, GameData.Instance.getCampaign().GetFirstMission());
        Assert.False(Cutscene(new GameObject("Hud2"), new GameObject("Joystick2")).isCutScenPlaying());

        var portraits = new GameObject("Portraits");
        portraits.SetActive(false);
        var talking = portraits.AddComponent<TalkingPortraits>();
        talking.TopStripe = new GameObject("Top", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        talking.BottomStripe = new GameObject("Bottom", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        talking.BottomFadeText = new GameObject("Caption", typeof(Text)).GetComponent<Text>();
        portraits.SetActive(true);
        talking.SetText("Xeldar: Hello");
        talking.ShowTalkingHead();
        EngineLoop.RunFrames(30);
        // SetText followed by ShowTalkingHead brings the top stripe to alpha 1 within 30 frames
        // and puts the text on the caption.
        Assert.Equal(1f, talking.TopStripe.alpha, 2);
        Assert.Equal("Xeldar: Hello", talking.BottomFadeText.text);
        talking.HideTalkingHead(0.5f);
        EngineLoop.RunFrames(10);
        // Showing again ten frames into a 0.5 second hide is expected to win, so the top stripe is
        // still active 60 frames later. A later hide left to run leaves the bottom stripe at alpha
        // 0 and the top stripe inactive.
        talking.ShowTalkingHead();
        EngineLoop.RunFrames(60);
        Assert.True(talking.TopStripe.gameObject.activeSelf);
        talking.HideTalkingHead(0.5f);
        EngineLoop.RunFrames(60);
        Assert.Equal(0f, talking.BottomStripe.alpha, 2);
        Assert.False(talking.TopStripe.gameObject.activeSelf);
    }

    /// <summary>
    /// Points the controller at one cutscene resource path. The two given objects go into
    /// objectsToHide, so a test can see which active state each gets back. The panel and beacon
    /// start inactive.
    /// </summary>
    static CutsceneController Cutscene(GameObject shown, GameObject hidden)
    {
        var go = new GameObject("CutsceneController");
        go.SetActive(false);
        var cutscene = go.AddComponent<CutsceneController>();
        cutscene.cutscenesPath = new[] { "Cutscenes/Cutscene02" };
        cutscene.cutscenePanel = new GameObject("CutscenePanel");
        cutscene.cutscenePanel.SetActive(false);
        cutscene.topStripe = new GameObject("TopStripe", typeof(RectTransform), typeof(Image));
        cutscene.bottomStripe = new GameObject("BottomStripe", typeof(RectTransform), typeof(Image));
        cutscene.objectsToHide = new[] { shown, hidden };
        cutscene.playerBeacon = new GameObject("PlayerBeacon");
        cutscene.playerBeacon.SetActive(false);
        go.SetActive(true);
        return cutscene;
    }

    /// <summary>
    /// Only the ship's object is built inactive while wired. The beacon effect comes from
    /// EngineLoop.CreatePrefab, and AllIntroTexts starts empty so the intro fills it.
    /// </summary>
    static IntroShipController IntroScene()
    {
        var text = new GameObject("IntroText", typeof(Text));
        var typewriter = text.AddComponent<Typewriter>();
        typewriter.targetText = text.GetComponent<Text>();
        var ship = new GameObject("IntroShip", typeof(Animator));
        ship.SetActive(false);
        var intro = ship.AddComponent<IntroShipController>();
        intro.ParentObj = new GameObject("Planet");
        intro.beaconEffect = EngineLoop.CreatePrefab("Beacon");
        intro.Fader = new GameObject("Fader", typeof(Image));
        intro.introTypewriter = typewriter;
        intro.AllIntroTexts = new List<GameObject>();
        intro.skipIntroText = new GameObject("SkipIntro", typeof(Text)).GetComponent<Text>();
        ship.SetActive(true);
        return intro;
    }
}
