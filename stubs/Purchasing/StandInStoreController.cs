// Stand-in for Unity IAP's store: answers unpaid, every purchase fails with PaymentDeclined.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener m_listener;

		internal StandInStoreController(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			List<Product> list = new List<Product>();
			foreach (ProductDefinition definition in definitions)
			{
				list.Add(new Product(definition));
			}
			products = new ProductCollection(list);
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			if (product == null)
			{
				return;
			}
			m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		// A pending purchase needs nothing more from this store.
		public void ConfirmPendingPurchase(Product product)
		{
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T extension ? extension : default(T);
		}

		/// <summary>
		/// The callback is dropped and never run; on iOS the library calls it when a purchase is
		/// deferred for approval.
		/// </summary>
		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
		}
	}
}
