// Tabs of the player profile dialog (tab ids).
public enum TabProfileFilter
{
	Profile,
	Achievements,
	Trophies,
	Cars,
	Tracks,
}
