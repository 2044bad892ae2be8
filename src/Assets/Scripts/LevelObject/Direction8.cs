/// <summary>
/// Eight directions in clockwise order, starting at Up.
/// </summary>
public static class Direction8
{
    public enum Direction { Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft }
}
