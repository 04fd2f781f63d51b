// Stand-in for the iOS StoreKit plug-in iOS_PaymentManager uses (SA.IOSNative.StoreKit, SA.Common): products priced and purchases answered by the Unity IAP stand-in's store (unpaid unless a test set it to pay).
using System;
using System.Collections.Generic;
using SA.Common.Models;

namespace SA.Common.Models
{
	public class Error
	{
		public int Code { get; private set; }
		public string Message { get; private set; }
		public Error(int code, string message) { Code = code; Message = message; }
	}

	public class Result
	{
		public Error Error { get; private set; }
		public bool IsSucceeded { get { return Error == null; } }
		public Result(Error error = null) { Error = error; }
	}
}

namespace SA.Common.Pattern
{
	public static class Singleton<T> where T : new()
	{
		static T s_instance;
		public static T Instance { get { if (s_instance == null) s_instance = new T(); return s_instance; } }
	}
}

namespace SA.IOSNative.StoreKit
{
	public enum PurchaseState { Purchased, Restored, Deferred, Failed }

	public class Product
	{
		public string Id { get; internal set; }
		public bool IsAvailable { get; internal set; }
		public float Price { get; internal set; }
		public string CurrencyCode { get; internal set; }
	}

	public class PurchaseResult : Result
	{
		public string ProductIdentifier { get; private set; }
		public PurchaseState State { get; private set; }
		internal PurchaseResult(string id, PurchaseState state, Error error) : base(error) { ProductIdentifier = id; State = state; }
	}

	public class RestoreResult : Result { }
	public class VerificationResponse { public string OriginalJSON { get; internal set; } }

	public class PaymentManager
	{
		public static event Action<Result> OnStoreKitInitComplete;
		public static event Action<PurchaseResult> OnTransactionComplete;
		public static event Action<RestoreResult> OnRestoreComplete;
		public static event Action<VerificationResponse> OnVerificationComplete;

		public List<Product> Products { get; } = new List<Product>();

		public void AddProductId(string id)
		{
			UnityEngine.Purchasing.ProductMetadata m = UnityEngine.Purchasing.StandInStore.metadata(id);
			Products.Add(new Product { Id = id, IsAvailable = true, Price = (float)m.localizedPrice, CurrencyCode = m.isoCurrencyCode });
		}

		public void LoadStore(bool forceReload) { OnStoreKitInitComplete?.Invoke(new Result()); }

		public void BuyProduct(string id)
		{
			if (!Products.Exists(p => p.Id == id)) OnTransactionComplete?.Invoke(new PurchaseResult(id, PurchaseState.Failed, new Error(0, "unknown product")));
			else if (!UnityEngine.Purchasing.StandInStore.is_paid()) OnTransactionComplete?.Invoke(new PurchaseResult(id, PurchaseState.Failed, new Error(4, "payment declined")));
			else OnTransactionComplete?.Invoke(new PurchaseResult(id, PurchaseState.Purchased, null));
		}

		public void FinishTransaction(string id) { }
	}
}

public static class ISN_Logger
{
	public static void Log(string message) { UnityEngine.Debug.Log(message); }
}
