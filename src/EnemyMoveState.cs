// Movement phase of a moving enemy.
public enum EnemyMoveState
{
	Idle,
	Moving,
	Rotating,
	ObstacleHitReaction,
}
