/*
 * Static sound manager. Start loads every AudioClip from the configured Resources folders and
 * groups the clips into variations keyed by name, with trailing digits, underscores and spaces
 * removed. Play calls pick a variation and queue it, either straight into the scheduled list or
 * into the delayed list. LateUpdate advances both lists with a capped real-time step, promoting
 * delayed sounds and starting scheduled ones. A started entry stays listed for a short replay
 * window, which stops the same clip from being queued again right away.
 */
using UnityEngine;
using System.Collections.Generic;

public class ManagerSounds : MonoBehaviour {
	public static bool IsGamePaused = false;

	private static List<SoundToPlay> m_scheduledSounds = new List<SoundToPlay>();
	private static List<SoundToPlay> m_delayedSounds = new List<SoundToPlay>();
	/// <summary>
	/// Case-insensitive, so Play("button click") finds clips loaded under Button click.
	/// </summary>
	private static Dictionary<string, List<AudioClip>> m_namedSoundFX = new Dictionary<string,List<AudioClip>>(System.StringComparer.OrdinalIgnoreCase);
	public static Troschuetz.Random.StandardGenerator m_random = new Troschuetz.Random.StandardGenerator();

	public string[] m_soundFolders;
	private AudioClip[] m_soundFX;

	/// <summary>
	/// Once a started entry's elapsed time passes this many seconds, it is dropped from the
	/// scheduled list and its clip can be queued again.
	/// </summary>
	private const float m_replayMinTime = 0.010f;
	private float m_lastRealtime = 1f;

	/// <summary>
	/// Returns how many variations were loaded under a name, or 0 with a warning when there are
	/// none.
	/// </summary>
	public static int GetAudioVariationCount(string name)
	{
		List<AudioClip> list = null;
		if (ManagerSounds.m_namedSoundFX.TryGetValue(name, out list))
		{
			return list.Count;
		}
		else
		{
			Console.LogWarning("Sound effect not found: " + name);
			return 0;
		}
	}
	
	public static void Stop(string playbackId)
	{
		// Stops a sound by destroying the scene object named TempAudio_ plus the playback id, if
		// such an object exists.
		GameObject preexisting = GameObject.Find("TempAudio_" + playbackId);
		if(preexisting != null)
			GameObject.Destroy(preexisting);
	}
	
	public static bool Play(string name, float delay = 0f, float volume = 1f, float pan = 0f, float pitch = 1f, int variation = -1, string playbackId = "", SoundToPlay.EndedCallback cb = null, Transform follow3D = null, Vector3? pos3D = null, float radius3D = 0)
	{
		List<AudioClip> list = null;
		if (ManagerSounds.m_namedSoundFX.TryGetValue(name, out list) && list.Count > 0)
		{
			// A negative variation picks one at random; an explicit index past the end of the list
			// logs a warning and plays nothing.
			if(variation < 0)
			{
				variation = m_random.Next(0, list.Count);
			}
			
			if(variation >= list.Count)
			{
				Console.LogWarning("Sound effect variation " + variation + "not found for: " + name);
				return false;
			}
			
			Play(list[variation], delay, volume, pan, pitch, playbackId, cb, follow3D, pos3D, radius3D);
			return true;
		}
		else
		{
			Console.LogWarning("Sound effect not found: " + name);
			return false;
		}
	}
	
	public static void Play(AudioClip clip, float delay = 0f, float volume = 1f, float pan = 0f, float pitch = 1f, string playbackId = "", SoundToPlay.EndedCallback cb = null, Transform follow3D = null, Vector3? pos3D = null, float radius3D = 0){
		if(clip)
		{
			// An undelayed sound goes straight to the scheduled list, and a clip that is already
			// listed there is dropped rather than queued twice.
			if(delay <= 0)
			{
				// Identical sounds can't play on the same frame
				bool bail = false;
				foreach(SoundToPlay probe in m_scheduledSounds)
				{
					if(probe.m_clip == clip)
					{
						bail = true;
						break;
					}
				}
				if(bail == false)
				{
					m_scheduledSounds.Add(new SoundToPlay(clip, volume, pan, pitch, 0.0f, playbackId, cb, follow3D, pos3D, radius3D));
				}
			}
			else
			{
				// A delayed sound keeps its delay in m_time and counts down in UpdateAllSounds.
				m_delayedSounds.Add(new SoundToPlay(clip, volume, pan, pitch, delay, playbackId, cb, follow3D, pos3D, radius3D));
			}
		}
	}
	
	public static bool CalcSound3D(Vector3 pos, float radius, out float volume, out float pan)
	{
		volume = 0f;
		pan = 0f;
		if(!Camera.main)
			return false;
		
		Vector3 cameraPos = Camera.main.transform.position;
		Vector3 relativePos = pos - cameraPos;
		
		// Squared distances skip a square root for sounds beyond the radius; a radius of 0 always
		// fails this test.
		float distSquared = Vector3.SqrMagnitude(relativePos);
		if(distSquared >= radius*radius)
			return false;

		// Volume is the square root of the remaining fraction: radius 10 at distance 7.5 gives
		// sqrt(0.25) = 0.5, and distance 0 gives 1.
		volume = Mathf.Pow(1.0f - (Mathf.Sqrt(distSquared) / radius), 0.5f);
		
		// Pan is the signed distance along the camera's right axis in world units, not clamped
		// here; a positive value means right of the camera.
		pan = Vector3.Dot(relativePos, Camera.main.transform.right);
		
		return true;
	}
	
	/// <summary>
	/// Both overloads play with pan 0 and pass either a transform to follow or a fixed position,
	/// together with the radius.
	/// </summary>
	public static bool Play3D(Transform follow3D, float radius, string name, float delay = 0f, float volume = 1f, float pitch = 1f, int variation = -1, string playbackId = "", SoundToPlay.EndedCallback cb = null){
		return Play(name, delay, volume, 0.0f, pitch, variation, playbackId, cb, follow3D, null, radius);
	}
	
	public static bool Play3D(Vector3 pos, float radius, string name, float delay = 0f, float volume = 1f, float pitch = 1f, int variation = -1, string playbackId = "", SoundToPlay.EndedCallback cb = null){
		return Play(name, delay, volume, 0.0f, pitch, variation, playbackId, cb, null, pos, radius);
	}
	
	
	void Start () {
		List<AudioClip> sounds = new List<AudioClip>();
		foreach(string folder in m_soundFolders)
		{
			// Clips from all folders go into one array, so matching base names in different
			// folders merge into one variation list.
			Object [] files = Resources.LoadAll(folder, typeof(AudioClip));
			foreach(AudioClip file in files)
			{
				sounds.Add(file);
			}
		}
		
		m_soundFX = sounds.ToArray();
		
		char[] trimDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '_', ' '};
		foreach(AudioClip clip in m_soundFX)
		{
			// Strips trailing digits, underscores and spaces, so Hit_01 and Hit_02 both land under
			// Hit; a name made only of those characters becomes the empty key.
			string name = clip.name.TrimEnd(trimDigits);
			List<AudioClip> list = null;
			if(m_namedSoundFX.TryGetValue(name, out list) == false)
			{
				list = new List<AudioClip>();
				m_namedSoundFX[name] = list;
			}
			list.Add(clip);
		}
	}
	
	void LateUpdate () {
		float dt = 0f;
		if(m_lastRealtime > 0f)
		{
			dt = Time.realtimeSinceStartup - m_lastRealtime;
		}
		m_lastRealtime = Time.realtimeSinceStartup;
		// The step is capped at 1/20 s, so a two-second stall advances delays and replay windows
		// by only 0.05 s.
		UpdateAllSounds(Mathf.Min(dt, 1f/20f));
	}
	
	// Static access for other codepaths that don't support coroutines
	private static void UpdateAllSounds(float dt)
	{
		// Update all the sounds that waiting for their delay time to elapse
		for(int i=m_delayedSounds.Count-1; i>=0; --i)
		{
			// Both loops run backwards, so RemoveAt never shifts an entry that has not been
			// visited yet.
			m_delayedSounds[i].m_time -= dt;
			if(m_delayedSounds[i].m_time <= 0.0f)
			{
				// Exactly 0 marks an entry as ready, which the scheduled loop checks with == 0.
				// Promoted entries are appended and play in this same update, without the
				// same-clip check that Play applies.
				m_delayedSounds[i].m_time = 0.0f;
				m_scheduledSounds.Add(m_delayedSounds[i]);
				m_delayedSounds.RemoveAt(i);
			}
		}
		
		// Update all the sounds that have been scheduled for playback
		for(int i=m_scheduledSounds.Count-1; i>=0; --i)
		{
			// A started entry advances by dt and is removed once its elapsed time exceeds
			// m_replayMinTime. At 60 frames per second one step of about 0.017 s already exceeds
			// 0.010, so a started sound leaves the list on the next update.
			if(m_scheduledSounds[i].m_time == 0.0f)
			{
				// Play it!
				if(m_scheduledSounds[i].Play() == false)
				{
					// If this sound refreshed itself, then remove it from the scheduled sound list.
					// Normally we don't want to remove it until it has finished playback for self silencing,
					// but in this case it has already been silenced so its safe.
					m_scheduledSounds.RemoveAt(i);
					continue;
				}
			}
			else if(m_scheduledSounds[i].m_time > ManagerSounds.m_replayMinTime)
			{
				// Remove it
				m_scheduledSounds.RemoveAt(i);
				continue;
			}
			
			// Step forward through time!
			m_scheduledSounds[i].m_time += dt;
		}
	}
}
