// Phase of a geyser.
public enum GeyserState
{
	Waiting,
	Attacking,
}
