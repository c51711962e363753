// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that answers unpaid. Every
// purchase fails (PaymentDeclined) unless a test's own call to BillingStandIn.SetPaid has paid it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IPurchasingModule { }

	public interface IExtensionProvider { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }

		internal Product(ProductDefinition definition) { this.definition = definition; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// The modules are ignored here, where Unity IAP uses them to pick the store; every
			// builder starts empty.
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		void InitiatePurchase(string productId);
	}

	public static class UnityPurchasing
	{
		/// <summary>The store answers at once: OnInitialized with the builder's products.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			BillingStandIn store = new BillingStandIn(listener, builder.m_products);
			// Unity IAP answers later, after the store replies; here OnInitialized runs before
			// Initialize returns, with one object as both controller and extensions.
			listener.OnInitialized(store, store);
		}
	}

	/// <summary>The stand-in's store. Nothing in the game calls SetPaid: only a test does.</summary>
	public class BillingStandIn : IStoreController, IExtensionProvider
	{
		private static readonly List<string> s_paid = new List<string>();

		private readonly IStoreListener m_listener;
		private readonly List<ProductDefinition> m_products;

		internal BillingStandIn(IStoreListener listener, List<ProductDefinition> products)
		{
			m_listener = listener;
			m_products = products;
		}

		/// <summary>Pays the next purchase of productId (one call pays one purchase).</summary>
		public static void SetPaid(string productId)
		{
			lock (s_paid)
				s_paid.Add(productId);
		}

		public void InitiatePurchase(string productId)
		{
			ProductDefinition definition = m_products.Find(p => p.id == productId);
			if (definition == null)
			{
				m_listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			Product product = new Product(definition);
			bool paid;
			lock (s_paid)
				paid = s_paid.Remove(productId);
			if (paid)
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			else
				m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}
	}
}
