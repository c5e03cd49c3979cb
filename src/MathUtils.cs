using UnityEngine;
using System.Globalization;

public class MathUtils
{
	public static bool AreEqual(float f1, float f2)
	{
		return Mathf.Abs(f1 - f2) < 0.0001f;
	}

	public static float QuadraticEaseOut(float t, float d)
	{
		return (float)(1.0f - Mathf.Pow(1.0f - t/d, 4.0f));
	}

	public static float CubicEaseOut(float t, float d)
	{
		return (float)(1.0f - Mathf.Pow(1.0f - t/d, 3.0f));
	}

	public static float SquaredEaseOut(float t, float d)
	{
		return (float)(1.0f - Mathf.Pow(1.0f - t/d, 2.0f));
	}

	public static float FloatTo2Decimals(float f)
	{
		return (Mathf.Round(f * 100.0f)) * 0.01f;
	}

	// The ToString was messing the "." and "," depending of the user's language, so I created this formatter to solve it.
	static CultureInfo ci = CultureInfo.InvariantCulture;
	public static string FloatToString(float f)
	{
		return f.ToString("#0.00", ci);
	}

	public static int ModInt(int x, int m)
	{
		int r = x%m;
		return r<0 ? r+m : r;
	}

	public static bool IsPair(int x)
	{
		return (x%2) == 0;
	}
}
