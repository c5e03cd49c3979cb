// How two track parts meet when the editor connects them.
public enum TrackPartConnectionType
{
	none,
	track1Totrack2,
	track2ToTrack1,
	trackAgainstTrackTargets,
	trackAgainstTrackPivots,
}
