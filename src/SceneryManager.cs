using Platform.Utils;
using UnityEngine;

internal static class SceneryManager
{
	/// <summary>
	/// Method to create or update underworld elements in editor mode.
	/// </summary>
	internal static void CreateSceneries(TrackBehaviour track)
	{
		var debug = new DebugTimer("CreateSceneries");
		//Make sure the game object is enabled, otherwise the pooling would fail as it is 
        //not considered a child of the current object in the hierarchy.
        var trackContainer = track.sceneryContainer;
		var savedPosition = trackContainer.position;
		trackContainer.position = Vector3.zero;
		trackContainer.gameObject.SetActive(true);

		// get the skin scenery
		var trackScenery = track.entity.contents.scenery;
		if (trackScenery == null)
		{
			trackScenery = track.entity.contents.scenery = new TrackSceneryData();
		}

		if (string.IsNullOrEmpty(trackScenery.s))
        {
			trackScenery.s = GenerateNewSeed();
        }

		var cells = SceneryFactory.CreateSceneries(trackContainer, track.entity.contents.scenery, track.entity.skin);
		CollectColliders(trackContainer);
		ApplyBatchSceneries(trackContainer, cells);
		trackContainer.position = savedPosition;
        debug.Dispose();
    }

	//Reload sceneries setting up the configurations. e.g. when skin changes
	internal static void UpdateSkin(TrackBehaviour track)
	{
		SceneryFactory.ClearAll();
		CreateSceneries(track);
	}
	
	internal static string GenerateNewSeed()
	{
		return Random.Range(0, 999999).ToString();
	}

	private static void CollectColliders(Transform container)
	{
		var collidersContainer = new GameObject("Colliders").transform;
		collidersContainer.SetParent(container);
		var colliders = container.GetComponentsInChildren<Collider>();
		foreach (var collider in colliders)
		{
			collider.transform.SetParent(collidersContainer);
		}
	}

	private static void ApplyBatchSceneries(Transform container, GameObject[] sceneries)
	{
	}
}
