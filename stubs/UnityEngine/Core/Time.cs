// Stand-in for the engine's Time: game time advanced by EngineLoop.Step (deltaTime is fixedDeltaTime inside FixedUpdate).
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_time;
		internal static float s_deltaTime;
		internal static float s_unscaledTime;
		internal static float s_unscaledDeltaTime;
		internal static float s_fixedTime;
		internal static float s_fixedUnscaledTime;
		internal static float s_realtimeSinceStartup;
		internal static int s_frameCount;
		internal static bool s_inFixedStep;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;

		public static float time
		{
			get { return s_inFixedStep ? s_fixedTime : s_time; }
		}

		public static float deltaTime
		{
			get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; }
		}

		/// <summary>
		/// Unlike Unity, which gives fixedUnscaledTime here inside FixedUpdate, this stub always
		/// gives the frame's unscaled time, and unscaledDeltaTime below always gives the frame's
		/// step.
		/// </summary>
		public static float unscaledTime
		{
			get { return s_unscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float fixedTime
		{
			get { return s_fixedTime; }
		}

		public static float fixedUnscaledTime
		{
			get { return s_fixedUnscaledTime; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		// Unscaled time stepped by EngineLoop (not the wall clock), so runs are repeatable.
		public static float realtimeSinceStartup
		{
			get { return s_realtimeSinceStartup; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}

		internal static void ResetAll()
		{
			s_time = 0f;
			s_deltaTime = 0f;
			s_unscaledTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_fixedTime = 0f;
			s_fixedUnscaledTime = 0f;
			s_realtimeSinceStartup = 0f;
			s_frameCount = 0;
			s_inFixedStep = false;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
		}
	}
}
