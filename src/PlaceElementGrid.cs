/*
 * Sets up one placement entry with a place-range label and, each time CheckCenter runs, scales it
 * by how close its container is to the horizontal center of its panel. When the container first
 * comes within the center threshold, the stored rank goes to the callback. Crossing into the inner
 * 30% band gives haptic and sound feedback.
 */
using UnityEngine;

public delegate void OnCenterPlace(CupRewards.Rank rank);

public class PlaceElementGrid : GridElementBase {
	protected OnCenterPlace onCenterPlace;
	[Header("Elements")]
	public UILabel m_descLabel;

	CupRewards.Rank m_rank;

	public void SetupPlaceElement(CupRewards.Rank rank, OnCenterPlace callbackCenter){
		onCenterPlace = callbackCenter;

		m_rank = rank;

		// Equal bounds show one number, such as 3; otherwise the text is "3-10", and a maxPlace of
		// zero or less leaves an open range such as "50-".
		string placeInfo = rank.minPlace==rank.maxPlace ? rank.minPlace.ToString() : rank.minPlace + "-" + (rank.maxPlace > 0 ? rank.maxPlace.ToString() : string.Empty);

		m_descLabel.text = "[b]" + string.Format(Localization.Get("Cup_PlaceInfo"), placeInfo);
	}

	public override void CheckCenter(){
		if (m_masterContainer.panel != null) {
			bool isInput = UICamera.CountInputSources() > 0;
			if (isInput)
				return;
			Vector3 a = m_masterContainer.panel.worldCorners[0];
			Vector3 c = 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1] + m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);
			float halfWidth = Mathf.Abs (a.x - c.x);
			if (halfWidth > 0f) {
				float min = 0.75f;
				float max = 1f;
				float slow = 0.75f;
				Vector3 d = 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1] + m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);
				float sqrMagnitude = (d - c).sqrMagnitude;
				// This fires only on the move into the center, because m_onCenter still holds the
				// previous call's value here; a squared distance under about 0.01 means within
				// roughly 0.1 world units.
				if (!isInput && (!m_onCenter && sqrMagnitude < 0.010000001f) && onCenterPlace != null)
				{
					onCenterPlace(m_rank);
				}
				m_onCenter = (!isInput && sqrMagnitude < 0.010000001f);
				float centerDist = Mathf.Clamp (Mathf.Abs (d.x - c.x) / Mathf.Abs (a.x - c.x), 0f, 1f);
				float closeness = Mathf.Pow (1f - centerDist, slow);
				// Scale stays at 0.75 until closeness passes 0.9, then ramps linearly to 1 at
				// closeness 1; for example, closeness 0.95 gives t = 0.5 and scale 0.875.
				m_masterContainer.transform.localScale = Vector3.Lerp (new Vector3 (min, min, 1), new Vector3 (max, max, 1), (closeness > 0.9f)?((closeness - 0.9f) * 10f) : 0f);

				// Feedback fires only when centerDist drops from 0.3 or more to below 0.3 and the
				// element's world y is within 0.3 of zero.
				if (centerDist < 0.3f && (m_lastDist >= 0.3f) && Mathf.Abs (transform.position.y) < 0.3f) {
					g_Misc.HapticFeedback (HapticFeedbackType.Tiny);
					ManagerSounds.Play("Selected change");
				}
				
				m_lastDist = centerDist;
			}
		}
	}

}
