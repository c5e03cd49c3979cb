/*
 * Only declares kart, renderer and animation-state fields, and has no methods.
 */
using UnityEngine;

public class KartMeshFlowerController : KartMonoBehaviour
{
	public GameObject myKart;
	public GameObject myYAdjustment;
	KartPhysics myKartInput;
	MeshRenderer myMeshRenderer;
	bool isAnimating = false;
}
