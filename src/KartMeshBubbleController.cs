/*
 * Only declares references to a kart, an adjustment object and a renderer, and has no methods.
 */
using UnityEngine;

public class KartMeshBubbleController : KartMonoBehaviour
{
	public GameObject myKart;
	public GameObject myYAdjustment;
	KartPhysics myKartInput;
	MeshRenderer myMeshRenderer;
}
