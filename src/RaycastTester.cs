/*
 * When Space is pressed, times four loops of TestCount downward casts of up to 10 units from this
 * object's position, each loop wrapped in its own DebugTimer, and logs the hit totals of the first
 * three.
 */
using UnityEngine;

class RaycastTester : KartMonoBehaviour
{
	public int TestCount = 1000000;
	
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Space))
		{
			TestRaycasts();
		}
	}

	void TestRaycasts ()
    {
		int layermask = LayerManager.TrackMask;
		int count = 0;

		DebugTimer timer = new DebugTimer("Raycast");
		for (int i = 0; i < TestCount; i++)
		{
			RaycastHit hit;
			if (OnWheelsPhysics.Raycast(transform.position, Vector3.down, out hit, 10f, layermask) == true)
				count++;
		}
		timer.Dispose();
		Debug.Log("Raycast Hit = " + count);


		count = 0;
		timer = new DebugTimer("RaycastAll");
		for (int i = 0; i < TestCount; i++)
		{
			// RaycastAll counts every collider the ray passes, so this total can exceed TestCount,
			// unlike the single-hit loop above.
			RaycastHit[] hits = Physics.RaycastAll (transform.position, Vector3.down, 10f, layermask);
			count += hits.Length;
		}
		timer.Dispose();
		Debug.Log("RaycastAll Hit = " + count);

		layermask = LayerManager.RaceableMask;
		count = 0;
		timer = new DebugTimer("RaycastAll Composed");
		for (int i = 0; i < TestCount; i++)
		{
			RaycastHit[] hits = Physics.RaycastAll (transform.position, Vector3.down, 10f, layermask);
			count += hits.Length;
		}
		timer.Dispose();
		Debug.Log("RaycastAll Composed Hit = " + count);

		count = 0;
		// Casts three times per iteration, once per mask, so up to three hits are counted per
		// pass; this total is not logged.
		timer = new DebugTimer("Raycast Triple");
		for (int i = 0; i < TestCount; i++)
		{
			RaycastHit hit;
			if (Physics.Raycast (transform.position, Vector3.down, out hit, 10f, LayerManager.TrackMask) == true)
				count++;
			if (Physics.Raycast (transform.position, Vector3.down, out hit, 10f, LayerManager.GroundMask) == true)
				count++;
			if (Physics.Raycast (transform.position, Vector3.down, out hit, 10f, LayerManager.RaceableObjectMask) == true)
				count++;
		}
		timer.Dispose();
	}
}
