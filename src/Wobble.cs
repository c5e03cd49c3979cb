using UnityEngine;

public class Wobble : MonoBehaviour
{
	
	// Update is called once per frame
	void Update () {
		// Instead of the speed of the object, we're going to track the wobbleReference.
		// this is because the wobble reference might actually the a parent object that is in charge of moving this object around,
		// if we only track the speed of this object, our object will not know that it is actually in motion and will not wobble.
		
		if (Time.deltaTime > 0f) {
			
			// used for time-based animations, instead of simply updating them by infinite speed
			refTime += Time.deltaTime;
			
			// for faster recovery in case of fast motion, because of a more responsive wobble
			float lerpFactor = Time.deltaTime * Recovery;
			
			// go back to 0 at the speed of Time.deltaTime * Recovery (slow recovery = 1f, fast recovery = 10f)
			wobbleAmountToAddX = Mathf.Lerp (wobbleAmountToAddX, 0, lerpFactor);
			wobbleAmountToAddY = Mathf.Lerp (wobbleAmountToAddY, 0, lerpFactor);
			wobbleAmountToAddZ = Mathf.Lerp (wobbleAmountToAddZ, 0, lerpFactor);
			
			// the final wobble with a little bit of sinus movement
			var wobbleSine = Mathf.Sin (2*Mathf.PI * WobbleSpeed * refTime);
			wobbleAmountX = wobbleAmountToAddX * wobbleSine;
			wobbleAmountY = wobbleAmountToAddY * wobbleSine;
			wobbleAmountZ = wobbleAmountToAddZ * wobbleSine;
			
			// calculate our speed (used for wobble acceleration)
			velocity = (lastPos - wobbleReference.position) / Time.deltaTime;
			Vector3 curEuler = wobbleReference.rotation.eulerAngles;
			Vector3 lastEuler = lastRot.eulerAngles;
			angularVelocity = new Vector3(Mathf.DeltaAngle(lastEuler.x, curEuler.x),
				Mathf.DeltaAngle(lastEuler.y, curEuler.y),
				Mathf.DeltaAngle(lastEuler.z, curEuler.z));
			
			wobbleAmountToAddX += Mathf.Clamp( (velocity.x * 0.5f + angularVelocity.z) * MaxWobble, -MaxWobble, MaxWobble);
			wobbleAmountToAddY += Mathf.Clamp( (velocity.y * 0.5f + angularVelocity.y) * MaxWobble, -MaxWobble, MaxWobble);
			wobbleAmountToAddZ += Mathf.Clamp( (velocity.z * 0.5f + angularVelocity.x) * MaxWobble, -MaxWobble, MaxWobble);

			// apply wobble as rotations
            transform.rotation = Quaternion.LookRotation(Vector3.up) * 
                Quaternion.Euler(wobbleAmountZ * 10, wobbleAmountY * 10, wobbleAmountX * 10);
			
			// keep last position
			lastPos = wobbleReference.position;
			lastRot = wobbleReference.rotation;
		}
	}
	
	// our last position, for figuring out velocity
	private Vector3 lastPos;
	// our current velocity, in World Space units
	private Vector3 velocity;
	// used to boost velocity animations a bit more, as a result of spin
	private Quaternion lastRot;
	private Vector3 angularVelocity;
	
	// local amount of wobble over X, Y and Z axes
	private float wobbleAmountX, wobbleAmountY, wobbleAmountZ;
	// local amount to be added to the above parameters after processing velocity and conditions
	private float wobbleAmountToAddX, wobbleAmountToAddY, wobbleAmountToAddZ;
	// allows to track another object in the scene to figure out speed and use it to wobble the target mesh
	public Transform wobbleReference ;
	// time passed used by a sinus-controlled wobble (see below)
	private float refTime;

    public float MaxWobble = 0.03f; // make this 1.0 for more noticeable wobble
    public float WobbleSpeed = 1f; // how fast the wobble goes back from side to side
    public float Recovery = 1f; // how fast the wobble restores from shakes

    void Start(){
		// randomize the wobble a little bit based on when we started this shit
        refTime = Random.Range(0f, 10f);
        lastPos = wobbleReference.position;
        lastRot = wobbleReference.rotation;
    }
}
