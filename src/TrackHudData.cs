/// <summary>
/// Data payloads for track grid cells: TrackHUBData carries a track, page number, filter and press
/// callback. TrackStoryData adds story level and world indices, with pages of 128 levels mapping
/// between page-local and global level indices.
/// </summary>
public class TrackHUBData
{
	public TrackEntity track;
	public int pageNum;
	public TabTrackFilter pageFilter;
	public OnPressTrack callback;

	public TrackHUBData(TrackEntity track, int pageNum, TabTrackFilter pageFilter, OnPressTrack callback)
	{
		this.track = track;
		this.pageNum = pageNum;
		this.pageFilter = pageFilter;
		this.callback = callback;
	}
}

public class TrackStoryData : TrackHUBData
{
	public int levelIndex;
	public int worldIndex;
	public StoryElementType type;

	public TrackStoryData(TrackEntity track, int levelIndex, int pageNum, OnPressTrack callback) : base(track, pageNum, TabTrackFilter.Story, callback)
	{
		// Converts a page-local index to a global one: page 2 with local index 5 gives 133.
		this.levelIndex = (pageNum - 1) * 128 + levelIndex;
		type = StoryElementType.Track;
	}

	/// <summary>
	/// Derives the one-based page from a global index: level 133 is on page 2 and level 127 is on
	/// page 1.
	/// </summary>
	public TrackStoryData(TrackEntity track, int levelIndex, OnPressTrack callback) : base(track, (int)(levelIndex / 128) + 1, TabTrackFilter.Story, callback)
	{
		this.levelIndex = levelIndex;
		type = StoryElementType.Track;
	}

	/// <summary>
	/// A collect entry with no track, where levelIndex keeps its default of 0.
	/// </summary>
	public TrackStoryData(int worldIndex, int pageNum, OnPressTrack callback) : base(null, pageNum, TabTrackFilter.Story, callback)
	{
		this.worldIndex = worldIndex;
		type = StoryElementType.Collect;
	}	
}
