/*
 * Holds the current scene's level song and publishes itself through a static instance in Start,
 * which ManagerMusic reads when gameplay music has no clip.
 */
using UnityEngine;

public class ManagerMusicSongInfo : MonoBehaviour
{
	public static ManagerMusicSongInfo instance = null;

	//-----------------------------------------------------------------------------
	// Simple Public Variables
	//-----------------------------------------------------------------------------

	public AudioClip m_levelSong;

	//-----------------------------------------------------------------------------
	// Internal Methods
	//-----------------------------------------------------------------------------

	private void Start()
	{
		instance = this;
	}
}
