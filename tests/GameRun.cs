using System;
using System.IO;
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

    /// <summary>Types a line into the developer console and lets the game run a second.</summary>
    public static void Type(string line)
    {
        ConsoleCommandManager.CallConsoleCommand(line);
        EngineLoop.RunFrames(30);
    }
}
