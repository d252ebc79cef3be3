/*
 * Checks the move, push, door, undo and progress rules by playing short command sequences and
 * reading board rows, texts, sounds and the saved level. Several tests call Game.StartLevel more
 * than once. Each call reloads scene 0 from a fresh preferences file, so each case starts from the
 * level's initial board rather than from where the previous case ended.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that play rests on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void MovesAreBlockedByWallsClosedDoorsArmsAndHandsNotFacing()
    {
        Game.StartLevel(0);
        Game.Play("w", "w");
        Assert.Equal("#.^....#", Game.Row(3));
        // The first "w" moves the hand up to row 3. The second is refused and records handNotMove.
        Assert.Equal("handNotMove", Host.Sounds.Last());

        // StartLevel again resets the board before the next case.
        Game.StartLevel(0);
        Game.Play("up", "d", "d", "d");
        Assert.Equal("#L-->+R#", Game.Row(2));

        Game.StartLevel(0);
        Game.Play("d", "w", "up", "left", "left");
        Assert.Equal("#..^<+.#", Game.Row(3));

        Game.StartLevel(2);
        Game.Play("d", "d");
        Assert.Equal("#.+>D<R.#", Game.Row(2));
    }

    [Fact]
    public void HoldingAKeyRepeatsTheMoveEveryQuarterSecondUntilReleased()
    {
        Game.StartLevel(0);

        // Holding "d" for 0.3 s moves once on press and repeats once at 0.25 s, two cells in all.
        // The left length goes from 3 to 1.
        Game.Play("hold d 0.3", "wait 1");

        Assert.Equal("#L--><R#", Game.Row(2));
        Assert.Equal("1", Game.Text("LeftHandLength"));
    }

    [Fact]
    public void WithNoLengthLeftOnlyRetractingMovesAndNeverPastTheBase()
    {
        Game.StartLevel(0);
        Game.Play("w", "d", "d");
        // A length of zero is wrapped in a color tag built from noLengthRemainingColor as hex RGB.
        Assert.Equal($"<color=#{ColorUtility.ToHtmlStringRGB(LevelController.noLengthRemainingColor)}>0</color>", Game.Text("LeftHandLength"));

        Game.Play("d");
        // With no length left, the third "d" does not move the hand.
        Assert.Equal("#.+->..#", Game.Row(3));

        // Retracting gives the length back up to 3. The last "a" would pass the base, so it is
        // refused with handNotMove.
        Game.Play("a", "a", "s", "a");
        Assert.Equal("#L>..<R#", Game.Row(2));
        Assert.Equal("3", Game.Text("LeftHandLength"));
        Assert.Equal("handNotMove", Host.Sounds.Last());
    }

    [Fact]
    public void PushesAreBlockedByWallsAndClosedDoorsAndNeverMoveTheirOwnBase()
    {
        Game.StartLevel(1);
        Game.Play("left");
        Assert.Equal("#....DB^#", Game.Row(2));
        Game.Play("d", "d");
        Assert.Equal("#L->B#..#", Game.Row(3));

        Game.StartLevel(0);
        Game.Play("w", "a", "s");
        Assert.Equal("#L+..<R#", Game.Row(2));
        Assert.Equal("#<+....#", Game.Row(3));
    }

    [Fact]
    public void APlainButtonClosesItsDoorOnReleaseWhileAToggleFlipsOnEachPress()
    {
        Game.StartLevel(1);
        Game.Play("w", "d", "d", "s");
        // The character at index 5 of row 2 turns from "D" to "d" while the button is held, and
        // back to "D" once the hand leaves it.
        Assert.Equal('d', Game.Row(2)[5]);
        Game.Play("w");
        Assert.Equal('D', Game.Row(2)[5]);

        Game.StartLevel(2);
        // On level 2 the door stays open after the hand leaves the button. Only the next press,
        // "s", closes it again.
        Game.Play("s", "w");
        Assert.Equal('d', Game.Row(2)[4]);
        Game.Play("s");
        Assert.Equal('D', Game.Row(2)[4]);
    }

    [Fact]
    public void AClosingDoorCrushesTheBlockInIt()
    {
        Game.StartLevel(1);
        Game.Play("w", "d", "d", "s", "left");
        Assert.Equal("#....B<+#", Game.Row(2));

        Game.Play("w");

        Assert.Equal("#....D<+#", Game.Row(2));
        Assert.Contains("armDisappear", Host.Sounds);
        // The block stood at index 5 of row 2, and the particles spawn at that cell, (5, 2, 0).
        Assert.Equal(new Vector3(5, 2, 0), Host.Objects.Single(o => o.name == "ArmParticles(Clone)").transform.position);
    }

    [Fact]
    public void AnArmCutAtTheHandLeavesNoBlockAndRegrowsFromTheBase()
    {
        Game.StartLevel(1);
        Game.Play("w", "d", "d", "s", "left", "left");
        Assert.Equal("#...B<-+#", Game.Row(2));

        Game.Play("w");

        Assert.Equal("#...BD.^#", Game.Row(2));
        // Cutting at the hand leaves no block, and the right length is back to its full 3.
        Assert.Equal("3", Game.Text("RightHandLength"));
        Game.Play("left");
        Assert.Equal("#...BD<+#", Game.Row(2));
    }

    [Fact]
    public void UndoNeverGoesPastTheStart()
    {
        Game.StartLevel(0);
        string start = Game.Board;
        Game.Play("d", "z");
        Assert.Equal(start, Game.Board);
        // Sounds are cleared so that Assert.Empty proves the second "z", at the start, records no
        // sound at all.
        Host.Sounds.Clear();

        Game.Play("z");

        Assert.Equal(start, Game.Board);
        Assert.Empty(Host.Sounds);
    }

    [Fact]
    public void UndoBringsBackEachButtonsPressedState()
    {
        Game.StartLevel(2);
        Game.Play("s", "w");
        // Cleared so the undo below must record exactly one sound, "undo".
        Host.Sounds.Clear();

        Game.Play("z");

        Assert.Equal("#.|.d<R.#", Game.Row(2));
        Assert.Equal("#.*.#...#", Game.Row(1));
        Assert.Equal(new[] { "undo" }, Host.Sounds);
    }

    [Fact]
    public void SkipIsDisabledInSpeedrunModeAndAfterTheLevelIsComplete()
    {
        Game.StartLevel(0);
        Game.Play("d", "d", "d", "escape");
        // The level is won before escape opens the menu, so Skip Level refuses the click.
        Assert.False(Host.Click("Skip Level"));

        Game.Start();
        Game.Play("escape", "click SpeedrunButton", "wait 2.5", "enter", "escape");
        // In speedrun mode Skip Level is refused even though the level is not won.
        Assert.False(Host.Click("Skip Level"));
    }

    [Fact]
    public void ProgressWrapsToLevelZeroAfterTheLastLevel()
    {
        Game.StartLevel(2);
        Game.Play("s", "w", "d", "d", "d", "wait 5", "space");
        // Right after "space" on the last level's win the continue prompt is not active yet. After
        // 5 more seconds the end screen shows it.
        Assert.Null(Game.Text("ContinueText"));

        Game.Play("wait 5");
        Assert.Equal("thanks for playing!", Game.Text("Title"));
        Assert.Equal("to replay game", Game.Text("ContinueText"));
        // The stored level becomes 3, one past the last index, 2.
        Assert.Equal(3, PlayerPrefs.GetInt(LevelController.storedLevelPrefKey));
        Game.Play("space");
        Assert.Equal("0 - say hello", Game.Text("Level"));

        Game.Start(savedLevel: 3);
        // A saved 3 ticks nothing, and Accept starts level 0.
        Assert.Equal("[ ][ ][ ]", Program.Progress());
        Game.Play("enter");
        Assert.Equal("0 - say hello", Game.Text("Level"));
    }
}
