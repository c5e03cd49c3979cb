/*
 * Fills the area around a track with scenery prefabs by recursive quadrant splitting.
 * CreateSceneries clears the parent, loads the skin's prefabs into a static name-keyed dictionary,
 * and seeds a shared generator from the stored seed string or writes a new one back, so the same
 * data rebuilds the same layout. QuadTreePopulate places one prefab in any square block small
 * enough and clear of track cells, otherwise splits it into four; each placement draws a weighted
 * category, looks up a prefab named by category and side length, and turns it a random quarter
 * turn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Troschuetz.Random;

public class SceneryFactory
{
	internal const int SCENERY_AREA = 128;
	internal const int DIST_OFFSET = 2;
	/// <summary>
	/// Blocks wider than MAX_SCENERY_DIMENSION are always split; blocks no wider than
	/// MIN_SCENERY_DIMENSION are placed if free and otherwise dropped.
	/// </summary>
	internal const int MAX_SCENERY_DIMENSION = SCENERY_AREA / 8;
	internal const int MIN_SCENERY_DIMENSION = DIST_OFFSET;

	/// <summary>
	/// Collects each prefab instance placed in one PopulateScenery run and is recreated at its
	/// start.
	/// </summary>
	private static List<GameObject> createdObjects = null;
	private static Dictionary<string, GameObject> scenerySkins;
	
	/// <summary>
	/// Shared by the category draw and the rotation, so the order of placements decides which
	/// values each one gets.
	/// </summary>
	private static StandardGenerator random;
	
	private static void LoadSceneryData(int skin, bool force = false) 
	{
		// During play an existing dictionary is reused unless force is set; outside play mode it
		// is reloaded on every call.
		if ((scenerySkins != null) && Application.isPlaying && !force)
		{
			return;
		}
		scenerySkins = new Dictionary<string, GameObject>();
		var _sceneries = Resources.LoadAll<GameObject>(Paths.GetSkinPathScenery(skin));
		foreach(var s in _sceneries)
		{
			// Dictionary.Add throws if two loaded prefabs share a name.
			scenerySkins.Add(s.name, s);
		}
	}

	/// <summary>
	/// Clears any existing data (sceneries removed from prefab)
	/// </summary>
	internal static void ClearAll()
	{
		scenerySkins = null;
	}
	
	public static GameObject[] CreateSceneries(Transform parent, TrackSceneryData data, int skin)
	{
		TransformExtensions.ClearChildrens(parent);		
		LoadSceneryData(skin);
		int seedValue;
		// A numeric seed string replays the same layout; anything else gets a fresh generator
		// whose seed is written back to data.s.
		if (int.TryParse(data.s, out seedValue))
		{
			random = new StandardGenerator(seedValue);
		}
		else
		{
			random = new StandardGenerator();
			data.s = random.GetSeed().ToString();
		}
		return PopulateScenery(parent, data);
	}

	private static GameObject[] PopulateScenery(Transform parent, TrackSceneryData data)
	{
		createdObjects = new List<GameObject>();
		byte[,,] occupation = TrackOccupation.OccupationForScenery;
		VectorXZ _offset = new VectorXZ(-40, -40);
		// The area is a SCENERY_AREA square starting at the offset, so it spans -40 to 88 on both
		// axes.
		VectorXZ max = new VectorXZ(SCENERY_AREA + _offset.x, SCENERY_AREA + _offset.z);
		QuadTreePopulate(_offset, max, occupation, parent, data);
		Debug.Log("Sceneries created: " + createdObjects.Count);
		return createdObjects.ToArray();
	}
	
	public static bool QuadTreePopulate(VectorXZ min, VectorXZ max, byte[,,] trackOccupation, Transform parent, TrackSceneryData data)
    {
        int dx = max.x - min.x;
        int dz = max.z - min.z;
		bool isHeightOccupied = false;
        
        // Only square blocks are placed, since one side length selects the prefab.
        if(dx == dz && dx <= MAX_SCENERY_DIMENSION && CanPopulate(min, max, trackOccupation, out isHeightOccupied))
        {
            RandomizeSceneryInPosition(min, max, isHeightOccupied, parent, data);

            return false;
        }
        
        // A block that could not be placed and is at most MIN_SCENERY_DIMENSION wide or deep is
        // left empty instead of split further.
        if(dx <= MIN_SCENERY_DIMENSION || dz <= MIN_SCENERY_DIMENSION || max == min)
        {
            return false;
        }
		
		VectorXZ corner1 = min;
		// Halves are truncated: the full area's midpoint is (24,24), giving four 64-wide
		// quadrants, while an odd width such as 5 splits into 2 and 3, which then split again as
		// they are not square.
		VectorXZ corner2 = new VectorXZ(min.x + (int)(dx * 0.5f), min.z + (int)(dz * 0.5f));
		VectorXZ corner3 = new VectorXZ(min.x + (int)(dx * 0.5f), min.z);
		VectorXZ corner4 = new VectorXZ(max.x, min.z + (int)(dz * 0.5f));
		
		VectorXZ corner5 = new VectorXZ(min.x, min.z + (int)(dz * 0.5f));
		VectorXZ corner6 = new VectorXZ(min.x + (int)(dx * 0.5f), max.z);
		VectorXZ corner7 = new VectorXZ(min.x + (int)(dx * 0.5f), min.z + (int)(dz * 0.5f));
		VectorXZ corner8 = max;
		
		// The non-short-circuit | visits all four quadrants whatever the earlier results.
		return QuadTreePopulate(corner1, corner2, trackOccupation, parent, data) |
							QuadTreePopulate(corner3, corner4, trackOccupation, parent, data) |
							QuadTreePopulate(corner5, corner6, trackOccupation, parent, data) |
							QuadTreePopulate(corner7, corner8, trackOccupation, parent, data);
    }

	private static void RandomizeSceneryInPosition(VectorXZ min, VectorXZ max, bool isHeightOccupied, Transform parent, TrackSceneryData data)
    {
        ScenaryCategory category = ScenaryCategory.Nature;
        
		// Blocks flagged as height-occupied skip the draw and stay Nature.
		if(!isHeightOccupied)
		{
            // Nature weighs 0.5 and data.b and data.m act as percentages; with b and m at 25 the
            // weights are 0.5, 0.25 and 0.25, and a draw of 0.6 passes 0.5 but not 0.75, choosing
            // Building.
            float nature = 0.5f;
			float build =  data.b * 0.01f;
			float mineral =  data.m * 0.01f;
			float sum = nature + build + mineral;
			float[] categories = new float[3]{nature, build, mineral};

			float currSum = 0;
			var random2 = random.NextInRange(0, sum);
			for (int i = 0; i < categories.Length; ++i)
			{
				currSum += categories[i];
				if (random2 <= currSum)
				{
					switch (i)
					{
						case 0: category = ScenaryCategory.Nature; break;
						case 1: category = ScenaryCategory.Building; break;
						case 2: category = ScenaryCategory.Mineral; break;
					}
					break;
				}
			}
		}
        else
        {
			category = ScenaryCategory.Nature;
		}

        var go = CreateScenery(min, max, category, parent);
        // Null means the skin has no prefab of that category and size, so nothing is recorded.
        if(go != null)
        {
            createdObjects.Add(go);
        }
    }

    /// <summary>
    /// Check the in the track occupation 
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    private static bool CanPopulate(VectorXZ min, VectorXZ max, byte[,,] trackOccupation, out bool heightOccupied)
    {
		// Check the height of the track

		bool isHeightOccupied = true;
		heightOccupied = false;
		// The scan adds a one-cell border and skips cells outside the array; with exclusive upper
		// bounds, max.x and max.z themselves are still checked.
		int minZ = min.z - 1;
		int maxZ = max.z + 1;
		int minX = min.x - 1;
		int maxX = max.x + 1;

        for (int z = minZ; z < maxZ; z++)
        {
            if(z < 0 || z >= trackOccupation.GetLength(2))
            {
                continue;
            }

			for (int x = minX; x < maxX; x++) 
			{
                if (x < 0 || x >= trackOccupation.GetLength(0))
                {
                    continue;
                }

                // Values 1 and 2 mark track: such a cell in the bottom layer rejects the block,
                // while one in a higher layer only flags it as height-occupied.
                if (trackOccupation[x, 0, z] != 0 && trackOccupation[x, 0, z] <= 2)
				{
					return false;
				}

				for (int y = 0; y < trackOccupation.GetLength(1); y++) 
				{
					if (trackOccupation[x, y, z] != 0 && trackOccupation[x, y, z] <= 2) 
					{
						heightOccupied |= isHeightOccupied;
					}
				}
			}
		}

		return true;
    }

	private static GameObject CreateScenery(VectorXZ min, VectorXZ max, ScenaryCategory category, Transform parent)
	{
		// Blocks reaching here are square, so the x width gives the size.
		int dim = (max.x - min.x);
		
		GameObject prefab = GetPrefab(dim, category);
		if(prefab == null)
		{
			return null;
            
        }

		// The block centre, such as (32,32) for corners (24,24) and (40,40), is converted from
		// grid to world position at height 0.
		VectorXZ gridPos = (max + min) * 0.5f;
		Vector3 worldPos = TrackOccupation.GridInWorldPosition(new Vector3(gridPos.x, 0, gridPos.z));
		
		GameObject go = GameObject.Instantiate(prefab);
		go.transform.position = worldPos;
		// A draw of 0 to 3 turns the prefab by 0, 90, 180 or 270 degrees about Y.
		int i = random.Next(0, 4);
		Quaternion rot = Quaternion.Euler(0, 90 * i, 0);
		go.transform.rotation = rot;
		go.transform.parent = parent;
		
		return go.gameObject;
	}
	
	private static GameObject GetPrefab(int size, ScenaryCategory category)
	{
		string path = string.Empty;
		switch (category)
		{
			case ScenaryCategory.Nature: path = "Nature"; break;
			
			case ScenaryCategory.Building: path = "Building"; break;
			
			case ScenaryCategory.Floater: path = "Floater"; break;
			case ScenaryCategory.Mineral: path = "Mineral"; break;
		}
		// Names take the form category, dot, size twice; Nature with size 8 looks up Nature.8x8,
		// and a missing name is logged and yields null.
		string nameFormatted = string.Format("{0}.{1}x{1}", path, size.ToString());
        if (scenerySkins.ContainsKey(nameFormatted))
        {
            return scenerySkins[nameFormatted];
        }

        Debug.LogError(string.Format("{0} not found in sceneries list", nameFormatted));

        return null;
    }
	
	private static GameObject CreateDebugScenery(int dim, Vector3 gridPos, Transform parent)
	{
		var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = "Quad." + dim + "x" + dim;
		go.transform.position = TrackOccupation.GridInWorldPosition(gridPos);
		go.transform.localScale = new Vector3(5 * dim, 1, 5 * dim);
		go.transform.SetParent(parent);
		
		return go;
	}

	public static List<string> SceneriesName(int skin)
	{
		// Forces a reload so the list reflects the given skin even during play.
		LoadSceneryData(skin, true);
		return scenerySkins.Keys.ToList();
	}

	public static GameObject CreateSceneryByName(string name)
	{
		// Reads whichever skin's dictionary was loaded last, so a load must come first.
		if (scenerySkins.ContainsKey(name))
		{
			return GameObject.Instantiate(scenerySkins[name]);
		}
		return null;
	}
}
