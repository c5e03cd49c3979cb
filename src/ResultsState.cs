// Phase of the results screen.
public enum ResultsState
{
	Null,
	SendResults,
	StoryStars,
	RateTrack,
	TapToContinue,
}
