using UnityEngine;

/// <summary>
/// Holds the world number given to the constructor.
/// </summary>
public class StoryBackgroundData
{
	public int worldNum;
	
	public StoryBackgroundData(int worldNum)
	{
		this.worldNum = worldNum;
	}
}
