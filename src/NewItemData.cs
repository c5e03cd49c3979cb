/*
 * Serializable record of one granted item; ItemType selects whether the part or the color applies.
 */
using UnityEngine;

[System.Serializable]
public class NewItemData
{
	public string ItemType;
	public KartPartStats NewPart;
	public KartColor NewColor;
	
	public NewItemData(string itemType, KartPartStats newPart, KartColor newColor)
	{
		ItemType = itemType;
		NewPart = newPart;
		NewColor = newColor;
	}
}
