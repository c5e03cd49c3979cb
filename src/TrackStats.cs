using System;

/// <summary>
/// Figures of a saved track, counted when it is saved: how many road parts, race objects and walls
/// it has, and its laps (0 for a sprint).
/// </summary>
[Serializable]
public class TrackStats
{
	public int parts;
	public int objects;
	public int walls;
	public int laps;

	internal static TrackStats GenerateStatus(TrackBehaviour track)
	{
		TrackStats stats = new TrackStats();
		if (track.trackParts != null)
		{
			stats.parts = track.trackParts.Count;
		}
		if (track.objects != null)
		{
			stats.objects = track.objects.Count;
		}
		if (track.entity != null)
		{
			if (track.entity.contents != null && track.entity.contents.walls != null)
			{
				stats.walls = track.entity.contents.walls.Count;
			}
			stats.laps = track.entity.laps;
		}
		return stats;
	}
}
