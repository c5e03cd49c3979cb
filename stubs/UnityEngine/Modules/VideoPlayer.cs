// Stand-in for the engine's VideoPlayer and VideoClip: keeps its settings; while playing, its time runs with the
// player loop and loopPointReached fires when it reaches the length (a url video has no known length, so it
// plays until Stop). Shows nothing.
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode
	{
		None = 0,
		AudioSource = 1,
		Direct = 2,
		APIOnly = 3
	}

	public enum VideoRenderMode
	{
		CameraFarPlane = 0,
		CameraNearPlane = 1,
		RenderTexture = 2,
		MaterialOverride = 3,
		APIOnly = 4
	}

	public enum VideoSource
	{
		VideoClip = 0,
		Url = 1
	}

	public sealed class VideoClip : Object
	{
		// Stand-in only: the engine makes clips from imported files.
		public VideoClip(double length, double frameRate = 30.0)
		{
			this.length = length;
			this.frameRate = frameRate;
		}

		public double length { get; }
		public double frameRate { get; }

		public ulong frameCount
		{
			get { return (ulong)System.Math.Round(length * frameRate); }
		}
	}

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		static readonly HashSet<VideoPlayer> s_active = new HashSet<VideoPlayer>(ReferenceEqualityComparer.Instance);

		static VideoPlayer()
		{
			EngineLoop.FrameStep += StepAll;
		}

		VideoClip m_clip;
		string m_url = "";
		bool m_playing;
		bool m_preparing;
		double m_time;
		readonly Dictionary<ushort, AudioSource> m_audioTargets = new Dictionary<ushort, AudioSource>();
		readonly Dictionary<ushort, bool> m_audioTracks = new Dictionary<ushort, bool>();

		public event EventHandler loopPointReached;
		public event EventHandler prepareCompleted;

		public VideoSource source { get; set; } = VideoSource.VideoClip;
		public bool playOnAwake { get; set; } = true;
		public bool waitForFirstFrame { get; set; } = true;
		public bool isLooping { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
		public float targetCameraAlpha { get; set; } = 1f;
		public bool isPrepared { get; private set; }

		public VideoClip clip
		{
			get { return m_clip; }
			set
			{
				m_clip = value;
				source = VideoSource.VideoClip;
				Unprepare();
			}
		}

		public string url
		{
			get { return m_url; }
			set
			{
				m_url = value ?? "";
				source = VideoSource.Url;
				Unprepare();
			}
		}

		VideoClip CurrentClip
		{
			get { return source == VideoSource.VideoClip ? m_clip : null; }
		}

		public double length
		{
			get { return CurrentClip != null ? CurrentClip.length : 0.0; }
		}

		public float frameRate
		{
			get { return CurrentClip != null ? (float)CurrentClip.frameRate : 0f; }
		}

		public ulong frameCount
		{
			get { return CurrentClip != null ? CurrentClip.frameCount : 0UL; }
		}

		public double time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		public bool isPlaying
		{
			get { return m_playing; }
		}

		/// <summary>
		/// Track switches and target sources are only recorded; this stub plays no sound, while
		/// Unity routes each enabled track's audio to the chosen output.
		/// </summary>
		public void EnableAudioTrack(ushort trackIndex, bool enabled)
		{
			m_audioTracks[trackIndex] = enabled;
		}

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
		{
			m_audioTargets[trackIndex] = source;
		}

		void Unprepare()
		{
			m_playing = false;
			m_preparing = false;
			isPrepared = false;
			m_time = 0.0;
		}

		// Preparing finishes on the next frame.
		public void Prepare()
		{
			if (!isPrepared)
			{
				m_preparing = true;
				s_active.Add(this);
			}
		}

		public void Play()
		{
			Prepare();
			m_playing = true;
			s_active.Add(this);
		}

		public void Pause()
		{
			m_playing = false;
		}

		public void Stop()
		{
			m_playing = false;
			m_preparing = false;
			isPrepared = false;
			m_time = 0.0;
			s_active.Remove(this);
		}

		static void StepAll(float deltaTime)
		{
			foreach (VideoPlayer player in new List<VideoPlayer>(s_active))
			{
				if (player == null)
				{
					s_active.Remove(player);
				}
				else if (player.isActiveAndEnabled)
				{
					player.Step(Time.unscaledDeltaTime);
				}
			}
		}

		void Step(float deltaTime)
		{
			if (m_preparing)
			{
				m_preparing = false;
				isPrepared = true;
				if (prepareCompleted != null)
				{
					prepareCompleted(this);
				}
				if (!m_playing)
				{
					return;
				}
			}
			if (!m_playing)
			{
				return;
			}
			m_time += deltaTime * playbackSpeed;
			double end = length;
			if (CurrentClip == null || m_time < end)
			{
				return;
			}
			if (isLooping && end > 0.0)
			{
				m_time %= end;
			}
			else
			{
				m_time = end;
				m_playing = false;
				s_active.Remove(this);
			}
			if (loopPointReached != null)
			{
				loopPointReached(this);
			}
		}
	}
}
