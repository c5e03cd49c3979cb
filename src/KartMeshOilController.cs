/*
 * When the kart's m_onWaterAmount becomes positive, spins the parent object twice around its local
 * up axis with a cubic ease-out. When the amount returns to zero, it cancels that tween and eases
 * the parent's local position and rotation back to zero over a quarter second. The isAnimating
 * flag makes each transition start only once.
 */
using UnityEngine;

public class KartMeshOilController : KartMonoBehaviour
{
	public GameObject myKart;
	public GameObject myYAdjustment;
	KartPhysics myKartInput;
	MeshRenderer myMeshRenderer;
	bool isAnimating = false;
	
	void Start()
	{
		myKartInput = myKart.GetComponent<KartPhysics>();
		// The inspector value is replaced by this object's parent.
		myYAdjustment = transform.parent.gameObject;
	}

	void LateUpdate()
	{
		if (myKartInput == null) 
		{
			return;
		}

		if (myKartInput.m_onWaterAmount > 0f)
		{
			if(!isAnimating)
			{
				isAnimating = true;
				LeanTween.rotateAroundLocal(myYAdjustment, Vector3.up, 720f, 2f)
					.setEaseOutCubic();
			}
		}
		else
		{
			if(isAnimating)
			{
				LeanTween.cancel(myYAdjustment);
				LeanTween.moveLocal(myYAdjustment, Vector3.zero, 0.25f);
				LeanTween.rotateLocal(myYAdjustment, Vector3.zero, 0.25f);
				isAnimating = false;
			}
		}
	}
	
	public void TweenFloatEffect()
	{
		float randomX = UnityEngine.Random.Range(-40f, 40f);
		float randomY = UnityEngine.Random.Range(-40f, 40f);
		float randomZ = UnityEngine.Random.Range(-40f, 40f);
		LeanTween.rotateLocal(myYAdjustment, myYAdjustment.transform.localRotation.eulerAngles + new Vector3(randomX, randomY, randomZ), 4f);
	}
}
