/*
 * Builds track walls between two points from wall prefabs loaded for the track's skin, falling
 * back to the base set when the skin has none. LoadWallPrefabs must run before CreateWall, because
 * wall pieces are picked by index from the static prefab array. Each wall is a tagged, layered
 * container with a box collider, a force wall stretched to the wall length, and a row of pieces
 * laid end to end. BuildTier separately places coloured cube markers, optionally under a shared
 * debug container.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class TrackWallFactory {
	private const int CAP_ID = 0;

	private static GameObject[] wallPrefabs;

	private static Transform DebugContrainer;

	//--------------------------------------------
	// Public methods
	//--------------------------------------------

	internal static void LoadWallPrefabs () {
		if (wallPrefabs == null || wallPrefabs.Length == 0) {
			string path = Paths.GetSkinPathWalls(TrackBehaviour.instance.entity.skin);
			wallPrefabs = Resources.LoadAll<GameObject>(path);
			if (wallPrefabs == null || wallPrefabs.Length == 0) {
				path = Paths.GetSkinPathWallsBase();
				wallPrefabs = Resources.LoadAll<GameObject>(path);
			}
		}
	}

	internal static void ClearPrefabs () {
		wallPrefabs = null;
	}

	internal static TrackWallData CreateWall (Vector3 point1, Vector3 point2, Transform parent) {
		// Length is rounded up to whole units, e.g. 3.2 becomes 4; identical points give 0 and no
		// wall.
		int  dist = (int)Mathf.Ceil(Vector3.Distance (point1, point2));
		if (dist == 0) return null;
		Vector3 position = (point1 + point2) * 0.5f;
		// Only the yaw of the direction from point1 to point2 is kept in the wall data.
		Quaternion angle = Quaternion.LookRotation(point2 - point1, Vector3.up);
		TrackWallData wallData = new TrackWallData (position, angle.eulerAngles.y, dist);
		CreateWall(wallData, parent);
		return wallData;
	}

	internal static void CreateWall(TrackWallData wallData, Transform parent) {
		Vector3 position = wallData.Position;
		Quaternion angle = Quaternion.Euler(0, wallData.Angle, 0);
		int size = wallData.s;
		Transform container = CreateCollider(size.ToString());
		Transform forceWall = Object.Instantiate(PrefabManager.PrefabEntity.ForceWall).transform;
		forceWall.localScale = new Vector3(1, 1, size);
		forceWall.SetParent(container);
		forceWall.localPosition = new Vector3(0, 1, 0);
		int[] ids = ListOfWallbyDistance(size);
		// Pieces are laid from one end, starting half the wall length behind the container's
		// centre.
		float sPos = -size * 0.5f;
		for (int i = 0; i < ids.Length; ++i) {
			Transform wall = Object.Instantiate(wallPrefabs[ids[i]]).transform;
			// Prefab 0 is a one-unit cap; any other index k is 2^(k-1) units long.
			int wallSize = ids[i] == CAP_ID ? 1 : (int)Mathf.Pow(2, ids[i] - 1);
			wall.SetParent(container);
			// The container is still at the origin and unrotated here, so this world position acts
			// as a local one and the pieces follow when the container is placed.
			wall.position = new Vector3(0 , -0.5f, sPos + wallSize * 0.5f);
			// The first piece is turned 180 degrees so it faces the other way from the rest.
			if(i == 0)
				wall.localRotation = Quaternion.Euler(0, 180, 0);
			sPos += wallSize;
		}
		container.SetParent(parent);
		container.position = position + new Vector3(0, 0.5f, 0);
		container.rotation = angle;
	}

	private static Transform CreateCollider(string name) {
		GameObject container = new GameObject(name);
		container.AddComponent<BoxCollider>().isTrigger = false;
		container.tag = TagManager.Wall;
		container.layer = LayerManager.Walls;
		return container.transform;
	}

	/// <summary>
	/// Lengths 1 and 2 use one or two caps; longer walls get a cap at each end and fill the
	/// remaining length greedily with the largest power-of-two pieces. For example, length 7 with
	/// four prefabs leaves 5, filled by index 3 (4 units) and index 1 (1 unit), giving [0, 3, 1,
	/// 0].
	/// </summary>
	private static int[] ListOfWallbyDistance(int dist) {
		if (dist == 1)
			return new int[1];
		if (dist == 2)
			return new int[2];
		
		dist -= 2;

		List<int> ids = new List<int>();
		int index = wallPrefabs.Length - 2;
		ids.Add(CAP_ID);
		while (dist > 0 && index >= 0) {
			int wallSize = Mathf.RoundToInt(Mathf.Pow(2, index));
			if (wallSize > dist) {
				--index;
			} else {
				ids.Add(index + 1);
				dist -= wallSize;
			}
		}
		ids.Add(CAP_ID);
		return ids.ToArray();
	}

	internal static GameObject BuildTier (Transform wallContainer, Vector2 point, bool isDebug = false, int colorId = 0) {
		// Colour ids 0 to 4 pick fixed colours; any other value gives magenta.
		Color color = colorId == 0 ? Color.black : colorId == 1 ? Color.blue : colorId == 2 ? Color.green : colorId == 3 ? Color.red : colorId == 4 ? Color.cyan : Color.magenta;
		Transform tierContainer = wallContainer;
		if (isDebug) {
			// Debug markers share one lazily created container, parented under the first wall
			// container passed in.
			if (DebugContrainer == null) {
				DebugContrainer = new GameObject("DebugContrainer").transform;
				DebugContrainer.SetParent(wallContainer);
			}
			tierContainer = DebugContrainer;
		}
		// The 0.0625 * 5 shift is half the marker's width of 0.125 * 5.
		Vector3 position = (new Vector3(point.x * 0.125f, 0, point.y * 0.125f) - TrackOccupation.worldOccOffset) * 5 + Vector3.right * 0.0625f * 5 + Vector3.forward * 0.0625f * 5;
		GameObject prism = GameObject.CreatePrimitive(PrimitiveType.Cube);
		// The primitive's collider is removed so markers take no part in physics.
		Object.Destroy (prism.GetComponent<Collider>());
		prism.transform.localScale = new Vector3(0.125f*5, 2, 0.125f*5);
		prism.transform.position = position - new Vector3(1, 0, 1) * 5 * 0.5f;
		prism.transform.SetParent(tierContainer);
		prism.GetComponent<MeshRenderer>().material.color = color;
		return prism;
	}

}
