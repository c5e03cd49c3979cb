// One level of detail of a kart part: the simpler meshes that KartLod puts under the kart's LOD_n object.
using UnityEngine;

[System.Serializable]
public class KartPartLod
{
	// Share of the full mesh that each level keeps (LOD_0, LOD_1, ...); its length is the number of levels.
	public static readonly float[] LodAmounts = new float[] { 0.5f, 0.25f };

	// Camera distances: nearer than LodDist[0] the full kart shows, nearer than LodDist[i] level i - 1, farther the last level.
	public static readonly float[] LodDist = new float[] { 15f, 30f };

	// Named after the material each one is drawn with.
	public Mesh[] meshes;
}
