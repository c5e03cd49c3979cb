// Position of a vertical wall enemy.
public enum WallPosition
{
	UP,
	DOWN,
}
