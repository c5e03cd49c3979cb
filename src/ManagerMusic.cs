/*
 * Drives background music through a per-frame state machine. Start replaces any AudioSource
 * components on this object with two looping 2D sources, one for the main menu clip and one for
 * the gameplay clip. LateUpdate then matches those sources each frame to the static pause flag,
 * the player's sound and music settings, a mute countdown and the static m_songType, which other
 * code sets to choose what plays. The gameplay clip is taken from ManagerMusicSongInfo.instance on
 * the first frame that Gameplay is requested while the source has no clip.
 */
using UnityEngine;

public class ManagerMusic : MonoBehaviour
{
	//-----------------------------------------------------------------------------
	// Simple Public Variables
	//-----------------------------------------------------------------------------

	public static bool IsGamePaused = false;
	/// <summary>
	/// Copied into the menu source once, in Start; changing it later does not change that source.
	/// </summary>
	public AudioClip m_songMainMenu;

	// Properties
	[HideInInspector]
	public static SongType m_songType;
	
	//-----------------------------------------------------------------------------
	// Custom Public Variables
	//-----------------------------------------------------------------------------

	[HideInInspector]
	public float m_songMuteTimer;

	[HideInInspector]
	public AudioSource m_srcSongMainMenu;
	/// <summary>
	/// Static, so each ManagerMusic's Start overwrites it and every instance shares the last one
	/// created.
	/// </summary>
	[HideInInspector]
	public static AudioSource m_srcSongGameplay;

	//-----------------------------------------------------------------------------
	// Private Variables
	//-----------------------------------------------------------------------------

	private bool m_prevPaused = false;

	//-----------------------------------------------------------------------------
	// MonoBehaviour Methods
	//-----------------------------------------------------------------------------

	private void Start()
	{
		// Clears any earlier sources so that only the two created below are used here.
		AudioSource[] sources = GetComponents<AudioSource>();
		if(sources != null)
		{
			foreach(AudioSource source in sources)
			{
				Destroy(source);
			}
		}
		
		// Special songs

		m_srcSongMainMenu = gameObject.AddComponent<AudioSource>();
		m_srcSongMainMenu.clip = m_songMainMenu;
		m_srcSongMainMenu.loop = true;
		m_srcSongMainMenu.volume = SoundsEqualization.m_songMainMenuVolume;
		// A spatialBlend of 0 makes the song fully 2D, so its loudness does not depend on listener
		// distance.
		m_srcSongMainMenu.spatialBlend = 0.0f;
		
		// Track song

		m_srcSongGameplay = gameObject.AddComponent<AudioSource>();
		// Left empty here; the Gameplay case fills it from ManagerMusicSongInfo.
		m_srcSongGameplay.clip = null;
		m_srcSongGameplay.loop = true;
		m_srcSongGameplay.volume = SoundsEqualization.m_songGameplayVolume;
		m_srcSongGameplay.spatialBlend = 0.0f;
	}
	
	private void LateUpdate()
	{
		// Is there a GamePause state?
		
		if(IsGamePaused)
		{
			// m_prevPaused makes Pause run only on the first paused frame. The return also skips
			// the timer decrement at the end, so the mute countdown does not run down while
			// paused.
			if(m_prevPaused == false)
			{
				m_prevPaused = true;
				
				m_srcSongMainMenu.Pause();
				m_srcSongGameplay.Pause();
			}
			return;
		}
		else
		{
			// Clearing the flag lets the next pause call Pause again; after a pause, the switch
			// below calls Play once isPlaying reads false.
			m_prevPaused = false;
			
			// Music is ON
			
			if(PlayerProfile.gameData.config.IsMusicOn() && PlayerProfile.gameData.config.IsSoundOn() &&
			   m_songMuteTimer <= 0.0f)
			{
				switch(m_songType)
				{
					case SongType.None:
					{
						// Stop all sounds
						
						if(m_srcSongMainMenu && m_srcSongMainMenu.isPlaying)
						{
							m_srcSongMainMenu.Stop();
						}
						
						if(m_srcSongGameplay && m_srcSongGameplay.isPlaying)
						{
							m_srcSongGameplay.Stop();
						}
						
						break;
					}
					case SongType.MainMenu:
					{
						// Start playing Main Menu Song
						
						if(m_srcSongMainMenu.isPlaying == false)
						{
							m_srcSongMainMenu.Play();
						}
						
						// Stop any other song
						
						if(m_srcSongGameplay.isPlaying)
						{
							m_srcSongGameplay.Stop();
						}
						
						break;
					}
					case SongType.Gameplay:
					{
						// Start playing Current Song
						
						if(m_srcSongGameplay.clip != null)
						{
							if(m_srcSongGameplay.isPlaying == false)
							{
								m_srcSongGameplay.Play();
							}
						}
						else
						{
							if(ManagerMusicSongInfo.instance != null)
							{
								m_srcSongGameplay.clip = ManagerMusicSongInfo.instance.m_levelSong;
							}
						}
						
						// Stop any other song
						
						if(m_srcSongMainMenu.isPlaying)
						{
							m_srcSongMainMenu.Stop();
						}
						
						break;
					}
				}
			}
			// Music is OFF
			else
			{
				if(m_srcSongMainMenu.isPlaying)
				{
					m_srcSongMainMenu.Stop();
				}
				
				if(m_srcSongGameplay.isPlaying)
				{
					m_srcSongGameplay.Stop();
				}
			}
		}
		
		// Runs on every unpaused frame whatever the music settings and keeps going below zero,
		// which the <= 0 test allows. Example: setting m_songMuteTimer to 2 keeps music off for
		// about two seconds of unpaused frames.
		m_songMuteTimer -= Time.deltaTime;
	}
}
