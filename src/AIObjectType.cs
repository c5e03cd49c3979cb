// How the AI treats an object it sees: something to avoid or to pick up.
public enum AIObjectType
{
	Obstacle,
	Bonus,
}
