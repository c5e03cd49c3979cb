// Makes the object of a kart part from its stats: the part's model from Resources when it is shipped, else a plain model of the part's kind with its helpers, mesh and LODs.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class KartPartFactory
{
	// Material names: KartColor recolours the COLOR_nn ones, and KartLod finds a LOD's material by its mesh's name.
	private const string MATERIAL_COCKPIT = "Kart_COLOR_00";
	private const string MATERIAL_END = "Kart_COLOR_01";
	private const string MATERIAL_SPOILER = "Kart_COLOR_02";
	private const string MATERIAL_WHEEL = "Kart_Wheel";

	private static readonly Dictionary<string, Material> s_materials = new Dictionary<string, Material>();

	private const string SUSPENSION = "Suspension";

	// Sizes of the plain models, in the kart's units (it is scaled down in the race).
	private const float WHEEL_RADIUS = 0.4f;
	private const float WHEEL_WIDTH = 0.4f;
	private const float WHEEL_SIDE = 1.0f;
	private const float WHEEL_HEIGHT = -0.2f;
	private const float WHEEL_LENGTH = 0.8f;

	/// <summary>
	/// The part the stats describe (its type parsed from stats.part, a cockpit named after
	/// stats.car), or null when there are no stats or the type is unknown.
	/// </summary>
	public static KartPart CreateKartPart(KartPartStats partStats)
	{
		if (partStats == null)
		{
			return null;
		}

		KartPartType type;
		if (string.IsNullOrEmpty(partStats.part) || !Enum.TryParse(partStats.part, true, out type))
		{
			Debug.LogError("Unknown kart part type: " + partStats.part);
			return null;
		}

		KartPart part = null;
		GameObject prefab = Resources.Load<GameObject>(Paths.KARTPART_DATA + partStats.car + "/" + type);
		if (prefab != null)
		{
			part = Object.Instantiate(prefab).GetComponent<KartPart>();
		}
		if (part == null)
		{
			part = CreatePlainPart(type);
			if (part == null)
			{
				Debug.LogError("No kart part of type " + type);
				return null;
			}
		}

		part.name = partStats.car + "_" + type;
		part.type = type;

		KartCockpit cockpit = part as KartCockpit;
		KartName kartName;
		if (cockpit != null && Enum.TryParse(partStats.car, true, out kartName))
		{
			cockpit.kartName = kartName;
		}

		return part;
	}

	private static KartPart CreatePlainPart(KartPartType type)
	{
		GameObject go = new GameObject(type.ToString());
		Transform root = go.transform;

		switch (type)
		{
		case KartPartType.Cockpit:
			KartCockpit cockpit = go.AddComponent<KartCockpit>();
			AddMesh(cockpit, go, new Vector3(0f, 1f, 0f), new Vector3(1.4f, 1.2f, 1.6f), MATERIAL_COCKPIT);
			AddHelper(root, KartCockpit.FRONT_HELPER, new Vector3(0f, 0.6f, 0.8f));
			AddHelper(root, KartCockpit.REAR_HELPER, new Vector3(0f, 0.6f, -0.8f));
			return cockpit;

		case KartPartType.Front:
		case KartPartType.Rear:
			// The front reaches forward from the cockpit, the rear backward.
			float dir = type == KartPartType.Front ? 1f : -1f;
			KartEnd end = go.AddComponent<KartEnd>();
			AddMesh(end, go, new Vector3(0f, 0f, 0.6f * dir), new Vector3(1.6f, 0.6f, 1.2f), MATERIAL_END);
			AddHelper(root, KartEnd.WHEEL_RIGHT_HELPER, new Vector3(WHEEL_SIDE, WHEEL_HEIGHT, WHEEL_LENGTH * dir));
			AddHelper(root, KartEnd.WHEEL_LEFT_HELPER, new Vector3(-WHEEL_SIDE, WHEEL_HEIGHT, WHEEL_LENGTH * dir));
			if (type == KartPartType.Rear)
			{
				AddHelper(root, KartEnd.SPOILER_HELPER, new Vector3(0f, 0.4f, -1.1f));
			}
			return end;

		case KartPartType.FrontWheel:
		case KartPartType.RearWheel:
			// The hub is at the wheel's origin; the visual hangs under a suspension object.
			KartWheel wheel = go.AddComponent<KartWheel>();
			Transform suspension = AddHelper(root, SUSPENSION, Vector3.zero);
			AddMesh(wheel, AddHelper(suspension, KartWheel.VISUAL, Vector3.zero).gameObject, Vector3.zero, new Vector3(WHEEL_WIDTH, WHEEL_RADIUS * 2f, WHEEL_RADIUS * 2f), MATERIAL_WHEEL);
			AddHelper(root, KartWheel.HELPER, Vector3.zero);
			AddHelper(root, KartWheel.BASE_HELPER, new Vector3(0f, -WHEEL_RADIUS, 0f));
			return wheel;

		case KartPartType.Spoiler:
			KartSpoiler spoiler = go.AddComponent<KartSpoiler>();
			AddMesh(spoiler, go, new Vector3(0f, 0.2f, 0f), new Vector3(1.6f, 0.1f, 0.4f), MATERIAL_SPOILER);
			return spoiler;
		}

		Object.Destroy(go);
		return null;
	}

	private static Transform AddHelper(Transform parent, string helperName, Vector3 localPosition)
	{
		Transform helper = new GameObject(helperName).transform;
		helper.SetParent(parent, false);
		helper.localPosition = localPosition;
		return helper;
	}

	// A box mesh on the given object (the part's own, where the kart's mesh combiner looks first; a wheel's
	// visual), which also serves as every LOD level of the part.
	private static void AddMesh(KartPart part, GameObject go, Vector3 center, Vector3 size, string materialName)
	{
		Mesh mesh = CreateBox(center, size);
		mesh.name = materialName;

		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = GetMaterial(materialName);

		part.lods = new KartPartLod[KartPartLod.LodAmounts.Length];
		for (int i = 0; i < part.lods.Length; i++)
		{
			part.lods[i] = new KartPartLod { meshes = new Mesh[] { mesh } };
		}
	}

	// One material per name, shared by all plain parts (as a model's materials are).
	private static Material GetMaterial(string materialName)
	{
		Material material;
		if (!s_materials.TryGetValue(materialName, out material) || material == null)
		{
			material = new Material(Shader.Find("Standard"));
			material.name = materialName;
			s_materials[materialName] = material;
		}
		return material;
	}

	private static Mesh CreateBox(Vector3 center, Vector3 size)
	{
		Vector3[] vertices = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
			vertices[i] = center + Vector3.Scale(corner, size);
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = new int[]
		{
			0, 2, 3, 0, 3, 1,
			5, 7, 6, 5, 6, 4,
			4, 6, 2, 4, 2, 0,
			1, 3, 7, 1, 7, 5,
			2, 6, 7, 2, 7, 3,
			4, 0, 1, 4, 1, 5,
		};
		mesh.RecalculateNormals();
		return mesh;
	}
}
