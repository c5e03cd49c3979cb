/*
 * Positions and toggles two build grids: a rotatable one and a ground one, each with a collider as
 * its first child. SetGrid places this object on a surface with its up axis along the given
 * normal, and keeps the ground grid at world height 0.1. IsPointInBounds tests a point against
 * both colliders' bounds. The collider helpers switch off one grid's collider and later restore
 * both.
 */
using UnityEngine;

class TrackBuilderGridManager : KartMonoBehaviour {

    internal static TrackBuilderGridManager instance { get; private set; }

	public Transform Grid;
	public Transform GroundGrid;

    GameObject gridCollider, groundGridCollider;

    void Awake() {
        instance = this;
        gridCollider = Grid.transform.GetChild(0).gameObject;
        groundGridCollider = GroundGrid.transform.GetChild(0).gameObject;
    }

    internal bool IsShowingDoubleGrid {
        get { return Grid.gameObject.activeInHierarchy; }
    }

    /// <summary>
    /// Whichever axis of the grid's bounds is flat (extent at most 0.05) is replaced by its center,
    /// so the point is tested as if it lay on that plane. If no axis is flat, checkPos stays at the
    /// origin. The ground test likewise uses the ground bounds' center height. inBounds is always
    /// set to the ground bounds.
    /// </summary>
    public bool IsPointInBounds(Vector3 point, out Bounds inBounds) {
        var bounds = gridCollider.GetComponent<Collider>().bounds;
        var boundsGround = groundGridCollider.GetComponent<Collider>().bounds;
        var checkPos = Vector3.zero;

		if (bounds.extents.x <= 0.05){
			checkPos = new Vector3(bounds.center.x, point.y ,point.z);
		} else if (bounds.extents.y <= .05) {
			checkPos = new Vector3(point.x, bounds.center.y, point.z);
		} else if (bounds.extents.z <= .05) {
			checkPos = new Vector3(point.x, point.y ,bounds.center.z);
		}

        inBounds = boundsGround;
        Vector3 inFaceZ = new Vector3(point.x, boundsGround.center.y, point.z);

        if (bounds.Contains(checkPos))
            return true;

        if (boundsGround.Contains(inFaceZ))
            return true;

        return false;
    }

    internal void SetGrid(Vector3 position, Vector3 normal, bool showSecondGrid, bool hideGroundGrid = false) {
        gameObject.SetActive(true);
        transform.position = position;
        // Turns the world up axis onto the surface normal, so the grid lies on that surface.
        transform.rotation = Quaternion.FromToRotation(Vector3.up, normal);

        Grid.gameObject.SetActive(showSecondGrid);

        if(showSecondGrid && hideGroundGrid) {
            GroundGrid.gameObject.SetActive(false);
        } else {
            GroundGrid.gameObject.SetActive(true);
            GroundGrid.rotation = Quaternion.identity;
        }

        GroundGrid.position = new Vector3 (0f, 0.1f, 0f);
    }

    internal void DisableOtherGoCollider(GameObject go) {
        // Whichever collider was passed stays on and the other is switched off; ActivateColliders
        // restores both.
        if (go.Equals(gridCollider))
            groundGridCollider.SetActive(false);
        else
            gridCollider.SetActive(false);
    }

    internal void ActivateColliders() {
        groundGridCollider.SetActive(true);
        gridCollider.SetActive(true);
    }

    internal void Deactivate() {
        gameObject.SetActive(false);
    }
}
