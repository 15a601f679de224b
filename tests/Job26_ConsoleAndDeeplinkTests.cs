/*
 * Drives the console and deeplink layer: typed lines reach console commands, and a Deeplink object
 * runs semicolon-separated command lists, including a paid bundle. The last test listens to the
 * log to check that a star command runs without reporting a failure.
 */
using UnityEngine;
using Xunit;

public class Job26_ConsoleAndDeeplinkTests
{
    [Fact]
    public void TypedLinesReachTheGameCommandsAndDeeplinksRunThem()
    {
        GameRun.Start();
        GameRun.Type("god 1");
        Assert.True(ConsoleManager.Instance.godMode);
        // With no argument, god switches god mode off again.
        GameRun.Type("god");
        Assert.False(ConsoleManager.Instance.godMode);
        // An unknown command returns false instead of throwing.
        Assert.False(ConsoleCommandManager.CallConsoleCommand("noSuchCommand 5"));

        new GameObject("Deeplink").AddComponent<Deeplink>();
        int coins = GameData.Instance.getCoins();
        int gems = GameData.Instance.getGems();
        // Spaces around the semicolons are tolerated, and each command in the list runs.
        GameRun.Type("deeplink addcoins 100; addgems 5 ;timeScale 0.5");
        Assert.Equal(coins + 100, GameData.Instance.getCoins());
        Assert.Equal(gems + 5, GameData.Instance.getGems());
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void ABundleDeeplinkGrantsItsContentOnlyWhenItsPriceIsPaid()
    {
        GameRun.Start();
        new GameObject("Deeplink").AddComponent<Deeplink>();
        GameRun.Type("addCoins 30");
        int coins = GameData.Instance.getCoins();
        int gems = GameData.Instance.getGems();

        // A price one coin above the balance cancels the whole bundle: nothing is charged and no
        // gems are granted.
        GameRun.Type("deeplink bundle;coinsprice " + (coins + 1) + ";addgems 10");
        Assert.Equal(coins, GameData.Instance.getCoins());
        Assert.Equal(gems, GameData.Instance.getGems());

        // With the 30 coins added, the 20-coin price can be paid, so the coins are taken and the
        // gems granted.
        GameRun.Type("deeplink bundle;coinsprice 20;addgems 10");
        Assert.Equal(coins - 20, GameData.Instance.getCoins());
        Assert.Equal(gems + 10, GameData.Instance.getGems());
    }

    [Fact]
    public void StarsSetOnMissionZeroChangeNothingAndTheCommandReturns()
    {
        GameRun.Start();
        var log = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (text, trace, type) => log.Add(text);
        Application.logMessageReceived += onLog;
        try
        {
            GameRun.Type("setStarsOnMission 2 1");
            GameRun.Type("setStarsOnMission 3 0");
            Assert.True(GameData.Instance.isMissionStarObtained(0, 1));
            Assert.False(GameData.Instance.isMissionStarObtained(0, 2));
            Assert.DoesNotContain(log, l => l.Contains("'setStarsOnMission' failed"));
        }
        finally
        {
            // Unsubscribing in finally keeps this handler from collecting log lines of later
            // tests.
            Application.logMessageReceived -= onLog;
        }
    }
}
