// The materials of one ghost-kart renderer: its own ones and the see-through ones swapped in near the player.
using UnityEngine;

public class ShaderChangeObj
{
	public Material[] originalMaterials;
	public Material[] ghostMaterials;
	public Renderer tgtRenderer;
}
