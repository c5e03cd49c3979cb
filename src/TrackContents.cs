using System;
using System.Collections.Generic;

/// <summary>
/// What a saved track holds: its road as segments of part ids, the walls beside the road, the
/// occupation grids (compressed strings), the race objects, the scenery settings and the figures
/// counted at the last save. Written and read with JsonUtility.
/// </summary>
[Serializable]
public class TrackContents
{
	public List<TrackSegment> segments = new List<TrackSegment>();
	public List<TrackWallData> walls = new List<TrackWallData>();
	public string occWorld = string.Empty;
	public string occDetBold = string.Empty;
	public List<ObjectEntity> objects = new List<ObjectEntity>();
	public TrackSceneryData scenery = new TrackSceneryData();
	public TrackStats stats;
}
