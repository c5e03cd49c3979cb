/*
 * Entry for one stash item, either a kart part or a kart color, with its equipped and selected
 * flags and its selection callback.
 */
using UnityEngine;

public class ItemStashData
{
    public KartPartStats kartPart;
    public KartColor kartColor;
    public bool equiped;
    public bool selected;
    public OnSelectItem callbackSelect;

	public ItemStashData(KartPartStats kartPart, KartColor kartColor, bool equiped, bool selected, OnSelectItem callbackSelect)
    {
		this.kartPart = kartPart;
		this.kartColor = kartColor;
        this.equiped = equiped;
        this.selected = selected;
        this.callbackSelect = callbackSelect;
    }

	/// <summary>
	/// The part's id wins when both are set; with neither set, an empty string is returned.
	/// </summary>
	public string GetItemId()
	{
		if(kartPart != null)
			return kartPart.id;
		if(kartColor != null)
			return kartColor.id;
		return string.Empty;
	}
}
