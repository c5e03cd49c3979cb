// Axis a linear enemy moves along, or along the track.
public enum MovementAxis
{
	X,
	Z,
	FollowTrack,
}
