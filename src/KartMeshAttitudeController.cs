/*
 * Makes this mesh follow a kart's transform in LateUpdate. While the kart drifts, the mesh yaws 45
 * degrees toward the drift side, and afterwards it eases back. When a drift ends,
 * EndedDriftingEffect is invoked once, one second later, to clear the ending state. Until then,
 * the return speed grows by one each frame, up to 300.
 */
using UnityEngine;

public class KartMeshAttitudeController : KartMonoBehaviour
{
	public GameObject myKart;
	public GameObject[] TireFXs;
	KartPhysics myKartInput;
	bool endedDrifting = false;
	bool endedDriftingCalled = false;
	Animator animator;
	
	const float DRIFT_ANGLE = 45f;
	int deltaTimeSmothness = 1;
	
	void Start()
	{
		myKartInput = myKart.GetComponent<KartPhysics>();
		animator = GetComponentInChildren<Animator>();
		transform.position = myKart.transform.position;
		transform.rotation = myKart.transform.rotation;
	}

	void LateUpdate()
	{

		if (myKartInput == null) 
		{
			return;
		}

		if (myKartInput.m_isDriftTurningLeft)
		{
			endedDrifting = true;
			transform.rotation = Quaternion.Lerp(transform.rotation, myKart.transform.rotation * Quaternion.AngleAxis(-DRIFT_ANGLE, Vector3.up), Time.deltaTime * 3f);
		}
		else if (myKartInput.m_isDriftTurningRight)
		{
			endedDrifting = true;
			transform.rotation = Quaternion.Lerp(transform.rotation, myKart.transform.rotation * Quaternion.AngleAxis(DRIFT_ANGLE, Vector3.up), Time.deltaTime * 3f);
		}
		else if (endedDrifting) 
		{
			if (!endedDriftingCalled) {
				// Invoke looks the method up by its name string, so renaming EndedDriftingEffect
				// stops this call from working.
				Invoke("EndedDriftingEffect", 1f);
				endedDriftingCalled = true;
			}
			transform.rotation = Quaternion.Lerp(transform.rotation, myKart.transform.rotation, Time.deltaTime * deltaTimeSmothness);
			if (deltaTimeSmothness < 300)
				deltaTimeSmothness++;
		}
		else
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, myKart.transform.rotation, Time.deltaTime * 300f);
		}	
		
		// At 60 fps, the factor is about 5, and Lerp clamps it to 1, so the position effectively
		// snaps to the kart.
		transform.position = Vector3.Lerp(transform.position, myKart.transform.position, Time.deltaTime * 300);

		if (myKartInput && animator!=null)
		{
			// The parameter is damped over 0.2 seconds to avoid sudden jumps.
			animator.SetFloat("Curve", myKartInput.TurnForAnimation(), 0.2f, Time.deltaTime);
		}
	}
	
	void EndedDriftingEffect() 
	{
		endedDrifting = false;
		endedDriftingCalled = false;
		deltaTimeSmothness = 1;
	}
}
