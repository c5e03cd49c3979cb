/*
 * Notification button that sets its counter to zero every frame, which keeps the counter hidden.
 */
using UnityEngine;

public class ButtonHome : ButtonNotification {
	void Update () {
		Count = 0;
	}
}
