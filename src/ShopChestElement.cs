/*
 * Builds a store entry for a chest offer: a name with an optional theme line, the token price, a
 * contents description and a chest model created under a pivot. Pressing the offer starts a
 * purchase only while the store window is interactable.
 */
using UnityEngine;

public class ShopChestElement : GridElementBase {

	public UILabel m_labelName;
	public UILabel m_labelPrice;
	public UILabel m_labelDesc;

	public Transform m_chestPivot;

	ChestOffer m_offer;

	UIChest m_uiChest;

	public void SetupItem(ChestOffer chestOffer, int index){
		m_offer = chestOffer;
		
		string price = ManagerIAP.instance.GetProductPriceByName(m_offer.id);
		
		m_labelName.text = Localization.Get("Chest_Type_"+m_offer.type);
		// A theme of "*" adds no car-name line.
		if(m_offer.theme!="*")
			m_labelName.text += "\n"+Localization.Get("Car_Name_" + m_offer.theme);

			m_labelPrice.text = g_Misc.PointsToString (m_offer.tokens);

		// The car part count always appears; the undead, epic and rare minimums each add a line
		// only when above zero.
		m_labelDesc.text = string.Format(Localization.Get("Chests_Desc_CarPartCount"), m_offer.carParts) 
			+ (m_offer.undeadMin > 0?"\n"+string.Format(Localization.Get("Chests_Desc_UndeadCount"), m_offer.undeadMin):string.Empty) 
			+ (m_offer.epicMin > 0?"\n"+string.Format(Localization.Get("Chests_Desc_EpicCount"), m_offer.epicMin):string.Empty) 
			+ (m_offer.rareMin > 0?"\n"+string.Format(Localization.Get("Chests_Desc_RareCount"), m_offer.rareMin):string.Empty);
		
		GameObject chestPrefab = Resources.Load("Chests/"+m_offer.type+"/Chest") as GameObject;

		// Each call adds a new chest child under the pivot, and earlier ones are not removed here.
		m_uiChest = NGUITools.AddChild(m_chestPivot.gameObject, chestPrefab).GetComponent<UIChest>();

		g_Misc.SetLayer(m_uiChest.transform, LayerManager.UI_Orthographic);

		m_uiChest.ChangeTheme(m_offer.theme);
		m_uiChest.ReadyToOpen(null);
	}

	public void OnPressOfferButton(){
		if (!ScreenStore.instance.m_uiWindow.IsInteractable)
				return;
		
		ScreenStore.DoChestOfferPurchase(m_offer);
	}
}
