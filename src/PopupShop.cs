/*
 * Drives the lobby shop popup: chest gacha, gem and gold packs, in-game consumables, hero and
 * mercenary packages, and a hero detail panel. Each time the popup is enabled, a coroutine
 * rebuilds the lists over several frames, resets the daily silver-chest counter when the stored
 * date is not today, and then sets the "new" badges. Buttons either spend gems or gold held in
 * Globals directly, or hand a store product id to IapManager. Each purchase writes rewards through
 * DataManager and saves, reports spending to FacebookManager, and refreshes the affected list.
 * Update watches the free-chest timer and the "tuto_get_item" PlayerPrefs step to drive tutorial
 * pointers.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PopupShop : PopupBase
{
	/// <summary>
	/// Set in Awake to whichever PopupShop woke last, and returned by instance().
	/// </summary>
	static PopupShop s_instance				= null;
	
	public TextMeshProUGUI m_txtFreeChestTime;
	public Button m_btnFreeChest;
	public GameObject m_freeChestCover;
	public Button m_btnFreeBomb;
	public GameObject m_freeBombCover;

	/// <summary>
	/// HideInInspector covers only the field directly below it, so m_freeBombTimeBG stays visible
	/// in the Inspector.
	/// </summary>
	[HideInInspector]
	public GameObject m_freeChestTimeBG;
	public GameObject m_freeBombTimeBG;

	public TextMeshProUGUI m_txtSilverChestLimit;
	public Button m_btnSilverChest;
	public TextMeshProUGUI m_txtSilverChestPrice;
	public GameObject m_silverChestCover;
	/// <summary>
	/// Silver chest price for each purchase count today, held as ObscuredInt values. With 0, 1 or 2
	/// chests bought the next price is 1000, 2000 or 3000. The fourth entry is read only for the
	/// price label after the third purchase, when the count is 3 and the button is disabled.
	/// </summary>
	static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] s_silverChestPrice = new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] { 1000, 2000, 3000, 3000 };

	public ScrollRect m_scrollRectChest;
	public ScrollRect m_scrollRectPackage;

	/// <summary>
	/// Rows in these dynamic lists are rebuilt by initialize_list, so each refresh method fills the
	/// rows again and stores the data index on every row.
	/// </summary>
	public DynamicScrollView	m_gemList;
	public DynamicScrollView	m_goldList;
	public DynamicScrollView m_itemList;

	public Toggle m_tglViewChest;
	public Toggle m_tglViewGem;
	public Toggle m_tglViewGold;
	public Toggle m_toggleInGame;
	public Toggle m_togglePackage;

	public GameObject m_newChest;
	public GameObject m_newInGame;
	public GameObject m_newPackage;
	/// <summary>
	/// Used in two ways: as the stored "new_package" value that clears the package badge, and as the
	/// index of the twelfth Package row. Changing it changes both.
	/// </summary>
	public const int  NEW_PACKAGE = 11;

	public GameObject m_heroInfo;
	public RawImage m_rawAvatarBG;
	public Spine.Unity.SkeletonGraphic m_avatar;
	public Spine.Unity.SkeletonGraphic m_shadow;
	public Text m_name;
	public Text m_description;
	public TextMeshProUGUI m_hp;
	public Slider m_sliderHP;
	public TextMeshProUGUI m_attack;
	public Slider m_sliderAttack;
	public GameObject m_bow;
	public TextMeshProUGUI m_attackBow;
	public Slider m_sliderBow;
	public TextMeshProUGUI m_defence;
	public Slider m_sliderDefence;
	public TextMeshProUGUI m_magicDefence;
	public Slider m_sliderMagicDefence;
	public TextMeshProUGUI m_mobility;
	public Slider m_sliderMobility;
	public RawImage m_skillIcon1;
	public Text m_skillName1;
	public Text m_skillDesc1;
	public Text m_skillType1;
	public Text m_skillOpen1;
	public RawImage m_skillIcon2;
	public Text m_skillName2;
	public Text m_skillDesc2;
	public Text m_skillType2;
	public Text m_skillOpen2;
	public RawImage m_skillIcon3;
	public Text m_skillName3;
	public Text m_skillDesc3;
	public Text m_skillType3;
	public Text m_skillOpen3;

	/// <summary>
	/// Static flags, shared by every PopupShop. They are raised when a free chest or free bomb is
	/// claimed. While m_isOpenFreeChest is true, Update stops driving the free chest button from
	/// the timer.
	/// </summary>
	static public bool m_isOpenFreeChest = false;
	static public bool m_isOpenFreeBomb = false;

	/// <summary>
	/// Shop entry being bought. on_btn_shop_item_list sets it before cb_ask_buy_item reads it.
	/// Start seeds it with the first InGameShop entry so it is never null before a purchase.
	/// </summary>
	_ItemInfo m_selectedItemInfo;
	bool m_checkGetItem = false;

	/// <summary>
	/// Data index into the "Gem" list of the last gem row clicked. It stays -1 until a row is
	/// clicked, and on_iap_success reads it.
	/// </summary>
	int m_idxCurSelectedGem	= -1;

	public static PopupShop instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance		= this;
	}

	// Use this for initialization
	void Start()
	{
		// Requires ItemInfoLoader to be loaded already, with at least one "InGameShop" entry.
		m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGameShop"][0];
	}

	/// <summary>
	/// Names of the avatar's Spine animations other than idle, death and revive. update_hero fills
	/// it and on_btn_hero_clicked picks from it.
	/// </summary>
	List<string> m_listHeroMotion = new List<string>();
	// Update is called once per frame
	void Update()
	{
		// Runs only when the free chest timer is enabled and its objects exist. Remaining time at
		// or below zero makes the button clickable and hides the cover and the countdown
		// background; for example 12.5 seconds left keeps the button disabled and both overlays
		// shown.
		if (0 < (int)Globals.instance().m_timeFreeChest && null != m_btnFreeChest && null != SceneLobby.instance().m_freeChestTime && false == m_isOpenFreeChest) {
			
			float fLeftTime = SceneLobby.instance().m_freeChestTime.get_left_time();
			m_btnFreeChest.interactable = fLeftTime <= 0.0f;

			m_freeChestCover.SetActive(0.0f < fLeftTime);
			if ( m_freeChestTimeBG ) {
				m_freeChestTimeBG.SetActive( 0.0f < fLeftTime );
			}
		}
		// Tutorial step "tuto_get_item" 1 or 2 advances to 3 once this popup is on top of
		// PopupManager. The tutorial then points at the in-game item tab, and the flag is cleared
		// so this happens once per enable.
		if (m_checkGetItem) {
			if (PlayerPrefs.GetInt("tuto_get_item") == 1 || PlayerPrefs.GetInt("tuto_get_item") == 2) {
				if (PopupManager.instance().curPopup == gameObject) {
					m_checkGetItem = false;
					PlayerPrefs.SetInt("tuto_get_item", 3);
					PlayerPrefs.Save();
					TutorialProc.instance().point2(m_toggleInGame.transform.position, TutorialProc.TUTO.PNT_GO_INVENTORY);
				}
			}
		}
	}

	void OnEnable()
	{
		// The refresh work runs in a coroutine so that it can be split across frames.
		StartCoroutine(co_on_enable());
	}

	/// <summary>
	/// Yielding null between refreshes spreads the list rebuilds over several frames instead of
	/// one.
	/// </summary>
	IEnumerator co_on_enable()
	{
		TutorialProc.instance().hide();
		refresh_chest_list();
		yield return null;

		refresh_gem_list();
		yield return null;
		refresh_gold_list();
		yield return null;

		refresh_item_list(true);
		yield return null;

		refresh_hero_list();
		yield return null;

		// The "Withdrawal" node under the gem list is shown only when the selected language is
		// Korean.
		Transform withrawal = transform.Find("Root/Scroll_Gem/Withdrawal");
		if (withrawal) {
			withrawal.gameObject.SetActive(Globals.instance().selectedLanguage == (int)eLANGUAGE.ko);
		}
		yield return null;

		m_scrollRectChest.horizontalNormalizedPosition = 0;
		m_scrollRectPackage.horizontalNormalizedPosition = 0;

		// The silver chest count is stored as a string in the user's m_seure dictionary and
		// defaults to "0" when absent. It is parsed into the lobby's int counter.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredString silverChestCount = "0";
		if (DataManager.instance().m_userData.m_seure.ContainsKey("silverCount")) {
			silverChestCount = DataManager.instance().m_userData.m_seure["silverCount"];
		}
		SceneLobby.instance().m_silverChestCount = System.Int32.Parse(silverChestCount);

		System.DateTime curTime = System.DateTime.Now;
		string strSilverTime = string.Empty;
		if (DataManager.instance().m_userData.m_seure.ContainsKey("silverTime")) {
			strSilverTime = DataManager.instance().m_userData.m_seure["silverTime"];
		}
		// Daily reset: the stored local date (yyyyMMdd) is compared with today. On a new day, or
		// when no date is stored, the date is rewritten, the count goes back to 0, and both are
		// saved.
		if (strSilverTime != curTime.ToString("yyyyMMdd")) {
			DataManager.instance().m_userData.m_seure["silverTime"] = curTime.ToString("yyyyMMdd");
			DataManager.instance().m_userData.m_seure["silverCount"] = "0";
			DataManager.instance().save_etc_data3();

			SceneLobby.instance().m_silverChestCount = 0;
		}

		// The limit label shows the count against a fixed daily cap of 3. The button is disabled
		// and covered once the count reaches 3.
		m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit"), SceneLobby.instance().m_silverChestCount, 3);
		m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
		m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
		// The price label shows the next purchase's price, for example 2000 after one chest today,
		// formatted with group separators.
		m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");

		// The badges and the tutorial check are set only after a one-second wait.
		yield return new WaitForSeconds(1.0f);

		// Any tutorial step below 3 arms the Update check that moves the tutorial to the inventory
		// tab.
		m_checkGetItem = (PlayerPrefs.GetInt("tuto_get_item") < 3)? true : false;
		int newPackage = PlayerPrefs.GetInt("new_package", 0);
		// The package badge stays visible until "new_package" holds NEW_PACKAGE. update_ui's
		// default branch stores that value.
		m_newPackage.SetActive(newPackage != NEW_PACKAGE);
		m_newInGame.SetActive(Globals.instance().newCountInGame > 0);
		m_newChest.SetActive(Globals.instance().newCountChest > 0);
	}

	void OnDisable()
	{
		// Disarms the tutorial check, so re-enabling the popup must go through co_on_enable again
		// to re-arm it.
		m_checkGetItem = false;
	}

	public void on_btn_store()
	{
		gameObject.SetActive(true);
	}

	public void on_btn_close_store()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Handles a tab being selected. Index 1 clears chest novelty, 2 and 3 do nothing, 4 refreshes
	/// the in-game item tab and advances the tutorial, and any other index clears the package
	/// badge.
	/// </summary>
	public void update_ui(int index) {
		switch (index)
		{
			case 1:
                Globals.instance().on_open_chest();  
				m_newChest.SetActive(Globals.instance().newCountChest > 0);
                break;
			case 2:
			case 3: 
				break;
			// Item counts can change elsewhere, so the in-game list is rebuilt each time this tab
			// opens.
			case 4:
                refresh_item_list();
                TutorialProc.instance().hide();

                Globals.instance().on_open_ingame();
				m_newInGame.SetActive(Globals.instance().newCountInGame > 0);

                // Tutorial steps 1 to 3 jump to step 4 here. This ends the Update pointer and
                // instead points at the held-count label of the tutorial item.
                if (PlayerPrefs.GetInt("tuto_get_item") > 0 && PlayerPrefs.GetInt("tuto_get_item") < 4) {
                    m_checkGetItem = false;
                    PlayerPrefs.SetInt("tuto_get_item", 4);
                    PlayerPrefs.Save();

                    // "tuto_get_item_id" holds the in-game item id to highlight. It is matched
                    // against each shop entry's fValue, the id of the item that entry sells.
                    int itemIndex = PlayerPrefs.GetInt("tuto_get_item_id");
                    int iNo = 0;
                    Transform _trContent = m_itemList.m_scrollContent.transform;
                    Transform item = _trContent.GetChild(0);
					for (int i = 0; i < _trContent.childCount; i++) {
						ScrollViewItem _svItem = _trContent.GetChild(i).GetComponent<ScrollViewItem> ();
						if (null == _svItem) continue;
                        // Child index i is also used as the "InGameShop" data index, because
                        // refresh_item_list lays out one row per shop entry in order. When nothing
                        // matches, the first row and position 0 are used.
                        if ((float)ItemInfoLoader.instance().m_items["InGameShop"][i].fValue == itemIndex) {
                            item = _svItem.transform;
                            iNo = i;
                            break;
                        }
                    }
					// Converts the row index to a normalized scroll position: with 6 rows and a
					// match at row 3, 3 / 5 gives 0.6.
					StartCoroutine(co_tutorial_have_count((float)iNo / (_trContent.childCount - 1), item));
                }
                break;
			// Marks the current package set as seen and tells Globals, but only while the badge is
			// still visible, so repeat visits change nothing.
			default:
			if (m_newPackage.activeSelf) {
				PlayerPrefs.SetInt("new_package", NEW_PACKAGE);
				PlayerPrefs.Save();

				m_newPackage.SetActive(false);
				Globals.instance().show_new_shop();
			}
				break;
        }
    }

	/// <summary>
	/// Scrolls the item list first and waits half a second, so the tutorial pointer lands on the
	/// held-count label after the list has moved.
	/// </summary>
	IEnumerator co_tutorial_have_count(float pos, Transform item) {
		m_itemList.set_position(pos);
		yield return new WaitForSeconds(0.5f);
		if (item) {
            TutorialProc.instance().point2(item.Find("Image_HaveCount").position, TutorialProc.TUTO.PNT_SHOW_INVENTORY, false, false, 2.0f);
		}
	}

	/// <summary>
	/// Opens the shop on the gold tab from anywhere. In the lobby it switches on the shop menu
	/// toggle; elsewhere it pushes "popupStore". Either way it expects PopupManager.curPopup to be
	/// the shop and turns on its gold toggle.
	/// </summary>
	public static void on_btn_s_go_shop_gold()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");		
		}
		// Reads the popup on top after opening it, so the tab toggle is set on the shop that was
		// just shown.
		GameObject t_objCurPopup	= PopupManager.instance().curPopup;
		if ( t_objCurPopup ){
			PopupShop t_pShop	= t_objCurPopup.GetComponent<PopupShop>();
			t_pShop.m_tglViewGold.isOn	= true;
		}
	}
	
	/// <summary>
	/// Same flow as on_btn_s_go_shop_gold, but selects the gem tab.
	/// </summary>
	public static void on_btn_s_go_shop_gems()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");		
		}
		
		GameObject t_objCurPopup	= PopupManager.instance().curPopup;
		if ( t_objCurPopup ){
			PopupShop t_pShop	= t_objCurPopup.GetComponent<PopupShop>();
			t_pShop.m_tglViewGem.isOn	= true;
		}
	}
	
	/// <summary>
	/// Same flow again, but selects the in-game item tab. That tab's update_ui handling then
	/// refreshes the item list.
	/// </summary>
	public static void on_btn_s_go_shop_in_game()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");		
		}
		GameObject t_objCurPopup	= PopupManager.instance().curPopup;
		if ( t_objCurPopup ){
			PopupShop t_pShop	= t_objCurPopup.GetComponent<PopupShop>();
			t_pShop.m_toggleInGame.isOn	= true;
		}
	}

	/// <summary>
	/// Instance version of the open-shop flow, used to land on the package tab.
	/// </summary>
	public void on_btn_go_shop_package()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");
		}
		GameObject objCurPopup	= PopupManager.instance().curPopup;
		if ( objCurPopup ){
			PopupShop pShop	= objCurPopup.GetComponent<PopupShop>();
			pShop.m_togglePackage.isOn	= true;
		}
	}

	public void on_btn_go_shop_gold()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");
		}
		GameObject t_objCurPopup	= PopupManager.instance().curPopup;
		if ( t_objCurPopup ){
			PopupShop t_pShop	= t_objCurPopup.GetComponent<PopupShop>();
			t_pShop.m_tglViewGold.isOn	= true;
		}
	}

	public void on_btn_go_shop_gem()
	{
		if ( SceneLobby.instance() ) {
			SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
		}
		else {
			PopupManager.instance().on_popnadd_popup("popupStore");
		}
		GameObject t_objCurPopup	= PopupManager.instance().curPopup;
		if ( t_objCurPopup ){
			PopupShop t_pShop	= t_objCurPopup.GetComponent<PopupShop>();
			t_pShop.m_tglViewGem.isOn	= true;
		}
	}

	/// <summary>
	/// Pushes the chest info popup on top and passes it the localized text for the given key.
	/// </summary>
	public void on_btn_chest_info(string _key)
	{
		PopupManager.instance().on_add_popup("popupChestInfo");
		
		GameObject objCurPopup	= PopupManager.instance().curPopup;
		if ( objCurPopup ){
			PopupChestInfo pPopup	= objCurPopup.GetComponent<PopupChestInfo>();
			pPopup.set_key(LocalTextLoader.instance().get_string(_key));
		}
	}
    
	/// <summary>
	/// Claims the free chest. The static flag stops Update from re-enabling the button while
	/// SceneLobby opens the chest.
	/// </summary>
	public void on_btn_free_chest()
	{
		m_isOpenFreeChest = true;
		m_btnFreeChest.interactable = false;
		SceneLobby.instance().on_btn_free_chest();
	}
    
	/// <summary>
	/// Buys a silver chest with gold, up to 3 per day.
	/// </summary>
	public void on_btn_silver_chest() {
		if (SceneLobby.instance().m_silverChestCount >= 3)     return;

		// The cost is read before the chest popup opens, so the callback charges the price for the
		// count at click time.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cost = s_silverChestPrice[SceneLobby.instance().m_silverChestCount];
		if (cost > Globals.instance().curGold) {

			// Not enough gold: asks to go to the gold tab, and a confirm switches that tab on.
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold"), gameObject, true, "moreGold", delegate () {
				m_tglViewGold.isOn = true;
            });
            return;
        }

        // Gold is not deducted here. The charge, the item grant and the count increment all happen
        // in the on_start callback once rewards come back, so closing the popup before that spends
        // nothing.
        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest popup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
        if (popup) {
			popup.on_start(1, delegate (List<ItemUserData> _rewards) {
				Globals.instance().curGold -= cost;

				DataManager.instance().m_userData.add_item(_rewards);
                DataManager.instance().save_etc();

                // The new count is saved as a string in m_seure, the same store co_on_enable reads
                // and resets daily.
                SceneLobby.instance().m_silverChestCount += 1;
				DataManager.instance().m_userData.m_seure["silverCount"] = SceneLobby.instance().m_silverChestCount.ToString();
                DataManager.instance().save_etc_data3();

                FacebookManager.instance().ReportSpentGolds("buy_silver_chest", cost);

				// The labels are refreshed from the new count; for example after the first chest
				// of the day the price becomes 2000 and the limit shows 1 of 3.
				m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
				m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit"), SceneLobby.instance().m_silverChestCount, 3);
				m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
				m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
            });
        }
    }
    
	/// <summary>
	/// Buys the gold chest (Gacha entry 2) with gems at its sale price. The gems are deducted
	/// inside the reward callback, as with the silver chest.
	/// </summary>
	public void on_btn_gold_chest()
	{
		_ItemInfo tInfo = ItemInfoLoader.instance().m_items["Gacha"][2];

		if (tInfo.nSale > Globals.instance().curGems) {
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
			});
			return;
		}
        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest popup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest> ();
        if ( popup ) {
			popup.on_start(2, delegate(List<ItemUserData> _rewards) {
                Globals.instance().curGems -= tInfo.nSale;
				
                DataManager.instance().m_userData.add_item(_rewards);
                DataManager.instance().save_etc();

                FacebookManager.instance().ReportSpentCredits("gold_chest", tInfo.nSale);
            });
		}
	}

	/// <summary>
	/// Same flow as on_btn_gold_chest for the ghost chest, using Gacha entry 3 and chest type 3.
	/// </summary>
	public void on_btn_ghost_chest() {
		_ItemInfo tInfo = ItemInfoLoader.instance().m_items["Gacha"][3];

		if (tInfo.nSale > Globals.instance().curGems) {
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
			});
			return;
		}
		PopupManager.instance().on_add_popup("popupOpenChest");
		PopupOpenChest popup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		if (popup) {
			popup.on_start(3, delegate (List<ItemUserData> _rewards) {
				Globals.instance().curGems -= tInfo.nSale;

				DataManager.instance().m_userData.add_item(_rewards);
				DataManager.instance().save_etc();

				FacebookManager.instance().ReportSpentCredits("ghost_chest", tInfo.nSale);
			});
		}
	}

	/// <summary>
	/// Claims the free bomb. The flag and the disabled button mark it as claimed while the
	/// coroutine runs.
	/// </summary>
	public void on_btn_free_bomb() {
		m_isOpenFreeBomb = true;

		m_btnFreeBomb.interactable = false;
		StartCoroutine(co_show_ads_free_bomb());
    }

    /// <summary>
    /// Grants one bomb first and saves, then shows an interstitial ad. The bomb is kept even if the
    /// ad fails to load.
    /// </summary>
    IEnumerator co_show_ads_free_bomb() {
		SceneLobby.instance().m_freeBombTime.on_save();
		// Adds one InGame item of id InGameShopItem.Bomb, then refreshes the item list so the held
		// count updates.
		DataManager.instance().m_userData.add_item(new ItemUserData((int)InGameShopItem.Bomb, "InGame", 1));
		DataManager.instance().save_etc_data1();

		refresh_item_list();

		PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("InGame.name7") + "\"\n" + LocalTextLoader.instance().get_string("get_item"), gameObject, false, "popupGetItem");
		// Waits until the "popupGetItem" message is no longer the top popup before starting the
		// ad.
		while (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupGetItem") {
			yield return null;
		}

		// Requests an interstitial only if none has been requested, then polls each frame until it
		// loads.
		if (false == GoogleAdMob.instance().HasRequestInterstitial) {
			GoogleAdMob.instance().RequestInterstitial(true);
		}
		// On an ad error it shows a ticker message, clears the flag and ends the coroutine without
		// showing anything.
		while ( false == GoogleAdMob.instance().IsLoadedInterstitial ) {
			yield return null;
			if ( GoogleAdMob.instance().HasError ) {
				TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
				m_isOpenFreeBomb = false;
				yield break;
			}
		}

		GoogleAdMob.instance().ShowInterstitial();
		// Waits for the interstitial to close before clearing the claim flag.
		while ( GoogleAdMob.instance().showInterstitial )  {
			yield return null;
		}

		Debug.Log("co_show_ads_free_bomb :" + GoogleAdMob.instance().HasCanceled);
		m_isOpenFreeBomb = false;
	}

    /// <summary>
    /// Buys an in-game consumable with gems. The row's m_index selects the "InGameShop" entry;
    /// fValue is the item id and fValue2 the quantity.
    /// </summary>
    public void on_btn_shop_item_list(Component caller)
	{
		ScrollViewItem svItem	= caller.GetComponent<ScrollViewItem>();
		if ( null == svItem ) return; 

		int iIndex	= svItem.m_index;
		m_selectedItemInfo		= ItemInfoLoader.instance().m_items["InGameShop"][iIndex];

		if (Globals.instance().curGems < m_selectedItemInfo.nSale) {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
            });
            return;
		}

		// InGame ids start at 1, so id 3 reads entry 2 of the "InGame" list.
		_ItemInfo tInfo = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue - 1];
        SoundPool.instance().play_sound("ui_memu_click2");
        // The purchase is applied immediately with no confirmation step. The message that follows
        // only reports success, using the row's count, for example "name x5".
        cb_ask_buy_item();
        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(tInfo.type + ".name" + tInfo.id) + "x" + svItem.m_count + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupItemBuy");
    }

    /// <summary>
    /// Spends the selected entry's nSale gems and adds fValue2 units of the matching InGame item.
    /// Then it saves, reports the spend, rebuilds the item list and logs an Analytics "BuyItem"
    /// event.
    /// </summary>
    void cb_ask_buy_item()
	{
		Globals.instance().curGems -= m_selectedItemInfo.nSale;
			
		_ItemInfo tInfo = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue - 1];
		// The shop entry's float quantity is truncated to int for add_item.
		DataManager.instance().m_userData.add_item(tInfo.id, tInfo.type, (int)m_selectedItemInfo.fValue2);
		DataManager.instance().save_etc();

		FacebookManager.instance().ReportSpentCredits(m_selectedItemInfo.type + "_" + m_selectedItemInfo.id, m_selectedItemInfo.nSale );

		refresh_item_list();

		Analytics.CustomEvent("BuyItem", new Dictionary<string, object>
		{
			{ "name", m_selectedItemInfo.strName }
		});
	}

	/// <summary>
	/// Trades gems for gold. The row's m_index selects a "Gold" entry; entries with id 0 or less
	/// are ignored.
	/// </summary>
	public void on_btn_shop_gold_list(Component caller)
	{
		ScrollViewItem svItem	= caller.GetComponent<ScrollViewItem>();
		if ( null == svItem ) return; 

		int iIndex				= svItem.m_index;

		_ItemInfo tInfo		= ItemInfoLoader.instance().m_items["Gold"][iIndex];
		if ( 0 >= tInfo.id ) return;

		if (Globals.instance().curGems < tInfo.nSale) {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
            });
            return;
		}

		Analytics.CustomEvent("BuyGold", new Dictionary<string, object>
		{
			{ "amount", (tInfo.fValue + tInfo.fValue2) },
		});

		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt price		= tInfo.nSale;
		// Gold granted is base plus bonus: fValue 1000 with fValue2 200 gives 1200 gold for nSale
		// gems.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt addGold	= (int)(tInfo.fValue + tInfo.fValue2);

		Globals.instance().curGems	-= price;
		Globals.instance().curGold	+= addGold;
		
		FacebookManager.instance().ReportSpentCredits(tInfo.type + "_" + tInfo.id, tInfo.nSale);

		PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(tInfo.type + ".name" + tInfo.id)
			 + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGoldBuy");
	}

	/// <summary>
	/// Gem packs are store purchases. The clicked data index is kept in m_idxCurSelectedGem, and
	/// entries with id 0 are ignored.
	/// </summary>
	public void on_btn_shop_gem_list(Component caller)
	{
		ScrollViewItem svItem	= caller.GetComponent<ScrollViewItem>();
		if ( null == svItem ) return; 

		m_idxCurSelectedGem		= svItem.m_index;

		_ItemInfo tInfo		= ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];
		// Continues into on_iap_success, which starts the store purchase.
		if ( 0 == tInfo.id ) return;

		on_iap_success();
	}
	
	/// <summary>
	/// Starts a consumable store purchase for the selected gem pack's "pid". Nothing happens when
	/// the entry has no "pid".
	/// </summary>
	void on_iap_success()
	{
		_ItemInfo tInfo		= ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];
		if ( tInfo.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfo.dicStat["pid"]);
		}
	}

	/// <summary>
	/// Buys a hero with gems. A "HeroShop" entry's fValue is the 1-based hero id, used to look up
	/// the "Hero" list.
	/// </summary>
	public void on_btn_shop_hero_list(Component caller)
	{
		ScrollViewItem svItem	= caller.GetComponent<ScrollViewItem>();
		if ( null == svItem ) return; 

		int index				= svItem.m_index;
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["HeroShop"][index];

		// The hero index is 0-based here and goes back to 1-based when the item is added.
		int iHero	= (int)tInfoShop.fValue - 1;
		_ItemInfo tInfo		= ItemInfoLoader.instance().m_items["Hero"][iHero];
		if ( 0 == tInfo.id ) return;

		if (Globals.instance().curGems < tInfoShop.nSale) {
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
            });
            return;
		}

		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> {
			{ "begin", tInfo.id },
			{ "gems", Globals.instance().curGems }
		});

		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt price		= (int)tInfoShop.fValue;

		Globals.instance().curGems	-= tInfoShop.nSale;
		// The hero is granted as one "Hero" item and saved. The card list is then refreshed so an
		// owned hero's buy button can turn off.
		DataManager.instance().m_userData.add_item(new ItemUserData(iHero + 1, "Hero", 1));
		DataManager.instance().save_etc();
		
		FacebookManager.instance().ReportSpentCredits(tInfo.type + "_" + tInfo.id, tInfoShop.nSale);

		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> { { "buy", tInfo.id } });
		
		// Three Analytics "BuyHero" events bracket the purchase: begin with gems before, buy, and
		// end with gems after.
		refresh_hero_list();

		PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("hero" + tInfo.id + ".name")
			 + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupHeroBuy");

		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> { 
			{ "end", tInfo.id },
			{ "gems", Globals.instance().curGems }
		});
	}

	/// <summary>
	/// Opens the hero detail panel. Visuals come from update_hero and stats from update_hero_info.
	/// </summary>
	public void on_btn_show_hero_info(int _hero)
	{	
		on_show_child(m_heroInfo);
		update_hero(_hero);
		update_hero_info(_hero);
	}

	/// <summary>
	/// Plays a random motion from m_listHeroMotion once on track 0, then queues a looping idle.
	/// </summary>
	public void on_btn_hero_clicked()
	{
		int rndAni = UnityEngine.Random.Range(0, m_listHeroMotion.Count);
		m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[rndAni], false);
		m_avatar.AnimationState.AddAnimation(0, "idle", true, 0f);
	}

	/// <summary>
	/// Packages 1 to 7 and 9 to 12 are store purchases that pass the entry's "pid" to IapManager.
	/// Nothing happens when an entry has no "pid".
	/// </summary>
	public void on_btn_buy_package_1()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][0];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_2()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][1];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_3()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][2];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_4()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][3];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_5()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][4];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_6()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][5];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_7()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][6];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	/// <summary>
	/// Package 8 is bought with gems instead of the store. It charges nPrice, not nSale, grants
	/// fValue2 gold and Mercenary item 8, and refreshes the cards.
	/// </summary>
	public void on_btn_buy_package_8()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][7];

		// The gem check runs before the "pid" check, so an entry without "pid" shows no error and
		// charges nothing.
		if (Globals.instance().curGems < tInfoShop.nPrice) {
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", delegate () {
				m_tglViewGem.isOn = true;
			});
			return;
		}
		if (tInfoShop.dicStat.ContainsKey("pid"))
		{
			CodeStage.AntiCheat.ObscuredTypes.ObscuredInt price = tInfoShop.nPrice;
			Globals.instance().curGems -= price;

			// The price variable is reused to hold the gold amount granted.
			price = (int)(tInfoShop.fValue2);
			Globals.instance().curGold += price;

			DataManager.instance().m_userData.add_item(new ItemUserData(8, "Mercenary", 1));
			DataManager.instance().save_etc();

			string strPackageName = LocalTextLoader.instance().get_string("package_title_8");
			PopupOkCancel.instance().show_msg_popup("\"" + strPackageName + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			refresh_hero_list();
		}
	}

	public void on_btn_buy_package_9()
	{
		_ItemInfo tInfoShop		= ItemInfoLoader.instance().m_items["Package"][8];
		if ( tInfoShop.dicStat.ContainsKey("pid") ) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_10() {
		_ItemInfo tInfoShop = ItemInfoLoader.instance().m_items["Package"][9];
		if (tInfoShop.dicStat.ContainsKey("pid")) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	public void on_btn_buy_package_11() {
		_ItemInfo tInfoShop = ItemInfoLoader.instance().m_items["Package"][10];
		if (tInfoShop.dicStat.ContainsKey("pid")) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	/// <summary>
	/// Reads Package entry NEW_PACKAGE, the same index whose value clears the package badge.
	/// </summary>
	public void on_btn_buy_package_12() {
		_ItemInfo tInfoShop = ItemInfoLoader.instance().m_items["Package"][NEW_PACKAGE];
		if (tInfoShop.dicStat.ContainsKey("pid")) {
			IapManager.instance().BuyConsumable(tInfoShop.dicStat["pid"]);
		}
	}

	/// <summary>
	/// Fills the four fixed chest cards, child i showing "Gacha" entry i. Closed entries are left
	/// as they are.
	/// </summary>
	void refresh_chest_list()
	{
		Transform t_trList		= m_scrollRectChest.transform.Find("ScrollContent");
		// The loop bound is fixed at 4, so the "Gacha" list and the chest content need at least
		// four entries each.
		for ( int i = 0; i < 4; i++ ) {
			_ItemInfo tInfoShop	= ItemInfoLoader.instance().m_items["Gacha"][i];
			if ( false == tInfoShop.isOpen ) continue;
			
			ScrollViewItem svItem	= t_trList.GetChild(i).GetComponent<ScrollViewItem>();
			Transform tr		= svItem.transform.Find("Raw_Sale");
			if ( tr ) {
				if ( tInfoShop.nSale != tInfoShop.nPrice ) {
					tr.gameObject.SetActive(true);
					
					// Discount shown as a whole percent: nSale 750 against nPrice 1000 gives (1 -
					// 0.75) * 100 = 25.
					float fSale			= (1 - (float)(int)tInfoShop.nSale / (float)(int)tInfoShop.nPrice) * 100;
					TextMeshProUGUI txt = tr.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
					txt.text			= string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)fSale);
				}
				else {
					tr.gameObject.SetActive(false);
				}
			}
			Transform t_trBG	= svItem.transform.Find("Image_PriceBG");
			if ( t_trBG ) {
				TextMeshProUGUI txt = t_trBG.Find("TMP_Price").GetComponent<TextMeshProUGUI>();
				// nPrice 0 marks the free chest; its label shows the free text instead of a price.
				if ( tInfoShop.nPrice == 0 ) {
					txt.text = LocalTextLoader.instance().get_string("ui_get_free");
				}
				else {
					txt.text = string.Format("{0}", tInfoShop.nSale);
				}
            }

			// Only the free chest gets the multiplier badge and the countdown background.
			if (tInfoShop.nPrice == 0) {
				Transform trRate = svItem.transform.Find("Raw_Rate");
				if (trRate != null) {
					if (1 < Globals.instance().m_freeChestRate) {
						trRate.gameObject.SetActive(true);
						Text txtRate = trRate.Find("Text").GetComponent<Text>();
						txtRate.text = "x" + Globals.instance().m_freeChestRate;
					}
					else {
						trRate.gameObject.SetActive(false);
					}
				}

				m_freeChestTimeBG = svItem.transform.Find("Image_TimeBG").gameObject;
				// The countdown background is shown only with the timer enabled and at least one
				// second remaining. Update keeps it in sync afterwards.
				if (0 < (int)Globals.instance().m_timeFreeChest && SceneLobby.instance().m_freeChestTime && 1.0f <= SceneLobby.instance().m_freeChestTime.get_left_time()) {
					m_freeChestTimeBG.SetActive(true);
				}
				else {
					m_freeChestTimeBG.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the gem list with one row per open "Gem" entry and scrolls to _position.
	/// </summary>
	void refresh_gem_list(int _position = 0)
	{
		if ( null == m_gemList ) return;

		int iCountClosed		= 0;
		for ( int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++ ) {
			if ( false == ItemInfoLoader.instance().m_items["Gem"][i].isOpen ) {
				iCountClosed++;
			}
		}
		// The row count excludes closed entries: 5 entries with 1 closed give 4 rows.
		m_gemList.m_noOfItems	= ItemInfoLoader.instance().m_items["Gem"].Count - iCountClosed;

		m_gemList.initialize_list(true);
		int iNo					= -1;
		Transform t_trContent	= m_gemList.m_scrollContent.transform;
		for ( int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++ ) {
			_ItemInfo tInfo	= ItemInfoLoader.instance().m_items["Gem"][i];
			if ( false == tInfo.isOpen ) continue;
			
			// iNo counts open entries and picks the row, while i stays the data index. With
			// entries open, closed, open, rows 0 and 1 get m_index 0 and 2.
			iNo++;
			ScrollViewItem svItem	= t_trContent.GetChild(iNo).GetComponent<ScrollViewItem>();
			if ( null == svItem ) continue; 

			// The data index is stored on the row so the click handler can look up the entry
			// again.
			svItem.m_index			= i;
			
			RawImage imgItem	= svItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if ( null != imgItem ) {
				imgItem.texture		= BundleManager.instance().load_resource<Texture>("image", tInfo.strPicFile, "/03_Item/");
				imgItem.SetNativeSize();
			}

			TextMeshProUGUI txtName	= svItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				txtName.text	= LocalTextLoader.instance().get_string(tInfo.type + ".name" + tInfo.id);
			}

			Text txtDesc	= svItem.transform.Find("Text_Desc").GetComponent<Text>();
			if ( null != txtDesc ) {
				if ( 0 < tInfo.fValue2 ) {
					// With a bonus, the description shows the total, the base and a cyan bonus
					// label, for example 110, 100 and bonus 10.
					string strBonus	= "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), tInfo.fValue2) + "</color>";
					txtDesc.text	= string.Format(LocalTextLoader.instance().get_string("Gem3"), tInfo.fValue + tInfo.fValue2, tInfo.fValue, strBonus, string.Empty);
				} else {
					txtDesc.text	= string.Format(LocalTextLoader.instance().get_string("Gem1"), tInfo.fValue);
				}
			}
			Transform trBonus		= svItem.transform.Find("Raw_Bonus");
			if ( trBonus ) {
				if ( 0 < tInfo.fValue2 ) {
					trBonus.gameObject.SetActive(true);

					TextMeshProUGUI txtItemCount		= trBonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
					txtItemCount.text		= string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), tInfo.fValue2);

					// effect
					RawImage rawImg	= trBonus.Find("Raw_Eff").GetComponent<RawImage>();
					// Fades the bonus glow to transparent over 0.375 seconds and back, repeating
					// forever.
					rawImg.DOFade(0.0f, 0.375f).SetLoops(-1, LoopType.Yoyo);
				}else {
					trBonus.gameObject.SetActive(false);					
				}
			}
			Transform trSale		= svItem.transform.Find("Raw_Sale");
			if ( trSale ) {
				if ( tInfo.nSale != tInfo.nPrice ) {
					trSale.gameObject.SetActive(true);

					float fSale			= (1 - (float)(int)tInfo.nSale / (float)(int)tInfo.nPrice) * 100;
					TextMeshProUGUI txt	= trSale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
					txt.text			= string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)fSale);
				}else {
					trSale.gameObject.SetActive(false);					
				}
			}

			Transform trBuy		= svItem.transform.Find("Buy");
			Transform trBuyF		= svItem.transform.Find("Buy_F");
			// Every gem row uses the "Buy_F" button layout and hides "Buy".
			trBuy.gameObject.SetActive(false);
			trBuyF.gameObject.SetActive(true);

			// buy btn
			txtName		= trBuyF.Find("Button_Buy/TMP_Buy").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				txtName.text	= LocalTextLoader.instance().get_string("ui_buy");
			}

            txtName		= svItem.transform.Find("Image_PriceBG/Text").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				// The price label shows the store's localized price for the entry's "pid". It is
				// left unchanged when IapManager has no product info.
				UnityEngine.Purchasing.Product	product		= IapManager.instance().GetProductInfo(tInfo.dicStat["pid"]);
				if ( product != null ) {
					txtName.text	= product.metadata.localizedPriceString;
				}
			}
        }
		// Scrolls to _position over 0.5 seconds.
		m_gemList.go_position(_position, 0.5f);
	}

	/// <summary>
	/// Same rebuild as refresh_gem_list for gold packs, priced in gems.
	/// </summary>
	void refresh_gold_list(int _position = 0)
	{
		if ( null == m_goldList ) return;

		int iCountClosed		= 0;
		for ( int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++ ) {
			if ( false == ItemInfoLoader.instance().m_items["Gold"][i].isOpen ) {
				iCountClosed++;
			}
		}
		// As with gems, closed "Gold" entries get no row, and row order follows open entries.
		m_goldList.m_noOfItems	= ItemInfoLoader.instance().m_items["Gold"].Count - iCountClosed;

		m_goldList.initialize_list(true);
		int iNo					= -1;
		Transform t_trContent	= m_goldList.m_scrollContent.transform;
		for ( int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++ ) {
			_ItemInfo tInfo			= ItemInfoLoader.instance().m_items["Gold"][i];
			if ( false == tInfo.isOpen ) continue;
			iNo++;
			ScrollViewItem svItem	= t_trContent.GetChild(iNo).GetComponent<ScrollViewItem>();
			if ( null == svItem ) continue; 

			svItem.m_index			= i;
			RawImage imgItem	= svItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if ( null != imgItem ) {
				imgItem.texture		= BundleManager.instance().load_resource<Texture>("image", tInfo.strPicFile, "/03_Item/");
				imgItem.SetNativeSize();
			}
			
			TextMeshProUGUI txtName	= svItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				txtName.text	= LocalTextLoader.instance().get_string(tInfo.type + ".name" + tInfo.id);
			}

			Text txtDesc	= svItem.transform.Find("Text_Desc").GetComponent<Text>();
			if ( null != txtDesc ) {
				if ( 0 < tInfo.fValue2 ) {
					string strBonus	= "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), tInfo.fValue2) + "</color>";
					txtDesc.text	= string.Format(LocalTextLoader.instance().get_string("Gold2"), tInfo.fValue + tInfo.fValue2, tInfo.fValue, strBonus, string.Empty);
				}else {
					txtDesc.text	= string.Format(LocalTextLoader.instance().get_string("Gold1"), tInfo.fValue);
				}
			}
			Transform trBonus		= svItem.transform.Find("Raw_Bonus");
			if ( trBonus ) {
				if ( 0 < tInfo.fValue2 ) {
					trBonus.gameObject.SetActive(true);

					TextMeshProUGUI txtItemCount		= trBonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
					txtItemCount.text		= string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), tInfo.fValue2);

					// effect
					RawImage rawImg	= trBonus.Find("Raw_Eff").GetComponent<RawImage>();
					rawImg.DOFade(0.0f, 0.375f).SetLoops(-1, LoopType.Yoyo);
				}else {
					trBonus.gameObject.SetActive(false);					
				}
			}
			Transform trSale		= svItem.transform.Find("Raw_Sale");
			if ( trSale ) {
				if ( tInfo.nSale != tInfo.nPrice ) {
					trSale.gameObject.SetActive(true);

					float fSale			= (1 - (float)(int)tInfo.nSale / (float)(int)tInfo.nPrice) * 100;
					TextMeshProUGUI txt	= trSale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
					txt.text			= string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)fSale);
				}else {
					trSale.gameObject.SetActive(false);					
				}
			}

			txtName		= svItem.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				// A gold pack with nSale 0 shows the free label instead of a price.
				if ( tInfo.nSale == 0 ) {
					txtName.text = LocalTextLoader.instance().get_string("ui_get_free");
				}
				else {
					txtName.text	= string.Format("{0}", tInfo.nSale);
				}
			}
        }
		m_goldList.go_position(_position, 0.5f);
	}

	/// <summary>
	/// Rebuilds the in-game consumable list, one row per "InGameShop" entry, with rows matched to
	/// data by index.
	/// </summary>
	void refresh_item_list(bool _first = false)
	{
		if ( null == m_itemList ) return;

		// The scroll position is saved before the rebuild so refreshes after purchases keep the
		// user's place.
		float fPosition			= m_itemList.get_position();

		m_itemList.m_noOfItems	= ItemInfoLoader.instance().m_items["InGameShop"].Count;
		
		m_itemList.initialize_list(true);
		
		Transform t_trContent	= m_itemList.m_scrollContent.transform;
		for ( int i = 0; i < ItemInfoLoader.instance().m_items["InGameShop"].Count; i++ ) {
			_ItemInfo tInfo			= ItemInfoLoader.instance().m_items["InGameShop"][i];
			// fValue is the 1-based InGame item id; its "InGame" entry decides whether the row is
			// filled and supplies the name and description.
			int idx					= (int)tInfo.fValue - 1;
			_ItemInfo tInfoLocked	= ItemInfoLoader.instance().m_items["InGame"][idx];
			// Rows whose item is closed are not filled in here, but they still count toward
			// m_noOfItems.
			if ( false == tInfoLocked.isOpen ) continue;
			
			ScrollViewItem svItem	= t_trContent.GetChild(i).GetComponent<ScrollViewItem>();
			if ( null == svItem ) continue; 

			svItem.m_index			= i;
			// The quantity sold in one purchase, shown as "xN" and used in the purchase message.
			svItem.m_count			= (int)tInfo.fValue2;
			RawImage imgItem	= svItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if ( null != imgItem ) {
				imgItem.texture		= BundleManager.instance().load_resource<Texture>("image", tInfo.strPicFile, "/03_Item/");
				imgItem.SetNativeSize();
			}
			
			TextMeshProUGUI txtName	= svItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				txtName.text			= LocalTextLoader.instance().get_string(tInfoLocked.type + ".name" + tInfoLocked.id) + "x" + svItem.m_count;
			}

			Text txtDesc				= svItem.transform.Find("Text_Desc").GetComponent<Text>();
			if ( null != txtDesc ) {
				txtDesc.text			= LocalTextLoader.instance().get_string(tInfoLocked.type + tInfoLocked.id);
			}
			
			Text txtCount				= svItem.transform.Find("Image_Count/Text_Count").GetComponent<Text>();
			if ( null != txtCount ) {
				txtCount.text			= "x" + svItem.m_count;
			}
			// An extra image is shown only on rows that sell exactly 5 units.
			svItem.transform.Find("Image_Count/RawImage").gameObject.SetActive(svItem.m_count == 5);

			txtCount						= svItem.transform.Find("Image_HaveCount/Text_Count").GetComponent<Text>();
			if ( null != txtCount ) {
				// Shows how many of this item the user holds, or 0 when no record exists.
				ItemUserData user			= DataManager.instance().m_userData.find_item(tInfoLocked.id, "InGame");
				if ( null != user ) {
					txtCount.text			= string.Format(LocalTextLoader.instance().get_string("ui_have_count"), user.cnt);
				}
				else {
					txtCount.text			= string.Format(LocalTextLoader.instance().get_string("ui_have_count"), 0);
				}
			}

			// nSale 0 shows the free buy button and hides the paid button and the price box;
			// otherwise the reverse.
			Transform tr				= svItem.transform.Find("Buy_Free");
			if ( tr ) {
				tr.gameObject.SetActive(tInfo.nSale == 0);
			}
			tr				= svItem.transform.Find("Buy");
			if ( tr ) {
				tr.gameObject.SetActive(tInfo.nSale != 0);
			}
			txtName		= svItem.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
			if ( null != txtName ) {
				txtName.transform.parent.gameObject.SetActive(tInfo.nSale != 0);
				txtName.text	= string.Format("{0}", tInfo.nSale);
			}
        }
        
		// On the first fill the list scrolls to the top; later refreshes restore the saved
		// position.
		if (_first) {
			m_itemList.go_position(0, 0.5f);
		}
		else {
			m_itemList.set_position(fPosition);
		}
		
	}

	/// <summary>
	/// Shows or hides each package card by its "Package" entry and enables buy buttons by
	/// ownership, then lays out the cards. The _position parameter is not read.
	/// </summary>
	public void refresh_hero_list(int _position = 0)
	{
		List<int> buyableList = new List<int>();
		List<int> ownedList = new List<int>();

		Transform scrollContent				= m_scrollRectPackage.transform.Find("ScrollContent");
		for (int i = 0; i < scrollContent.childCount; ++i) {
			ScrollViewItem svItem	= scrollContent.GetChild(i).GetComponent<ScrollViewItem>();
			// Each card's GameObject name is its "Package" index, so names must parse as integers.
			int idx = System.Int32.Parse(svItem.name);
			if (false == ItemInfoLoader.instance().m_items["Package"][idx].isOpen) {
				svItem.gameObject.SetActive(false);
				continue;
			}

			svItem.gameObject.SetActive(true);
			Button btn = svItem.transform.Find("Buy/Button_Buy").GetComponent<Button>();
			// The package index is cast to ePlayerUnit to choose the ownership check. Indices not
			// listed here are shown but get no ownership check, and the layout below does not move
			// them.
			switch ((ePlayerUnit)idx) {
			case ePlayerUnit.Hero_6:
				UnitUserData unit		= DataManager.instance().get_unit_user_data(3, "Hero");
				btn.interactable		= (null == unit);
				if ( null == unit ) {
					buyableList.Add(i);
				}
				else {
					ownedList.Add(i);
				}
				break;
			case ePlayerUnit.Hero_7:
				UnitUserData unit1		= DataManager.instance().get_unit_user_data(4, "Hero");
				btn.interactable		= (null == unit1);
				if ( null == unit1 ) {
					buyableList.Add(i);
				}
				else {
					ownedList.Add(i);
				}
				break;
			// Hero_8, Hero_9, Hero_11 and Mercenary_13 are always buyable and are never placed in
			// ownedList.
			case ePlayerUnit.Hero_8:
				btn.interactable = true;
				buyableList.Add(i);
				break;
			case ePlayerUnit.Mercenary_8:
				UnitUserData unit2	= DataManager.instance().get_unit_user_data(13, "Mercenary");
				// A mercenary counts as owned only when its record exists and its gLv is non-zero.
				// A record at level 0 still allows buying.
				if ( null == unit2 || 0 == (int)unit2.gLv ) {
					btn.interactable = true;
					buyableList.Add(i);
				}
				else {
					btn.interactable	= false;
					ownedList.Add(i);
				}
				break;
			case ePlayerUnit.Mercenary_9:
				UnitUserData unit3	= DataManager.instance().get_unit_user_data(14, "Mercenary");
				if ( null == unit3 || 0 == (int)unit3.gLv ) {
					btn.interactable = true;
					buyableList.Add(i);
				}
				else {
					btn.interactable	= false;
					ownedList.Add(i);
				}
				break;
			case ePlayerUnit.Mercenary_10:
				UnitUserData unit4	= DataManager.instance().get_unit_user_data(7, "Mercenary");
				if ( null == unit4 || 0 == (int)unit4.gLv ) {
					btn.interactable = true;
					buyableList.Add(i);
				}
				else {
					btn.interactable	= false;
					ownedList.Add(i);
				}
				break;
			case ePlayerUnit.Hero_9:
				btn.interactable = true;
				buyableList.Add(i);
				break;
			case ePlayerUnit.Mercenary_11:
				UnitUserData unit5	= DataManager.instance().get_unit_user_data(8, "Mercenary");
				if ( null == unit5 || 0 == (int)unit5.gLv ) {
					btn.interactable = true;
					buyableList.Add(i);
				}
				else {
					btn.interactable	= false;
					ownedList.Add(i);
				}
				break;
			case ePlayerUnit.Mercenary_12:
				UnitUserData unit6	= DataManager.instance().get_unit_user_data(11, "Mercenary");
				if ( null == unit6 || 0 == (int)unit6.gLv ) {
					btn.interactable = true;
					buyableList.Add(i);
				}
				else {
					btn.interactable	= false;
					ownedList.Add(i);
				}
				break;
        
			case ePlayerUnit.Hero_10:
				UnitUserData unit7		= DataManager.instance().get_unit_user_data(5, "Hero");
				btn.interactable		= (null == unit7);
				if ( null == unit7 ) {
					buyableList.Add(i);
				}
				else {
					ownedList.Add(i);
				}
				break;

			case ePlayerUnit.Hero_11:
				btn.interactable		= true;
				buyableList.Add(i);
				break;
			case ePlayerUnit.Mercenary_13:
				btn.interactable		= true;
				buyableList.Add(i);
				break;
			default: break;
			}
        }
		// Cards are 450 units apart and centred on the content: 4 children give a start of -900 +
		// 225 = -675, so slots fall at -675, -225, 225 and 675. childCount also counts hidden
		// cards.
		int iPosX				= -scrollContent.childCount * 450 / 2 + 225;
		int iNo					= 0;
		// Purchasable cards (buyableList) take the leftmost slots and owned ones (ownedList) follow, so
		// the order depends on ownership, not on child order.
		for (int i = 0; i < buyableList.Count; ++i) {
			scrollContent.GetChild(buyableList[i]).localPosition = new Vector3(iPosX + 450 * iNo, 0.0f);
			iNo++;
		}
		for (int i = 0; i < ownedList.Count; ++i) {
			scrollContent.GetChild(ownedList[i]).localPosition = new Vector3(iPosX + 450 * iNo, 0.0f);
			iNo++;
		}
	}

	/// <summary>
	/// Loads the hero's background, Spine avatar and localized name and description for the detail
	/// panel.
	/// </summary>
	void update_hero(int heroIndex)
	{
		string strKey				= "hero" + heroIndex;

		m_rawAvatarBG.texture	= BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + heroIndex, "/Picture/");
		m_rawAvatarBG.gameObject.SetActive(null != m_rawAvatarBG.texture);

		// Builds the avatar asset name from the index as two digits: hero 7 gives "H07".
		string heroName = string.Format("H{0:D2}", heroIndex);

		m_avatar.skeletonDataAsset		= BundleManager.instance().load_resource<Spine.Unity.SkeletonDataAsset> ("sp_avatar", heroName, "/Warrior/");
		m_avatar.Initialize (true);
        
		// Re-collects motions for each hero, because each avatar has its own animation set.
		m_listHeroMotion.Clear ();
		Spine.ExposedList<Spine.Animation> aniList = m_avatar.SkeletonData.Animations;
		for (int i = 0; i < aniList.Count; ++i) {
			Spine.Animation ani	= aniList.Items[i];
			// Idle, death and revive are left out so a tap never plays them.
			if (ani.Name != "idle" && ani.Name != "death" && ani.Name != "revive") {
				m_listHeroMotion.Add (ani.Name);
			}
		}

		m_name.text					= LocalTextLoader.instance().get_string(strKey + ".name");
		m_description.text			= LocalTextLoader.instance().get_string(strKey + ".desc");
	}
	
	/// <summary>
	/// Fills the stat bars and skill texts from the fighter data for "hero" + index at growth level
	/// 0.
	/// </summary>
	void update_hero_info(int heroIndex)
	{
		string strKey				= "hero" + heroIndex;
		_Fighter pFighter			= FighterInfoLoader.instance().get_data(strKey);
		_UnitStat stat				= pFighter.stat;
		
		// Applies growth to a copy of the stat block at level 0 with factor 1.0 before reading
		// values.
		pFighter.add_growth_data(ref stat, 0, 1.0f);

		// Grade index 0, clamped to the last element of each array it reads, so a one-entry array
		// is read at index 0.
		int IndexGrade				= 0;
		if (IndexGrade >= stat.fHp.Length)		IndexGrade = stat.fHp.Length - 1;
		int hp						= (int)stat.fHp[IndexGrade];
		m_hp.text					= hp.ToString();
		// Each stat bar divides by a fixed maximum: HP 1000 fills half of the 2000 scale.
		m_sliderHP.value			= (float)hp / 2000;
		
		if ( null != stat.fMapMax ) {
			if (IndexGrade >= stat.fMap.Length)		IndexGrade = stat.fMap.Length - 1;
			int min					= (int)stat.fMap[IndexGrade];
			int max					= (int)stat.fMapMax[IndexGrade];
			m_attack.text			= min + "~" + max;
			// The attack bar uses the average damage over 200: 40~60 gives 50 / 200 = 0.25. Heroes
			// with fMapMax use their fMap values instead of fAp.
			m_sliderAttack.value	= (((float)min + max) / 2) / 200;
		}else {
			if (IndexGrade >= stat.fAp.Length)		IndexGrade = stat.fAp.Length - 1;
	        int min					= (int)stat.fAp[IndexGrade];
			int max					= (int)stat.fApMax[IndexGrade];
			m_attack.text			= min + "~" + max;
			m_sliderAttack.value	= (((float)min + max) / 2) / 200;
		}

		// The bow row appears only when the second skill uses "Arrow" and has a function for its
		// bullet. Heroes with one skill leave m_bow as it was.
		if ( 1 < pFighter.info.arrSkills.Length ) {
			if ( "Arrow" == pFighter.info.arrSkills[1].weapon ) {
				if ( pFighter.info.arrSkills[1].funcs.ContainsKey(pFighter.info.arrSkills[1].bullet) ) {
					_FuncParam tParam	= pFighter.info.arrSkills[1].funcs[pFighter.info.arrSkills[1].bullet];
					int increment	= 0;
					if ( pFighter.info.arrSkills[1].growth.ContainsKey("ap") ) {
						// iLv becomes 0 for any "ap" growth array with one or more entries, so the
						// first growth value is added.
						int iLv			= (pFighter.info.arrSkills[1].growth["ap"].Length - 1);
						if ( iLv > 0 ) {
							iLv			= 0;
						}
						increment	= (int)pFighter.info.arrSkills[1].growth["ap"][iLv];
					}
					int min				= 0;
					// "aap" wins over "ap" for the minimum, and "ap_max" gives the maximum. The
					// increment is added to both.
					if ( tParam.param.ContainsKey("aap") ) {
						min			= (int.Parse(tParam.param["aap"][0]) + increment);
					}
					else {
						min			= (int.Parse(tParam.param["ap"][0]) + increment);
					}
					int max				= (int.Parse(tParam.param["ap_max"][0]) + increment);
					m_attackBow.text	= min + "~" + max;
					m_sliderBow.value	= (min + max) * 0.5f / 200.0f;
					m_bow.SetActive(true);
				}
				else {
					m_bow.SetActive(false);
				}
			}else {
				m_bow.SetActive(false);
			}
		}
		
		if (IndexGrade >= stat.fDp.Length)		IndexGrade = stat.fDp.Length - 1;
		// Defence becomes a percent reduction, 100 - 10000 / (100 + dp): dp 100 gives 50%, dp 0
		// gives 0%.
		int def						= (int)(100.0f - (10000.0f / (100.0f + stat.fDp[IndexGrade])));
		m_defence.text				= def + "%";
		m_sliderDefence.value		= def / 100.0f;
		
		if (IndexGrade >= stat.fMdp.Length)		IndexGrade = stat.fMdp.Length - 1;
		def							= (int)(100.0f - (10000.0f / (100.0f + stat.fMdp[IndexGrade])));
		m_magicDefence.text			= def + "%";
		m_sliderMagicDefence.value	= def / 100.0f;
		
		if (IndexGrade >= stat.fSpeed.Length)	IndexGrade = stat.fSpeed.Length - 1;
		int speed					= (int)stat.fSpeed[IndexGrade];
		m_mobility.text				= speed.ToString();
		// Mobility fills the bar at 100: speed 40 gives 0.4.
		m_sliderMobility.value		= speed / 100.0f;

		// skill
		m_skillIcon1.texture		= BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_1", "/03_Skill/");
		// All three skills are filled from keys "hero<N>.skill1", "skill2" and "skill3", with
		// matching icons "icon_skill_hero<N>_1" to "_3".
		m_skillName1.text			= LocalTextLoader.instance().get_string(strKey + ".skill1");
		m_skillType1.text			= LocalTextLoader.instance().get_string(strKey + ".skill1_type");
		m_skillDesc1.text			= LocalTextLoader.instance().get_string(strKey + ".skill1_detail");
		
		m_skillIcon2.texture		= BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_2", "/03_Skill/");
		m_skillName2.text			= LocalTextLoader.instance().get_string(strKey + ".skill2");
		m_skillType2.text			= LocalTextLoader.instance().get_string(strKey + ".skill2_type");
		m_skillDesc2.text			= LocalTextLoader.instance().get_string(strKey + ".skill2_detail");
		
		m_skillIcon3.texture		= BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_3", "/03_Skill/");
		m_skillName3.text			= LocalTextLoader.instance().get_string(strKey + ".skill3");
		m_skillType3.text			= LocalTextLoader.instance().get_string(strKey + ".skill3_type");
		m_skillDesc3.text			= LocalTextLoader.instance().get_string(strKey + ".skill3_detail");
	}

}
