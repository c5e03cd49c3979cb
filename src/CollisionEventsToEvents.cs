/*
 * Relays Unity's trigger and collision callbacks on this GameObject to C# events, so other scripts
 * can react without their own component on the collider. Trigger events also pass this GameObject,
 * so one handler can serve several relays and still tell them apart, while collision events pass
 * only the Collision. Each callback raises its event only when a handler is attached, so a relay
 * with no subscribers does nothing.
 */
using UnityEngine;

public class CollisionEventsToEvents : MonoBehaviour {
	public delegate void TriggerEnterEvent(GameObject thisGo, Collider other);

	public event TriggerEnterEvent OnTriggerEnterEvent;

	public delegate void TriggerStayEvent(GameObject thisGo, Collider other);

	public event TriggerStayEvent OnTriggerStayEvent;

	public delegate void TriggerExitEvent(GameObject thisGo, Collider other);

	public event TriggerExitEvent OnTriggerExitEvent;

	public delegate void CollisionEnterEvent(Collision other);

	public event CollisionEnterEvent OnCollisionEnterEvent;

	public delegate void CollisionStayEvent(Collision other);

	public event CollisionStayEvent OnCollisionStayEvent;

	public delegate void CollisionExitEvent(Collision other);

	public event CollisionExitEvent OnCollisionExitEvent;

	/// <summary>
	/// Drops every subscriber at once; Unity also calls Reset when the component is added or reset
	/// in the editor.
	/// </summary>
	public void Reset() {
		OnTriggerEnterEvent = null;
		OnTriggerStayEvent = null;
		OnTriggerExitEvent = null;
		OnCollisionEnterEvent = null;
		OnCollisionStayEvent = null;
		OnCollisionExitEvent = null;
	}

	private void OnTriggerEnter(Collider other) {
		if(OnTriggerEnterEvent != null)
			OnTriggerEnterEvent(gameObject, other);
	}

	public void OnTriggerStay(Collider other) {	
		if(OnTriggerStayEvent != null)
			OnTriggerStayEvent(gameObject, other);
	}

	public void OnTriggerExit(Collider other) {	
		if(OnTriggerExitEvent != null)
			OnTriggerExitEvent(gameObject, other);
	}

	public void OnCollisionEnter(Collision collision) {
		if(OnCollisionEnterEvent != null)
			OnCollisionEnterEvent(collision);
	}

	public void OnCollisionStay(Collision collision) {	
		if(OnCollisionStayEvent != null)
			OnCollisionStayEvent(collision);
	}

	public void OnCollisionExit(Collision collision) {	
		if(OnCollisionExitEvent != null)
			OnCollisionExitEvent(collision);
	}
}
