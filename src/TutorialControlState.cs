// Step of the first-race control tutorial reported to analytics.
public enum TutorialControlState
{
	SlideToSteer,
	HoldToDrift,
	SlideToDrift,
}
