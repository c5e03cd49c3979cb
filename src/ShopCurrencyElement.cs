/*
 * Fills a store entry for a token pack from localization and the IAP price lookup. Presses start
 * an in-app purchase by pack id, but only while the store window is interactable.
 */
using UnityEngine;

public class ShopCurrencyElement : GridElementBase
{
	public UILabel m_titleLabel;
	public UILabel m_nameLabel;
	public UISprite m_nameSprite;
	public UILabel m_priceLabel;
	public UITexture m_tokenTexture;

	public UILabel m_cornerTagLabel;
	public UISprite m_cornerTagSprite;

	public Texture[] m_tokenTextures;

	PackOfTokens m_offer;

	public void SetupItem(PackOfTokens packOfTokens, int index){
		m_offer = packOfTokens;
		
		string price = ManagerIAP.instance.GetProductPriceByName(packOfTokens.id);
		
		m_titleLabel.text = Localization.Get("GetTokens_Title_"+packOfTokens.id);


		// The corner tag is shown only when a localization key exists for this pack id.
		if(Localization.Exists("GetTokens_Corner_" + packOfTokens.id)){
			m_cornerTagSprite.gameObject.SetActive(true);
				m_cornerTagLabel.text = Localization.Get ("GetTokens_Corner_" + packOfTokens.id);
		}
		else m_cornerTagSprite.gameObject.SetActive(false);

		// nr of tokens as string
		m_nameLabel.text = g_Misc.PointsToString (packOfTokens.tokens);

		// An empty or null store price is shown as the literal text "NULL".
		m_priceLabel.text = string.IsNullOrEmpty(price) ? "NULL" : price;

		// index selects the token texture, so it must be a valid index into m_tokenTextures.
		m_tokenTexture.mainTexture = m_tokenTextures [index];
	}

	public void OnPressOfferButton(){
		if (!ScreenStore.instance.m_uiWindow.IsInteractable)
				return;
		
		ScreenStore.DoInAppPurchase(m_offer.id);
	}
}
