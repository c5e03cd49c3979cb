/*
 * Static catalogue of object prefabs loaded from the Resources folder Data/Objects and matched by
 * id. LoadObjects fills the cache on first use in play mode and reloads it on every call outside
 * play mode; ClearAll drops the cache so the next lookup reloads it. CreateObject and
 * CreateObjectPreview instantiate a prefab under the track's object container.
 */
using UnityEngine;

static class ObjectFactory
{
	static ObjectBase[] trackObjects;

	static void LoadObjects()
	{
		// Outside play mode the cache is rebuilt on every call.
		if (trackObjects != null && Application.isPlaying)
			return;

		Resources.UnloadUnusedAssets();
		var objects = Resources.LoadAll<GameObject>("Data/Objects");
		trackObjects = new ObjectBase[objects.Length];
		for (var i = 0; i < objects.Length; i++)
		{
			// A prefab without an ObjectBase leaves a null slot, which GetObjectById skips.
			trackObjects[i] = objects[i].GetComponent<ObjectBase>();
		}
	}

	internal static ObjectBase GetObjectById(int id)
	{
		LoadObjects();

		// Linear search; if two prefabs share an id, the one loaded first wins.
		for (var i = 0; i < trackObjects.Length; i++)
		{
			if (trackObjects[i] != null && trackObjects[i].id == id)
				return trackObjects[i];
		}
		
		return null;
	}

	internal static ObjectBase[] GetAllObjects()
	{
		LoadObjects();

		// Returns a copy so callers cannot change the cached array.
		var tmp = new ObjectBase[trackObjects.Length];
		System.Array.Copy(trackObjects, tmp, trackObjects.Length);
		return tmp;
	}

	internal static void ClearAll()
	{
		trackObjects = null;
	}

    internal static ObjectBase CreateObjectPreview(Vector3 position, int id)
    {
        var objectById = GetObjectById(id);
        if(objectById == null)
        {
            Debug.Log("Object not found!");
            return null;
        }
        else
        {
            GameObject go = Object.Instantiate(objectById.gameObject, position, Quaternion.identity, TrackBehaviour.instance.objectContainer) as GameObject;
            objectById = go.GetComponent<ObjectBase>();
            // The preview is placed with no rotation and flagged as a preview on the instance, not
            // on the prefab.
            objectById.isPreview = true;
            return objectById;
        }
    }

	internal static ObjectBase CreateObject(ObjectEntity entity)
	{
		var objectById = GetObjectById(entity.id);
		if (objectById == null)
		{
			Debug.LogError(string.Format("Track object not found for id {0}!", entity.id));
			return null;
		}
		// Placed with the entity's parsed position and rotation; the ObjectBase returned belongs
		// to the new instance, not to the prefab.
		var position = entity.Position.FloatArrayToVector3();
		var rotation = entity.Rotation;
		var go = Object.Instantiate(objectById.gameObject, position, rotation, TrackBehaviour.instance.objectContainer) as GameObject;
        objectById = go.GetComponent<ObjectBase>();
		return objectById;
	}
}
