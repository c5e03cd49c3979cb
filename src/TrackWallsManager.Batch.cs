// The part of TrackWallsManager that batches the built walls: the walls under the container are combined for static batching and keep their colliders.
using UnityEngine;

internal static partial class TrackWallsManager
{
	private static void ApplyBatch(Transform container)
	{
		if (container == null || container.childCount == 0)
		{
			return;
		}
		var walls = new GameObject[container.childCount];
		for (int i = 0; i < walls.Length; i++)
		{
			walls[i] = container.GetChild(i).gameObject;
		}
		StaticBatchingUtility.Combine(walls, container.gameObject);
	}
}
