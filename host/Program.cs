using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the engine host's part. Loads the first scene, runs frames until the loading
/// screen has loaded the starting scene, then hands each line typed on standard input to the
/// game's developer console, as the on-screen console would. Ends at the end of input.
/// </summary>
public static class Program
{
    const int MaxLoadingFrames = 30 * 120;
    const int FramesPerLine = 30;

    public static int Main(string[] args)
    {
        string profile = Path.GetFullPath(args.Length > 0 ? args[0] : "profile");
        Application.SetPersistentDataPath(profile);
        Debug.Log("Profile and PlayerPrefs in " + profile);

        FirstScene.Register();
        SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene loaded: " + scene.name);
        SceneManager.LoadScene(FirstScene.Name);
        if (!EngineLoop.RunUntil(StartingSceneLoaded, MaxLoadingFrames))
        {
            Debug.LogError("The starting scene did not load.");
            return 1;
        }

        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            ConsoleCommandManager.CallConsoleCommand(line.Trim());
            EngineLoop.RunFrames(FramesPerLine);
        }
        if (!EngineLoop.QuitRequested) EngineLoop.Quit();
        return 0;
    }

    static readonly HashSet<string> traced = new HashSet<string>();

    /// <summary>Logs each step of the loading path once, when the game has reached it.</summary>
    static void Trace(bool reached, string step)
    {
        if (reached && traced.Add(step)) Debug.Log("Loading: " + step);
    }

    static bool StartingSceneLoaded()
    {
        Trace(InternetConnectionManager.Instance != null && InternetConnectionManager.Instance.isConnected(), "internet connection checked, online");
        Trace(Utils.isSwrveInitializedAndDownloadedResources(), "Swrve initialized, resources downloaded");
        Trace(SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled.HasValue, "SWIM connected");
        Trace(DeviceMemoryVerification.Instance != null && DeviceMemoryVerification.Instance.IsRequirementsMet, "memory requirement met");
        Trace(Facebook.Unity.FB.IsInitialized, "social init");
        string scene = SceneManager.GetActiveScene().name;
        return scene == "Intro" || scene == "MainMenu";
    }
}
