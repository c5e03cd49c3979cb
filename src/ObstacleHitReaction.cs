// What a linear enemy does when it hits an obstacle.
public enum ObstacleHitReaction
{
	Reflect,
	Rotate180,
}
