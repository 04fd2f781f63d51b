using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store (Unity IAP): it offers the item table's rows that have a "pid" as consumables and
/// grants a completed purchase from the product's row: a gem pack its gems and bonus (fValue +
/// fValue2), a package its gems (fValue), gold (fValue2) and rewards.
/// </summary>
public class IapManager : IStoreListener {
	static IapManager s_instance = null;

	IStoreController m_controller = null;

	public static IapManager instance()
	{
		if (null == s_instance) {
			s_instance = new IapManager();
			s_instance.init();
		}
		return s_instance;
	}

	void init()
	{
		ItemInfoLoader.instance().set_iap_info();
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string pid in ItemInfoLoader.instance().m_iapInfo.Keys) {
			builder.AddProduct(pid, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public void BuyConsumable(string _pid)
	{
		if (null == m_controller) {
			Debug.Log("IapManager: store not initialized");
			return;
		}
		m_controller.InitiatePurchase(_pid);
	}

	public Product GetProductInfo(string _pid)
	{
		return null == m_controller ? null : m_controller.products.WithID(_pid);
	}

	/// <summary>
	/// Google Play hands back purchases not yet granted when the store initializes, so restoring
	/// means initializing when that has not succeeded yet.
	/// </summary>
	public void RestorePurchases()
	{
		if (null == m_controller) {
			init();
		}
	}

	public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
	{
		m_controller = _controller;
	}

	public void OnInitializeFailed(InitializationFailureReason _error)
	{
		Debug.Log("IapManager: initialize failed " + _error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args)
	{
		Product product = _args.purchasedProduct;
		_ItemInfo info = ItemInfoLoader.instance().m_iapInfo[product.definition.id];
		string name;
		if (info.type == "Package") {
			Globals.instance().curGems += (int)info.fValue;
			Globals.instance().curGold += (int)info.fValue2;
			DataManager.instance().m_userData.add_item(info.get_reward());
			DataManager.instance().save_etc();
			name = LocalTextLoader.instance().get_string("package_title_" + info.id);
			if (PopupShop.instance()) {
				PopupShop.instance().refresh_hero_list(0);
			}
		}
		else {
			int gems = (int)(info.fValue + info.fValue2);
			Globals.instance().curGems += gems;
			name = LocalTextLoader.instance().get_string("ui_gem") + " " + gems;
		}
		FacebookManager.instance().ReportPurchase(product.definition.id, (float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
		PopupOkCancel.instance().show_msg_popup("\"" + name + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy");
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
	{
		Debug.Log("IapManager: purchase failed " + _product.definition.id + " " + _reason);
		PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("purchasing_failed_try_again"), null, false, "popupGemBuy");
	}
}
