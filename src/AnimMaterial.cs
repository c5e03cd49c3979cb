/*
 * Serializable data pairing a renderer, a Vector2 UV scroll value and a material-name filter.
 */
using UnityEngine;

[System.Serializable]
public class AnimMaterial
{
	public Renderer m_object;
	public Vector2 m_scrollUV;

	public string m_filterMaterialName;
}
