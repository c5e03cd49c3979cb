/*
 * Describes a one-shot sound and plays it on a temporary GameObject that destroys itself when the
 * clip ends. Play sets the starting volume and pan, either the given values or 3D values from
 * ManagerSounds.CalcSound3D, and attaches SoundPlayCallback when a callback or position needs
 * per-frame handling.
 */
using UnityEngine;

public class SoundToPlay
{
	public delegate void EndedCallback();

	public float m_time;
	public AudioClip m_clip;
	public float m_volume;
	public float m_pan;
	public float m_pitch;
	public string m_playbackId;
	public EndedCallback m_callback;
	
	public Transform m_follow3D;
	/// <summary>
	/// Null means the sound is not positional; when m_follow3D is set, its position takes
	/// precedence.
	/// </summary>
	public Vector3? m_pos3D;
	public float m_radius3D;

	public AudioSource m_source = null;

	//-----------------------------------------------------------------------------
	// Constructors
	//-----------------------------------------------------------------------------

	public SoundToPlay(AudioClip clip, float volume, float pan = 0.0f, float pitch = 1.0f, float time = 0.0f, string playbackId = "", EndedCallback callback = null, Transform follow3D = null, Vector3? pos3D = null, float radius3D = 0.0f)
	{
		m_clip = clip;
		m_volume = volume;
		m_pan = pan;
		m_pitch = pitch;
		m_time = time;
		m_playbackId = playbackId;
		m_callback = callback;

		m_follow3D = follow3D;
		m_pos3D = pos3D;
		m_radius3D = radius3D;

		m_source = null;
	}

	//-----------------------------------------------------------------------------
	// Internal Methods
	//-----------------------------------------------------------------------------
	
	public bool Play()
	{
		if(PlayerProfile.gameData.config.IsSoundOn() == false)
		{
			return false;
		}
		
		float volume3d = 1.0f;
		float pan3d = 0.0f;
		
		Vector3? pos = m_pos3D;
		if(m_follow3D != null)
		{
			pos = m_follow3D.position;
		}

		if(pos != null)
		{
			// An out-of-range positional sound is never started: Play returns false and the end
			// callback never runs.
			if(ManagerSounds.CalcSound3D(pos.Value, m_radius3D, out volume3d, out pan3d) == false)
			{
				return false;
			}
		}
		
		GameObject go = new GameObject("TempAudio_" + m_playbackId);
		go.transform.position = Vector3.zero;
		m_source = go.AddComponent<AudioSource>();
		m_source.clip = m_clip;
		m_source.volume = pos == null ? m_volume : volume3d * m_volume;
		// Positional sounds ignore m_pan and use the computed pan instead.
		m_source.panStereo = pos == null ? m_pan : pan3d;
		m_source.pitch = m_pitch;
		m_source.spatialBlend = 0.0f;
		
		if(m_callback != null || pos != null)
		{
			SoundPlayCallback script = go.AddComponent<SoundPlayCallback>();
			script.m_sound = this;
		}
		
		m_source.Play();
		
		// Destroy when finished playing
		
		Object.Destroy(go, (m_pitch > 0.0f ? m_clip.length / m_pitch : m_clip.length) + 0.01f);
		return true;
	}
}
