/*
 * Builds level-of-detail copies of a kart. For each LOD level it creates a child under the LOD
 * container and fills it with mesh objects from every part's LOD meshes, placed at that part's
 * position. Each mesh gets a material chosen by mesh name: first from the kart colour, then from
 * materials already on the kart's renderers, and otherwise the track material. The colour and the
 * material list are static fields that CreateLod sets and the helpers read, so each call replaces
 * the state left by the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class KartLod
{
	static List<Material> allMaterials;
	static KartColor color;

	internal static Transform[] CreateLod(Transform kartContainer, Transform lodContainer, KartColor color, KartPart[] parts)
	{
		KartLod.color = color;
		allMaterials = new List<Material>();
		// Gathers the distinct shared materials from every renderer under kartContainer's parent,
		// for the name lookup in SetLodMaterial.
		Renderer[] renderers = kartContainer.parent.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if (!allMaterials.Contains(material))
				{
					allMaterials.Add(material);
				}
			}
		}
		
		// Creates one child per entry in KartPartLod.LodAmounts.
		Transform[] lodChildren = new Transform[KartPartLod.LodAmounts.Length];
		for (int i = 0; i < lodChildren.Length; i++)
		{
			Transform lodChild = new GameObject("LOD_" + i).transform;
			lodChildren[i] = lodChild;
			lodChild.SetParent(lodContainer);
			
			for (int j = 0; j < parts.Length; j++)
			{
				LoadKartPartLod(parts[j], i, lodChild);
			}
		}
		
		return lodChildren;
	}
	
	static void LoadKartPartLod(KartPart part, int lodLevel, Transform parent)
	{
		if (part == null || part.lods == null || part.lods.Length == 0)
		{
			return;
		}
		foreach (Mesh mesh in part.lods[lodLevel].meshes)
		{
			GameObject go = new GameObject(mesh.name);
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = SetLodMaterial(mesh.name);
			go.transform.SetParent(parent);
			go.transform.position = part.transform.position;
			if (part is KartWheel)
			{
				// Wheel meshes are lowered 0.125 units along world Y.
				go.transform.position += -Vector3.up * 0.125f;
			}
		}
	}
	
	private static Material SetLodMaterial(string meshName)
	{
		if (color != null)
		{
			Material mat = color.GetMaterialColoredByName(meshName);
			if (mat != null)
			{
				return mat;
			}
		}
		
		foreach (Material material in allMaterials)
		{
			if (material != null && material.name == meshName)
			{
				return material;
			}
		}

		return PrefabManager.PrefabEntity.trackMaterial;
	}
}
