// Stand-in for the engine's ParticleSystem: keeps its module settings and play state (a non-looping system
// stops after duration + start lifetime of loop time); simulates and draws no particles.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		static readonly List<ParticleSystem> s_running = new List<ParticleSystem>();

		static ParticleSystem()
		{
			EngineLoop.FrameStep += StepAll;
		}

		bool m_playing;
		bool m_paused;
		float m_time;

		float m_duration = 5f;
		bool m_loop = true;
		MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
		MinMaxCurve m_startSize = new MinMaxCurve(1f);
		MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
		MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
		bool m_emissionEnabled = true;
		MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);
		MinMaxCurve m_rateOverDistance = new MinMaxCurve(0f);
		float m_dampen;

		public bool isPlaying
		{
			get { return m_playing && !m_paused; }
		}

		public bool isPaused
		{
			get { return m_playing && m_paused; }
		}

		public float time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public LimitVelocityOverLifetimeModule limitVelocityOverLifetime
		{
			get { return new LimitVelocityOverLifetimeModule(this); }
		}

		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			if (withChildren)
			{
				list.AddRange(GetComponentsInChildren<ParticleSystem>(true));
			}
			if (!list.Contains(this))
			{
				list.Insert(0, this);
			}
			return list;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (!ps.m_playing)
				{
					ps.m_time = 0f;
				}
				ps.m_playing = true;
				ps.m_paused = false;
				if (!s_running.Contains(ps))
				{
					s_running.Add(ps);
				}
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_playing = false;
				ps.m_paused = false;
				ps.m_time = 0f;
				s_running.Remove(ps);
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps.m_playing)
				{
					ps.m_paused = true;
				}
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		/// <summary>
		/// The body is empty because this stub keeps no particles. In Unity this call removes the
		/// system's live particles; here the play state and time stay as they were.
		/// </summary>
		public void Clear(bool withChildren)
		{
		}

		static void StepAll(float deltaTime)
		{
			for (int i = s_running.Count - 1; i >= 0; i--)
			{
				ParticleSystem ps = s_running[i];
				if (ps == null || !ps.m_playing)
				{
					s_running.RemoveAt(i);
					continue;
				}
				if (ps.m_paused)
				{
					continue;
				}
				ps.m_time += deltaTime;
				if (ps.m_loop)
				{
					if (ps.m_duration > 0f && ps.m_time >= ps.m_duration)
					{
						ps.m_time %= ps.m_duration;
					}
				}
				else if (ps.m_time >= ps.m_duration + ps.m_startLifetime.constantMax)
				{
					ps.m_time = ps.m_duration;
					ps.m_playing = false;
					s_running.RemoveAt(i);
				}
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem m_ps;

			internal MainModule(ParticleSystem ps)
			{
				m_ps = ps;
			}

			public float duration
			{
				get { return m_ps.m_duration; }
				set { m_ps.m_duration = value; }
			}

			public bool loop
			{
				get { return m_ps.m_loop; }
				set { m_ps.m_loop = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return m_ps.m_startLifetime; }
				set { m_ps.m_startLifetime = value; }
			}

			public MinMaxCurve startSize
			{
				get { return m_ps.m_startSize; }
				set { m_ps.m_startSize = value; }
			}

			public MinMaxCurve startSpeed
			{
				get { return m_ps.m_startSpeed; }
				set { m_ps.m_startSpeed = value; }
			}

			public MinMaxGradient startColor
			{
				get { return m_ps.m_startColor; }
				set { m_ps.m_startColor = value; }
			}
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;

			internal EmissionModule(ParticleSystem ps)
			{
				m_ps = ps;
			}

			public bool enabled
			{
				get { return m_ps.m_emissionEnabled; }
				set { m_ps.m_emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return m_ps.m_rateOverTime; }
				set { m_ps.m_rateOverTime = value; }
			}

			public MinMaxCurve rateOverDistance
			{
				get { return m_ps.m_rateOverDistance; }
				set { m_ps.m_rateOverDistance = value; }
			}
		}

		public struct LimitVelocityOverLifetimeModule
		{
			readonly ParticleSystem m_ps;

			internal LimitVelocityOverLifetimeModule(ParticleSystem ps)
			{
				m_ps = ps;
			}

			public float dampen
			{
				get { return m_ps.m_dampen; }
				set { m_ps.m_dampen = value; }
			}
		}

		public struct MinMaxCurve
		{
			ParticleSystemCurveMode m_mode;
			float m_constantMin;
			float m_constantMax;

			public MinMaxCurve(float constant)
			{
				m_mode = ParticleSystemCurveMode.Constant;
				m_constantMin = 0f;
				m_constantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				m_mode = ParticleSystemCurveMode.TwoConstants;
				m_constantMin = min;
				m_constantMax = max;
			}

			public ParticleSystemCurveMode mode
			{
				get { return m_mode; }
				set { m_mode = value; }
			}

			public float constant
			{
				get { return m_constantMax; }
				set { m_constantMax = value; }
			}

			public float constantMin
			{
				get { return m_constantMin; }
				set { m_constantMin = value; }
			}

			public float constantMax
			{
				get { return m_constantMax; }
				set { m_constantMax = value; }
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		public struct MinMaxGradient
		{
			ParticleSystemGradientMode m_mode;
			Color m_colorMin;
			Color m_colorMax;

			public MinMaxGradient(Color color)
			{
				m_mode = ParticleSystemGradientMode.Color;
				m_colorMin = Color.black;
				m_colorMax = color;
			}

			public MinMaxGradient(Color min, Color max)
			{
				m_mode = ParticleSystemGradientMode.TwoColors;
				m_colorMin = min;
				m_colorMax = max;
			}

			public ParticleSystemGradientMode mode
			{
				get { return m_mode; }
				set { m_mode = value; }
			}

			public Color color
			{
				get { return m_colorMax; }
				set { m_colorMax = value; }
			}

			public Color colorMin
			{
				get { return m_colorMin; }
				set { m_colorMin = value; }
			}

			public Color colorMax
			{
				get { return m_colorMax; }
				set { m_colorMax = value; }
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		Gradient = 1,
		TwoColors = 2,
		TwoGradients = 3,
		RandomColor = 4
	}
}
