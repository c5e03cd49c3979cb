// Stand-in for the engine's AudioSource: keeps its settings and play state; its time runs with the player loop
// until the clip's length (a looping one wraps; with no clip it plays until Stop); makes no sound.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		static readonly HashSet<AudioSource> s_playing = new HashSet<AudioSource>(ReferenceEqualityComparer.Instance);

		static AudioSource()
		{
			EngineLoop.FrameStep += StepAll;
		}

		bool m_playing;
		bool m_paused;
		float m_time;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float panStereo { get; set; }
		public float spatialBlend { get; set; }

		public bool isPlaying
		{
			get { return m_playing && !m_paused; }
		}

		public float time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		public void Play()
		{
			m_time = 0f;
			m_playing = true;
			m_paused = false;
			s_playing.Add(this);
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_time = 0f;
			s_playing.Remove(this);
		}

		public void Pause()
		{
			if (m_playing)
			{
				m_paused = true;
			}
		}

		static void StepAll(float deltaTime)
		{
			foreach (AudioSource source in new List<AudioSource>(s_playing))
			{
				if (source == null || !source.m_playing)
				{
					s_playing.Remove(source);
				}
				else if (!source.m_paused && source.isActiveAndEnabled)
				{
					source.Advance(Time.unscaledDeltaTime);
				}
			}
		}

		void Advance(float deltaTime)
		{
			m_time += deltaTime * Mathf.Abs(pitch);
			if (clip == null)
			{
				return;
			}
			float length = clip.length;
			if (m_time < length)
			{
				return;
			}
			if (loop && length > 0f)
			{
				m_time %= length;
			}
			else
			{
				Stop();
			}
		}
	}
}
