// Why a track cannot be raced, kept as TrackEntity.invalidCode (0 = valid; a new track starts at 4, too few parts).
public enum TrackInvalidType
{
	none = 0,
	trackWithoutPrevious = 1,
	isolatedSegmentFromMain = 2,
	onlyMainCanBeCyclic = 3,
	fewTrackParts = 4,
	endingIsTooSoon = 5,
}
