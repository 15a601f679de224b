using System;
using UnityEngine;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class Job02_ProfileTests
{
    /// <summary>A new profile is created and saved; it goes to the cloud as the saved PlayerPrefs string, is reset from the console, and comes back from the cloud copy.</summary>
    [Fact]
    public void ProfileIsExportedResetAndRestoredFromTheCloudCopy()
    {
        GameRun.Start();
        Assert.NotEmpty(PlayerPrefs.GetString("profile")); // a new profile is saved at once
        GameRun.Type("addCoins 70");
        GameRun.Type("addGems 5");
        GameData.Instance.addTokens("GRENADE", 3);
        string name = GameData.Instance.getPlayerName();
        Assert.StartsWith("PLAYER", name);
        GameData.Instance.savePlayerData();
        EngineLoop.Frame();
        string cloud = GameData.Instance.getPlayerDataAsBase64();

        GameRun.Type("resetProfile");
        Assert.Equal(0, GameData.Instance.getCoins());
        Assert.Equal(0, GameData.Instance.getGems());
        Assert.Equal(0, GameData.Instance.getTokenCount("GRENADE"));

        GameData.Instance.setPlayerDataFromBase64(cloud);
        Assert.Equal(70, GameData.Instance.getCoins());
        Assert.Equal(5, GameData.Instance.getGems());
        Assert.Equal(3, GameData.Instance.getTokenCount("GRENADE"));
        Assert.Equal(name, GameData.Instance.getPlayerName());
    }

    /// <summary>Saves older than version 10 go through the migrations (galaxy reset, items unlocked by level); a current save keeps
    /// its progress; plain (unencrypted) LZ-packed saves and old XML saves load too.</summary>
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

        // The oldest saves are XML (DataContract); they load the same way.
        var xml = new MemoryStream();
        new DataContractSerializer(typeof(PlayerData)).WriteObject(xml, PlayerDataOf());
        GameRun.Type("addCoins 5");
        GameData.Instance.setPlayerDataFromBase64(Pack(xml.ToArray()));
        Assert.Equal(40, GameData.Instance.getCoins());
    }

    /// <summary>A cloud copy that cannot be read (cut short) leaves the local progress as it was.</summary>
    [Fact]
    public void UnreadableCloudCopyKeepsTheLocalProgress()
    {
        GameRun.Start();
        GameRun.Type("addCoins 70");
        string json = Encoding.UTF8.GetString(PlayerDataOf().convertToJsonBytes());
        GameData.Instance.setPlayerDataFromBase64(Pack(Encoding.UTF8.GetBytes(json.Substring(0, json.Length / 2))));
        Assert.Equal(70, GameData.Instance.getCoins());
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
        return Pack(Encoding.UTF8.GetBytes(json));
    }

    static string Pack(byte[] bytes)
    {
        int size = LZPacker.Encode(bytes, bytes.Length, out byte[] packed);
        return Convert.ToBase64String(packed, 0, size);
    }
}
