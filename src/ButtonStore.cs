/*
 * Button that plays its click sound and then opens the store for its currency type, passing
 * TokenSinkType.TokenStore.
 */
using UnityEngine;

public class ButtonStore : ButtonBase {

	public ShopCurrencyType m_type;

	protected override void OnClick()
	{
		base.OnClick();
		ScreenStore.instance.SetupStore(m_type, TokenSinkType.TokenStore);
	}
}
