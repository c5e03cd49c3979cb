/*
 * Shows its mesh only while the kart's m_onIceAmount is above zero, checking every LateUpdate
 * after Start finds the physics component.
 */
using UnityEngine;

public class KartMeshFrozenCubeController : KartMonoBehaviour
{
	public GameObject myKart;
	KartPhysics myKartInput;
	MeshRenderer myMeshRenderer;
	
	void Start()
	{
		myKartInput = myKart.GetComponent<KartPhysics>();
		myMeshRenderer = GetComponent<MeshRenderer>();
	}

	void LateUpdate()
	{
		if (myKartInput == null) 
		{
			return;
		}
		
		myMeshRenderer.enabled = myKartInput.m_onIceAmount > 0f;
	}
}
