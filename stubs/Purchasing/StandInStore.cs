// Stand-in for the app store behind Unity IAP: lists the products the app defines, prices them from StoreCatalog.json, and declines every payment unless a test set it to pay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public sealed class StandInStore : IStoreController, IExtensionProvider
	{
		static bool s_paid;
		static Dictionary<string, JsonElement> s_catalog;
		readonly IStoreListener m_listener;

		public ProductCollection products { get; private set; }

		/// <summary>For tests only: the next purchases are paid (true) or declined (false, the default).</summary>
		public static void set_paid(bool paid) { s_paid = paid; }

		StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> defs)
		{
			m_listener = listener;
			products = new ProductCollection(defs.Select(d => new Product(d, metadata(d.id))).ToArray());
		}

		internal static void connect(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener, builder.m_products);
			if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			else listener.OnInitialized(store, store);
		}

		/// <summary>The store's listing, &lt;app folder&gt;/StoreCatalog.json: {"&lt;product id&gt;":{"price":"$0.99","amount":0.99,"currency":"USD"}}; an unlisted product has no price.</summary>
		internal static ProductMetadata metadata(string id)
		{
			if (s_catalog == null)
			{
				string f = Path.Combine(AppContext.BaseDirectory, "StoreCatalog.json");
				s_catalog = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(f)) : new Dictionary<string, JsonElement>();
			}
			JsonElement e;
			if (!s_catalog.TryGetValue(id, out e)) return new ProductMetadata("", 0m, "");
			return new ProductMetadata(e.GetProperty("price").GetString(), e.GetProperty("amount").GetDecimal(), e.GetProperty("currency").GetString());
		}

		public void InitiatePurchase(string productId)
		{
			Product p = products.WithID(productId);
			if (p == null) m_listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable), metadata(productId)), PurchaseFailureReason.ProductUnavailable);
			else if (!s_paid) m_listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined);
			else m_listener.ProcessPurchase(new PurchaseEventArgs(p));
		}
	}
}
