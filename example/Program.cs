// The player: loads the scene, lets the start-up fade pass, then plays commands from standard
// input, one a line, printing the screen after each. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Maps only these four command words to Input System control names; other words pass through
    /// unchanged. For example, "up" becomes "&lt;Keyboard&gt;/upArrow" and "w" becomes
    /// "&lt;Keyboard&gt;/w".
    /// </summary>
    private static readonly Dictionary<string, string> KeyNames = new Dictionary<string, string>
    {
        ["up"] = "upArrow", ["down"] = "downArrow", ["left"] = "leftArrow", ["right"] = "rightArrow",
    };

    public static void Main()
    {
        // The player prefs file goes in a "hands-meet" folder under the user's local application
        // data.
        Host.PlayerPrefsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hands-meet", "PlayerPrefs.txt");
        GameScene.Register();
        Host.LoadScene(0);
        Host.Run(2.5f);
        Console.WriteLine(Screen());
        string line;
        // The loop ends on end of input, a "quit" line, or once Host.HasQuit is set. Blank lines
        // are skipped without printing a screen.
        while (!Host.HasQuit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
            {
                Console.WriteLine("> " + line.Trim());
                Play(line.Trim());
                Console.WriteLine(Screen());
            }
        }
    }

    /// <summary>
    /// Plays one command: a key name, pad CONTROL, hold KEY SECONDS, click NAME or wait SECONDS.
    /// </summary>
    public static void Play(string command)
    {
        // Only the first space splits, so "hold z 1.5" gives the command "hold" and the argument
        // "z 1.5".
        string[] words = command.Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                Host.Run(float.Parse(argument));
                break;
            case "click":
                // Time still advances 0.5 s when no button matched.
                if (!Host.Click(argument))
                {
                    Console.WriteLine("no button: " + argument);
                }
                Host.Run(0.5f);
                break;
            case "hold":
                string[] hold = argument.Split(' ');
                // A hold with no seconds makes hold[1] throw IndexOutOfRangeException.
                Hold(Key(hold[0]), float.Parse(hold[1]));
                break;
            case "pad":
                // Presses for a single frame, then lets 0.5 s pass. For example, "pad buttonSouth"
                // triggers Accept.
                Hold("<Gamepad>/" + argument, Host.FrameTime);
                Host.Run(0.5f);
                break;
            default:
                Hold(Key(words[0]), Host.FrameTime);
                Host.Run(0.5f);
                break;
        }
    }

    private static string Key(string name) => "<Keyboard>/" + (KeyNames.TryGetValue(name, out string key) ? key : name);

    /// <summary>
    /// Press, run, release, in that order, so the control counts as held for exactly the given
    /// time.
    /// </summary>
    private static void Hold(string control, float seconds)
    {
        Host.Press(control);
        Host.Run(seconds);
        Host.Release(control);
    }

    /// <summary>
    /// The board of the level in play, the active texts, the ticks, the buttons that can be
    /// clicked, the sounds since the last screen and any URL opened.
    /// </summary>
    public static string Screen()
    {
        var screen = new List<string>();
        Level level = UnityEngine.Object.FindObjectOfType<Level>();
        if (level != null)
        {
            screen.AddRange(Board(level));
        }
        // Empty texts are skipped, and so are button captions (names ending in "Label"), which are
        // listed on the buttons line instead.
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.text != "" && !t.name.EndsWith("Label")))
        {
            screen.Add($"{text.name}: {text.text.Replace("\n", " ")}");
        }
        screen.Add("progress: " + Progress());
        screen.Add("buttons: " + string.Join(", ", Host.Buttons().Select(b => $"[{Host.Label(b)?.Replace("\n", "")}]")));
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        if (selected != null)
        {
            screen.Add("selected: " + Host.Label(selected.GetComponent<Button>()));
        }
        AudioSource music = UnityEngine.Object.FindObjectsOfType<AudioSource>().First(s => s.name == "Music");
        screen.Add($"sounds: {string.Join(", ", Host.Sounds)}; music volume {music.volume:0.0}{(music.mute ? " (muted)" : "")}");
        // Sounds and opened URLs are cleared once printed, so each screen shows only what happened
        // since the one before.
        Host.Sounds.Clear();
        screen.AddRange(Host.OpenedUrls.Select(url => "opened: " + url));
        Host.OpenedUrls.Clear();
        return string.Join(Environment.NewLine, screen) + Environment.NewLine;
    }

    /// <summary>
    /// One box a level checkbox, ticked once its tick has faded in.
    /// </summary>
    public static string Progress()
        => string.Concat(UnityEngine.Object.FindObjectsOfType<LevelCheckbox>().Select(c => c.transform.GetChild(0).GetComponent<Image>().color.a > 0.5f ? "[x]" : "[ ]"));

    /// <summary>
    /// The three tilemaps overlaid, a character per tile: hands point the way they face.
    /// </summary>
    public static IEnumerable<string> Board(Level level)
    {
        Tilemap[] maps = { level.elementTilemap, level.handTilemap, level.buttonTilemap };
        // cellBounds.max is exclusive, so for "say hello" the width is 8 and the height 5. y runs
        // from height - 1 down to 0 so that the top row prints first, as in the map text.
        int width = maps.Max(m => m.cellBounds.max.x), height = maps.Max(m => m.cellBounds.max.y);
        for (int y = height - 1; y >= 0; y--)
        {
            yield return string.Concat(Enumerable.Range(0, width).Select(x => Cell(level, maps, new Vector3Int(x, y, 0))));
        }
    }

    private static char Cell(Level level, Tilemap[] maps, Vector3Int cell)
    {
        // Hands take priority over any tile on their first recorded step.
        if (level.handLeft.posDirSteps.Count > 0 && level.handLeft.posDirSteps[0].position == cell)
        {
            return 'L';
        }
        if (level.handRight.posDirSteps.Count > 0 && level.handRight.posDirSteps[0].position == cell)
        {
            return 'R';
        }
        // Elements, then hands, then buttons: the first tilemap with a tile at the cell decides
        // the character.
        Tilemap tilemap = maps.FirstOrDefault(m => m.GetTile(cell) != null);
        if (tilemap == null)
        {
            return '.';
        }
        // The rotation is rounded to whole degrees. For a hand, 0 prints '^', 90 '<', 180 'v' and
        // 270 '>'. An arm line at 0 or 180 prints '|' and at 90 or 270 prints '-'. Any unknown
        // tile name prints '+'.
        int angle = (int)Math.Round(tilemap.GetTransformMatrix(cell).rotation.eulerAngles.z);
        return tilemap.GetTile(cell).name switch
        {
            "wall" => '#',
            "pushable" => 'B',
            "pushableHand" => 'b',
            "doorClosed" => 'D',
            "doorOpen" => 'd',
            "button" => '_',
            "buttonPressed" => '=',
            "buttonToggle" => 't',
            "buttonTogglePressed" => 'T',
            "hand" => "^<v>"[angle / 90 % 4],
            "handPressButton" => '*',
            "handshake" => 'H',
            "armLine" => angle % 180 == 0 ? '|' : '-',
            _ => '+',
        };
    }
}
