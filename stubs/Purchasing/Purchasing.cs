// Stand-in for Unity IAP (UnityEngine.Purchasing): the types a store listener uses to define products, initialize and buy; StandInStore answers.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
	public enum InitializationFailureReason { NoProductsAvailable }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }
		internal ProductMetadata(string priceString, decimal price, string currency) { localizedPriceString = priceString; localizedPrice = price; isoCurrencyCode = currency; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }
		internal ProductCollection(Product[] products) { all = products; }
		public Product WithID(string id) { return System.Array.Find(all, p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public interface IPurchasingModule { }
	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		/// <summary>
		/// The modules passed in are ignored here, unlike Unity IAP, where the module picks the
		/// store; every builder connects to StandInStore.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { m_products.Add(new ProductDefinition(id, type)); return this; }
	}

	public interface IExtensionProvider { }
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}
	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Initialize calls the listener back before it returns, whereas Unity IAP answers
		/// asynchronously after fetching the products.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { StandInStore.connect(listener, builder); }
	}
}
