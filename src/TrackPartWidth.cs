// Road width of a track part. Small is the older name of Narrow (part ids 100-199, as in TrackBuilderBehaviour's slope ids 7/107/207).
public enum TrackPartWidth
{
	Medium = 0,
	Narrow = 1,
	Narrowest = 2,
	Small = Narrow,
}
