/*
 * Runs the popup that opens a locked build site for gold, and switches a site's look between on
 * and off. init stores the site, and refresh_ui enables the repair button only when the player can
 * afford that site's price. A successful repair takes the gold, turns the site's sprite and
 * particles on, marks it in the shared static array, and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupTowerRepair : PopupBase
{
	/// <summary>
	/// Indexed by site id minus one, so site ids used here start at 1.
	/// </summary>
	public	static	bool[]	s_openedSite;

	#region [Variables]
	public	Transform	m_btnRepair;
	private	Button		m_btnSite;
	private	int			m_idSite = -1;
	#endregion	// [Variables]

	#region [MonoBehaviour Events]
	void Start()
	{
	}
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
			on_btn_close();
	}
	void OnDisable()
	{
	}
	#endregion	// [MonoBehaviour Events]

	#region [External Functions]
	public void	init(GameObject objBtnSite, int idSite)
	{
		m_btnSite = objBtnSite.GetComponent<Button>();
		m_idSite = idSite;

		refresh_ui();
	}
	public	void	refresh_ui()
	{
		// The price comes from the game logic per site and is shown even when the button is grayed
		// out.
		int			nPriceGold = KgGameLogic.instance().get_price_to_open_site(m_idSite);
		Button		btn = m_btnRepair.GetComponent<Button>();
		if(KgGameLogic.instance().get_game_gold() >= nPriceGold)
		{
			btn.interactable = true;
			m_btnRepair.GetComponent<Image>().color = Color.white;
			m_btnRepair.Find("imgIcon").GetComponent<Image>().color = Color.white;
			m_btnRepair.Find("imgPriceBG").GetComponent<Image>().color = Color.white;
			m_btnRepair.Find("Raw_BG").GetComponent<Image>().color = Color.white;
		}
		else
		{
			btn.interactable = false;
			m_btnRepair.GetComponent<Image>().color = Color.gray;
			m_btnRepair.Find("imgIcon").GetComponent<Image>().color = Color.gray;
			m_btnRepair.Find("imgPriceBG").GetComponent<Image>().color = Color.gray;
			m_btnRepair.Find("Raw_BG").GetComponent<Image>().color = Color.gray;
		}
		m_btnRepair.Find("txtPrice").GetComponent<Text>().text = nPriceGold.ToString();
	}
	public	void on_btn_close()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);

		PopupManager.instance().on_close_one_popup(false);
	}
	/// <summary>
	/// Checks the gold again at click time; if there is too little, the popup stays open and
	/// nothing changes.
	/// </summary>
	public	void	on_btn_repaire()
	{
		int			nPriceGold = KgGameLogic.instance().get_price_to_open_site(m_idSite);
		if(KgGameLogic.instance().get_game_gold() >= nPriceGold)
		{
			KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - nPriceGold);
			on_site_on(m_btnSite.transform);
			// Set after the site is switched on, so the shared array records the site as opened.
			s_openedSite[m_idSite - 1] = true;
			PopupManager.instance().on_close_one_popup(false);
		}
	}
	#endregion	// [External Functions]

	#region [Internal Functions]
	#endregion	// [Internal Functions]

	#region [Static External Functions]
	/// <summary>
	/// Loads the "Site_On" sprite from the "s_play" bundle and shows the site's particle child;
	/// on_site_off reverses both.
	/// </summary>
	public static void on_site_on(Transform _btn)
	{
		SpriteRenderer		spSite = _btn.Find("Img_Site").GetComponent<SpriteRenderer>(); 
		spSite.sprite = BundleManager.instance().load_resource<Sprite>("s_play", "Site_On", "/Images/Stage/");
		_btn.Find("Par_Site").gameObject.SetActive(true);
	}
	public static void on_site_off(Transform _btn)
	{
		SpriteRenderer		spSite = _btn.Find("Img_Site").GetComponent<SpriteRenderer>(); 
		spSite.sprite = BundleManager.instance().load_resource<Sprite>("s_play", "Site_Off", "/Images/Stage/");
		_btn.Find("Par_Site").gameObject.SetActive(false);
	}
	#endregion	// [Static External Functions]
}
