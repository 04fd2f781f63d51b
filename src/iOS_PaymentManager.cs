/*
 * Handles iOS in-app purchases through the StoreKit wrapper's PaymentManager singleton. init
 * registers the nine product ids, subscribes the static handlers and loads the store; after that,
 * buyItem only forwards a purchase request. When the store reports a transaction,
 * OnTransactionComplete sends purchased or restored results to UnlockProducts, which credits gems,
 * gold or items, reports the sale, shows a popup and finishes the transaction.
 * OnStoreKitInitComplete fills s_product with the available store products, whose price and
 * currency code are read when a purchase is reported. Reward amounts come from s_productInfo when
 * it has an entry for the id, and otherwise from fixed fallback values.
 */
using UnityEngine;
using System.Collections.Generic;
using SA.IOSNative.StoreKit;
using SA.Common.Pattern;
using SA.Common.Models;
using CodeStage.AntiCheat.ObscuredTypes;

public class iOS_PaymentManager
{
	/// <summary>
	/// Guards init so the ids are added and the four handlers subscribed only once; a second
	/// subscription would run each handler twice per event, for example crediting one purchase
	/// twice.
	/// </summary>
	private static bool IsInitialized = false;
	
	/// <summary>
	/// Per-product reward values keyed by product id. UnlockProducts reads fValue and fValue2 from
	/// an entry when one exists and falls back to hard-coded amounts otherwise. Nothing in this
	/// class writes to it.
	/// </summary>
	public static Dictionary<string, _ItemInfo> s_productInfo = new Dictionary<string, _ItemInfo>();
	/// <summary>
	/// Store products keyed by id, filled by OnStoreKitInitComplete with only the products the
	/// store marks as available. Used for the price and currency code when a purchase is reported.
	/// </summary>
	public static Dictionary<string, Product> s_product = new Dictionary<string, Product>();
	
	/// <summary>
	/// These ids are registered with the store in init and matched in UnlockProducts with a switch,
	/// so they must equal the ProductIdentifier values the store returns.
	/// </summary>
	public const string PID_DIA_200    = "wd.hdk.dia200";
   	public const string PID_DIA_500    = "wd.hdk.dia500";
    public const string PID_DIA_1000   = "wd.hdk.dia1000";
    public const string PID_DIA_3000   = "wd.hdk.dia3000";
    public const string PID_DIA_5000   = "wd.hdk.dia5000";
    public const string PID_DIA_10000  = "wd.hdk.dia10000";
    
	public const string PID_PACK_1   = "wd.hdk.package1";
    public const string PID_PACK_2   = "wd.hdk.package2";
    public const string PID_PACK_3   = "wd.hdk.package3";
	
	public string lastTransactionProdudctId = string.Empty;
	
	public static void init()
	{
		if (!IsInitialized)
	    {
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_200);
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_500);
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_1000);
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_3000);
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_5000);
			Singleton<PaymentManager>.Instance.AddProductId(PID_DIA_10000);

			Singleton<PaymentManager>.Instance.AddProductId(PID_PACK_1);
			Singleton<PaymentManager>.Instance.AddProductId(PID_PACK_2);
			Singleton<PaymentManager>.Instance.AddProductId(PID_PACK_3);
			
			
			// Handlers are subscribed before LoadStore is called, so the init-complete and
			// transaction callbacks already have listeners when the store starts reporting.
			PaymentManager.OnVerificationComplete		+= HandleOnVerificationComplete;
			PaymentManager.OnStoreKitInitComplete		+= OnStoreKitInitComplete;
			PaymentManager.OnTransactionComplete		+= OnTransactionComplete;
			PaymentManager.OnRestoreComplete			+= OnRestoreComplete;
			

			IsInitialized = true;
			// The outcome of loading is handled by OnStoreKitInitComplete, which was subscribed
			// above.
			Singleton<PaymentManager>.Instance.LoadStore (false);
		}
	}

	/// <summary>
	/// Only forwards the id. Gems and items are granted later, when OnTransactionComplete runs, not
	/// here. Calling this before init leaves no subscribed handler to grant the reward.
	/// </summary>
	public static void buyItem( string productId )
	{
		Singleton<PaymentManager>.Instance.BuyProduct (productId);
	}
	
	/// <summary>
	/// Grants the reward for one completed transaction. For a gem id with an s_productInfo entry,
	/// the amount is fValue + fValue2 truncated to int: values of 500 and 50 give 550 gems. Without
	/// an entry, the fixed count in the constant's name is added, with no report and no popup.
	/// Package ids add gems, gold and fixed items saved by save_etc, and both package branches
	/// refresh the shop hero list. An id that matches no case grants nothing but is still finished.
	/// </summary>
	private static void UnlockProducts(string productIdentifier)
	{
		switch(productIdentifier)
	    {
		case PID_DIA_200:{
			if (s_productInfo.ContainsKey(PID_DIA_200))
			{
				// The sum is computed in float and then cast, so the fraction is dropped: 199.7 +
				// 0.5 = 200.2 becomes 200 gems.
				ObscuredInt val = (int)((float)s_productInfo[PID_DIA_200].fValue + (float)s_productInfo[PID_DIA_200].fValue2);
				Globals.instance().curGems += val;

				// The helper's country code is only a default. The loaded store product's
				// CurrencyCode replaces it when the product is in s_product.
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_200)){
					countryCode = s_product[PID_DIA_200].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_200, s_product[PID_DIA_200].Price, countryCode);
			
				
				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				// The fallback branch grants the fixed amount silently, with no purchase report or
				// success popup.
				Globals.instance().curGems += 200;
			}
			break;
		}
		case PID_DIA_500:{
			if (s_productInfo.ContainsKey(PID_DIA_500))
			{
				ObscuredInt val = (int)((float)s_productInfo[PID_DIA_500].fValue + (float)s_productInfo[PID_DIA_500].fValue2);
				Globals.instance().curGems += val;
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_500)){
					countryCode = s_product[PID_DIA_500].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_500, s_product[PID_DIA_500].Price, countryCode);

				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				Globals.instance().curGems += 500;
			}
			break;
		}
		case PID_DIA_1000:{
			if (s_productInfo.ContainsKey(PID_DIA_1000))
			{
				ObscuredInt val = (int)((float)s_productInfo[PID_DIA_1000].fValue + (float)s_productInfo[PID_DIA_1000].fValue2);
				Globals.instance().curGems += val;

				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_1000)){
					countryCode = s_product[PID_DIA_1000].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_1000, s_product[PID_DIA_1000].Price, countryCode);
			
				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				Globals.instance().curGems += 1000;
			}
			break;
		}
		case PID_DIA_3000:{
			if (s_productInfo.ContainsKey(PID_DIA_3000))
			{
				ObscuredInt val = (int)((float)s_productInfo[PID_DIA_3000].fValue + (float)s_productInfo[PID_DIA_3000].fValue2);
				Globals.instance().curGems += val;
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_3000)){
					countryCode = s_product[PID_DIA_3000].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_3000, s_product[PID_DIA_3000].Price, countryCode);
			
				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				Globals.instance().curGems += 3000;
			}
			break;
		}
		case PID_DIA_5000:{
			if (s_productInfo.ContainsKey(PID_DIA_5000))
			{
				 ObscuredInt val = (int)((float)s_productInfo[PID_DIA_5000].fValue + (float)s_productInfo[PID_DIA_5000].fValue2);
				Globals.instance().curGems += val;
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_5000)){
					countryCode = s_product[PID_DIA_5000].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_5000, s_product[PID_DIA_5000].Price, countryCode);
			
				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				Globals.instance().curGems += 5000;
			}
			break;
		}
		case PID_DIA_10000:{
			if (s_productInfo.ContainsKey(PID_DIA_10000))
			{
				ObscuredInt val = (int)((float)s_productInfo[PID_DIA_10000].fValue + (float)s_productInfo[PID_DIA_10000].fValue2);
				Globals.instance().curGems += val;
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_DIA_10000)){
					countryCode = s_product[PID_DIA_10000].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_DIA_10000, s_product[PID_DIA_10000].Price, countryCode);

				string _str = LocalTextLoader.instance().get_string("ui_gem") + " " + val;
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
			}else{
				Globals.instance().curGems += 10000;
			}
			break;
		}
		
		case PID_PACK_1:{
			if (s_productInfo.ContainsKey(PID_PACK_1))
			{
				// Packages use the two values separately: fValue goes to gems and fValue2 goes to
				// gold, each truncated on its own.
				ObscuredInt val = (int)(float)s_productInfo[PID_PACK_1].fValue;
				Globals.instance().curGems += val;
				
				val = (int)(float)s_productInfo[PID_PACK_1].fValue2;
				Globals.instance().curGold += val;

				// The two items are added and saved with save_etc before the purchase is reported
				// and the popup is shown.
				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3));
				DataManager.instance().m_userData.add_item(new ItemUserData(3, "Hero", 1));
				DataManager.instance().save_etc();
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_PACK_1)){
					countryCode = s_product[PID_PACK_1].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_PACK_1, s_product[PID_PACK_1].Price, countryCode);
	
				string _str = LocalTextLoader.instance().get_string("package_title_1");
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupPackageBuy");
			}
			else
			{
				// Fallback for package 1: 300 gems, 10000 gold and the same two items as the
				// branch above.
				Globals.instance().curGems += 300;
				Globals.instance().curGold += 10000;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3));
				DataManager.instance().m_userData.add_item(new ItemUserData(3, "Hero", 1));
				DataManager.instance().save_etc();
				

			}
			// Runs after either branch has added the package items.
			PopupShop.instance().refresh_hero_list(0);
			break;
		}
		case PID_PACK_2:{
			if (s_productInfo.ContainsKey(PID_PACK_2))
			{
				ObscuredInt val = (int)(float)s_productInfo[PID_PACK_2].fValue;
				Globals.instance().curGems += val;
				
				val = (int)(float)s_productInfo[PID_PACK_2].fValue2;
				Globals.instance().curGold += val;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3));
				DataManager.instance().m_userData.add_item(new ItemUserData(4, "Hero", 1));
				DataManager.instance().save_etc();
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_PACK_2)){
					countryCode = s_product[PID_PACK_2].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_PACK_2, s_product[PID_PACK_2].Price, countryCode);
				
				string _str = LocalTextLoader.instance().get_string("package_title_2");
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;
				Globals.instance().curGold += 10000;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3));
				DataManager.instance().m_userData.add_item(new ItemUserData(4, "Hero", 1));
				DataManager.instance().save_etc();
			}
			PopupShop.instance().refresh_hero_list(0);
			break;
		}
			
		case PID_PACK_3:{
			if (s_productInfo.ContainsKey(PID_PACK_3))
			{
				ObscuredInt val = (int)(float)s_productInfo[PID_PACK_3].fValue;
				Globals.instance().curGems += val;
				
				val = (int)(float)s_productInfo[PID_PACK_3].fValue2;
				Globals.instance().curGold += val;
				
				DataManager.instance().m_userData.add_item(new ItemUserData(14, "HonPiece", 10));
				DataManager.instance().m_userData.add_item(new ItemUserData(1, "HonPiece", 10));
				DataManager.instance().save_etc();
				
				// Package 3 also sets the BuyPackage3 flag and saves it with save_etc_data3. This
				// happens only in the s_productInfo branch; the fallback branch grants the items
				// without setting the flag.
				DataManager.instance().m_userData.m_seure["BuyPackage3"] = (ObscuredString)"1"; 
				DataManager.instance().save_etc_data3( true );
				
				string countryCode = Helper.get_country_code();
				if (s_product.ContainsKey(PID_PACK_3)){
					countryCode = s_product[PID_PACK_3].CurrencyCode;
				}
				FacebookManager.instance().ReportPurchase(PID_PACK_3, s_product[PID_PACK_3].Price, countryCode);
	
				string _str = LocalTextLoader.instance().get_string("package_title_3");
				PopupOkCancel.instance().show_msg_popup("\"" + _str + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupPackageBuy");
			}
			else
			{
				// The package 3 fallback amounts are smaller than those of packages 1 and 2: 100
				// gems and 2000 gold.
				Globals.instance().curGems += 100;
				Globals.instance().curGold += 2000;

				DataManager.instance().m_userData.add_item(new ItemUserData(14, "HonPiece", 10));
				DataManager.instance().m_userData.add_item(new ItemUserData(1, "HonPiece", 10));
				DataManager.instance().save_etc();
			}
			PopupShop.instance().refresh_hero_list(0);
			break;
		}
		}
		
		// Called after the reward is granted and for every id, including one that no case matched.
		// StoreKit keeps delivering a transaction until it is finished.
		Singleton<PaymentManager>.Instance.FinishTransaction(productIdentifier);
	}
	
	/// <summary>
	/// Purchased and Restored both grant the reward through UnlockProducts. Deferred does nothing
	/// and does not finish the transaction. Failed logs the error code and message. Any other state
	/// falls through the switch with no action.
	/// </summary>
	private static void OnTransactionComplete (PurchaseResult result) {
		ISN_Logger.Log ("OnTransactionComplete: " +  result.ProductIdentifier);
		ISN_Logger.Log ("OnTransactionComplete: state: " + result.State);
		
		switch (result.State) {
		case PurchaseState.Purchased:
		case PurchaseState.Restored:
			UnlockProducts(result.ProductIdentifier);
			break;
		case PurchaseState.Deferred:
			break;
		case PurchaseState.Failed:
			ISN_Logger.Log("Transaction failed with error, code: " + result.Error.Code);
			ISN_Logger.Log("Transaction failed with error, description: " + result.Error.Message);
			break;
		}

		// Checked after the switch, so the retry popup appears only for Failed, after the error
		// has been logged.
		if (result.State == PurchaseState.Failed){
			PopupOkCancel.instance().show_msg_popup( LocalTextLoader.instance().get_string("purchasing_failed_try_again"), null, false, "popupGemBuy");
		}
	}
	
	
	/// <summary>
	/// Subscribed in init but does nothing. Restored purchases are granted only when
	/// OnTransactionComplete sees the Restored state.
	/// </summary>
	private static void OnRestoreComplete (RestoreResult res) {
	}
	
	
	/// <summary>
	/// Only logs the response JSON; nothing is granted or withheld based on it.
	/// </summary>
	private static void HandleOnVerificationComplete(VerificationResponse response) {
		
		ISN_Logger.Log("ORIGINAL JSON: " + response.OriginalJSON);
	}
	
	/// <summary>
	/// On failure, s_product is left unchanged and the available count is not logged.
	/// </summary>
	private static void OnStoreKitInitComplete (Result result) {
		if(result.IsSucceeded) {
			int AvailableProductsCount = 0;
			foreach(Product tpl in Singleton<PaymentManager>.Instance.Products) {
				if(tpl.IsAvailable) {
					AvailableProductsCount ++;
					
					// Uses indexer assignment rather than Add, so a repeated init result
					// overwrites an entry instead of throwing on a duplicate id. Unavailable
					// products are never stored.
					s_product[tpl.Id] = tpl;
				}
			}
			
			ISN_Logger.Log("StoreKit Init Succeeded Available products count: " + AvailableProductsCount);
		}
	}
}
