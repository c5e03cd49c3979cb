// Stand-in for the Unity engine's Random: Unity's API on System.Random (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		/// <summary>
		/// A seed starts System.Random's sequence, so the numbers drawn after seeding differ from
		/// those Unity gives for the same seed.
		/// </summary>
		public static void InitState(int seed)
		{
			s_Random = new System.Random(seed);
		}

		// Uniform in [0, 1], both ends included.
		public static float value
		{
			get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); }
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
				return minInclusive;
			if (minInclusive < maxExclusive)
				return s_Random.Next(minInclusive, maxExclusive);
			return s_Random.Next(maxExclusive + 1, minInclusive + 1);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 dir = onUnitSphere;
				float r = (float)Math.Pow(s_Random.NextDouble(), 1.0 / 3.0);
				return dir * r;
			}
		}

		static Vector3 onUnitSphere
		{
			get
			{
				float z = (float)(s_Random.NextDouble() * 2.0 - 1.0);
				float a = (float)(s_Random.NextDouble() * Math.PI * 2.0);
				float r = (float)Math.Sqrt(1.0 - z * z);
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}
	}
}
