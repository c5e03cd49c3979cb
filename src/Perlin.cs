// Smooth 3D gradient noise (Perlin's improved noise), about -1..1, used for the bumps of wheels on the ground.
using UnityEngine;

public static class Perlin
{
	private static readonly int[] m_perm = BuildPermutation();

	private static int[] BuildPermutation()
	{
		// A fixed shuffle of 0..255 (seeded), repeated once so lookups never wrap.
		var random = new System.Random(151);
		int[] p = new int[256];
		for (int i = 0; i < 256; i++)
		{
			p[i] = i;
		}
		for (int i = 255; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		int[] perm = new int[512];
		for (int i = 0; i < 512; i++)
		{
			perm[i] = p[i & 255];
		}
		return perm;
	}

	public static float Noise(Vector3 position)
	{
		return Noise(position.x, position.y, position.z);
	}

	public static float Noise(float x, float y, float z)
	{
		int X = Mathf.FloorToInt(x) & 255;
		int Y = Mathf.FloorToInt(y) & 255;
		int Z = Mathf.FloorToInt(z) & 255;
		x -= Mathf.Floor(x);
		y -= Mathf.Floor(y);
		z -= Mathf.Floor(z);
		float u = Fade(x);
		float v = Fade(y);
		float w = Fade(z);

		int A = m_perm[X] + Y;
		int AA = m_perm[A] + Z;
		int AB = m_perm[A + 1] + Z;
		int B = m_perm[X + 1] + Y;
		int BA = m_perm[B] + Z;
		int BB = m_perm[B + 1] + Z;

		return Lerp(w,
			Lerp(v,
				Lerp(u, Grad(m_perm[AA], x, y, z), Grad(m_perm[BA], x - 1, y, z)),
				Lerp(u, Grad(m_perm[AB], x, y - 1, z), Grad(m_perm[BB], x - 1, y - 1, z))),
			Lerp(v,
				Lerp(u, Grad(m_perm[AA + 1], x, y, z - 1), Grad(m_perm[BA + 1], x - 1, y, z - 1)),
				Lerp(u, Grad(m_perm[AB + 1], x, y - 1, z - 1), Grad(m_perm[BB + 1], x - 1, y - 1, z - 1))));
	}

	private static float Fade(float t)
	{
		return t * t * t * (t * (t * 6f - 15f) + 10f);
	}

	private static float Lerp(float t, float a, float b)
	{
		return a + t * (b - a);
	}

	private static float Grad(int hash, float x, float y, float z)
	{
		// One of 12 edge directions of a cube, picked by the low 4 bits of the hash.
		int h = hash & 15;
		float u = h < 8 ? x : y;
		float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
		return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
	}
}
