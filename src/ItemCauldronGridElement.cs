/*
 * Shows a cauldron slot that is either empty or holds one kart part or color, switching between
 * the full and empty containers.
 */
using UnityEngine;

public class ItemCauldronGridElement : ItemGridElement 
{
	public Transform m_fullContainer;
	public Transform m_emptyContainer;

	#region MONOBEHAIVIOUR METHODS

	void Start()
	{
	}

	#endregion

	#region PUBLIC METHODS

	public void SetupItemCauldronGridElement()
	{
		// Clears both items, so GetItemId returns an empty string.
		m_kartPart = null;
		m_kartColor = null;

		NGUITools.SetActive(m_fullContainer.gameObject, false);
		NGUITools.SetActive(m_emptyContainer.gameObject, true);
	}

	public void SetupItemCauldronGridElement(KartPartStats part)
	{
		if(part == null)
		{
			// A null part or color falls back to the empty slot.
			SetupItemCauldronGridElement();
			return;
		}

		SetupPartGridElement(part, false, false, null);
		// Overrides the 0.9 scale that the base setup applies to an unselected item.
		SetContainerScale(Vector3.one);

		NGUITools.SetActive(m_fullContainer.gameObject, true);
		NGUITools.SetActive(m_emptyContainer.gameObject, false);
	}

	public void SetupItemCauldronGridElement(KartColor color)
	{
		if(color == null)
		{
			SetupItemCauldronGridElement();
			return;
		}
		
		SetupColorGridElement(color, false, false, null);
		SetContainerScale(Vector3.one);

		NGUITools.SetActive(m_fullContainer.gameObject, true);
		NGUITools.SetActive(m_emptyContainer.gameObject, false);
	}

	#endregion
}
