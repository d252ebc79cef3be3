using Xunit;

/// <summary>
/// One test a job of JOBS.md, played from the start as a player plays it.
/// </summary>
public class JobTests
{
    [Fact]
    public void KeyPressMovesTheHandOneCellAndItsLengthDrops()
    {
        Game.StartLevel(0);
        Assert.Equal("#L>..<R#", Game.Board.Split('\n')[2]);

        Game.Play("d");

        Assert.Equal("#L->.<R#", Game.Board.Split('\n')[2]);
        Assert.Equal("2", Game.Text("LeftHandLength"));
    }
}
