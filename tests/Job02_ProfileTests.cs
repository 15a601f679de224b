using System;
using UnityEngine;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class Job02_ProfileTests
{
    /// <summary>The profile goes to the cloud as the saved PlayerPrefs string, is reset from the console, and comes back from the cloud copy.</summary>
    [Fact]
    public void ProfileIsExportedResetAndRestoredFromTheCloudCopy()
    {
        string folder = GameRun.NewProfileFolder();
        GameRun.Start(folder);
        GameRun.Type("addCoins 70");
        GameRun.Type("addGems 5");
        string name = GameData.Instance.getPlayerName();
        Assert.StartsWith("PLAYER", name);
        GameData.Instance.savePlayerData();
        EngineLoop.Frame();
        string cloud = GameData.Instance.getPlayerDataAsBase64();

        GameRun.Type("resetProfile");
        Assert.Equal(0, GameData.Instance.getCoins());
        Assert.Equal(0, GameData.Instance.getGems());

        GameData.Instance.setPlayerDataFromBase64(cloud);
        Assert.Equal(70, GameData.Instance.getCoins());
        Assert.Equal(5, GameData.Instance.getGems());
        Assert.Equal(name, GameData.Instance.getPlayerName());
    }

    /// <summary>Saves older than version 10 go through the migrations (galaxy reset, items unlocked by level); a current save keeps its progress.</summary>
    [Fact]
    public void OldSavesAreMigratedAndCurrentSavesKeepTheirProgress()
    {
        GameRun.Start();
        GameRun.Type("addCoins 40");

        GameData.Instance.setPlayerDataFromBase64(SaveOf(10, 4));
        Assert.Equal(4, GameData.Instance.getHighestCompletedLevel());
        Assert.False(GameData.Instance.getShouldShowGalaxyResetPopup());
        Assert.DoesNotContain("INCREASED_HEALTH", GameData.Instance.GetBoughtSkillsIds());

        GameData.Instance.setPlayerDataFromBase64(SaveOf(7, 4));
        Assert.Equal(-1, GameData.Instance.getHighestCompletedLevel());
        Assert.True(GameData.Instance.getShouldShowGalaxyResetPopup());
        Assert.Contains("INCREASED_HEALTH", GameData.Instance.GetBoughtSkillsIds());
        Assert.DoesNotContain("HOMING_NEEDLE", GameData.Instance.GetBoughtSkillsIds());
        Assert.Equal(40, GameData.Instance.getCoins());
        Assert.Equal(GameData.Instance.getSaveVersion(), PlayerDataOf().saveDataVersion);
    }

    static PlayerData PlayerDataOf() =>
        (PlayerData)typeof(GameData).GetField("_playerData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameData.Instance);

    /// <summary>The current profile as a plain (unencrypted) LZ-packed save of the given version and progress.</summary>
    static string SaveOf(int version, int highestCompletedLevel)
    {
        string json = Encoding.UTF8.GetString(PlayerDataOf().convertToJsonBytes());
        json = Regex.Replace(json, "\"saveDataVersion\"\\s*:\\s*-?\\d+", "\"saveDataVersion\":" + version);
        json = Regex.Replace(json, "\"boughtSkillsIds\"\\s*:\\s*\\[[^\\]]*\\]", "\"boughtSkillsIds\":[]");
        json = Regex.Replace(json, "\"highestCompletedLevelIndex\"\\s*:\\s*-?\\d+", "\"highestCompletedLevelIndex\":" + highestCompletedLevel);
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        int size = LZPacker.Encode(bytes, bytes.Length, out byte[] packed);
        return Convert.ToBase64String(packed, 0, size);
    }
}
