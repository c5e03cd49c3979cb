// Stand-in for Unity IAP's product types: a product keeps its definition, blank store metadata and its receipt.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = id;
			this.type = type;
		}

		public string id { get; private set; }

		public string storeSpecificId { get; private set; }

		public ProductType type { get; private set; }
	}

	// The store is not reached, so there is no localized price: an empty string and 0.
	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = string.Empty;

		public string isoCurrencyCode { get; internal set; } = string.Empty;

		public decimal localizedPrice { get; internal set; }
	}

	/// <summary>
	/// Unity IAP's Product also offers hasReceipt, which is absent here.
	/// </summary>
	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			this.metadata = new ProductMetadata();
			// Every product counts as available here, while Unity IAP sets this only for products
			// the store returned.
			this.availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; private set; }

		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;

		internal ProductCollection(List<Product> products)
		{
			m_products = products;
		}

		public Product[] all
		{
			get { return m_products.ToArray(); }
		}

		public Product WithID(string id)
		{
			return m_products.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
