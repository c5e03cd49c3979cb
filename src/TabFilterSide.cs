// Sprite side of a tab in a tab bar.
public enum TabFilterSide
{
	Left,
	Center,
	Right,
}
