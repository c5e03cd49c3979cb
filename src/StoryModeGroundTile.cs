/*
 * Applies two chosen materials from a shared array to two groups of mesh renderers on a ground
 * tile.
 */
using UnityEngine;

public class StoryModeGroundTile : MonoBehaviour
{
	public Transform m_panelNormal;
	public Transform m_panelFrontierBot;
	public Transform m_panelFrontierMid;
	public Transform m_panelFrontierTop;

	public Material[] m_materials;

	public MeshRenderer[] m_applyMaterial01;
	public MeshRenderer[] m_applyMaterial02;

	public int m_material01;
	public int m_material02;

	public void ApplyMaterials(int m01, int m02)
	{
		m_material01 = m01;
		m_material02 = m02;
		ApplyMaterials();
	}

	/// <summary>
	/// Can also be run from the component's context menu in the editor.
	/// </summary>
	[ContextMenu("Apply Materials")]
	public void ApplyMaterials()
	{
		foreach (MeshRenderer r in m_applyMaterial01)
		{
			if (m_material01 < m_materials.Length)
			{
				r.material = m_materials[m_material01];
			}
			else
			{
				// An index past the end of the array is reset to 0 and kept, so with 3 materials
				// an index of 5 becomes 0; with no materials the renderers are left unchanged.
				m_material01 = 0;
				if (m_materials.Length > 0)
				{
					r.material = m_materials[m_material01];
				}
			}
		}

		foreach (MeshRenderer r in m_applyMaterial02)
		{
			if (m_material02 < m_materials.Length)
			{
				r.material = m_materials[m_material02];
			}
			else
			{
				m_material02 = 0;
				if (m_materials.Length > 0)
				{
					r.material = m_materials[m_material02];
				}
			}
		}
	}
}
