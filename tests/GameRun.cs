using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game as the host does: a fresh engine world, a profile folder, the first scene, and
/// frames until the loading screen has loaded the starting scene.
/// </summary>
public static class GameRun
{
    public static string NewProfileFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Returns the name of the starting scene that was loaded.</summary>
    public static string Start(string profileFolder = null)
    {
        EngineLoop.Reset();
        Application.SetPersistentDataPath(profileFolder ?? NewProfileFolder());
        FirstScene.Register();
        SceneManager.LoadScene(FirstScene.Name);
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name != FirstScene.Name, 30 * 60);
        EngineLoop.RunFrames(2);
        return SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// A start as in a new app process: the game's statics of the start path (sign-in and SWIM
    /// flags) back as at launch, since they outlive EngineLoop.Reset. Returns the starting scene.
    /// </summary>
    public static string StartNewProcess(string profileFolder = null)
    {
        SetStatic(typeof(SWIMManager), "IsInitialized", false);
        SetStatic(typeof(SWIMManager), "needGetMessages", true);
        SetStatic(typeof(SWIMManager), "lastProfileSentDateTime", DateTime.MinValue);
        SetStatic(typeof(SWIMManager), "getMessagesAntiFloodCounter", 0f);
        SetStatic(typeof(FBManager), "fbSDKInitializedEventRaised", false);
        FBManager.OnFBSDKInitialized = () => { };
        SetStatic(typeof(SocialManager), "created", false);
        SetStatic(typeof(SocialManager), "instance", null);
        SetStatic(typeof(LoadSceneChange), "socialManagerInitCalled", false);
        SetStatic(typeof(LoadSceneChange), "holdOnLoading", false);
        return Start(profileFolder);
    }

    static void SetStatic(Type type, string name, object value)
    {
        const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        var field = type.GetField(name, Flags);
        if (field != null) field.SetValue(null, value);
        else type.GetProperty(name, Flags).SetValue(null, value);
    }

    /// <summary>Types a line into the developer console and lets the game run a second.</summary>
    public static void Type(string line)
    {
        ConsoleCommandManager.CallConsoleCommand(line);
        EngineLoop.RunFrames(30);
    }
}
