// Phase of the rewards screens.
public enum RewardsState
{
	Tokens,
	Trophies,
	Chests,
}
