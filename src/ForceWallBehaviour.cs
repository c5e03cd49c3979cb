/*
 * Shows or hides this object's mesh renderer from a debug visibility flag and, when only hit
 * display is on, shows it on each collision and hides it again after a fixed delay.
 */
using UnityEngine;

internal class ForceWallBehaviour : KartMonoBehaviour {

	private const float HIDE_FORCE_WALL_TIME = 0.75f;

	internal MeshRenderer forceWall;

	private void Awake () {
		this.forceWall = this.gameObject.GetComponent<MeshRenderer>();
		this.forceWall.enabled = TrackBuildBehaviourDebugger.ShowForceWall;
	}

	private void OnCollisionEnter (Collision collision) {
		if (TrackBuildBehaviourDebugger.ShowForceWallWhenHit && !TrackBuildBehaviourDebugger.ShowForceWall) {
			// Cancelling first restarts the 0.75 second timer, so repeated hits keep the mesh
			// visible until 0.75 seconds after the last one.
			this.CancelInvoke();
			this.forceWall.enabled = true;
			this.Invoke(this.DisableForceWallMesh, HIDE_FORCE_WALL_TIME);
		}
	}

	private void DisableForceWallMesh () {
		this.forceWall.enabled = false;
	}
}
