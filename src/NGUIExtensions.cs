/*
 * Extension methods that set NGUI widget sizes from Vector2 values and convert colours to and from
 * Vector3 and Vector4.
 */
using UnityEngine;

public static class NGUIExtensions
{
	public static void SetDimensions(this UIWidget widget, Vector2 dims)
	{
		// Mathf.RoundToInt sends .5 to the even integer, so (10.5, 11.5) becomes 10 by 12.
		widget.SetDimensions(Mathf.RoundToInt(dims.x), Mathf.RoundToInt(dims.y));
	}

	public static void SumDimensions(this UIWidget widget, Vector2 dims)
	{
		// Each offset is rounded before it is added, so width 100 plus 2.6 gives 103, and height
		// 50 plus -3.4 gives 47.
		widget.SetDimensions(widget.width + Mathf.RoundToInt(dims.x), widget.height + Mathf.RoundToInt(dims.y));
	}

	public static Vector2 GetDimensions(this UIWidget widget)
	{
		return new Vector2((float)widget.width, (float)widget.height);
	}

	public static Vector3 RGBtoVector(this Color color)
	{
		return new Vector3(color.r, color.g, color.b);
	}

	public static Vector4 RGBAtoVector(this Color color)
	{
		return new Vector4(color.r, color.g, color.b, color.a);
	}

	public static Color VectorToColor(this Vector3 vector)
	{
		// The three-argument Color constructor sets alpha to 1.
		return new Color(vector.x, vector.y, vector.z);
	}

	public static Color VectorToColor(this Vector4 vector)
	{
		return new Color(vector.x, vector.y, vector.z, vector.w);
	}
}
