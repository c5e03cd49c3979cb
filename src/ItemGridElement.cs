/*
 * Shows one kart part or kart color in a garage list, with its icon, level, rarity styling and
 * new, selected and equipped state. SetupPartGridElement or SetupColorGridElement stores the item
 * and then runs the shared private setup; UpdateData does the same for rows filled from stash
 * data. Dragging runs through three callbacks given to the drag component. CreateItemIconOnDrag
 * makes a floating icon, DraggingItem updates its cross sprite for each drag area, and
 * DestroyItemIconOnDrop acts on the drop area. Selection reaches the caller through onSelectItem,
 * either from a button press or from a drop on the kart.
 */
using UnityEngine;

public class ItemGridElement : GridElementBase
{
	#region INSPECTOR VARIABLES

	[Header("Elements:", order = 1)]
	public UILabel m_itemNameLabel;
	public UILabel m_levelLabel;
	public UILabel m_newLabel;
	public UISprite m_rarityBG;
	public UISprite m_newDock;
	public UISprite m_levelDock;
	public UISprite m_rarityDock;
	public UISprite m_selectedSprite;
	public UIWidget[] m_rarityWidgetsMaterial;
	public DrapAndDropObject m_dragAndDrop;
	public PartIconTextures m_partIconTextures;
	public ColorIconTextures m_colorIconTextures;
	public Material[] m_rarityMaterials;
	public GameObject[] m_raritySetCommon = new GameObject[0];
	public GameObject[] m_raritySetRare = new GameObject[0];
	public GameObject[] m_raritySetEpic = new GameObject[0];
	public GameObject[] m_raritySetUndead = new GameObject[0];

	#endregion

	#region PRIVATE VARIABLES

	/// <summary>
	/// Only one of these is set after a setup; m_itemType says which one the other methods read.
	/// </summary>
	internal KartPartStats m_kartPart = null;
	internal KartColor m_kartColor = null;

	/// <summary>
	/// Part type name used with the item id as the garage new/seen key; colors use the fixed key
	/// Color instead.
	/// </summary>
	internal string m_itemPartType = string.Empty;

	internal bool m_isNew = false;

	internal bool m_isItemSelected = false;
	internal bool m_isItemEquiped = false;

	internal ItemType m_itemType = ItemType.Part;

	internal OnSelectItem onSelectItem = null;

	/// <summary>
	/// Tag of the area seen on the last DraggingItem call, so the cross sprite is only updated when
	/// the area changes.
	/// </summary>
	private string lastDragTag = string.Empty;

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// Needs m_itemType and the matching item set first, because the new check reads its id.
	/// Selection is applied before equipped state because SetEquipedItem reads m_isItemSelected.
	/// </summary>
	private void SetupItemGridElement(bool equiped, bool selected, OnSelectItem callbackSelect)
	{
		m_isNew = PlayerProfile.gameData.garage.IsItemNew((m_itemType == ItemType.Part) ? m_kartPart.id : m_kartColor.id, (m_itemType == ItemType.Part) ? m_itemPartType : "Color");

		if(m_newDock != null)
		{
			NGUITools.SetActive(m_newDock.gameObject, m_isNew);
		}

		if(m_dragAndDrop != null)
		{
			m_dragAndDrop.SetupDrapAndDropCarItem(DragStartDir.Up, 4f, CreateItemIconOnDrag, DestroyItemIconOnDrop, DraggingItem);
		}

		onSelectItem = callbackSelect;

		if(m_itemType == ItemType.Part && m_kartPart != null)
		{
			// Enum.Parse throws if the car or part string is not a member name of its enum.
			m_partIconTextures.SetTextureIcon((KartName)System.Enum.Parse(typeof(KartName), m_kartPart.car), (KartPartType)System.Enum.Parse(typeof(KartPartType), m_kartPart.part));
			m_levelLabel.text = m_kartPart.level.ToString();
		}
		else
		if(m_itemType == ItemType.Color && m_kartColor != null)
		{
			m_colorIconTextures.SetTextureColor(m_kartColor);
		}
		
		SetItemRarity();

		if(m_itemNameLabel != null)
		{
			// The name is hidden in grid view; ItemChestGridElement turns it back on after setup.
			NGUITools.SetActive(m_itemNameLabel.gameObject, false);
		}

		NGUITools.SetActive(m_levelDock.gameObject, m_itemType == ItemType.Part);
		NGUITools.SetActive(m_levelLabel.gameObject, m_itemType == ItemType.Part);
		NGUITools.SetActive(m_partIconTextures.gameObject, m_itemType == ItemType.Part);
		NGUITools.SetActive(m_colorIconTextures.gameObject, m_itemType == ItemType.Color);

		SetSelectedItem(selected);
		SetEquipedItem(equiped);
	}

	public void SetupPartGridElement(KartPartStats kartPart, bool equiped = false, bool selected = false, OnSelectItem callbackSelect = null)
	{
		m_itemType = ItemType.Part;
		m_itemPartType = kartPart.part;

		m_kartPart = kartPart;
		m_kartColor = null;

		if(m_itemNameLabel != null)
		{
			m_itemNameLabel.text = kartPart.GetDescriptionString();
		}

		SetupItemGridElement(equiped, selected, callbackSelect);
	}
	
	public void SetupColorGridElement(KartColor kartColor, bool equiped = false, bool selected = false, OnSelectItem callbackSelect = null)
	{
		m_itemType = ItemType.Color;
		m_itemPartType = string.Empty;

		m_kartColor = kartColor;
		m_kartPart = null;
		
		if(m_itemNameLabel != null)
		{
			m_itemNameLabel.text = kartColor.GetDescriptionString();
		}
		
		SetupItemGridElement(equiped, selected, callbackSelect);
	}

	/// <summary>
	/// An item is marked seen only while the garage is the current screen, the item is visible and
	/// the GarageEquip tutorial step is checked; otherwise it stays new for a later call. Tab
	/// counts are refreshed after marking.
	/// </summary>
	public override void CheckVisibility(bool vis)
	{
		if (ScreenManager.instance.current == null)
			return;
		if (!(ScreenManager.instance.current is ScreenGarage)) 
			return;
			
		if (m_isNew && vis) 
		{
			if (!ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.GarageEquip))
			{
				return;
			}
			m_isNew = false;
			PlayerProfile.gameData.garage.MarkItemAsSeen((m_itemType == ItemType.Part) ? m_kartPart.id : m_kartColor.id, (m_itemType == ItemType.Part) ? m_itemPartType : "Color");
			ScreenGarage.instance.m_itemsGrid.UpdateItemsTabsCount();
		}
	}

	public void SetContainerScale(Vector3 newScale)
	{
		m_masterContainer.transform.localScale = newScale;
	}

	public override void SetSelectedItem(bool sel)
	{
		if(m_selectedSprite != null)
		{
			NGUITools.SetActive(m_selectedSprite.gameObject, sel);
		}

		// Selected items grow to 1.1 and others shrink to 0.9.
		SetContainerScale(sel ? new Vector3(1.1f,1.1f,1f) : new Vector3(0.9f,0.9f,1f));

		m_isItemSelected = sel;
	}

	public override void SetEquipedItem(bool sel)
	{
		m_isItemEquiped = sel;
		// Equipped but unselected items are dimmed to 0.75 alpha; in cauldron mode an equipped
		// item is instead shown at full opacity and selected size.
		m_masterContainer.alpha = (sel && !m_isItemSelected) ? 0.75f : 1f;

		if(sel && ScreenGarage.instance.IsCauldronMode())
		{
			m_masterContainer.alpha = 1;
			SetContainerScale(new Vector3(1.1f, 1.1f, 1f));
		}
	}

	/// <summary>
	/// Editor context menu entries for previewing the four rarity looks, indexes 0 to 3.
	/// </summary>
	[ContextMenu("Set Rarity Appearance: Common")]
	void SetRarityAppearanceCommon()
	{
		SetRarityAppearance(0);
	}

	[ContextMenu("Set Rarity Appearance: Rare")]
	void SetRarityAppearanceRare()
	{
		SetRarityAppearance(1);
	}

	[ContextMenu("Set Rarity Appearance: Epic")]
	void SetRarityAppearanceEpic()
	{
		SetRarityAppearance(2);
	}

	[ContextMenu("Set Rarity Appearance: Undead")]
	void SetRarityAppearanceUndead()
	{
		SetRarityAppearance(3);
	}

	public void SetRarityAppearance(string rarityString)
	{
		SetRarityAppearance(RarityStringToInt(rarityString));
	}

	public void SetRarityAppearance(int rarityIndex)
	{
		for(int i = 0; i < m_rarityWidgetsMaterial.Length; i++)
		{
			// rarityIndex indexes m_rarityMaterials directly, so there must be a material for each
			// index used.
			m_rarityWidgetsMaterial[i].material = m_rarityMaterials[rarityIndex];
		}

		// Show/Hide specific sprites
		GameObject[][] setArray = new GameObject[][]{ m_raritySetCommon, m_raritySetRare, m_raritySetEpic, m_raritySetUndead };
		// Every other set is hidden first and the matching set is shown last, so an object listed
		// in several sets ends up active.
		if(setArray != null && setArray.Length > 0)
		{
			for(int i = 0; i < setArray.Length; i++)
			{
				if(setArray[i] != null && setArray[i].Length > 0)
				{
					if(i != rarityIndex)
					{
						for(int k = 0; k < setArray[i].Length; k++)
							NGUITools.SetActive(setArray[i][k], false);
					}
				}
			}

			if(rarityIndex < setArray.Length)
			{
				for(int j = 0; j < setArray[rarityIndex].Length; j++)
					NGUITools.SetActive(setArray[rarityIndex][j], true);
			}

		}
	}

	/// <summary>
	/// Anything other than Rare, Epic or Undead, including Common, Normal or an empty string, maps
	/// to 0.
	/// </summary>
	public int RarityStringToInt(string rarityString)
	{
		// Is string
		if(rarityString == "Rare")
		{
			return 1;
		}
		else
		if(rarityString == "Epic")
		{
			return 2;
		}
		else
		if(rarityString == "Undead")
		{
			return 3;
		}
		else
		{
			return 0;
		}
	}

	public void SetItemRarity()
	{
		string rarityString = string.Empty;
		if(m_itemType == ItemType.Part && m_kartPart != null)
		{
			rarityString = m_kartPart.rarity;
		}
		else
		if(m_itemType == ItemType.Color && m_kartColor != null)
		{
			// The color with id 0 is always treated as common.
			rarityString = (m_kartColor.id == "0") ? "Normal" : m_kartColor.rarity;
		}

		SetRarityAppearance(RarityStringToInt(rarityString));
	}

	/// <summary>
	/// Checks the part first and returns an empty string when neither is set.
	/// </summary>
	public string GetItemId()
	{
		if(m_kartPart != null)
		{
			return m_kartPart.id;
		}
		else
		if(m_kartColor != null)
		{
			return m_kartColor.id;
		}

		return string.Empty;
	}

	public void CreateItemIconOnDrag()
	{
		// The scroll view is disabled so the list does not scroll while the icon is dragged;
		// DestroyItemIconOnDrop turns it back on.
		if(m_dragScrollView != null)
		{
			m_dragScrollView.enabled = false;
		}
		
		if(m_itemType == ItemType.Part)
		{
			Transform go = NGUITools.AddChild(transform.gameObject, PrefabManager.PrefabEntity.PartIconDrag).transform;
			// The icon is created under this element, then moved to the garage icon panel and
			// handed to the drag component.
			go.parent = ScreenGarage.instance.m_iconPanelTarget.transform;
			go.GetComponent<PartIconTextures>().SetTextureIcon((KartName)System.Enum.Parse(typeof(KartName), m_kartPart.car), (KartPartType)System.Enum.Parse(typeof(KartPartType), m_kartPart.part));

			m_dragAndDrop.SetTarget(go);
		}
		else
		{
			Transform go = NGUITools.AddChild(transform.gameObject, PrefabManager.PrefabEntity.ColorIconDrag).transform;
			go.parent = ScreenGarage.instance.m_iconPanelTarget.transform;
			go.GetComponent<ColorIconTextures>().SetTextureColor(m_kartColor);
			
			m_dragAndDrop.SetTarget(go);
		}
	}

	public void DraggingItem(Transform icon, Collider dragArea)
	{
		if(dragArea.tag != lastDragTag)
		{
			lastDragTag = dragArea.tag;

			string id = (m_itemType == ItemType.Part) ? m_kartPart.id : m_kartColor.id;

			bool enabled = false;

			// enabled is true over ItemArea only for id 0, over CauldronArea for equipped items or
			// id 0, and false over any other area; the cross sprite is shown exactly when it is
			// true.
			if(dragArea.tag == "ItemArea")
			{
				enabled = (id == "0");
			}
			else
			if(dragArea.tag == "CauldronArea")
			{
				enabled = (m_isItemEquiped || id == "0");
			}

			if(ScreenGarage.instance.IsVisible())
			{
				if(m_itemType == ItemType.Part)
				{
					PartIconTextures iconPart = icon.GetComponent<PartIconTextures>();
					if(iconPart != null)
					{
						if(!iconPart.m_crossSprite.gameObject.activeSelf && enabled)
						{
							iconPart.m_crossSprite.gameObject.SetActive(true);
						}
						else
						if(iconPart.m_crossSprite.gameObject.activeSelf && !enabled)
						{
							iconPart.m_crossSprite.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					ColorIconTextures iconColor = icon.GetComponent<ColorIconTextures>();
					if(iconColor != null)
					{
						if(!iconColor.m_crossSprite.gameObject.activeSelf && enabled)
						{
							iconColor.m_crossSprite.gameObject.SetActive(true);
						}
						else
						if(iconColor.m_crossSprite.gameObject.activeSelf && !enabled)
						{
							iconColor.m_crossSprite.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	public void DestroyItemIconOnDrop(Collider dropArea)
	{
		// A drop on ItemArea makes the item the cauldron target and opens the cauldron if it is
		// closed.
		if(dropArea.tag == "ItemArea")	// Item
		{
			if(ScreenGarage.instance.IsVisible() && ScreenGarage.instance.m_screenCauldron.SetTargetItem(m_kartPart, m_kartColor, true))
			{
				ManagerSounds.Play("Cauldron set target");

				if(!ScreenGarage.instance.IsCauldronMode())
				{
					ScreenGarage.instance.OnPressButtonOpenCauldron(); // Open
				}
			}
		}
		else
		if(dropArea.tag == "CauldronArea")	// Cauldron
		{
			// Only unequipped items can be added; on success the row at CurItemIndex is removed
			// from the endless scroll.
			if(!m_isItemEquiped && ScreenGarage.instance.IsVisible() && ScreenGarage.instance.m_screenCauldron.AddToCauldron(m_kartPart, m_kartColor))
			{
				ScreenGarage.instance.m_itemsGrid.m_endlessScroll.RemoveItemAt(CurItemIndex);

				ManagerSounds.Play("Cauldron add item");
			}
		}
		else
		if(dropArea.tag == "Kart")			// Kart
		{
			if(onSelectItem != null)
			{
				onSelectItem(this);
			}
		}

		// Re-enabled after every drop, whatever the area.
		if(m_dragScrollView != null)
		{
			m_dragScrollView.enabled = true;
		}
	}

	#endregion

	#region GRID ELEMENT METHODS

	public override void UpdateData(object updateData)
	{
		// Other data types are ignored, and a part takes precedence over a color when both are
		// set.
		if(updateData is ItemStashData)
		{
			ItemStashData item = updateData as ItemStashData;
			if(item == null)
			{
				return;
			}
			else
			if(item.kartPart != null)
			{
				SetupPartGridElement(item.kartPart, item.equiped, item.selected, item.callbackSelect);
			}
			else
			if(item.kartColor != null)
			{
				SetupColorGridElement(item.kartColor, item.equiped, item.selected, item.callbackSelect);
			}
		}
	}

	#endregion

	/// <summary>
	/// Hands this element to the selection callback when one is set.
	/// </summary>
	public void OnPressButton()
	{
		if(onSelectItem != null)
		{
			onSelectItem(this);
		}
	}
}
