// Phase of the running game mode, from waiting for the track to the end of the race (or track building).
public enum GameModeState
{
	WaitingTrack,
	WaitingPlayers,
	Starting,
	Playing,
	Over,
	Building,
}
