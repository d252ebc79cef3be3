/// <summary>
/// Four hand directions, Up, Down, Left and Right, numbered 0 to 3.
/// </summary>
public enum HandDirection
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
}
