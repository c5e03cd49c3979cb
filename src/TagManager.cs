// Tag names the project gives to and compares with Unity objects.
public static class TagManager
{
	public const string Kart = "Kart";
	public const string Wall = "Wall";
	public const string Ground = "Ground";
	public const string Ramp = "Ramp";
	public const string Pool = "Pool";
	public const string Bonus = "Bonus";
}
