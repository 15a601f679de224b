/*
 * Exercises the ad manager from game-side calls: each test starts a game run, sets static switches
 * such as AdsStandIn.Fill or AdvertisementManager.DebugAdMode, runs engine frames, and then checks
 * rewarded-video callbacks or the per-session interstitial counter. The switches are static and
 * outlive a test, so each is reset in a finally block, together with RequestShow and
 * AudioListener.pause, so that later tests start from the same state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Job 18: rewarded videos and interstitials through the ad stand-in.</summary>
public class Job18_AdsTests
{
    [Fact]
    public void RewardedVideoWatchedToTheEndReportsSuccessThroughTheBridgeCallback()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        // Nullable so the assertions can tell a callback that never ran (null) from one that
        // reported false.
        bool? result = null;
        try
        {
            AdsStandIn.Fill = true;
            AdvertisementManager.Instance.ShowRewardedVideo(r => result = r);
            // Two frames are enough here for a filled video to finish and invoke the callback.
            EngineLoop.RunFrames(2);
        }
        finally { AdsStandIn.Fill = false; }
        Assert.True(result);
    }

    [Fact]
    public void UnfilledRewardedVideoNeverCallsBackAndBlocksRequestsForSixSeconds()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        EngineLoop.RunFrames(200); // lets an earlier test's request time out
        bool? first = null, second = null, third = null;
        AdvertisementManager.Instance.ShowRewardedVideo(r => first = r);
        // With Fill still false, this first request goes unanswered and is still pending when the
        // second request arrives 30 frames later.
        EngineLoop.RunFrames(30);
        try
        {
            AdsStandIn.Fill = true;
            AdvertisementManager.Instance.ShowRewardedVideo(r => second = r); // ignored: a request is still waiting
            EngineLoop.RunFrames(30);
            Assert.Null(first);
            Assert.Null(second);

            // 6 * 30 = 180 frames, the six seconds of the test's name, so the block on new
            // requests has lapsed before the third one.
            EngineLoop.RunFrames(6 * 30);
            AdvertisementManager.Instance.ShowRewardedVideo(r => third = r);
            EngineLoop.RunFrames(2);
        }
        finally { AdsStandIn.Fill = false; }
        Assert.True(third);
        // The first callback stays null even after the timeout: an unfilled request is dropped
        // without ever reporting false.
        Assert.Null(first);
    }

    [Fact]
    public void BackFromGameplayInterstitialShowsOnlyWhenOneIsAvailable()
    {
        GameRun.StartNewProcess();
        GameRun.Type("skiptut");
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 300);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        // Nothing loaded from the ad network: the request waits.
        var go = new GameObject("BackFromGameplayInterstitial", typeof(BackFromGameplayInterstitial));
        BackFromGameplayInterstitial.RequestShow = true;
        // Baseline of the static session counter; each check below compares against it because
        // earlier tests in the same process may already have raised it.
        int shown = AdvertisementManager.NumberOfInterstitialsShownThisSession;
        EngineLoop.RunFrames(20);
        Assert.True(BackFromGameplayInterstitial.RequestShow);
        Assert.Equal(shown, AdvertisementManager.NumberOfInterstitialsShownThisSession);
        // Destroy takes effect at the end of a frame, so one frame runs before the second
        // component is created.
        Object.Destroy(go);
        EngineLoop.RunFrames(1);

        // The game's debug ad counts as an available interstitial.
        try
        {
            AdvertisementManager.DebugAdMode = true;
            new GameObject("BackFromGameplayInterstitial", typeof(BackFromGameplayInterstitial));
            EngineLoop.RunFrames(20);
            // Showing the debug ad clears the static request flag and raises the session counter
            // by exactly one.
            Assert.False(BackFromGameplayInterstitial.RequestShow);
            Assert.Equal(shown + 1, AdvertisementManager.NumberOfInterstitialsShownThisSession);
        }
        finally
        {
            AdvertisementManager.DebugAdMode = false;
            BackFromGameplayInterstitial.RequestShow = false;
            AudioListener.pause = false;
        }
    }

    [Fact]
    public void FirstInterstitialShowsOncePerRunRightAfterTheMenuLoadsFromTheSecondSession()
    {
        string profile = GameRun.NewProfileFolder();
        GameRun.StartNewProcess(profile);
        GameRun.Type("skiptut");
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 300);
        // The private static interstitialShown is reset by reflection before each attempt, because
        // a value left true earlier in this process would suppress the interstitial no matter
        // which session it is.
        var interstitialShown = typeof(FirstInterstitial).GetField("interstitialShown", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        interstitialShown.SetValue(null, false);
        int shown = AdvertisementManager.NumberOfInterstitialsShownThisSession;
        AdvertisementManager.DebugAdMode = true;
        new GameObject("FirstInterstitial", typeof(FirstInterstitial)).GetComponent<FirstInterstitial>().MaximumTimeToShow = 30;
        EngineLoop.RunFrames(10);
        AdvertisementManager.DebugAdMode = false;
        Assert.Equal(shown, AdvertisementManager.NumberOfInterstitialsShownThisSession); // not in the first session

        // Restarting on the same profile folder makes this the second session of that profile.
        GameRun.StartNewProcess(profile);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        interstitialShown.SetValue(null, false);
        try
        {
            AdvertisementManager.DebugAdMode = true;
            new GameObject("FirstInterstitial", typeof(FirstInterstitial)).GetComponent<FirstInterstitial>().MaximumTimeToShow = 30;
            EngineLoop.RunFrames(10);
            Assert.Equal(shown + 1, AdvertisementManager.NumberOfInterstitialsShownThisSession);

            // Once per app run: a second menu spot shows nothing more.
            new GameObject("FirstInterstitial", typeof(FirstInterstitial)).GetComponent<FirstInterstitial>().MaximumTimeToShow = 30;
            EngineLoop.RunFrames(10);
            Assert.Equal(shown + 1, AdvertisementManager.NumberOfInterstitialsShownThisSession);
        }
        finally
        {
            AdvertisementManager.DebugAdMode = false;
            AudioListener.pause = false;
        }
    }
}
