// Side of the kart a wheel is on.
public enum WheelPosition
{
	Left,
	Right,
}
