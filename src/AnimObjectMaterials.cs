/// <summary>
/// Scrolls the main texture of selected materials every frame, setting each texture offset from the
/// game time multiplied by that entry's UV scroll speed.
/// </summary>
public class AnimObjectMaterials : UnityEngine.MonoBehaviour
{
	public AnimMaterial[] m_animMaterials;

	private void Update()
	{
		float seconds = UnityEngine.Time.time;
		AnimMaterial[] animMaterials = m_animMaterials;
		for (int i = 0; i < animMaterials.Length; i++)
		{
			AnimMaterial animMaterial = animMaterials[i];
			if (animMaterial.m_object == null)
			{
				continue;
			}
			UnityEngine.Material[] materials = animMaterial.m_object.materials;
			foreach (UnityEngine.Material material in materials)
			{
				// An empty filter name matches every material; otherwise the material's name has
				// to contain the filter text.
				if (animMaterial.m_object != null && (animMaterial.m_filterMaterialName.Length == 0 || material.name.Contains(animMaterial.m_filterMaterialName)))
				{
					// The modulo keeps each offset inside (-1, 1): at 12.5 s with a scroll x of
					// 0.2, the x offset is 2.5 % 1 = 0.5.
					material.SetTextureOffset("_MainTex", new UnityEngine.Vector2(seconds * animMaterial.m_scrollUV.x % 1f, seconds * animMaterial.m_scrollUV.y % 1f));
				}
			}
		}
	}
}
