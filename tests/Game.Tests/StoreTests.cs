/*
 * In-app purchase tests. Each test builds a fresh ManagerIAP, and Buy sends PurchaseProduct's
 * callbacks into counters and the last error code.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// In-app purchase: ManagerIAP sets up the store in Awake and reports a purchase to the callbacks the store screen
// gives it; the billing stand-in answers unpaid.
public class StoreTests : GameTest
{
	private ManagerIAP iap;
	private string error;
	private int successCount, errorCount;

	public StoreTests()
	{
		// Clearing the static instance lets this component become the instance rather than be
		// taken as a duplicate.
		ManagerIAP.instance = null;
		iap = new GameObject("ManagerIAP").AddComponent<ManagerIAP>();
	}

	private void Buy(string productName)
	{
		// Reset so each check reads only the code from this purchase.
		error = null;
		ManagerIAP.instance.PurchaseProduct(productName,
			(Product product, string receipt, string transaction) =>
			{
				successCount++;
				return true;
			},
			(string errorCode) =>
			{
				errorCount++;
				error = errorCode;
			});
	}

	[Fact]
	public void UnpaidPurchaseFailsAndTheNextOneIsStillAccepted()
	{
		Assert.Same(iap, ManagerIAP.instance);

		Buy(g_Globals.ProductName.tokens1.ToString());
		Assert.Equal("PurchaseFailed", error);

		Buy(g_Globals.ProductName.tokens2.ToString());
		Assert.Equal("PurchaseFailed", error);
		Assert.Equal(2, errorCount);
		Assert.Equal(0, successCount);
	}

	[Fact]
	public void UnknownProductIsRefusedAndASecondManagerIsRemoved()
	{
		ManagerIAP second = new GameObject("ManagerIAP2").AddComponent<ManagerIAP>();
		// One frame lets the duplicate be removed; `second == null` uses Unity's equality for
		// destroyed objects.
		EngineLoop.Step(0.1f);

		Assert.True(second == null);
		Assert.Same(iap, ManagerIAP.instance);
		Buy("noSuchPack");
		Assert.Equal("UnknownProduct", error);
		Assert.Equal(0, successCount);
		Assert.Equal("?", iap.GetProductPriceByName("noSuchPack"));
	}
}
