/*
 * Two start-up tests. The first starts the game on a new profile folder and uses the developer
 * console to add coins, send the Swrve events and skip the tutorial. It then starts again on the
 * same folder to check that the saved coins and the tutorial flag come back. The second repeats
 * GameRun.Start's steps by hand with the network unreachable and a log listener attached, so it
 * can count frames on the loading screen before the scene changes. It then undoes both changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Job01_StartTests
{
    /// <summary>The start: a new player loads Intro; typed coins are kept and, after skiptut, the next start loads MainMenu with them.</summary>
    [Fact]
    public void NewPlayerLoadsIntroThenMainMenuWithTheCoinsTyped()
    {
        string folder = GameRun.NewProfileFolder();
        Assert.Equal("Intro", GameRun.Start(folder));
        Assert.True(Facebook.Unity.FB.IsInitialized);

        GameRun.Type("addCoins 100");
        GameRun.Type("addCoins 50");
        // A bare addCoins adds nothing, so the total stays 100 + 50 = 150.
        GameRun.Type("addCoins");
        Assert.Equal(150, GameData.Instance.getCoins());
        GameRun.Type("sendSwrveEvents");
        // The amounts come back as strings, in the order they were typed; the bare addCoins sends
        // no event.
        var given = SwrveComponent.Instance.SDK.SentEvents.Where(e => e.Type == "currency_given" && e.Name == "SC").Select(e => e.Payload["amount"]);
        Assert.Equal(new[] { "100", "50" }, given);
        GameRun.Type("skiptut");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 120));

        // The same folder is used again, so this start reads the profile the first start saved.
        Assert.Equal("MainMenu", GameRun.Start(folder));
        Assert.Equal(150, GameData.Instance.getCoins());
        Assert.True(GameData.Instance.isTutorialCompleted());
    }

    /// <summary>Offline, the loading screen makes no social init and waits; after 5 s without SWIM it loads the starting scene anyway.</summary>
    [Fact]
    public void OfflineTheStartWaitsForSwimThenLoadsWithoutIt()
    {
        EngineLoop.Reset();
        Application.SetPersistentDataPath(GameRun.NewProfileFolder());
        Application.SetInternetReachability(NetworkReachability.NotReachable);
        var log = new List<string>();
        Application.LogCallback onLog = (text, trace, type) => log.Add(text);
        Application.logMessageReceived += onLog;
        try
        {
            FirstScene.Register();
            SceneManager.LoadScene(FirstScene.Name);
            EngineLoop.RunFrames(120);
            Assert.Equal(FirstScene.Name, SceneManager.GetActiveScene().name);
            Assert.False(InternetConnectionManager.Instance.isConnected());

            // The scene did not change in the first 120 frames, and here it must change within 120
            // more. At the 30 frames a second that GameRun.Type assumes, the switch falls between
            // 4 and 8 seconds, which brackets the 5 s wait.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name != FirstScene.Name, 120));
            EngineLoop.RunFrames(2);
            Assert.Equal("Intro", SceneManager.GetActiveScene().name);
            Assert.Contains("devlog--LoadSceneChange--CheckSWIMErrors--服务器维护中1", log);
        }
        finally
        {
            // Undone in finally so that later tests, which share this process and run one at a
            // time, start online even when an assert fails.
            Application.logMessageReceived -= onLog;
            Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        }
    }
}
