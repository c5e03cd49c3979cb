/*
 * Holds the player's four chest slots, a separate list of instant chests and the colours used per
 * chest theme. A slot counts as empty when its chest's type is null or empty, so slots hold blank
 * Chest objects rather than nothing. Chest countdowns start when a chest is added with
 * refreshTimers, on RefreshTimers, or lazily on the first remaining-time query. NewItemChest and
 * ManagerNewItems keep a list of items with a seen flag that starts false.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class Slots
{
    public int openedChests;

    public Chest[] chests = new Chest[4];

    public List<Chest> instantChests = new List<Chest>();
	
	public List<KartColor> chestColors = new List<KartColor>();
	
	// CHEST LOGIC FROM HERE
	public bool AddChestToSlot(Chest chest, bool refreshTimers=true)
	{
		for (int i = 0; i < chests.Length; i++) 
		{
			if(this.IsSlotEmpty(i))
			{
				return this.AddChestToSlot(chest, i, refreshTimers);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Overwrites whatever is in the slot; only an index past the end is rejected.
	/// </summary>
	public bool AddChestToSlot(Chest chest, int slot, bool refreshTimers=true)
	{
		if(slot >= this.chests.Length)
			return false;
		
		this.chests[slot] = chest;
        
        // Without this, the countdown starts at the chest's first GetRemainingSeconds call
        // instead.
        if (refreshTimers)
		    this.chests[slot].RefreshTimers();
		
		return true;
	}
	
	public void AddInstantChests(List<Chest> newChests)
	{
		foreach(Chest chest in newChests)
		{
			// Duplicate ids are skipped, including repeats inside the same batch, because each
			// added chest is visible to the next lookup.
			if(this.GetInstantChestById(chest.id) == null)
				this.instantChests.Add(chest);
		}
	}

	public int GetFirstEmptySlot()
	{
		for (int i = 0; i < this.chests.Length; i++) 
		{
			if(this.IsSlotEmpty(i))
			{
				return i;
			}
		}
		return -1;
	}

	public void EmptySlot(int index)
	{
		// A blank Chest has an empty type, which the empty-slot checks rely on.
		this.chests[index] = new Chest();
	}

	public bool IsSlotEmpty(int index)
	{
		return String.IsNullOrEmpty(this.chests[index].type);
	}

    public bool IsReadyChestOnSlot(int index)
    {
        return (!String.IsNullOrEmpty(this.chests[index].type) && this.chests[index].GetRemainingSeconds()<=0);
    }
	
	public int GetTotalSlotChests()
	{
		int result = 0;
		foreach(Chest chest in this.chests)
		{
			if(chest.type.Length > 0)
				result++;
		}
		return result;
	}
	
	public int GetTotalInstantChests()
	{
		int result = 0;
		foreach(Chest chest in this.instantChests)
		{
			if(chest.type.Length > 0)
				result++;
		}
		return result;
	}
	
	public Chest GetFirstInstantChest()
	{
		Chest result = null;
		foreach(Chest chest in this.instantChests)
		{
			if(chest.type.Length > 0)
				return chest;
		}
		return result;
	}
	
	public int GetReadySlotChests()
	{
		int result = 0;
		foreach(Chest chest in this.chests)
		{
			// Asking for remaining seconds starts the countdown of any chest not yet started.
			if(chest!=null && chest.type.Length > 0 && chest.GetRemainingSeconds()<=0)
				result++;
		}
		return result;
	}

	public bool IsSlotsFull()
	{
		foreach(Chest chest in this.chests)
		{
			if (String.IsNullOrEmpty(chest.type))
				return false;
		}
		return true;
	}
	
	public Chest GetInstantChestById(string id)
	{
		foreach(Chest chest in this.instantChests)
		{
            if (chest != null && chest.id == id)
				return chest;
		}
		return null;
	}

    /// <summary>
    /// dt is accepted but not used; each chest only pins its ready moment once.
    /// </summary>
    public void RefreshTimers(float dt = 0f)
    {
        // slots
        foreach (Chest chest in this.chests)
        {
            if (chest != null && chest.type.Length > 0)
                chest.RefreshTimers();
        }
        // instant
        foreach (Chest chest in this.instantChests)
        {
            if (chest != null && chest.type.Length > 0)
                chest.RefreshTimers();
        }
    }

	// COLORS
	public KartColor GetChestColor(string theme)
	{
		foreach(KartColor cc in chestColors)
		{
			// First colour whose name equals the theme, or null.
			if(cc.name == theme)
				return cc;
		}
		return null;
	}
}

[Serializable]
public class NewItemChest
{
    public string id;
    public string type;
    public bool seen;
    public NewItemChest(string id, string type)
    {
        this.id = id;
        this.type = type;
        this.seen = false;
    }
}

[Serializable]
public class ManagerNewItems
{
    public List<NewItemChest> newItems;

    public ManagerNewItems()
    {
        this.newItems = new List<NewItemChest>();
    }

}
