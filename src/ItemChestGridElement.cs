/*
 * Shows one chest reward: either a kart part or color through the item element, or a ticket count
 * through the currency element. m_isTicket and m_itemType record which one is shown.
 */
using UnityEngine;

public class ItemChestGridElement : MonoBehaviour
{
	public ItemGridElement m_itemElement;
	public ShopCurrencyElement m_ticketsElement;
	public UISprite m_fxLights;
	public Collider m_blockCollider;
	public bool m_isTicket = false;

	internal string m_itemType = string.Empty;

	#region PUBLIC METHODS

	public void SetupItemChest(string itemType, KartPartStats newPart, KartColor newColor)
	{
		NGUITools.SetActive(m_itemElement.gameObject, true);
		NGUITools.SetActive(m_ticketsElement.gameObject, false);

		m_itemType = itemType;
		// Any other itemType string, or a null item, leaves the item element as it was.
		if(itemType == "Part")
		{
			if(newPart != null)
			{
				m_itemElement.SetupPartGridElement(newPart, false, false, null);
			}
		}
		else
		if(itemType == "Color")
		{
			if(newColor != null)
			{
				m_itemElement.SetupColorGridElement(newColor, false, false, null);
			}
		}

		// Runs after the item setup, which hides the name label and may show the new dock.
		NGUITools.SetActive(m_itemElement.m_itemNameLabel.gameObject, true);
		m_itemElement.m_isNew = false;
		NGUITools.SetActive(m_itemElement.m_newDock.gameObject, false);
		m_isTicket = false;
	}

	public void SetupItemChest(int ticketsCount)
	{
		NGUITools.SetActive(m_itemElement.gameObject, false);
		NGUITools.SetActive(m_ticketsElement.gameObject, true);

		m_itemType = string.Empty;
		m_ticketsElement.m_nameLabel.text = "Race Tickets\n" + ticketsCount;
		m_isTicket = true;
	}

	#endregion
}
