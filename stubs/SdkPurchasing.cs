// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the builder's products
// and answers every purchase unpaid, unless a test's own call marked the product paid
// (StandInStore.MarkPaid). Only a completed paid purchase leaves a receipt.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason { }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> ids = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			ids.Add(id);
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		/// <summary>
		/// Every product reads as purchasable in this stub, whereas Unity IAP reports whether the
		/// store offers it.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public bool hasReceipt { get { lock (StandInStore.receipts) return StandInStore.receipts.Contains(definition.storeSpecificId); } }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();

		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}

		public Product WithStoreSpecificID(string id)
		{
			return all.Find(p => p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener);
			foreach (string id in builder.ids)
			{
				// Each product here gets one fixed localized price string, whereas Unity IAP fills
				// the metadata from the store's answer.
				store.products.all.Add(new Product
				{
					definition = new ProductDefinition { id = id, storeSpecificId = id },
					metadata = new ProductMetadata { localizedPriceString = "¥120" }
				});
			}
			Host.Post(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store behind UnityPurchasing. Tests call MarkPaid to let a purchase go through.</summary>
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private static readonly HashSet<string> paid = new HashSet<string>();
		internal static readonly HashSet<string> receipts = new HashSet<string>();
		private readonly IStoreListener listener;

		internal StandInStore(IStoreListener listener)
		{
			this.listener = listener;
			products = new ProductCollection();
		}

		/// <summary>The next purchases of this product (store-specific id) are paid.</summary>
		public static void MarkPaid(string productId)
		{
			lock (paid) paid.Add(productId);
		}

		/// <summary>A fresh world (Host.Reset): no product paid, no receipt.</summary>
		internal static void Forget()
		{
			lock (paid) paid.Clear();
			lock (receipts) receipts.Clear();
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(Product product)
		{
			Host.Post(() =>
			{
				string id = product.definition.storeSpecificId;
				bool isPaid;
				lock (paid) isPaid = paid.Contains(id);
				if (!isPaid)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				lock (receipts) receipts.Add(id);
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			});
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			// The restore here always reports success and replays no purchase through
			// ProcessPurchase, unlike Unity IAP on Apple, where restored purchases come back to
			// the listener.
			Host.Post(() => callback(true));
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	// IAPManager imports this namespace; its types are used only in the device builds.
	public class IAPSecurityException : Exception { }
}
