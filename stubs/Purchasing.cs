// Stand-in for Unity IAP (UnityEngine.Purchasing): no billing service. It serves the products asked
// for with the prices of its catalogue, which the host fills as the store's listing would, and
// answers every purchase unpaid, so the purchase fails. Only a test's own call to
// ConfirmNextPurchase makes it confirm one.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason { PaymentDeclined }

	public class ProductDefinition
	{
		public string id;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
	}

	public class ProductCollection
	{
		internal List<Product> all;

		public Product WithID(string id) => all.Find(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> ids = new();

		public static ConfigurationBuilder Instance() => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			ids.Add(id);
			return this;
		}
	}

	public class UnityPurchasing : IStoreController
	{
		public static readonly Dictionary<string, string> catalogue = new();
		static bool confirmNext;
		IStoreListener listener;

		public ProductCollection products { get; private set; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> all = builder.ids.Select(id => new Product { definition = new ProductDefinition { id = id }, metadata = new ProductMetadata { localizedPriceString = catalogue[id] } }).ToList();
			listener.OnInitialized(new UnityPurchasing { listener = listener, products = new ProductCollection { all = all } });
		}

		public void InitiatePurchase(string productId)
		{
			if (confirmNext)
			{
				confirmNext = false;
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = products.WithID(productId) });
			}
			else
			{
				listener.OnPurchaseFailed(products.WithID(productId), PurchaseFailureReason.PaymentDeclined);
			}
		}

		/// <summary>
		/// For tests only: the store confirms the next purchase.
		/// </summary>
		public static void ConfirmNextPurchase() => confirmNext = true;
	}
}
