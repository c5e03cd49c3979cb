/*
 * Declares references to a kart object, a Y-adjustment object, kart physics and mesh renderers,
 * plus an activity flag that starts false.
 */
using UnityEngine;

public class KartMeshWingsController : KartMonoBehaviour
{
	public GameObject myKart;
	public GameObject myYAdjustment;
	KartPhysics myKartInput;
	MeshRenderer[] myMeshRenderers;
	bool isActive = false;
}
