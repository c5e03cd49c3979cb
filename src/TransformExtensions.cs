// Transform helpers: emptying a container and snapping to the track tile grid.
using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// Destroys every child at once, so the container is empty (childCount 0) when this returns.
	/// </summary>
	public static void ClearChildrens(this Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Object.DestroyImmediate(parent.GetChild(i).gameObject);
		}
	}

	public static void SnapToGrid(this Transform transform)
	{
		transform.position = transform.position.SnapToGrid();
	}
}
