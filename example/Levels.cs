// The three level prefabs' maps, as text. Rows run top to bottom.
// # wall, B block, D closed door, d open door, _ button (holds its doors open), t toggle button,
// L and R the left and right hands' bases, . floor. Every button of a level acts on all its doors.
public class LevelMap
{
    public string name;
    public string[] rows;
    public HandDirection leftStart, rightStart;
    public int leftLength, rightLength;
    public string infoPopup;

    public static readonly LevelMap[] All =
    {
        new LevelMap
        {
            name = "say hello",
            rows = new[]
            {
                "########",
                "#......#",
                "#L....R#",
                "#......#",
                "########",
            },
            leftStart = HandDirection.Right, rightStart = HandDirection.Left, leftLength = 3, rightLength = 3,
        },
        new LevelMap
        {
            name = "hold the door",
            rows = new[]
            {
                "#########",
                "#....####",
                "#L.B_#..#",
                "#....DB.#",
                "#....#.R#",
                "#########",
            },
            leftStart = HandDirection.Right, rightStart = HandDirection.Up, leftLength = 4, rightLength = 3,
            infoPopup = "a button holds its doors open while something stands on it",
        },
        new LevelMap
        {
            name = "flip and shove",
            rows = new[]
            {
                "#########",
                "#...#...#",
                "#.L.#...#",
                "#...D.R.#",
                "#.t.#...#",
                "#########",
            },
            leftStart = HandDirection.Down, rightStart = HandDirection.Left, leftLength = 3, rightLength = 4,
        },
    };
}
