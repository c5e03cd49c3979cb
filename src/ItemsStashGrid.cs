/*
 * Fills a scrolling stash list with the player's garage parts of one type, or with colors, and
 * tracks which entry is selected. Each fill call sets the tab, builds the scroll and adds one data
 * entry per garage item not in the cauldron. It then refreshes the view and centers it on the item
 * equipped on the compared kart. The two static fields are shared by every instance and remember
 * what was last shown, so the tab helpers can skip the current tab when looking for new items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemsStashGrid : MonoBehaviour
{
	public TabSystem m_tabSystem;
	public EndlessScrollView m_endlessScroll;
	public UIGrid m_itemsGrid;
	public UILabel m_emptyLabel;

	public void FillPartsList(KartPartType type, KartStatsPlayer compareStats, OnSelectItem callbackSelect)
	{
		// Stored statically so GetFirstNewTabTransform can skip this tab later.
		m_selectedCategory = type;
		m_isSelectedPainting = false;
		m_tabSystem.SetupTab((int)type);

		// Stays 0 when nothing is equipped on the compared kart, so the view centers on the first
		// entry; if several entries match, the last one wins.
		int index = 0;
		m_endlessScroll.BuildScroll(PlayerProfile.gameData.garage.parts.Count);
		for (int i = 0; i < PlayerProfile.gameData.garage.parts.Count; i++)
		{
			KartPartStats part = PlayerProfile.gameData.garage.parts[i];

			// Ignore items in the Cauldron
			if (PlayerProfile.gameData.garage.IsInCauldron(part))
			{
				continue;
			}

			if (part.part == type.ToString())
			{
				// A null compareStats means nothing counts as equipped on this kart, while
				// isItemEquiped is asked of the whole garage.
				bool isItemEquipedInThisKart = compareStats != null && compareStats.IsPartEquiped(part.id);
				bool isItemEquiped = PlayerProfile.gameData.garage.IsItemEquiped(part.id, "Part");

				ItemStashData data = new ItemStashData(PlayerProfile.gameData.garage.parts[i], null, isItemEquiped, isItemEquipedInThisKart, callbackSelect);
				m_endlessScroll.m_itemDatas.Add(data);
				if (isItemEquipedInThisKart)
				{
					// The entry was just appended, so this is its position among the kept entries,
					// not the garage index i, which differs once cauldron items or other part
					// types are skipped.
					index = m_endlessScroll.m_itemDatas.IndexOf(data);
				}
			}
		}
		m_endlessScroll.RefreshLoopScrollView();
		m_endlessScroll.CenterOnItem(index, false);
		NGUITools.SetActive(m_emptyLabel.gameObject, m_endlessScroll.m_itemDatas.Count == 0);
	}

	public void FillColorsList(KartColor compareColor, OnSelectItem callbackSelect)
	{
		m_isSelectedPainting = true;
		// Tab id 99 is the color tab here and in the tab helpers below; m_selectedCategory keeps
		// the last part type.
		m_tabSystem.SetupTab((int)99);

		int index = 0;
		m_endlessScroll.BuildScroll(PlayerProfile.gameData.garage.colors.Count);
		for (int i = 0; i < PlayerProfile.gameData.garage.colors.Count; i++)
		{
			KartColor color = PlayerProfile.gameData.garage.colors[i];

			// Ignore items in the Cauldron
			if (PlayerProfile.gameData.garage.IsInCauldron(color))
			{
				continue;
			}

			bool isItemEquipedInThisKart = compareColor != null && compareColor.Compare(color);
			// A color whose id is "0" is never reported as equipped in the garage, though it can
			// still match compareColor.
			bool isItemEquiped = (color.id != "0") && PlayerProfile.gameData.garage.IsItemEquiped(color.id, "Color");

			ItemStashData data = new ItemStashData(null, PlayerProfile.gameData.garage.colors[i], isItemEquiped, isItemEquipedInThisKart, callbackSelect);
			m_endlessScroll.m_itemDatas.Add(data);
			if (isItemEquipedInThisKart)
			{
				index = m_endlessScroll.m_itemDatas.IndexOf(data);
			}
		}
		m_endlessScroll.RefreshLoopScrollView();
		m_endlessScroll.CenterOnItem(index, false);
		NGUITools.SetActive(m_emptyLabel.gameObject, m_endlessScroll.m_itemDatas.Count == 0);
	}

	public void SetSelected(GridElementBase item)
	{
		// The first pass updates the element widgets; the second stores the flag on the data list
		// by item id, so entries not currently shown by a widget keep the right state.
		for (int i = 0; i < m_endlessScroll.mChildren.Count; i++)
		{
			bool isSel = item == m_endlessScroll.mChildren[i];
			m_endlessScroll.mChildren[i].SetSelectedItem(isSel);
		}

		for (int i = 0; i < m_endlessScroll.m_itemDatas.Count; i++)
		{
			bool isSel = ((item as ItemGridElement).GetItemId() == (m_endlessScroll.m_itemDatas[i] as ItemStashData).GetItemId());
			(m_endlessScroll.m_itemDatas[i] as ItemStashData).selected = isSel;
		}
	}

	public void UpdateItemsTabsCount()
	{
		List<int> tabsId = m_tabSystem.GetTabIdList();
		for (int i = 0; i < tabsId.Count; i++)
		{
			// The color tab counts new colors; any other id is cast to KartPartType and its name
			// is used as the category key.
			if (tabsId[i] == (int)99)
			{
				m_tabSystem.SetTabCount(tabsId[i], PlayerProfile.gameData.garage.GetNewItemCount("Color"));
			}
			else
			{
				m_tabSystem.SetTabCount(tabsId[i], PlayerProfile.gameData.garage.GetNewItemCount(((KartPartType)tabsId[i]).ToString()));
			}
		}
	}

	/// <summary>
	/// Returns the first tab, in tab-list order and other than the one currently shown, that has
	/// new items, or null if there is none.
	/// </summary>
	public Transform GetFirstNewTabTransform()
	{
		List<int> tabsId = m_tabSystem.GetTabIdList();
		for (int i = 0; i < tabsId.Count; i++)
		{
			if (tabsId[i] == (int)99)
			{
				if (m_isSelectedPainting)
				{
					continue;
				}
				if (PlayerProfile.gameData.garage.GetNewItemCount("Color") > 0)
				{
					return m_tabSystem.GetTabTransform(tabsId[i]);
				}
			}
			else
			{
				if (tabsId[i] == (int)m_selectedCategory)
				{
					continue;
				}
				if (PlayerProfile.gameData.garage.GetNewItemCount(((KartPartType)tabsId[i]).ToString()) > 0)
				{
					return m_tabSystem.GetTabTransform(tabsId[i]);
				}
			}
		}
		return null;
	}

	public Transform GetFirstNewItemTransform()
	{
		// Only elements that are new and visible inside the scroll panel qualify, so this returns
		// null when none is on screen.
		for (int i = 0; i < m_endlessScroll.mChildren.Count; i++)
		{
			if ((m_endlessScroll.mChildren[i] as ItemGridElement).m_isNew && m_endlessScroll.mPanel.IsVisible(m_endlessScroll.mChildren[i].m_masterContainer))
			{
				return m_endlessScroll.mChildren[i].m_masterContainer.transform;
			}
		}
		return null;
	}

	public static KartPartType m_selectedCategory = KartPartType.Cockpit;
	public static bool m_isSelectedPainting = false;
}
