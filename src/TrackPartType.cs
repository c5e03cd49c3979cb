// Editor category of a track part; flags, as a part can be in more than one (tested with &).
[System.Flags]
public enum TrackPartType
{
	Common = 1,
	Connector = 2,
	Height = 4,
	Special = 8,
}
