/*
 * Runs the popup for choosing and buying a tower at a build site, using a two-tap pattern. The
 * first tap on a tower button places a preview unit at the site, ticks that button and fills its
 * info text. A second tap on the same button buys the tower: it takes the discounted gold and
 * closes the popup, and the game logic builds it. The selection, preview unit and tick mark are
 * static, so they are shared across popup instances and cleared together by
 * release_selected_tower. init must run before any button handler, because every handler uses the
 * stored site.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public class PopupTowerBuild : PopupBase
{
	/// <summary>
	/// The type chosen by the last first tap; eTYPE_NONE means no preview is pending.
	/// </summary>
	private	static	KgUnit.eTowerType	s_selectedTower = KgUnit.eTowerType.eTYPE_NONE;
	/// <summary>
	/// The preview unit placed by simulate_tower, released before any new preview is made.
	/// </summary>
	private	static	GameObject			s_dummyTower;
	/// <summary>
	/// The tick image under the currently previewed button, hidden and dropped together with the
	/// preview.
	/// </summary>
	private	static	GameObject			s_objCheck;

	#region [Variables]
	public	Transform		m_btnArcher;
	public	Transform		m_btnBarrack;
	public	Transform		m_btnCannon;
	public	Transform		m_btnMagic;
	public	TextMeshProUGUI	m_textArcherInfo;
	public	TextMeshProUGUI	m_textBarrackInfo;
	public	TextMeshProUGUI	m_textCannonInfo;
	public	TextMeshProUGUI	m_textMagicInfo;
	private	Button	m_btnSite;
	private	int		m_idSite = -1;
	#endregion	// [Variables]

	#region [Static External Functions]
	/// <summary>
	/// Returns true only when _tower is already selected, which means this is the second tap.
	/// Otherwise it records _tower and returns false, for the first tap.
	/// </summary>
	public	static	bool	set_selected_tower(KgUnit.eTowerType _tower)
	{
		if(s_selectedTower == _tower)
			return true;

		s_selectedTower = _tower;
		return false;
	}
	/// <summary>
	/// Each step checks for null first, so calling this twice, or with nothing previewed, does
	/// nothing extra. After it runs, the next tap on any button only previews again.
	/// </summary>
	public	static	void	release_selected_tower()
	{
		s_selectedTower = KgUnit.eTowerType.eTYPE_NONE;

		if(null != s_dummyTower)
		{
			s_dummyTower.GetComponent<KgUnit>().release(0);
			s_dummyTower = null;
		}

		if(null != s_objCheck)
		{
			s_objCheck.SetActive(false);
			s_objCheck = null;
		}
	}
	/// <summary>
	/// Adds up every "buy_p" value, taken as a percent, from the buffs listed under _tag, and
	/// subtracts that share of the base price. Example: base 100 with buffs "10" and "5" gives
	/// 0.15; 100*0.15+0.5=15.5 truncates to 15, so the price is 85. With no entry for the tag, the
	/// base price is returned unchanged.
	/// </summary>
	public	static	int		get_price(string _name, string _tag)
	{
		KgGameLogic		cLogic = KgGameLogic.instance();
		ObscuredInt		nPriceGold = TowerInfoLoader.instance().get_data(_name).nBuyGold;
		float			fPercent = 0;

		if(cLogic.m_dicUpgradeBuff.ContainsKey(_tag))
		{
			List<_UpgradeBuff>	list = cLogic.m_dicUpgradeBuff[_tag];
			for(int i = 0; i < list.Count; i++)
			{
				if(list[i].dicStat.ContainsKey("buy_p"))
				{
					fPercent += float.Parse(list[i].dicStat["buy_p"][0]) * 0.01f;
				}
			}

			// Adding 0.5 before the int cast rounds the discount to the nearest whole gold for
			// positive amounts.
			nPriceGold -= (int)(nPriceGold * fPercent + 0.5f);
		}
		return nPriceGold;
	}
	#endregion	// [Static External Functions]

	#region [MonoBehaviour Events]
	void Start()
	{
	}
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
			on_btn_close();
	}
	/// <summary>
	/// Clears the preview when the popup is hidden by any route, so no preview unit stays on the
	/// map.
	/// </summary>
	void OnDisable()
	{
		release_selected_tower();
	}
	#endregion	// [MonoBehaviour Events]

	#region [External Functions]
	/// <summary>
	/// The site button and id are kept for the handlers, which use them to place the preview and
	/// the built tower.
	/// </summary>
	public void	init(GameObject objBtnSite, int idSite)
	{
		m_btnSite = objBtnSite.GetComponent<Button>();
		m_idSite = idSite;
		
		refresh_ui();
	}
	/// <summary>
	/// Each button gets its tower id and its discount tag, which must match the keys that get_price
	/// looks up.
	/// </summary>
	public	void	refresh_ui()
	{
		enable_button(m_btnArcher, "AT_1", "ArcherCost");
		enable_button(m_btnBarrack, "BT_1", "BarrackCost");
		enable_button(m_btnCannon, "CT_1", "CannonCost");
		enable_button(m_btnMagic, "MT_1", "MagicCost");
	}
	/// <summary>
	/// The selection is released after the manager closes the popup, so the preview is removed even
	/// on this path.
	/// </summary>
	public void on_btn_close()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);

		PopupManager.instance().on_close_one_popup(false);

		release_selected_tower();
	}
	/// <summary>
	/// Any earlier preview is cleared first, so only one preview unit exists even when switching
	/// between buttons.
	/// </summary>
	public	void on_btn_barrack()
	{
		if(s_dummyTower != null)
		{
			s_dummyTower.GetComponent<KgUnit>().release(0);
			s_dummyTower = null;
		}

		if(null != s_objCheck)
		{
			s_objCheck.SetActive(false);
			s_objCheck = null;
		}

		// 두번 같은버튼을 두번 누르면 바로 설치.
		if(true == set_selected_tower(KgUnit.eTowerType.eTYPE_BARRACK))
		{
			// 클릭.
			KgGameLogic		cLogic = KgGameLogic.instance();
			// Repeats the get_price calculation for "BT_1" with the "BarrackCost" tag.
			ObscuredInt		nPriceGold = TowerInfoLoader.instance().get_data("BT_1").nBuyGold;
			float			fPercent = 0;

			if(cLogic.m_dicUpgradeBuff.ContainsKey("BarrackCost"))
			{
				List<_UpgradeBuff>	list = cLogic.m_dicUpgradeBuff["BarrackCost"];
				for(int i = 0; i < list.Count; i++)
				{
					if(list[i].dicStat.ContainsKey("buy_p"))
					{
						fPercent += float.Parse(list[i].dicStat["buy_p"][0]) * 0.01f;
					}
				}

				nPriceGold -= (int)(nPriceGold * fPercent + 0.5f);
			}

			// Without enough gold nothing happens and the selection stays, so a later tap tries to
			// buy again.
			if(cLogic.get_game_gold() >= nPriceGold)
			{
				cLogic.update_gold(cLogic.get_game_gold() - nPriceGold);

				// 버튼들 닫기.
				on_btn_close();

				// Built after closing; m_btnSite and m_idSite are fields, so they are still set
				// here.
				cLogic.build_tower("BT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
			}
		}
		else
		{
			// 시뮬레이트.
			s_dummyTower = KgGameLogic.instance().simulate_tower("BT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

			// The path is tied to the prefab's layout; Find returns null for a missing child, and
			// .gameObject on that would throw.
			s_objCheck = transform.Find("imgBG/btnBuildBT/rawCheck").gameObject;
			s_objCheck.SetActive(true);

			// The barrack text shows HP, AP and DP at level index 0 of the fighter "war1", not of
			// the tower data.
			_Fighter		info = FighterInfoLoader.instance().get_data("war1");
			string	str = LocalTextLoader.instance().get_string("tower_BT_1.info");
			m_textBarrackInfo.text = string.Format(str, info.stat.fHp[0], info.stat.fAp[0], info.stat.fDp[0]);
		}
	}
	public	void on_btn_cannon()
	{
		if(s_dummyTower != null)
		{
			s_dummyTower.GetComponent<KgUnit>().release(0);
			s_dummyTower = null;
		}

		if(null != s_objCheck)
		{
			s_objCheck.SetActive(false);
			s_objCheck = null;
		}

		// 두번 같은버튼을 두번 누르면 바로 설치.
		if(true == set_selected_tower(KgUnit.eTowerType.eTYPE_CANNON))
		{
			// 클릭.
			KgGameLogic		cLogic = KgGameLogic.instance();
			ObscuredInt		nPriceGold = TowerInfoLoader.instance().get_data("CT_1").nBuyGold;
			float			fPercent = 0;

			if(cLogic.m_dicUpgradeBuff.ContainsKey("CannonCost"))
			{
				List<_UpgradeBuff>	list = cLogic.m_dicUpgradeBuff["CannonCost"];
				for(int i = 0; i < list.Count; i++)
				{
					if(list[i].dicStat.ContainsKey("buy_p"))
					{
						fPercent += float.Parse(list[i].dicStat["buy_p"][0]) * 0.01f;
					}
				}

				nPriceGold -= (int)(nPriceGold * fPercent + 0.5f);
			}

			if(cLogic.get_game_gold() >= nPriceGold)
			{
				cLogic.update_gold(cLogic.get_game_gold() - nPriceGold);

				// 버튼들 닫기.
				on_btn_close();

				cLogic.build_tower("CT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
			}
		}
		else
		{
			// 시뮬레이트.
			s_dummyTower = KgGameLogic.instance().simulate_tower("CT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

			s_objCheck = transform.Find("imgBG/btnBuildCT/rawCheck").gameObject;
			s_objCheck.SetActive(true);
			
			_TowerData		info = TowerInfoLoader.instance().get_data("CT_1");
			string	str = LocalTextLoader.instance().get_string("tower_CT_1.info");
			// Passes AP, the first skill's cooldown, and the first "radius" value of the function
			// that the skill's bullet index selects.
			m_textCannonInfo.text = string.Format(str, info.stat.fAp[0], info.info.arrSkills[0].fCoolTime, info.info.arrSkills[0].funcs[info.info.arrSkills[0].bullet].param["radius"][0]);
		}
	}
	public	void on_btn_archor()
	{
		if(s_dummyTower != null)
		{
			s_dummyTower.GetComponent<KgUnit>().release(0);
			s_dummyTower = null;
		}

		if(null != s_objCheck)
		{
			s_objCheck.SetActive(false);
			s_objCheck = null;
		}

		// 두번 같은버튼을 두번 누르면 바로 설치.
		if(true == set_selected_tower(KgUnit.eTowerType.eTYPE_ARCHER))
		{
			// 클릭.
			KgGameLogic		cLogic = KgGameLogic.instance();
			ObscuredInt		nPriceGold = TowerInfoLoader.instance().get_data("AT_1").nBuyGold;
			float			fPercent = 0;

			if(cLogic.m_dicUpgradeBuff.ContainsKey("ArcherCost"))
			{
				List<_UpgradeBuff>	list = cLogic.m_dicUpgradeBuff["ArcherCost"];
				for(int i = 0; i < list.Count; i++)
				{
					if(list[i].dicStat.ContainsKey("buy_p"))
					{
						fPercent += float.Parse(list[i].dicStat["buy_p"][0]) * 0.01f;
					}
				}

				nPriceGold -= (int)(nPriceGold * fPercent + 0.5f);
			}

			if(cLogic.get_game_gold() >= nPriceGold)
			{
				cLogic.update_gold(cLogic.get_game_gold() - nPriceGold);

				// In this handler the tower is built before the popup closes and the selection is
				// released.
				cLogic.build_tower("AT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
				
				// 버튼들 닫기.
				on_btn_close();
			}
		}
		else
		{
			// 시뮬레이트.
			s_dummyTower = KgGameLogic.instance().simulate_tower("AT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

			s_objCheck = transform.Find("imgBG/btnBuildAT/rawCheck").gameObject;
			s_objCheck.SetActive(true);
			
			_TowerData		info = TowerInfoLoader.instance().get_data("AT_1");
			string	str = LocalTextLoader.instance().get_string("tower_AT_1.info");
			// The archer text takes AP and the first skill's cooldown.
			m_textArcherInfo.text = string.Format(str, info.stat.fAp[0], info.info.arrSkills[0].fCoolTime);
		}
	}
	public	void on_btn_magic()
	{
		if(s_dummyTower != null)
		{
			s_dummyTower.GetComponent<KgUnit>().release(0);
			s_dummyTower = null;
		}

		if(null != s_objCheck)
		{
			s_objCheck.SetActive(false);
			s_objCheck = null;
		}

		// 두번 같은버튼을 두번 누르면 바로 설치.
		if(true == set_selected_tower(KgUnit.eTowerType.eTYPE_MAGIC))
		{
			// 클릭.
			KgGameLogic		cLogic = KgGameLogic.instance();
			ObscuredInt		nPriceGold = TowerInfoLoader.instance().get_data("MT_1").nBuyGold;
			float			fPercent = 0;

			if(cLogic.m_dicUpgradeBuff.ContainsKey("MagicCost"))
			{
				List<_UpgradeBuff>	list = cLogic.m_dicUpgradeBuff["MagicCost"];
				for(int i = 0; i < list.Count; i++)
				{
					if(list[i].dicStat.ContainsKey("buy_p"))
					{
						fPercent += float.Parse(list[i].dicStat["buy_p"][0]) * 0.01f;
					}
				}

				nPriceGold -= (int)(nPriceGold * fPercent + 0.5f);
			}

			if(cLogic.get_game_gold() >= nPriceGold)
			{
				cLogic.update_gold(cLogic.get_game_gold() - nPriceGold);

				// 버튼들 닫기.
				on_btn_close();

				cLogic.build_tower("MT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
			}
		}
		else
		{
			// 시뮬레이트.
			s_dummyTower = KgGameLogic.instance().simulate_tower("MT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

			s_objCheck = transform.Find("imgBG/btnBuildMT/rawCheck").gameObject;
			s_objCheck.SetActive(true);
			
			_TowerData		info = TowerInfoLoader.instance().get_data("MT_1");
			string	str = LocalTextLoader.instance().get_string("tower_MT_1.info");
			// The magic text uses fMap in place of fAp, along with the first skill's cooldown.
			m_textMagicInfo.text = string.Format(str, info.stat.fMap[0], info.info.arrSkills[0].fCoolTime);
		}
	}
	#endregion	// [External Functions]

	#region [Internal Functions]
	/// <summary>
	/// Writes the price on the button, then enables it only when the stage allows this tower and
	/// the player can afford it. Otherwise every part of the button is tinted gray.
	/// </summary>
	void	enable_button(Transform _btn, string _name, string _tag)
	{
		KgGameLogic		cLogic = KgGameLogic.instance();
		ObscuredInt		nPriceGold = get_price(_name, _tag);

		Text		txtPrice = _btn.Find("txtPrice").GetComponent<Text>();
		txtPrice.text = string.Format("{0}", nPriceGold);
		
		bool active = true;

		// A null disableTower list leaves every tower allowed; any matching entry disables the
		// tower.
		if (StageInfoLoader.instance().m_stage.disableTower != null) {
			for (int i = 0; i < StageInfoLoader.instance().m_stage.disableTower.Length; i++) {
				if (StageInfoLoader.instance().m_stage.disableTower [i] == _name) {
					active = false;
				}
			}
		}

		Button		btn = _btn.GetComponent<Button>();
		// Both the stage check and the gold check must pass. Failing either one grays the button.
		if (active == true && cLogic.get_game_gold() >= nPriceGold)
		{
			btn.interactable = true;
			_btn.GetComponent<Image>().color = Color.white;
			_btn.Find("imgIcon").GetComponent<Image>().color = Color.white;
			_btn.Find("imgPriceBG").GetComponent<Image>().color = Color.white;
			_btn.Find("Raw_BG").GetComponent<Image>().color = Color.white;
		}
		else
		{
			btn.interactable = false;
			_btn.GetComponent<Image>().color = Color.gray;
			_btn.Find("imgIcon").GetComponent<Image>().color = Color.gray;
			_btn.Find("imgPriceBG").GetComponent<Image>().color = Color.gray;
			_btn.Find("Raw_BG").GetComponent<Image>().color = Color.gray;
		}


		// The lock icon shows only when the stage forbids the tower, not when gold is short.
		_btn.Find("rawLock").gameObject.SetActive(!active);
	}
	#endregion	// [Internal Functions]
}
