using System;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game from the example's scene with its own saved progress, and plays it with the
/// example player's commands.
/// </summary>
public static class Game
{
    public static void Start(int savedLevel = 0, float seconds = 2.5f)
    {
        Host.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), $"hands-meet-tests-{Environment.ProcessId}.txt");
        File.Delete(Host.PlayerPrefsPath);
        if (savedLevel > 0)
        {
            PlayerPrefs.SetInt(LevelController.storedLevelPrefKey, savedLevel);
        }
        LevelController.controlsCurrentlyVisible = true;
        InputMethodController.PlayerUsingController = false;
        Screen.SetResolution(1920, 1080, FullScreenMode.ExclusiveFullScreen);
        Host.HasQuit = false;
        Host.Sounds.Clear();
        Host.OpenedUrls.Clear();
        GameScene.Register();
        Host.LoadScene(0);
        Host.Run(seconds);
    }

    /// <summary>
    /// Starts with that level saved as the next one and presses Accept.
    /// </summary>
    public static void StartLevel(int level)
    {
        Start(level);
        Play("enter");
    }

    public static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Play(command);
        }
    }

    public static Level Level => UnityEngine.Object.FindObjectOfType<Level>();

    public static string Board => string.Join("\n", Program.Board(Level));

    public static string Row(int y) => Program.Board(Level).Reverse().ElementAt(y);

    /// <summary>
    /// The text of that object, shown or hidden.
    /// </summary>
    public static string Label(string name) => Host.Objects.Single(o => o.name == name).GetComponent<TMP_Text>().text;

    public static string Text(string name) => UnityEngine.Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.name == name)?.text;
}
