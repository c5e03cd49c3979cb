// Menu game-mode buttons; Campaign to MyTracks index the game-mode bar's button array.
public enum MenuGameMode
{
	Null = -1,
	Campaign = 0,
	Championship = 1,
	RaceHUB = 2,
	MyTracks = 3,
}
