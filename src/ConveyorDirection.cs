// Direction a conveyor pushes, relative to its transform.
public enum ConveyorDirection
{
	Forward,
	Backwards,
	Right,
	Left,
}
