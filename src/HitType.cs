// What a linear enemy last hit.
public enum HitType
{
	WallHit,
	OutOfBoundHit,
}
