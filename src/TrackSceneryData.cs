using System;

/// <summary>
/// The scenery settings of a track: the seed of its random layout and the share of each kind of
/// scenery in percent (floaters, nature, buildings, minerals), as the scenery editor's sliders set them.
/// </summary>
[Serializable]
public class TrackSceneryData
{
	public string s = string.Empty;		// seed
	public int f = 50;					// floaters
	public int n = 50;					// nature
	public int b = 50;					// buildings
	public int m = 50;					// minerals
}
