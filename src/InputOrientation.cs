// Side of the screen the kart controls sit on, saved as an int (default 0); the name is part of a localisation key.
public enum InputOrientation
{
	Normal = 0,
	Inverted = 1,
}
