using System.Linq;
using DG.Tweening;
using PetPumpkin;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each part of the game, played from the start on the example's scene as a player plays it.
/// </summary>
public class PlayTests
{
    [Fact]
    public void StartUpFadesToTheTitleTicksFinishedLevelsAndAcceptStartsTheSavedOne()
    {
        // Only 1.9 s of start-up run here, so the continue prompt is not active yet and Game.Text
        // gives null, because it searches active objects only. The next 0.6 s, 2.5 s in all, shows
        // it.
        Game.Start(savedLevel: 1, seconds: 1.9f);
        Assert.Null(Game.Text("ContinueText"));

        Host.Run(0.6f);
        Assert.Equal("to start game", Game.Text("ContinueText"));
        // With level 1 saved, only the first of the three levels is ticked.
        Assert.Equal("[x][ ][ ]", Program.Progress());

        Game.Play("enter");
        Assert.Equal("1 - hold the door", Game.Text("Level"));
        Assert.Equal("#L>B_#..#", Game.Row(3));
        // The hints show because Game.Start sets controlsCurrentlyVisible and clears
        // PlayerUsingController before loading.
        Assert.NotNull(Game.Text("KeyboardHints"));
    }

    [Fact]
    public void KeyPressMovesTheHandOneCellAndItsLengthDrops()
    {
        Game.StartLevel(0);
        Assert.Equal("#L>..<R#", Game.Row(2));

        // One "d" moves the left hand's ">" one cell right and leaves "-" behind it. The left
        // length drops from 3, the value a restart gives back, to 2.
        Game.Play("d");

        Assert.Equal("#L->.<R#", Game.Row(2));
        Assert.Equal("2", Game.Text("LeftHandLength"));
    }

    [Fact]
    public void HandsGrowArmsWithLinesAndBendsAndRetractToGiveLengthBack()
    {
        Game.StartLevel(0);

        // After d, w and up, the left hand has made two moves (3 → 1) and the right one (3 → 2).
        // Each bend shows as "+".
        Game.Play("d", "w", "up");
        Assert.Equal("#..^.^.#", Game.Row(3));
        Assert.Equal("#L-+.+R#", Game.Row(2));
        Assert.Equal("1", Game.Text("LeftHandLength"));
        Assert.Equal("2", Game.Text("RightHandLength"));

        // Moving back down onto the bend retracts the arm and returns one unit, so left goes from
        // 1 to 2 instead of spending one.
        Game.Play("s");
        Assert.Equal("#L->.+R#", Game.Row(2));
        Assert.Equal("2", Game.Text("LeftHandLength"));
        // Skip(1) drops the single sound recorded before these moves, leaving exactly one handMove
        // for each of the four commands.
        Assert.Equal(new[] { "handMove", "handMove", "handMove", "handMove" }, Host.Sounds.Skip(1));
    }

    [Fact]
    public void AHandPushesTheOtherArmsBaseAndTheWholeArmMoves()
    {
        Game.StartLevel(2);

        Game.Play("s", "left", "left", "up", "left");

        Assert.Equal("#L<+#...#", Game.Row(3));
        Assert.Equal("#|.+--R.#", Game.Row(2));
        Assert.Equal("#^T.#...#", Game.Row(1));
        Assert.Contains("blockPush", Host.Sounds);

        // The pushed arm's hand would land on the pushing arm's base.
        LevelMap level0 = LevelMap.All[0];
        // The level map is swapped for level 0 only while StartLevel builds the scene. The play
        // below still runs on the swapped five-column board.
        LevelMap.All[0] = new LevelMap
        {
            name = "wrap around",
            rows = new[] { "#####", "#...#", "#..R#", "#.L.#", "#####" },
            leftStart = HandDirection.Up, rightStart = HandDirection.Up, leftLength = 1, rightLength = 5,
        };
        try
        {
            Game.StartLevel(0);
        }
        finally
        {
            // The map is restored in finally even if start-up throws, because LevelMap.All is
            // static and later tests expect the real level 0.
            LevelMap.All[0] = level0;
        }
        Game.Play("left", "left", "down", "down", "right");
        Assert.Equal("#|^R#", Game.Row(2));
        Assert.Equal("#vL.#", Game.Row(1));
        // The final "right" is refused, so the last recorded sound is handNotMove.
        Assert.Equal("handNotMove", Host.Sounds.Last());
    }

    [Fact]
    public void ReleasingAButtonClosesTheDoorAndCutsTheArmThroughIt()
    {
        Game.StartLevel(1);
        Game.Play("w", "d", "d", "s");
        Assert.Equal("#....dB^#", Game.Row(2));
        Game.Play("left", "left", "left");
        Assert.Equal("#..B<--+#", Game.Row(2));

        Game.Play("w");

        Assert.Equal("#..BbD.^#", Game.Row(2));
        Assert.Equal("3", Game.Text("RightHandLength"));
        // The four sounds from armCut on include two armDisappear, matching the two ArmParticles
        // clones counted next. The right length is back to 3.
        Assert.Equal(new[] { "armCut", "handMove", "armDisappear", "armDisappear" }, Host.Sounds.SkipWhile(s => s != "armCut").Take(4));
        Assert.Equal(2, Host.Objects.Count(o => o.name == "ArmParticles(Clone)"));
    }

    [Fact]
    public void HandsMeetingFaceToFaceCompleteTheLevelAndAcceptStartsTheNext()
    {
        Game.StartLevel(0);

        Game.Play("d", "d", "d");
        // Three "d" presses bring the hands face to face, shown as "H". The "up" that follows
        // leaves row 2 unchanged.
        Assert.Equal("#L---HR#", Game.Row(2));
        Assert.Contains("endingClap", Host.Sounds);
        Game.Play("up");
        Assert.Equal("#L---HR#", Game.Row(2));

        Game.Play("wait 3");
        Assert.Equal("to start next level", Game.Text("ContinueText"));
        Assert.Equal("well done!", Game.Text("SuccessText"));
        Assert.Equal("[x][ ][ ]", Program.Progress());
        // Finishing level 0 ticks it and stores 1 as the next level to play.
        Assert.Equal(1, PlayerPrefs.GetInt(LevelController.storedLevelPrefKey));

        Game.Play("space");
        Assert.Equal("1 - hold the door", Game.Text("Level"));
    }

    [Fact]
    public void UndoStepsBackOneMoveAndRestartReturnsToTheStart()
    {
        Game.StartLevel(0);
        string start = Game.Board;
        Game.Play("d", "w");

        // "z" undoes only the "w", so the row and the left length of 2 match the state just after
        // "d".
        Game.Play("z");
        Assert.Equal("#L->.<R#", Game.Row(2));
        Assert.Equal("2", Game.Text("LeftHandLength"));

        // "r" restores the exact start board and the full length of 3, whatever moves came before.
        Game.Play("d", "r");
        Assert.Equal(start, Game.Board);
        Assert.Equal("3", Game.Text("LeftHandLength"));
    }

    [Fact]
    public void EscapeOpensThePauseMenuWhereHandsStayAndSkipCompletesTheLevel()
    {
        Game.StartLevel(0);

        Game.Play("escape", "d");
        // While the pause menu is open the "d" is not applied. The second escape closes the menu
        // and "d" moves again.
        Assert.Equal("#L>..<R#", Game.Row(2));
        Game.Play("escape", "d");
        Assert.Equal("#L->.<R#", Game.Row(2));

        Game.Play("escape", "click Skip Level", "wait 3");
        Assert.Equal("to start next level", Game.Text("ContinueText"));
        // Host.Click gives false once the level is complete, so Skip Level no longer takes a
        // click.
        Assert.False(Host.Click("Skip Level"));
    }

    [Fact]
    public void ControlHintsToggleForLaterLevelsAndFollowTheLastDevice()
    {
        Game.StartLevel(0);
        Assert.NotNull(Game.Text("KeyboardHints"));

        Game.Play("escape", "click Hide Controls", "escape");
        // Hidden hints make Game.Text return null, since it only searches active objects.
        Assert.Null(Game.Text("KeyboardHints"));
        Game.Play("escape", "click SkipButton", "wait 3", "space");
        // The hidden choice carries over to the next level.
        Assert.Null(Game.Text("KeyboardHints"));

        // A gamepad press swaps to the gamepad hints, and a keyboard key ("z") swaps back.
        Game.Play("escape", "click Show Controls", "pad buttonWest");
        Assert.NotNull(Game.Text("GamepadHints"));
        Assert.Null(Game.Text("KeyboardHints"));
        Game.Play("z");
        Assert.NotNull(Game.Text("KeyboardHints"));
    }

    [Fact]
    public void FullscreenButtonSwitchesModeResolutionAndLabel()
    {
        Game.StartLevel(0);

        Game.Play("escape", "click Windowed Mode");
        Assert.False(Screen.fullScreen);
        // Windowed mode also drops the width to 1200. Fullscreen restores 1920, and the label
        // flips back so "Windowed Mode" can be clicked again.
        Assert.Equal(1200, Screen.currentResolution.width);

        Game.Play("click Fullscreen Mode");
        Assert.True(Screen.fullScreen);
        Assert.Equal(1920, Screen.currentResolution.width);
        Assert.True(Host.Click("Windowed Mode"));
    }

    [Fact]
    public void SpeedrunModeWipesProgressAndTimesLevelsUntilLeft()
    {
        Game.Start(savedLevel: 2);
        Game.Play("escape", "click SpeedrunButton", "wait 2.5");
        // Entering speedrun mode wipes the saved level 2, so no level is ticked.
        Assert.Equal("[ ][ ][ ]", Program.Progress());

        Game.Play("enter", "wait 1");
        Assert.Equal("0 - say hello", Game.Text("Level"));
        string timer = Game.Text("SpeedRunTimer");
        // The timer text taken before pausing is unchanged after a paused second. Likewise after
        // the win, the text does not change during a second of waiting.
        Game.Play("escape", "wait 1");
        Assert.Equal(timer, Game.Text("SpeedRunTimer"));
        Game.Play("escape", "d", "d", "d");
        timer = Game.Text("SpeedRunTimer");
        Game.Play("wait 1");
        Assert.Equal(timer, Game.Text("SpeedRunTimer"));

        Game.Play("escape", "click SpeedrunButton");
        // Leaving speedrun removes the spdrn key. SpeedRunInfo stays active with empty text, which
        // is why this is "" and not null.
        Assert.False(PlayerPrefs.HasKey("spdrn"));
        Assert.Equal("", Game.Text("SpeedRunInfo"));
    }

    [Fact]
    public void MMutesEverythingTogetherAndMusicDipsAtTheLevelsEnd()
    {
        Game.StartLevel(0);

        Game.Play("m", "d");
        // The move's sound is recorded with "(muted)" appended. Game.Label reads texts even when
        // hidden, so the title-screen label can be checked during a level.
        Assert.Equal("handMove (muted)", Host.Sounds.Last());
        Assert.Equal("unmute: M", Game.Label("MuteText"));
        Assert.Equal("press M to unmute", Game.Label("MuteTextTitleScreen"));
        Game.Play("m", "d");
        Assert.Equal("handMove", Host.Sounds.Last());
        Assert.Equal("mute: M", Game.Label("MuteText"));

        Game.Play("d", "wait 0.5");
        AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(s => s.name == "Music");
        // Half a second after the win the music has dipped to 0.2, compared to two decimal places.
        // Three seconds later it is back at 1.
        Assert.Equal(0.2f, music.volume, 2);
        Game.Play("wait 3");
        Assert.Equal(1f, music.volume, 2);
    }

    [Fact]
    public void LevelOverviewShowsOnePreviewPerLevelAndAClickStartsThatLevel()
    {
        Game.StartLevel(1);

        Game.Play("l", "wait 1");
        // No active Level is found while the overview shows, so FindObjectOfType gives null.
        Assert.Null(Game.Level);
        Assert.Equal(new[] { "0", "1", "2" }, Host.Buttons().Select(Host.Label));
        // The selected preview is the one for the current level, 1.
        Assert.Equal("1", Host.Label(EventSystem.current.currentSelectedGameObject.GetComponent<Button>()));

        Game.Play("click 1", "wait 1", "l", "wait 1");
        // Reopening the overview after a level still gives three previews, not a second set.
        Assert.Equal(new[] { "0", "1", "2" }, Host.Buttons().Select(Host.Label));

        Game.Play("click 2");
        Assert.Equal("2 - flip and shove", Game.Text("Level"));
    }

    [Fact]
    public void RestartGameWipesProgressAndQuitEndsTheProgram()
    {
        Game.Start(savedLevel: 2);
        // Restart Game wipes the saved level 2, and the next Accept starts level 0.
        Game.Play("escape", "click Restart Game", "wait 2.5");
        Assert.Equal("[ ][ ][ ]", Program.Progress());
        Game.Play("enter");
        Assert.Equal("0 - say hello", Game.Text("Level"));

        Game.Play("escape", "click Quit");
        Assert.True(Host.HasQuit);
    }

    [Fact]
    public void GOpensTheGamesWebPage()
    {
        Game.Start();

        Game.Play("g");

        Assert.Equal(new[] { "https://game-studio.example/handshakes" }, Host.OpenedUrls);
    }

    [Fact]
    public void SceneHelpersHideMoveAndLabelTheirObjects()
    {
        Game.Start();
        // Before Accept the success text is absent or inactive.
        Assert.Null(Game.Text("SuccessText"));
        Game.Play("enter");

        Assert.False(Host.Objects.Single(o => o.name == "ControlsButtonWebGL").activeSelf);
        Assert.True(Host.Objects.Single(o => o.name == "ControlsButton").activeSelf);
        Assert.Equal(new[] { "0", "1", "2" }, Host.Objects.Where(o => o.name == "Number").Select(o => o.GetComponent<TMPro.TMP_Text>().text));
        Assert.False(Game.Level.handLeft.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(new Vector2(0.04f, -0.1f), Game.Level.handLeft.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition);
        Game.Play("l");
        Assert.Equal(-25f, Host.Objects.Single(o => o.name == "LevelOverview").transform.position.x);
    }

    [Fact]
    public void EachLevelIsTimedAndMovesAreCounted()
    {
        Game.StartLevel(0);

        Game.Play("wait 2", "d", "d", "d");

        // Three moves are counted, one per "d".
        Assert.Equal(3, Singleton<StatSender>.Instance.totalMoves);
        // The 2 s wait gives most of the measured time. The remaining 1.5–1.6 s elapse while the
        // three move commands run. StopTimer also stops the timer, so this check must come last.
        Assert.InRange(TimeKeeper.Instance.StopTimer(), 3.5f, 3.6f);
    }

    [Fact]
    public void DOTweenIsSetUpAtWake()
    {
        // logBehaviour is static and may keep an earlier test's value. Setting Default first makes
        // the assertion prove that start-up changed it.
        DOTween.logBehaviour = LogBehaviour.Default;

        Game.Start();

        Assert.Equal(LogBehaviour.ErrorsOnly, DOTween.logBehaviour);
    }
}
