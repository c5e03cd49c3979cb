/*
 * Companion to a temporary sound object. Each frame it recomputes volume and stereo pan from the
 * followed transform or the fixed position, and when the object is destroyed it calls the sound's
 * end callback once.
 */
using UnityEngine;

public class SoundPlayCallback : MonoBehaviour
{
	//-----------------------------------------------------------------------------
	// Public Fields
	//-----------------------------------------------------------------------------

	[HideInInspector]
	public SoundToPlay m_sound = null;

	//-----------------------------------------------------------------------------
	// MonoBehaviour Methods
	//-----------------------------------------------------------------------------

	private void LateUpdate()
	{
		Vector3? pos = m_sound.m_pos3D;
		if(m_sound.m_follow3D != null)
		{
			pos = m_sound.m_follow3D.position;
		}
		
		if(pos != null)
		{
			float volume3d, pan3d;
			if(ManagerSounds.CalcSound3D(pos.Value, m_sound.m_radius3D, out volume3d, out pan3d) == true)
			{
				m_sound.m_source.volume = volume3d * m_sound.m_volume;
				m_sound.m_source.panStereo = pan3d;
			}
			else
			{
				// Out of range mutes the source instead of stopping it, so it becomes audible
				// again if the position moves back within range.
				m_sound.m_source.volume = 0.0f;
				m_sound.m_source.panStereo = 0.0f;
			}
		}
	}

	private void OnDestroy()
	{
		if(m_sound.m_callback != null)
		{
			m_sound.m_callback();
			// Cleared so a repeated call cannot invoke the callback twice.
			m_sound.m_callback = null;
		}
	}
}
