/*
 * Three serializable reply classes, each pairing a Ret string with its payload objects; they hold
 * data only.
 */
using System.Collections.Generic;



[System.Serializable]
public class MsgReturnBuyChestOffer
{
	/// <summary>
	/// Ret starts as an empty string rather than null until a value is assigned.
	/// </summary>
	public string Ret = string.Empty;
	public List<Chest> InstantChests;
}

[System.Serializable]
public class MsgReturnListAvailableProducts
{
	public string Ret = string.Empty;
	public Products Products;
	public ChestsShop ChestsShop;
}

[System.Serializable]
public class MsgReturnValidatePlayerPurchase
{
	public string Ret = string.Empty;
	public PurchasedProducts PurchasedProducts;
	public Pocket Pocket;
}
