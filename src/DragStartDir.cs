// Direction a drag must start in to pick an item up.
public enum DragStartDir
{
	Up,
	Down,
	Right,
	Left,
	Any,
}
