// Phase of the start-line screen.
public enum StartLineState
{
	Null,
	Intro,
	Start,
	Laps,
	Message,
	FinalLap,
}
