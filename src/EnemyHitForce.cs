// Strength of a hit a kart takes from an enemy or obstacle.
public enum EnemyHitForce
{
	Light,
	Medium,
	Hard,
}
