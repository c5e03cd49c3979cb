/*
 * Floating place number drawn over a rival kart. Update projects the kart into viewport space and
 * hides the marker unless the kart is on screen and is the one just ahead of the player. It then
 * shrinks the marker with camera distance, eases its position and sets its draw depth from the
 * place.
 */
using UnityEngine;


class PlaceUI
{
	/// <summary>
	/// World distance at which the marker scale reaches zero.
	/// </summary>
	private const float MAX_DIST = 40;
	private const bool ONLY_NEXT = true;

	private GameObject gameObject;

	private KartBehaviour kart;
	private Camera camera;

	private UILabel placeLabel;
	private UISprite placeBackground;

	internal PlaceUI(GameObject gameObject, KartBehaviour kart, Camera camera)
	{
		this.gameObject = gameObject;
		this.kart = kart;
		this.camera = camera;

		placeLabel = gameObject.GetComponentInChildren<UILabel>();
		placeBackground = gameObject.GetComponentInChildren<UISprite>();
	}

	internal void Update(Vector3 halfScreen)
	{
		Transform target = kart.visualController.transform;

		Vector3 kartPosition = camera.WorldToViewportPoint(target.position);

		// hide if the kart is off screen
		if(!CanShowKartPlace(kart, kartPosition))
		{
			gameObject.SetActive(false);
			return;
		}

		// scale diminishes as kart goes further from camera
		float scale = 1.0f - Mathf.InverseLerp(0, MAX_DIST * MAX_DIST, (camera.transform.position - target.position).sqrMagnitude);

		// Lifts the anchor along the kart's up axis, 0.5 units at scale 1 up to 1 unit at scale 0.
		kartPosition = camera.WorldToViewportPoint(target.position + target.up * 0.5f * (2.0f - scale));

		// Maps viewport 0..1 to local coordinates from -halfScreen to +halfScreen.
		Vector2 placePosition = new Vector2(Mathf.Lerp(-halfScreen.x, halfScreen.x, kartPosition.x), 
			Mathf.Lerp(-halfScreen.y, halfScreen.y, kartPosition.y));

		placeLabel.text = (kart.entity.place + 1).ToString();

		// Snaps into place when first shown; on later frames it moves 80 percent of the way toward
		// the target.
		if(!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
			gameObject.transform.localPosition = placePosition;
		}
		else
		{
			gameObject.transform.localPosition = Vector3.Lerp(gameObject.transform.localPosition, placePosition, 0.8f);
		}

		gameObject.transform.localScale = Vector3.one * scale;

		// Steps of ten per place keep each marker's label two above its own background.
		placeBackground.depth = kart.entity.place * 10;
		placeLabel.depth = placeBackground.depth + 2;
	}

	// hides kart places based on racing position
	private bool CanShowKartPlace(KartBehaviour kart, Vector3 pos)
	{

		if(kart is KartBehaviourGhost)
		{
			KartBehaviourGhost ghostKart = kart as KartBehaviourGhost;
			if(!ghostKart.isGhostActive || ghostKart.waitGameStart)
				return false;
		}

		if(pos.z < 0.0f ||
			pos.x < 0.0f || pos.x > 1.0f ||
			pos.y < 0.0f || pos.y > 1.0f)
			return false;

		// With the player at place 1 only the kart at place 2 is shown; otherwise only the kart
		// whose place is one less than the player's.
		if(KartBehaviour.instance.entity.place == 1)
			return kart.entity.place == 2;
		if(kart.entity.place + 1 != KartBehaviour.instance.entity.place)
			return false;

		return true;
	}
}
