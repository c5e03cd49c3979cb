/*
 * Static helpers that keep a track's object list, the culling manager and the save state in step.
 * CreateObjects rebuilds every object from the track entity, starting each one disabled and
 * registered for culling. UpdateObject and RemoveObject edit the list and mark objects for saving.
 * EnableObjectsEditCollision shows occupation areas and flags the track parts where a given object
 * is not allowed.
 */
using System.Collections.Generic;
using UnityEngine;

static class ObjectManager
{
	internal static void CreateObjects(TrackBehaviour track)
	{
		Transform objectsCont = track.objectContainer;
		TrackEntity entity = track.entity;

		// The container, the object list and the culling list are all emptied before rebuilding,
		// so objects are not registered twice.
		objectsCont.ClearChildrens();
		track.objects.Clear();
		ObjectCullingManager.instance.Clear();
		objectsCont.gameObject.SetActive(true);

		List<ObjectEntity> objectEntities = entity.contents.objects;
		// Nothing is created if there are no entities or if the container still has children.
		if (objectEntities == null || objectEntities.Count == 0 || objectsCont.childCount != 0)
			return;

		for (var i = 0; i < objectEntities.Count; i++)
		{
			ObjectBase trackObject = ObjectFactory.CreateObject(objectEntities[i]);
			if (trackObject)
			{
				track.objects.Add(trackObject);
				// Objects start disabled; the culling manager enables them when a kart comes near.
				trackObject.DisableObject();
				ObjectCullingManager.instance.AddTrackObject(trackObject);
			}
		}
		Debug.Log("Objects created: " + track.objects.Count);
	}

	internal static bool HasSpaceInObjects(TrackBehaviour track, bool isAdding = false)
	{
		// With a limit of 50 and 50 objects already placed, isAdding gives 51, which exceeds 50,
		// so there is no room for another.
		return track.objects.Count + (isAdding ? 1 : 0) <= PlayerProfile.gameData.gameVars.trackMaxObjects;
	}

	internal static void UpdateObject(TrackBehaviour track, ObjectBase trackObject)
	{
		if (!track.objects.Contains(trackObject))
			track.objects.Add(trackObject);

		TrackSaver.IsObjectsDirty = true;
	}

	internal static void RemoveObject(TrackBehaviour track, ObjectBase trackObject)
	{
		Debug.Log("Object removed: "+trackObject.name+" at "+trackObject.transform.position);
		trackObject.RemoveObject();

		track.objects.Remove(trackObject);
		Object.Destroy(trackObject.gameObject);

		TrackSaver.IsObjectsDirty = true;
	}

    internal static void EnableObjectsEditCollision(ObjectBase objTarget, bool enable)
    {
        TrackBehaviour track = TrackBehaviour.instance;

        //showing/hiding occupationAreas of objects
        foreach (ObjectBase obj in track.objects)
        {
            obj.ShowOccupationArea(enable);
        }

        //considering the position of the object to invalidate or not the track parts
        foreach (TrackPart tp in track.trackParts)
        {
            // Turning edit collision off clears every invalid mark; turning it on marks each part
            // in which objTarget is not valid.
            if(!enable)
                tp.SetAsInvalidForObject(false);
            else
                tp.SetAsInvalidForObject(!ObjectBase.ValidObjectInTrackPart(objTarget, tp));
        }
    }
}
