/*
 * Builds a square grid of ground tiles from one model at startup and then, if enabled, lowers the
 * whole grid as the main camera rises. Awake creates the tiles and records the container's
 * starting height. LateUpdate reads that height each frame and moves the optional scenery along
 * with the container.
 */
using UnityEngine;

public class GroundBehaviour : KartMonoBehaviour {

	public int size = 15;
	public bool ApplyZFightAvoider;
	public GameObject meshModel;
    public Transform trackScenery;

	float startY;
	Transform meshContainer;
    static bool MapForTouches;

	void Awake () {
		CreateMeshes ();

		startY = meshContainer.position.y;
	}

	void CreateMeshes() {
		meshContainer = new GameObject ("MeshContainer").transform;
		meshContainer.SetParent (transform);

		var meshHeight = meshModel.transform.position.y;
		var meshWidth = meshModel.transform.localScale.x;

		var plusHalf = 0; 

		// With size 15 both loops run from -15 to 15, giving 31 by 31 = 961 clones spaced one
		// model width apart.
		for (var r = -size; r <= size; r++) {
			for (var c = -size; c <= size; c++) {
                Transform clone = ((GameObject)Object.Instantiate(meshModel)).transform;
                clone.gameObject.name = string.Format("{0}x{1}", r, c);
                clone.SetParent (meshContainer);
				clone.transform.position = new Vector3 (r * meshWidth + plusHalf, meshHeight, c * meshWidth + plusHalf);
			}
		}

		// The template is destroyed after cloning, so meshModel cannot be used again afterwards.
		Object.DestroyImmediate(meshModel);
	}

	void LateUpdate () {
		
		if(!ApplyZFightAvoider ) {
			return;
		}

		var cam = Camera.main;

		if (cam == null) {
			return;
		}

		// A camera height of 5 or below maps to 0, and 35 or above maps to 1. At height 20 the
		// factor is 0.5, so the grid sits halfway between startY and -1.5.
		var backwardsDistRelativeToCamera = Mathf.InverseLerp(5f, 35f, cam.transform.position.y);
		var newY = Mathf.Lerp(startY, -1.5f, backwardsDistRelativeToCamera);
		meshContainer.position = new Vector3(0f, newY, 0f);

        if (trackScenery != null)
            trackScenery.position = meshContainer.position;
	}
}
