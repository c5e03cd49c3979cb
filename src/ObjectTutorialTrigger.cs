/*
 * Trigger that opens the tutorial controls screen when a kart enters it on the track whose entity
 * id is 0, then destroys the GameObject reported by the collision relay.
 */
using UnityEngine;

public class ObjectTutorialTrigger : ObjectBase {

	[Header("Elements")]
	public CollisionEventsToEvents collider;

	protected override void Awake () {
		base.Awake ();
		collider.OnTriggerEnterEvent += TriggerEnter;
	}

	void TriggerEnter(GameObject thisGo, Collider other){


		if(TrackBehaviour.instance.entity.id != 0)
			return;

		if (other.tag == TagManager.Kart){
			KartBehaviour kart = other.transform.GetComponentInParent<KartBehaviour>();
			// Uses the same 0.25 second collect lock on the kart as pickups do.
			if (Time.fixedTime < kart.collectLockedUntil) return;
			kart.collectLockedUntil = Time.fixedTime + .25f;
			ScreenTutorialControls.instance.SetupTutorialControls();
			Destroy(thisGo);
		}
	}
}
