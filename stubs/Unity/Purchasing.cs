// Stand-in for Unity IAP (UnityEngine.Purchasing). The store answers unpaid: initialization fails, so no
// purchase and no receipt is ever made. Only a test's own call may set TestStoreAvailable, and then
// initialization succeeds but every purchase is declined; only a test's TestDeliverPurchase hands in a receipt.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductDefinition(string id, ProductType type) { this.id = id; }
	}

	/// <summary>The stand-in store knows no prices.</summary>
	public class ProductMetadata
	{
		public string localizedPriceString = "";
		public decimal localizedPrice;
	}

	public class Product
	{
		internal Product(ProductDefinition definition) { this.definition = definition; }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		/// <summary>Null: nothing is ever bought (only a test's own call hands in a purchase with one).</summary>
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> m_All = new List<Product>();
		public Product WithID(string id) { return m_All.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	/// <summary>The JSON wrapper a receipt would come in, and its Unity-channel payload.</summary>
	[Serializable] public class UnifiedReceipt { public string Payload; }
	[Serializable] public class UnityChannelPurchaseReceipt { public string json; public string signature; }

	public interface IExtensionProvider {}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
		void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products) { m_Products.AddRange(products); return this; }
	}

	public static class UnityPurchasing
	{
		/// <summary>Set only by a test's own call: the store then initializes, and declines every purchase.</summary>
		public static bool TestStoreAvailable;
		private static IStoreListener s_Listener;

		/// <summary>A test's own call only: the store hands the listener a purchase with this receipt, and returns its answer.</summary>
		public static PurchaseProcessingResult TestDeliverPurchase(string productId, string receipt)
		{
			return s_Listener.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition(productId, ProductType.Consumable)) { receipt = receipt }));
		}

		/// <summary>Answers on the next frame, as the store answers asynchronously.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (!TestStoreAvailable) { Engine.Post(() => listener.OnInitializeFailed(InitializationFailureReason.AppNotKnown)); return; }
			s_Listener = listener;
			DecliningStore store = new DecliningStore(listener);
			store.Add(builder.m_Products);
			Engine.Post(() => listener.OnInitialized(store, store));
		}

		private class DecliningStore : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener m_Listener;
			public DecliningStore(IStoreListener listener) { m_Listener = listener; }
			public ProductCollection products { get; } = new ProductCollection();

			public void Add(IEnumerable<ProductDefinition> definitions)
			{
				foreach (ProductDefinition d in definitions)
					if (products.WithID(d.id) == null) products.m_All.Add(new Product(d));
			}

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId) ?? new Product(new ProductDefinition(productId, ProductType.Consumable));
				Engine.Post(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
			}

			public void ConfirmPendingPurchase(Product product) {}

			public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback, Action<InitializationFailureReason> failCallback)
			{
				Add(definitions);
				Engine.Post(successCallback);
			}
		}
	}
}
