// Kart control scheme, saved as an int (default 1, the direction buttons).
public enum InputMode
{
	Joystick = 0,
	DirectionButtons = 1,
}
