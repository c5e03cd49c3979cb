// Where tokens came from, reported to analytics by name.
public enum TokenSourceType
{
	DailyCupResult,
	WeeklyCupResult,
	SeasonEnd,
	LeagueUp,
	IAP,
}
