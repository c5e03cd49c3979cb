/*
 * Grid cell for a track skin that shows its title and icon, keeps the skin id, and on click asks
 * the nav editor to switch the track to that skin.
 */
using UnityEngine;


public class SkinListElement : GridElementBase
{
	public int 			skin;
	public UILabel		label;
	public UITexture 	icon;

	//-----------------------------------
	// INTERFACE METHODS
	//-----------------------------------
	internal void SetSkinList(SkinData skin)
	{
		this.skin			= skin.id;
		label.text 			= skin.title;
		icon.mainTexture 	= skin.icon;
	}
	
	//-----------------------------------
	// EVENTS METHODS
	//-----------------------------------
	public void OnIconClicked()
	{
		ScreenTrackNavEditor.instance.ChangeSkin(skin);
	}
}
